using PureGUI;
using UnityEngine;

/// <summary>
/// The dialog that ends a session which cannot go on (connection lost, server error): it shows a
/// title, a message and one button whose click restarts the app through ClickedCallback.
/// </summary>
public class FormRestartApp : PureForm
{
    public PureFXFLabelWidget TitleSprite;
    public PureFXFLabelWidget MessageSprite;
    public PureFXFLabelWidget ButtonTextSprite;

    public Callback ClickedCallback;

    [HideInInspector]
    public string Title = string.Empty;
    [HideInInspector]
    public string Message = string.Empty;
    [HideInInspector]
    public string ButtonText = string.Empty;

    public override void UpdateWidgets()
    {
        TitleSprite.Text = Title;
        MessageSprite.TextWithColor = Message;
        ButtonTextSprite.Text = ButtonText;
    }

    private void Restart_PureMessage(object sender)
    {
        if (ClickedCallback != null)
        {
            ClickedCallback();
        }
    }
}

/*
 * Shows a plain message window whose texts live in public fields. SetupForm stores the fields and
 * then calls UpdateWidgets, which copies them to the labels. Fields set directly show only after
 * UpdateWidgets runs. Ok and Close both just close the form.
 */
using PureGUI;

/// <summary>
/// A plain message window with one button that closes it; the error flag shows the title in the
/// error style.
/// </summary>
public class FormInfo : PureForm
{
    public PureFXFLabelWidget TitleSprite;
    public PureFXFLabelWidget MessageSprite;
    public PureFXFLabelWidget ButtonTextSprite;

    public exSpriteFontStyle TitleNormalStyle;
    public exSpriteFontStyle TitleErrorStyle;

    [UnityEngine.HideInInspector]
    public string Title = string.Empty;
    [UnityEngine.HideInInspector]
    public string Message = string.Empty;
    [UnityEngine.HideInInspector]
    public string ButtonText = string.Empty;
    [UnityEngine.HideInInspector]
    public bool Error;

    public void SetupForm(string title, string message, string button, bool error)
    {
        Title = title;
        Message = message;
        ButtonText = button;
        Error = error;
        UpdateWidgets();
    }

    public override void UpdateWidgets()
    {
        TitleSprite.Text = Title;
        // The message goes through TextWithColor, unlike the title and the button caption.
        MessageSprite.TextWithColor = Message;
        ButtonTextSprite.Text = ButtonText;

        exSpriteFontStyle titleStyle = Error ? TitleErrorStyle : TitleNormalStyle;
        // If the chosen style is unassigned, the title keeps its previous style, possibly the
        // error style from an earlier call.
        if (titleStyle != null)
        {
            TitleSprite.FontStyle = titleStyle;
        }
    }

    private void Ok_PureMessage(object sender)
    {
        Close();
    }

    private void Close_PureMessage(object sender)
    {
        Close();
    }
}

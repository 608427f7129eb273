/*
 * A yes/no dialog. SetMessage stores the title, message and a parameter, then redraws through
 * UpdateWidgets. Yes hands the stored parameter back to YesCallback, and No calls NoCallback. Show
 * activates the form and re-enables both buttons, so an earlier HideButtons lasts only until the
 * next Show.
 */
using PureGUI;
using UnityEngine;

public class FormFbPermissions : PureForm
{
    [HideInInspector]
    public string MessageText = string.Empty;

    [HideInInspector]
    public string MessageTitle = string.Empty;

    public PureFXFLabelWidget MessageTextSprite;
    public PureFXFLabelWidget TitleTextSprite;

    [HideInInspector]
    public object YesCallbackParam;

    public PureFXFLabelWidget yesButtonTextSprite;
    public PureFXFLabelWidget noButtonTextSprite;

    public PureButton yesButton;
    public PureButton noButton;

    public CallbackObject YesCallback;
    public Callback NoCallback;

    public override void UpdateWidgets()
    {
        TitleTextSprite.Text = MessageTitle;
        MessageTextSprite.Text = MessageText;
    }

    public void SetMessage(string title, string message, object yesCallbackParam)
    {
        MessageTitle = title;
        MessageText = message;
        YesCallbackParam = yesCallbackParam;

        UpdateWidgets();
    }

    public void HideButtons()
    {
        yesButton.Widget.Active = false;
        noButton.Widget.Active = false;
    }

    public void ShowButtons()
    {
        yesButton.Widget.Active = true;
        noButton.Widget.Active = true;
    }

    /// <summary>
    /// Sets only the button labels; visibility is controlled by ShowButtons and HideButtons.
    /// </summary>
    public void SetButtons(string yesButtonText, string noButtonText)
    {
        yesButtonTextSprite.Text = yesButtonText;
        noButtonTextSprite.Text = noButtonText;
    }

    public void Show()
    {
        Widget.Active = true;

        ShowButtons();
    }

    public void Hide()
    {
        Widget.Active = false;
    }

    private void ButtonYesClicked_PureMessage(object sender)
    {
        if (YesCallback != null)
            YesCallback(YesCallbackParam);
    }


    private void ButtonNoClicked_PureMessage(object sender)
    {
        if (NoCallback != null)
            NoCallback();
    }
}

/*
 * Asks a yes/no question with a title and a message. The Yes and No labels are set on every
 * enable, and clicks only forward to YesCallback, with the parameter stored by SetMessage, or to
 * NoCallback.
 */
using PureGUI;
using UnityEngine;

public class FormQuit : PureForm
{
	public PureFXFLabelWidget MessageTextSprite;
	public PureFXFLabelWidget TitleTextSprite;
	public PureFXFLabelWidget ButtonYesTextSprite;
	public PureFXFLabelWidget ButtonNoTextSprite;

	[HideInInspector]public string MessageText = string.Empty;
	[HideInInspector]public string MessageTitle = string.Empty;
    [HideInInspector]public object YesCallbackParam;

	public CallbackObject YesCallback;
	public Callback NoCallback;

	protected override void OnEnable()
	{
		base.OnEnable();

		ButtonYesTextSprite.Text = GlobalConstants.DialogStrings.Yes;
		ButtonNoTextSprite.Text = GlobalConstants.DialogStrings.No;
	}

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

	/// <summary>
	/// Neither click hides the form; that is left to the callbacks.
	/// </summary>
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

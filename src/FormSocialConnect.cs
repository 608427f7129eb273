/*
 * Yes/no prompt whose title and message are set through SetMessage, along with an argument that is
 * handed to YesCallback when yes is pressed. The buttons and the icon can be hidden or shown on
 * their own. Show always turns the buttons back on.
 */
using System;
using UnityEngine;
using PureGUI;

public class FormSocialConnect : PureForm
	{
	[HideInInspector]
	public object YesCallbackParam;

	public PureFXFLabelWidget MessageTextSprite;
	public PureFXFLabelWidget TitleTextSprite;
	public PureFXFLabelWidget yesButtonTextSprite;
	public PureFXFLabelWidget noButtonTextSprite;
	
	public PureButton yesButton;
	public PureButton noButton;

	public PureSprite icon;
	public CallbackObject YesCallback;
	public Callback NoCallback;
	
	[HideInInspector] public string MessageText = string.Empty;
	[HideInInspector] public string MessageTitle = string.Empty;
	
	public override void UpdateWidgets()
	{
		TitleTextSprite.Text = MessageTitle;
		MessageTextSprite.Text = MessageText;
	}

	
	/// <summary>
	/// The parameter is stored so that the yes handler can later pass it back to the caller's
	/// callback.
	/// </summary>
	public void SetMessage(string title, string message, object yesCallbackParam)
	{
		MessageTitle = title;
		MessageText = message;
		YesCallbackParam = yesCallbackParam;
		
		UpdateWidgets();	
	}
	
	public void HideButtons(){
		yesButton.Widget.Active = false;
		noButton.Widget.Active = false;
	}
	
	public void HideIcon(){
		icon.Active = false;
	}
	
	public void ShowIcon(){
		icon.Active=true;
	}
	
	public void ShowButtons(){
		yesButton.Widget.Active = true;
		noButton.Widget.Active = true;
	}

	public void SetButtons(string yesButtonText,string noButtonText){
		yesButtonTextSprite.Text = yesButtonText;
		noButtonTextSprite.Text = noButtonText;
	}
	
	/// <summary>
	/// Buttons hidden earlier with HideButtons reappear here, so hide them after Show if they
	/// should stay hidden.
	/// </summary>
	public void Show()
	{
		Widget.Active = true;
		ShowButtons();
	}
	
	public void Hide()
	{
		Widget.Active = false;
	}
	
	private void ButtonYesClicked_PureMessage(System.Object sender)
	{
		// YesCallback receives whatever SetMessage last stored, which may be null.
		if (YesCallback!=null)
			YesCallback(YesCallbackParam);
	}
	
	private void ButtonNoClicked_PureMessage(System.Object sender)
	{
		if (NoCallback!=null)
			NoCallback();	
	}
}

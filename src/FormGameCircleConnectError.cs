/*
 * Error dialog for a failed connection. On enable, the title and message come from GlobalConstants
 * methods and the button label from a string member. The yes button calls OnOk if it is set.
 */
using System;
using UnityEngine;
using PureGUI;

public class FormGameCircleConnectError : PureForm
{ 

	public PureFXFLabelWidget MessageTextSprite;
	public PureFXFLabelWidget TitleTextSprite;
	public PureFXFLabelWidget yesButtonTextSprite;
	
	public Callback OnOk;
	
	
	
	protected override void OnEnable()
	{
		base.OnEnable ();
		
		TitleTextSprite.Text = GlobalConstants.DialogStrings.ConnectToGCTitle();
		MessageTextSprite.Text = GlobalConstants.DialogStrings.ErrorConnectingToGC();
		yesButtonTextSprite.Text = GlobalConstants.DialogStrings.Ok;
	}
	

	public void Show()
	{
		Widget.Active = true;
	}
	
	public void Hide()
	{
		Widget.Active = false;
	}
	
	/// <summary>
	/// The null check lets the dialog be confirmed when no OnOk handler is attached.
	/// </summary>
	private void ButtonYesClicked_PureMessage(System.Object sender)
	{
		if(OnOk != null)
			OnOk();
	}
	
}

/*
 * Dialog shown when the player is not logged in to Game Center, with its labels filled from
 * GlobalConstants on enable. Apply calls onOpenGC if it is set. Close only hides the form.
 */
using System;
using PureGUI;
using UnityEngine;

public class FormGameCenterConnect : PureForm
{	
	public PureFXFLabelWidget messageTextSprite;
	public PureFXFLabelWidget titleTextSprite;
	public PureFXFLabelWidget openGCText;
	
	public Callback onOpenGC;
	
	/// <summary>
	/// Closing does not call onOpenGC; only Apply reaches it.
	/// </summary>
	private void Close_PureMessage(System.Object sender)
	{
		Hide ();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable ();
		
		titleTextSprite.Text = GlobalConstants.DialogStrings.NotLoggedToGCTitle;		
		messageTextSprite.Text = GlobalConstants.DialogStrings.NotLoggedToGCMessage;
		openGCText.Text = GlobalConstants.DialogStrings.NotLoggedToGCButtonText;
	}
	
	public void Apply_PureMessage(System.Object sender){
		
		if(onOpenGC!=null)
			onOpenGC();
	}
		
	public void Hide()
	{
		Widget.Active = false;
	}
	
	public void Show()
	{
		Widget.Active = true;
	}

	
}

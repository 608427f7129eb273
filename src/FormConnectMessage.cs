/*
 * Connection notice dialog. Each time it is enabled, it fills its title, message and button labels
 * from GlobalConstants. Show and Hide switch its widget on and off. Its OK handler calls OnOk if
 * one is assigned.
 */
using System;
using UnityEngine;
using PureGUI;

public class FormConnectMessage : PureForm
{ 

	public PureFXFLabelWidget TitleSprite;
	public PureFXFLabelWidget MessageSprite;
	public PureFXFLabelWidget ButtonTextSprite;
	
	[HideInInspector] public string Title = string.Empty;
	[HideInInspector] public string Message = string.Empty;
	[HideInInspector] public string ButtonText = string.Empty;
	
	public Callback OnOk;
	
	private void Ok_PureMessage(System.Object sender)
	{
		// OnOk can be left unassigned, so it is checked before the call.
		if(OnOk != null)
			OnOk();
	}
	
	protected override void OnEnable()
	{
		base.OnEnable ();
		
		// The labels are rewritten on every enable, so they always match the current
		// GlobalConstants strings when the dialog opens.
		TitleSprite.Text = GlobalConstants.FormConnectMessageStrings.Title;
		MessageSprite.Text = GlobalConstants.FormConnectMessageStrings.Message;
		ButtonTextSprite.Text = GlobalConstants.FormConnectMessageStrings.ButtonText;
	}
	

	public void Show()
	{
		Widget.Active = true;
	}
	
	public void Hide()
	{
		Widget.Active = false;
	}

}

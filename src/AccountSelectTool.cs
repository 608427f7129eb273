/*
 * Lists the player's other social accounts in a FormAccountSelect and acts on the one picked.
 * SetupTool unlocks the camera and touch input, runs the base setup, then fills the form's scroll
 * list. Choosing an entry with non-empty content asks App to switch the preferred id and restart,
 * and suppresses the permission form. Both the change and close paths end in CloseFormHandler,
 * which destroys the tool and reads the two flags that the change path sets.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class AccountSelectTool : ToolBase
{
	private SocialAPI.SendSocialStatusResponse.UserData[] _other_accounts;
	/// <summary>
	/// Set only by ChangeAccountHandler, and always before it calls CloseFormHandler, which reads
	/// both this flag and _showPermissionForm.
	/// </summary>
	private bool _idChanged = false;
	private bool _showPermissionForm = true;
	
	public AccountSelectTool (MapView view, SocialAPI.SendSocialStatusResponse.UserData[] other_accounts) : base(view, true)
	{
		_other_accounts = other_accounts;
	}
	
	override public void SetupTool()
	{
		MonoSingleton<GameCamera>.get.UnlockCamera();
		TouchControl.UnlockTouchControlAndGUI();
		
		base.SetupTool();
		
		showUserAccountsList();
	}
	
	override public void AddForm(string type)
	{
		if(type == typeof(FormAccountSelect).Name)
		{
			FormAccountSelect changePlayerNameForm = MonoSingleton<GUIBehaviour>.get.FindForm<FormAccountSelect>();
			Forms.Add(changePlayerNameForm);

			// These subscriptions are undone in RemoveAllForms, so a later AddForm on the same
			// form instance does not attach the handlers twice.
			changePlayerNameForm.CloseCallback += CloseFormHandler;
			changePlayerNameForm.ChangeCallback += ChangeAccountHandler;
			
			ShowForm(changePlayerNameForm);			

            // While the tutorial is unfinished the close button is hidden.
            if (!ClassSingleton<LibModel>.get.TutorialCompleted())
            {
                changePlayerNameForm.HideCloseButton();
            }
            else
            {
                changePlayerNameForm.ShowCloseButton();
            }
		}
	}
	
	override public void AddAllForms()
	{
		AddForm (typeof(FormAccountSelect).Name);
	}
	
	override public void RemoveAllForms()
	{
		FormAccountSelect changePlayerNameForm = FindForm<FormAccountSelect>();
		if(changePlayerNameForm != null)
		{
			changePlayerNameForm.CloseCallback -= CloseFormHandler;
			changePlayerNameForm.ChangeCallback -= ChangeAccountHandler;
		}
	}
	
	override protected void Initialize()
	{}
	
	override protected void UnsubscribeToEvents()
	{}

	public void showUserAccountsList()
	{
		FormAccountSelect changePlayerNameForm = FindForm<FormAccountSelect>();
		// With no form, a null array or zero accounts, the form's list is left untouched.
		if (changePlayerNameForm != null && _other_accounts != null && _other_accounts.Length > 0) 
		{			
			List<PureGUI.IScrollItemData> items = new List<PureGUI.IScrollItemData>();
			items.AddRange(_other_accounts);
			
			// Three or fewer accounts lock scrolling; four or more leave it as it was, and nothing
			// here unlocks it again.
			if(items.Count <= 3)
			{
				changePlayerNameForm.Scroll.Locked = true;
			}
			
			changePlayerNameForm.ScrollItemData = items;
			changePlayerNameForm.UpdateWidgets();
		}
	}
	
	override protected bool CheckFormsInModel()
	{
		return false;
	}
	  
	private void ChangeAccountHandler()
	{
		FormAccountSelect changePlayerNameForm = MonoSingleton<GUIBehaviour>.get.FindForm<FormAccountSelect>();
		if(changePlayerNameForm != null)
		{
			// Empty content means no id switch, but the account is still marked as chosen and the
			// form still closes.
			if(!string.IsNullOrEmpty(changePlayerNameForm.Scroll.Content.ContentString))
			{			
				MonoSingleton<App>.get.setNewPreferedIdAndRestart(changePlayerNameForm.Scroll.Content.ContentString);
				_showPermissionForm = false;
				_idChanged = true;
			}		
			
			MonoSingleton<SocialAPI>.get.SetAccountIsChosen();
			
			CloseFormHandler();
		}
	}
	
	private void CloseFormHandler ()
	{
		Destroy(false);

		if(_showPermissionForm)
		{
			if(MonoSingleton<SocialConnectionHelper>.isInstantinated)
			{
	            MonoSingleton<SocialConnectionHelper>.get.ShowPermissionFormIfNeeded();
			}
		}
		
		// The restart is skipped when an id switch was already requested through
		// setNewPreferedIdAndRestart.
		if (!_idChanged && ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.get.TutorialCompleted())
		{
            MonoSingleton<App>.get.RestartApp(true);
		}
	}
}

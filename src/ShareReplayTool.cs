/*
 * Drives the replay sharing dialog on a map view: it hooks the sharing form's close and share
 * callbacks to handlers that post the replay to the squad chat or to Facebook, Google or Twitter,
 * and most paths then tear the tool down. InitForm runs from both SetupTool and AddForm but does
 * nothing until SetupTool has set the ready flag. The squad button's gray state comes from a
 * cooldown stored in player prefs, whether the user took part in the replay, squad membership and
 * chat availability. It is refreshed when chat history loads and grayed on disconnect. Pausing the
 * app or closing the form destroys the tool, which resumes the replay when the app is in replay
 * state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Hashtable = System.Collections.Generic.Dictionary<System.Object, System.Object>;
using ArrayList = System.Collections.Generic.List<System.Object>;
using ArrayListBase = System.Collections.IList;

public class ShareReplayTool : ToolBase
{
	public ShareReplayTool(MapView view, SocialAPI.ShareReplayParams replayParams) 
		: base(view, true)
	{
		_replayParams = replayParams;
	}

	public override void SetupTool()
	{
		base.SetupTool();

		// Until this flag is set, InitForm returns at once, so a form added by AddForm before
		// setup is initialized here instead.
		_toolInitialized = true;
		InitForm();
	}
	
	private void InitForm()
	{
		if(!_toolInitialized)
		{
			return;
		}
		
		var formSharingReplay = FindForm<FormSharingReplay>();
		if(null != formSharingReplay)
		{
			formSharingReplay.Init();
			ControlShareToSquadButtonGrayState();
		}
	}
	
	private void SetShareReplayToSquadFlags()
	{
		// The user counts as an outsider when their name matches neither the attacker nor the
		// defender, and outsiders may not share to the squad.
		_notOurReplay = MonoSingleton<UserInfo>.get.userName != _replayParams.attacker_name && MonoSingleton<UserInfo>.get.userName != _replayParams.defender_name;
		int lastSharedTime = 0;
		// With no stored key, lastSharedTime stays 0, so the time passed equals the current server
		// time and the cooldown counts as long over.
		if(PlayerPrefsManager.HasKey("replay_shared_time"))
			lastSharedTime = PlayerPrefsManager.GetInt("replay_shared_time");
		int currentTime = MonoSingleton<SyncQueue>.get.serverTimeSec;
		_timePassed = currentTime - lastSharedTime;
		// Example: last share at 1000 and server time 1600 give _timePassed 600, and the message
		// reports 1800 - 600 = 1200 seconds left. The message is shown only when sharing is
		// blocked.
		_cannotShareMessage = string.Format(GlobalConstants.DialogStrings.WaitShareReplay, FormUtility.FormatSeconds(_timeToShareAgainInSeconds - _timePassed, false, true));
		// The comparison is strict, so exactly 1800 seconds after a share is still blocked.
		_canShareReplayToSquad = _timePassed > _timeToShareAgainInSeconds;
	}
	
	/// <summary>
	/// Sharing is offered when Facebook is linked, when the user is in a squad, or when has_gc
	/// holds on any platform other than iphone.
	/// </summary>
	public static bool IsShareReplayEnabled()
	{
		bool hasFB = MonoSingleton<SocialAPI>.get.SocialUser.has_fb();
		bool isInSquad = ClassSingleton<LibModel>.get.IsInSquad;
		bool hasGP = MonoSingleton<SocialAPI>.get.SocialUser.has_gc();
		bool isIOS = PlatformHelper.currentPlatform() == Platforms.iphone;
		bool isShareReplayEnabled = hasFB || isInSquad || (!isIOS && hasGP);
		return isShareReplayEnabled;
	}

	protected override void Initialize()
	{
		// Each subscription here has a matching removal in UnsubscribeToEvents.
		MonoSingleton<App>.get.Paused += PausedHandler;

		SmartFoxManager.onHistoryLoaded += OnSmartFoxHistoryLoaded;
		SmartFoxManager.onDisconnect += OnSmartFoxDisconnect;
		SocialAPI.fbInitializedEvent += onFbInitialized;
	}

	void onFbInitialized (SocialAPI.User obj)
	{
		var formSharingReplay = FindForm<FormSharingReplay>();
		if(null != formSharingReplay)
		{
			formSharingReplay.ControlFacebookButton();
		}
	}

	protected override void UnsubscribeToEvents()
	{
		// The App handler is removed only while that singleton instance still exists.
		if(MonoSingleton<App>.isInstantinated)
		{
			MonoSingleton<App>.get.Paused -= PausedHandler;
		}
		
		SmartFoxManager.onHistoryLoaded -= OnSmartFoxHistoryLoaded;
		SmartFoxManager.onDisconnect -= OnSmartFoxDisconnect;
		SocialAPI.fbInitializedEvent -= onFbInitialized;
	}
	
	private void PausedHandler(bool pause)
	{
		Destroy();
	}
	
	public override void AddForm(string type)
	{
		// Forms are matched by type name. The sharing form gets its callbacks, is registered,
		// initialized and shown, while FormInfo is only registered and is shown later by the squad
		// handler.
		if(type == typeof(FormSharingReplay).Name)
		{
			var form = MonoSingleton<GUIBehaviour>.get.FindForm<FormSharingReplay>();
			form.CloseCallback += CloseShareReplayHandler;
			form.ShareToSquadCallback += ShareToSquadHandler;
			form.ShareToFacebookCallback += ShareToFacebookHandler;
			form.ShareToGoogleCallback += ShareToGoogleHandler;
			form.ShareToTwitterCallback += ShareToTwitterHandler;
			
			Forms.Add(form);
			
			// This call is a no-op if SetupTool has not run yet.
			InitForm();
			
			ShowForm(form);
		}
		else if(type == typeof(FormInfo).Name)
		{
			var form = MonoSingleton<GUIBehaviour>.get.FindForm<FormInfo>();
			Forms.Add(form);
		}
	}
	
	public override void AddAllForms()
	{
		AddForm(typeof(FormSharingReplay).Name);
		AddForm(typeof(FormInfo).Name);
	}
	
	/// <summary>
	/// This only unhooks the sharing form's callbacks and leaves the Forms list as it is.
	/// </summary>
	public override void RemoveAllForms()
	{
		var formSharingReplay = FindForm<FormSharingReplay>();
		if(null != formSharingReplay)
		{
			formSharingReplay.CloseCallback -= CloseShareReplayHandler;
			formSharingReplay.ShareToSquadCallback -= ShareToSquadHandler;
			formSharingReplay.ShareToFacebookCallback -= ShareToFacebookHandler;
			formSharingReplay.ShareToGoogleCallback -= ShareToGoogleHandler;
			formSharingReplay.ShareToTwitterCallback -= ShareToTwitterHandler;
		}
	}

	private void CloseShareReplayHandler()
	{
		Destroy();
	}

	public override void Destroy(bool stopAllJobs = false)
	{
		// Several handlers and the pause event can all call Destroy, so a teardown already under
		// way is not repeated.
		if (_isDestroying)
			return;

		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Replay)
		{
			(View as BattleMapView).ResumeReplay();
		}

		base.Destroy(stopAllJobs);
	}

	/// <summary>
	/// The checks run in a fixed order: squad membership, then replay ownership, then chat
	/// availability, then cooldown. The first two show the info form and keep the tool open, while
	/// the last two show a message and destroy it.
	/// </summary>
	private void ShareToSquadHandler()
	{
		if(!ClassSingleton<LibModel>.get.IsInSquad)
		{
			var formInfo = FindForm<FormInfo>();
			if(null != formInfo)
			{
				formInfo.SetupForm(GlobalConstants.SquadErrorCodes.YouAreNotInSquad, GlobalConstants.SquadErrorCodes.CannotShareReplayToSquad, GlobalConstants.DialogStrings.Ok, false);
				ShowForm(formInfo);
			}
			return;
		}
		if(_notOurReplay)
		{
			var formInfo = FindForm<FormInfo>();
			if(null != formInfo)
			{
				formInfo.SetupForm(GlobalConstants.ShareStrings.CannotShareThisReplay, GlobalConstants.ShareStrings.YouCanShareOnlyYourReplays, GlobalConstants.DialogStrings.Ok, false);
				ShowForm(formInfo);
			}
			return;
		}
		if(!IsSmartFoxAvailable())
		{
			ShowMessage(GlobalConstants.DialogStrings.ConnectingFail, MessageDetailsType.Normal);
			Destroy();
			return;
		}
		if(!_canShareReplayToSquad)
		{
			ShowMessage(_cannotShareMessage, MessageDetailsType.Normal);
			Destroy();
			return;
		}
		
		MonoSingleton<SmartFoxManager>.get.ShareReplay(_replayParams.attacker_name, _replayParams.defender_name, _replayParams.replay_ident, _replayParams.attacker_name, _replayParams.opponent_squad, _replayParams.opponent_squad_badge, _replayParams.percentage, _replayParams.stars, _replayParams.fame_count, _replayParams.is_attack, _replayParams.damage_percent);
		ShowMessage(GlobalConstants.DialogStrings.ReplaySharedToSquad, MessageDetailsType.Normal);
		// Storing the server time here starts the cooldown that SetShareReplayToSquadFlags reads.
		PlayerPrefsManager.SetInt("replay_shared_time", MonoSingleton<SyncQueue>.get.serverTimeSec);
		Destroy();
	}

	private void ShareToFacebookHandler()
	{
		// The post is made only when already connected, but the connection dialog check runs
		// either way, and the tool stays open.
		if(MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.fb))
		{
			MonoSingleton<SocialAPI>.get.fbShareReplay(_replayParams.attacker_name, _replayParams.defender_name, _replayParams.replay_ident);
		}
		MonoSingleton<SocialConnectionHelper>.get.ShowConnectionDialogIfNeeded();
	}

	private void ShareToGoogleHandler()
	{
		if(MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.gc))
		{
			MonoSingleton<SocialAPI>.get.GCShareReplay(_replayParams.attacker_name, _replayParams.defender_name, _replayParams.replay_ident);
		}
		MonoSingleton<SocialConnectionHelper>.get.ShowConnectionDialogIfNeeded();
	}
	
	private void ShareToTwitterHandler()
	{
		fxLog.Debug(this, "ShareToTwitterHandler. has_twitter: " + MonoSingleton<SocialAPI>.get.has_twitter());
		if(MonoSingleton<SocialConnectionHelper>.get.CheckConnection(SocialType.twitter))
		{
			MonoSingleton<SocialAPI>.get.TwitterShareReplay(_replayParams.attacker_name, _replayParams.defender_name, _replayParams.replay_ident, error => 
			{
				// An empty or null error means success, and the tool is destroyed whatever the
				// outcome.
				if(string.IsNullOrEmpty(error))
				{
					ShowMessage(GlobalConstants.DialogStrings.ReplaySharedToTwitter, MessageDetailsType.Normal);
				}
				else
				{
					ShowMessage(GlobalConstants.DialogStrings.TwitterSharingReplayError, MessageDetailsType.Critical);
				}
				Destroy();
			});	
		}
		else
		{
			// When not connected, a login is attempted without a dialog. Only an error closes the
			// tool, and a successful login shares nothing in this call.
			MonoSingleton<SocialConnectionHelper>.get.ConnectToTwitterWithoutDialog(error =>
			{
				if(!String.IsNullOrEmpty(error))
				{
					fxLog.Warn(this, "Twitter login error: " + error);
					ShowMessage(GlobalConstants.DialogStrings.TwitterLoginError, MessageDetailsType.Critical);
					Destroy();
				}
			});
		}
	}

	private bool IsSmartFoxAvailable()
	{
		// Both conditions must hold: the manager instance must exist and squad chat must be
		// available.
		return MonoSingleton<SmartFoxManager>.isInstantinated && MonoSingleton<SmartFoxManager>.get.isSquadChatAvailable();
	}

	private void ControlShareToSquadButtonGrayState()
	{
		SetShareReplayToSquadFlags();
		var formSharingReplay = FindForm<FormSharingReplay>();
		if(null!= formSharingReplay)
		{
			// The button is grayed if any one of the four blocking conditions holds.
			formSharingReplay.SquadButton.SetGrayscalesValueForStates(!ClassSingleton<LibModel>.get.IsInSquad || !_canShareReplayToSquad || !IsSmartFoxAvailable() || _notOurReplay);
		}
	}
	
	private void OnSmartFoxDisconnect()
	{
		var formSharingReplay = FindForm<FormSharingReplay>();
		if(null!= formSharingReplay)
		{
			// A disconnect grays the button regardless of the other flags, and it is evaluated
			// again when history loads.
			formSharingReplay.SquadButton.SetGrayscalesValueForStates(true);
		}	
	}

	private void OnSmartFoxHistoryLoaded()
	{
		ControlShareToSquadButtonGrayState();
	}

	private SocialAPI.ShareReplayParams _replayParams;
	private int _timePassed;
	private bool _notOurReplay;
	private bool _toolInitialized;
	private string _cannotShareMessage = string.Empty;
	/// <summary>
	/// The cooldown in seconds, 1800 being thirty minutes.
	/// </summary>
	private int _timeToShareAgainInSeconds = 1800;
	/// <summary>
	/// Starts true and is set from the stored share time once SetShareReplayToSquadFlags runs.
	/// </summary>
	private bool _canShareReplayToSquad = true;
}

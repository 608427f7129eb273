/*
 * Connects the player to Facebook, GC (Game Center or GameCircle, depending on platform) or
 * Twitter through SocialAPI, and drives the dialogs around those connections. Initialize must run
 * first: it finds the forms, hooks their buttons and subscribes once to SocialAPI events. A caller
 * asks CheckConnection for a SocialType, which records the type and whether a connection is
 * missing, then calls ShowConnectionDialogIfNeeded to show the matching form. The form's yes
 * button starts the SocialAPI initialization, and the success or failure events close the form or
 * turn it into a retry prompt. After Facebook connects, a separate permission form asks once for
 * publish permissions and stores the answer in PlayerPrefs.
 */
using System;


public class SocialConnectionHelper : MonoSingleton<SocialConnectionHelper>
{
	/// <summary>
	/// PlayerPrefs key for the publish-permission answer: absent means the player was never asked,
	/// 1 means yes and 0 means no.
	/// </summary>
	public const string FB_PERMISSIONS = "fb_permissions";
	/// <summary>
	/// Set to 1 when the Facebook invite dialog is shown, via SetFBShowed.
	/// </summary>
	public const string KEY_FB_SHOWED = "FBShowed";
	/// <summary>
	/// Set to 1 when a gc_invite flow ends, whether it connects or is declined.
	/// </summary>
	public const string KEY_GP_SHOWED = "GPShowed";

	private FormSocialConnect _formConnect;
	private FormFbPermissions _formPermissions;
	private FormConnectMessage _formMessage;
	private FormGameCircleConnectError _formGameCircle;
	private FormGameCenterConnect _formGameCenter;

	private static SocialConnectionHelper _instance;

	/// <summary>
	/// Stops a repeated Initialize from adding each handler again, which would make every SocialAPI
	/// event run its handler twice.
	/// </summary>
	private bool _subscribedToSocialAPI;

	/// <summary>
	/// Set by CheckConnection and cleared by ShowConnectionDialogIfNeeded, so one check yields at
	/// most one dialog.
	/// </summary>
	private bool _connectionNeeded = false;
	/// <summary>
	/// Last type passed to CheckConnection; later handlers read it to choose the dialog, the icon
	/// and whether to mark the GP key as shown.
	/// </summary>
	private SocialType _type = SocialType.fb;
	/// <summary>
	/// True from the moment a GC initialization is started here until a GC event arrives; a GC
	/// failure arriving while it is false shows no dialog.
	/// </summary>
	private bool _connecting = false;
	private bool _openGC = false;

	public static bool fbInstalled()
	{
		return true;
	}

	public void Initialize()
	{
		InitializeForms ();
		SubscribeToSocialAPI ();
	}

	private void SubscribeToSocialAPI()
	{
		if (_subscribedToSocialAPI) 
		{
			return;
		}
		SocialAPI.fbFailEvent += FacebookFailedHandler;
		SocialAPI.fbInitializedEvent += FacebookInitializedHandler;
		SocialAPI.gcFailEvent += GCFailedHandler;
		SocialAPI.gcInitializedEvent += GCInitializedHandler;
		SocialAPI.accountListReceivedEvent += SocialAPIOnAccountSelect;
		_subscribedToSocialAPI = true;
	}

	/// <summary>
	/// Each form is looked up only while its field is null, so a repeat call retries only the forms
	/// still missing and never hooks a found form twice. Missing GameCircle or GameCenter forms are
	/// not logged, because ShowConnectionDialogIfNeeded falls back to the generic form.
	/// </summary>
	private void InitializeForms ()
	{
		if (_formConnect == null) 
		{
			_formConnect = GUIBehaviour.get.FindForm<FormSocialConnect>();
			if (_formConnect != null)
			{
				_formConnect.YesCallback += YesHandler;
				_formConnect.NoCallback += NoHandler;
			}
			else 
			{			
				fxLog.Warn (this, "FormSocialConnect not found");
			}
		}

		if (_formPermissions == null) 
		{
			_formPermissions = GUIBehaviour.get.FindForm<FormFbPermissions>();
			if (_formPermissions != null)
			{
				
				_formPermissions.YesCallback += PermissionYesHandler;
				_formPermissions.NoCallback += PermissionNoHandler;
			}
			else 
			{			
				fxLog.Warn (this, "FormFbPermissions not found");
			}
		}

		if (_formMessage == null) 
		{
			_formMessage = GUIBehaviour.get.FindForm<FormConnectMessage>();
			if (_formMessage != null)
			{
				_formMessage.OnOk += MessageOkHandler;
			}
			else 
			{
				fxLog.Warn (this, "FormConnectMessage not found");
			}
		}

		if (_formGameCircle == null) 
		{
			_formGameCircle = GUIBehaviour.get.FindForm<FormGameCircleConnectError>();
			if (_formGameCircle != null)
			{
				_formGameCircle.OnOk += FormGameCirceOkHandler;
			}
		}

		if (_formGameCenter == null) 
		{
			_formGameCenter = GUIBehaviour.get.FindForm<FormGameCenterConnect>();
			if (_formGameCenter != null)
			{
				_formGameCenter.onOpenGC += OpenGCHandler;
			}
		}
	}

	public void ResetConnectionFlag () 
	{
		_connectionNeeded = false;
	}

	public bool ConnectionNeeded
	{
		get {
			return _connectionNeeded;
		}
	}

	private void MessageOkHandler () 
	{
		_formMessage.Hide ();
	}
	private void FormGameCirceOkHandler ()
	{
		_formGameCircle.Hide();
	}

	/// <summary>
	/// On iPhone with error code 2, only the plain message form is shown. Otherwise the connect
	/// form becomes a retry prompt whose type is fb, so its yes button reaches the Facebook branch
	/// of YesHandler again.
	/// </summary>
	private void FacebookFailedHandler (FxError error) 
	{
		fxLog.Debug (this, string.Format ("FacebookFailedHandler. Code: {0}", error == null ? "Unknown" : error.code.ToString ()));
		if (PlatformHelper.currentPlatform () == Platforms.iphone && error != null && error.code == 2 && _formMessage != null) {
			_formMessage.Show ();
		} else if (_formConnect != null) 
		{
			_formConnect.SetMessage (GlobalConstants.DialogStrings.ConnectToFBTitle,
				GlobalConstants.DialogStrings.ErrorConnectingToFacebook, SocialType.fb);
			_formConnect.SetButtons (GlobalConstants.DialogStrings.TryAgain, GlobalConstants.DialogStrings.Later);
			_formConnect.ShowButtons ();
			_formConnect.HideIcon ();
			_formConnect.Show ();
		}
	}

	/// <summary>
	/// Closes the connect prompt, then may ask for publish permissions right away.
	/// </summary>
	private void FacebookInitializedHandler (SocialAPI.User user)
	{
		if (_formConnect != null) 
		{
			CloseFormConnect ();
		}
		ShowPermissionFormIfNeeded ();
	}
	
	public void SetFBShowed()
	{
		PlayerPrefsManager.SetInt (KEY_FB_SHOWED, 1);
	}

	private void SetGPShowed()
	{
		PlayerPrefsManager.SetInt (KEY_GP_SHOWED, 1);
	}

	public void ShowPermissionFormIfNeeded ()
	{
		if (FbConnectedButPermissionsNotSet() && _formPermissions != null)
		{
			_formPermissions.SetMessage (GlobalConstants.DialogStrings.FbPermissionsTitle,
				GlobalConstants.DialogStrings.FBPermissionsNeeded, SocialType.fb);
			_formPermissions.SetButtons (GlobalConstants.DialogStrings.Yes, GlobalConstants.DialogStrings.No);
			_formPermissions.Show ();
		}
	}

	/// <summary>
	/// All four must hold. A player who already answered has the key stored, even as 0, so they are
	/// never asked again.
	/// </summary>
	private bool FbConnectedButPermissionsNotSet()
	{
		return ClassSingleton<LibModel>.get.TutorialCompleted()
		&& SocialAPI.get.SocialUser.has_fb()
		&& !PlayerPrefsManager.HasKey(FB_PERMISSIONS)
		&& !SocialAPI.get.fbHasPublishPermissions();
	}

	private bool ShouldRequestPermissions ()
	{
		return !PlayerPrefsManager.GetIntValue(FB_PERMISSIONS).HasValue;
	}

	/// <summary>
	/// Outside battle or replay, the account list event does nothing here.
	/// </summary>
	private void SocialAPIOnAccountSelect(SocialAPI.SendSocialStatusResponse.UserData[] user_data)
	{
		if (App.get.BattleOrReplay()) {
			ShowPermissionFormIfNeeded();
		}
	}

	private void GCFailedHandler (string err)
	{
		if (_formConnect != null && _connecting) 
		{
			_connecting = false;
			// The message is tagged gc, so "try again" goes through YesHandler's GC branch and
			// sets _connecting again.
			_formConnect.SetMessage (GlobalConstants.DialogStrings.ConnectToGCTitle(), GlobalConstants.DialogStrings.ErrorConnectingToGC(), SocialType.gc);
			_formConnect.SetButtons (GlobalConstants.DialogStrings.TryAgain, GlobalConstants.DialogStrings.Later);
			_formConnect.ShowButtons ();
			if ( _type == SocialType.gc_invite )
			{
				_formConnect.ShowIcon();
			}
			else
			{
				_formConnect.HideIcon();
			}
			_formConnect.Show ();
		}
	}

	private void onPlayerAuthenticated(){

	}

	/// <summary>
	/// Clears _connecting so a later stray failure event won't reopen the form.
	/// </summary>
	private void GCInitializedHandler (SocialAPI.User user)
	{
		_connecting = false;
		if (_type == SocialType.gc_invite)
		{
			SetGPShowed();
		}
		CloseFormConnect ();
	}

	/// <summary>
	/// Resets the flag first, then at most one type branch sets it. A type matching no branch
	/// leaves it false and returns true. Example: CheckConnection(fb_invite) with no Facebook
	/// account sets _connectionNeeded to true and returns false.
	/// </summary>
	public bool CheckConnection( SocialType type)
	{
		_connectionNeeded = false;
		_type = type;
		if ( type == SocialType.fb || type == SocialType.fb_invite) {
			_connectionNeeded = !SocialAPI.get.SocialUser.has_fb();
		}

		if ( type == SocialType.gc || type == SocialType.gc_invite)     
		{
			_connectionNeeded = !SocialAPI.get.SocialUser.has_gc();
		}
		if ( type == SocialType.twitter)     
		{
			_connectionNeeded = !SocialAPI.get.has_twitter();
		}
		return !_connectionNeeded;
	}

	public void ConnectToFacebookWithoutDialog()
	{
		fxLog.Debug (this, "ConnectToFacebookWithoutDialog");
		// The chosen-account flag is dropped even when Facebook is already connected.
		SocialAPI.get.DropChosenAccountFlag();
		if (!SocialAPI.get.SocialUser.has_fb())
		{
			// Asks for publish permissions only when the player stored a nonzero answer.
			SocialAPI.get.initializeFacebook(Permissions);
		}
	}

	public void ConnectToTwitterWithoutDialog(Action<string> cb = null)
	{
		fxLog.Debug (this, "ConnectToTwitterWithoutDialog");
		if (!SocialAPI.get.has_twitter())
		{
			// The callback is passed only to the login dialog; when Twitter is already connected
			// it is not invoked here.
			SocialAPI.get.showTwitterLoginDialog(cb);
		}
	}

	public void ConnectToGCWithoutDialog()
	{
		SocialAPI.get.DropChosenAccountFlag();
		if (!SocialAPI.get.SocialUser.has_gc())
		{
			// Must be set before initializeGC so a failure reported during the call still shows
			// the retry dialog.
			_connecting = true;
			SocialAPI.get.initializeGC();
		}
	}

	/// <summary>
	/// Hides every form except the GameCenter one and drops any pending GC connection state.
	/// </summary>
	public void Reset()
	{
		if (_formConnect != null)
		{
			_formConnect.Hide();
		}

		if (_formPermissions != null)
		{
			_formPermissions.Hide();
		}

		if (_formGameCircle != null)
		{
			_formGameCircle.Hide();
		}

		if (_formMessage != null)
		{
			_formMessage.Hide();
		}
		_connecting = false;
	}
	
	public void ShowConnectionDialogIfNeeded()
	{
		if (ConnectionNeeded)
		{
			// Cleared before any form is shown, so a second call without a new CheckConnection
			// shows nothing.
			_connectionNeeded = false;
			if ( _type == SocialType.fb && _formConnect != null)
			{
				_formConnect.SetMessage (GlobalConstants.DialogStrings.ConnectToFBTitle, GlobalConstants.DialogStrings.FBConnectionNeeded, SocialType.fb);
				_formConnect.SetButtons (GlobalConstants.DialogStrings.Connect, GlobalConstants.DialogStrings.Later);
				_formConnect.Show ();
				_formConnect.HideIcon();
			}

			// The invite counts as shown as soon as it is displayed, whatever the player answers.
			if (_type == SocialType.fb_invite && _formConnect != null)
			{
				SetFBShowed();
				_formConnect.SetMessage (GlobalConstants.DialogStrings.ConnectToFBTitle, GlobalConstants.DialogStrings.FBConnectInvite, SocialType.fb);
				_formConnect.SetButtons (GlobalConstants.DialogStrings.Connect, GlobalConstants.DialogStrings.Later);
				_formConnect.Show ();
				_formConnect.HideIcon();
			}

			if ( _type == SocialType.gc && _formConnect != null )
			{
				// Amazon and iPhone use their own forms; when InitializeForms left them null the
				// generic connect form is shown instead.
				if (PlatformHelper.currentPlatform() == Platforms.amazon && _formGameCircle != null)
				{
					_formGameCircle.Show();
				}
				else if (PlatformHelper.currentPlatform() == Platforms.iphone && _formGameCenter != null)
				{
					_formGameCenter.Show();
				}
				else
				{
					_formConnect.SetMessage (GlobalConstants.DialogStrings.ConnectToGCTitle(), GlobalConstants.DialogStrings.GCConnectionNeeded(), SocialType.gc);
					_formConnect.SetButtons (GlobalConstants.DialogStrings.Connect, GlobalConstants.DialogStrings.Later);
					_formConnect.Show ();
					_formConnect.HideIcon();
				}
			}

			// Tagged gc like plain GC, so YesHandler treats both the same; the icon is what
			// distinguishes the invite.
			if ( _type == SocialType.gc_invite && _formConnect != null )
			{
				_formConnect.SetMessage (GlobalConstants.FormGPConnectConstants.Title,
				                         GlobalConstants.FormGPConnectConstants.Message, SocialType.gc);
				_formConnect.SetButtons (GlobalConstants.DialogStrings.Connect, GlobalConstants.DialogStrings.Later);
				_formConnect.Show ();
				_formConnect.ShowIcon();
			}
		}
	}

	private void YesHandler(object param) 
	{
		// The parameter is matched by its string form against SocialType names. The Facebook
		// branch closes the prompt at once, while the GC branch leaves it open until
		// GCInitializedHandler closes it or GCFailedHandler turns it into a retry.
		if ( param.ToString() == SocialType.fb.ToString()) {
			 SocialAPI.get.initializeFacebook(Permissions);
			if (_formConnect != null) 
			{
				CloseFormConnect ();
			}
		} else if (param.ToString() == SocialType.gc.ToString()) {
			_connecting = true;
			 SocialAPI.get.initializeGC();
		}
	}


	private void OpenGCHandler()
	{
		_formGameCenter.Hide();
	}

	bool Permissions
	{
		get
		{
			int? value = PlayerPrefsManager.GetIntValue(FB_PERMISSIONS);
			// Example: a stored 1 returns true, while a stored 0 or no key returns false.
			return value.HasValue && value != 0;
		}
	}

	private void PermissionYesHandler (object param) 
	{
		fxLog.Warn (this, "PermissionYesHandler !!!!! param = " + param.ToString());
		_formPermissions.Hide ();

		// Stored before reconnecting, so the Facebook-initialized event that follows finds the key
		// and doesn't show this form again.
		PlayerPrefsManager.SetInt(FB_PERMISSIONS, 1);

		// Reconnects from scratch, requesting publish permissions once the disconnect completes.
		SocialAPI.get.DisconnectFB(() => {
			SocialAPI.get.initializeFacebook(true);
		});
	}

	private void PermissionNoHandler () 
	{
		fxLog.Warn (this, "PermissionNoHandler !!!!!");
		_formPermissions.Hide ();

		// A stored 0 still counts as answered for FbConnectedButPermissionsNotSet, while
		// Permissions reads it as false.
		PlayerPrefsManager.SetInt(FB_PERMISSIONS, 0);
	}

	/// <summary>
	/// Reflects only the generic connect form; the other forms are not checked.
	/// </summary>
	public bool FormIsActive () 
	{
		if (_formConnect != null) 
		{
			return _formConnect.Widget.Active;
		} 

		return false;
	}

	private void NoHandler() 
	{
		if (_type == SocialType.gc_invite)
		{
			SetGPShowed();
		}
		CloseFormConnect ();
	}

	private void CloseFormConnect ()
	{
		if (_formConnect != null) 
		{
			_formConnect.Hide ();
		}
	}
}

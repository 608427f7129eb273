/*
 * Runs the friends screen. FormFriends gets callbacks for closing, visiting, viewing a squad,
 * inviting, social invites and achievements. The friend list is filled from SocialAPI once friend
 * binding finishes, and binding runs again whenever the Facebook or Google friend-list events
 * fire. The Facebook and Google init and failure events only refresh the form's widgets. A yes/no
 * message box holds no-connection text; its Yes button replaces this tool with a SettingsTool, and
 * its No button only hides the box.
 */
using UnityEngine;

public class FriendsTool : ToolBase
{
    public static System.Type[] ToolForms = new System.Type[] { 
        typeof(FormFriends),
        typeof(FormMessageBoxYesNo)
    };

    /// <summary>
    /// This one-shot guard lets only one successful visit start loading and destroy the tool.
    /// </summary>
    private bool _visitClicked = false;
    private bool _closeClicked = false;
    /// <summary>
    /// When true, OnChildRemoved does not show the friends form again.
    /// </summary>
    public bool CloseClicked = false;

    public FriendsTool(MapView view) : base(view)
    {

    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormFriends).Name)
        {
            // The form is registered, wired and shown first, so the binding callback can find it
            // when the friend list arrives.
            OneFormToRuleThemAll();
            AndInTheDarknessBindThem();
        }
        else if (type == typeof(FormMessageBoxYesNo).Name)
        {
            // The box is registered and given its no-connection text but is not shown in this
            // step.
            FormMessageBoxYesNo frm = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
            frm.YesCallback += YesHandler;
            frm.NoCallback += NoHandler;
            Forms.Add(frm);
            SetupFormByNoConnection();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormFriends).Name);
        AddForm(typeof(FormMessageBoxYesNo).Name);
    }

    public override void RemoveAllForms()
    {
        var fform = FindForm<FormFriends>();
        if (fform != null)
        {
            fform.CloseCallback -= Closehandler;
            fform.VisitClickedCallback -= VisitHandler;
            fform.ViewSquadCallback -= OnViewSquad;
            fform.InviteClickedCallback -= InviteHandler;
            fform.AchievmentsCallback -= AchievmentsHandler;
            fform.FBInviteCallback -= FBInviteHandler;
            fform.GPlusInviteCallback -= GPlusInviteHandler;
			// This also hides the form's menu buttons, along with detaching every callback that
			// OneFormToRuleThemAll attached.
			fform.HideMenuButtons();
        }

        var mbYesNo = FindForm<FormMessageBoxYesNo>();
        if (mbYesNo != null)
        {
            mbYesNo.YesCallback -= YesHandler;
            mbYesNo.NoCallback -= NoHandler;
        }
    }


    protected override void Initialize()
    {
        // Handlers are attached only when SocialAPI exists; UnsubscribeToEvents makes the same
        // check before detaching them.
        if (SocialAPI.isInstantinated)
        {
            SocialAPI.fbFailEvent += FacebookFailedHandler;
            SocialAPI.fbInitializedEvent += FacebookInitializedHandler;
            // The Facebook and Google friend events both run the same binding, so either source
            // refreshes the list.
            SocialAPI.fbFriendsGotEvent += AndInTheDarknessBindThem;
            SocialAPI.gcFailEvent += GoogleFailedHandler;
            SocialAPI.gcInitializedEvent += GoogleInitializedHandler;
            SocialAPI.gcFriendsGotEvent += AndInTheDarknessBindThem;
        }
    }

    protected override void UnsubscribeToEvents()
    {
        if (SocialAPI.isInstantinated)
        {
            SocialAPI.fbFailEvent -= FacebookFailedHandler;
            SocialAPI.fbInitializedEvent -= FacebookInitializedHandler;
            SocialAPI.fbFriendsGotEvent -= AndInTheDarknessBindThem;
            SocialAPI.gcFailEvent -= GoogleFailedHandler;
            SocialAPI.gcInitializedEvent -= GoogleInitializedHandler;
            SocialAPI.gcFriendsGotEvent -= AndInTheDarknessBindThem;
        }
    }

    void GoogleInitializedHandler(SocialAPI.User obj)
    {
        fxLog.Debug(this, "[FriendsTool] Google Initialized");
        // Success and failure both end in a widget refresh, so the form shows the current Google
        // state either way.
        UpdateGoogleState();
    }

    void GoogleFailedHandler(string obj)
    {
		fxLog.Warn(this, "[FriendsTool] Google connection failed");
        UpdateGoogleState();
    }

    private void UpdateGoogleState()
    {
        FormFriends form = FindForm<FormFriends>();
        if (form != null)
        {
            form.UpdateWidgets();
        }
    }

    void FacebookInitializedHandler(SocialAPI.User obj)
    {
        fxLog.Debug(this, "[FriendsTool] Facebook initialized");
        UpdateFBState();
    }

    void FacebookFailedHandler(FxError obj)
    {
		fxLog.Warn(this, "[FriendsTool] Facebook connection failed");
        UpdateFBState();
    }

    void UpdateFBState()
    {
        FormFriends form = FindForm<FormFriends>();
        if (form != null)
        {
            form.UpdateWidgets();
        }
    }

    private void OneFormToRuleThemAll()
    {
        FormFriends fForm = GUIBehaviour.get.FindForm<FormFriends>();
        Forms.Add(fForm);
        fForm.CloseCallback += Closehandler;
        fForm.AchievmentsCallback += AchievmentsHandler;
        fForm.VisitClickedCallback += VisitHandler;
        fForm.ViewSquadCallback += OnViewSquad;
        fForm.InviteClickedCallback += InviteHandler;
        fForm.FBInviteCallback += FBInviteHandler;
        fForm.GPlusInviteCallback += GPlusInviteHandler;
        fForm.UpdateWidgets();
        ShowForm(fForm);
    }

    void GPlusInviteHandler()
    {
        // A user who is already linked sends an invite gift, which works only through the Android
        // implementation. A user who is not linked is sent to connect without a dialog.
        if (SocialAPI.get.SocialUser.has_gc())
        {
            if (SocialAPI.get.SocialAPIImpl is SocialAPI_Android)
            {
                (SocialAPI.get.SocialAPIImpl as SocialAPI_Android).sendGPSGift("invite", GlobalConstants.ShareStrings.GPSInviteGiftMessage);
            }
            else
            {
                fxLog.Error(this, "Trying to use google api not on android");
            }
        }
        else
        {
            fxLog.Debug(this, "[FriendsTool] Connect to Google");
            SocialConnectionHelper.get.ConnectToGCWithoutDialog();
        }
    }

    void AndInTheDarknessBindThem()
    {
        // The form may be closed before binding completes, so it is looked up again inside the
        // callback, and the callback stops if the form is gone.
        SocialAPI.get.bindFriends(() =>
        {
            var formFriends = FindForm<FormFriends>();
            if (formFriends == null)
                return;

            formFriends.ScrollItemData = SocialAPI.get.GetFriends();
            formFriends.UpdateScroll();
        });
    }

    void VisitHandler(SocialAPI.Friend friend)
    {
        if (_visitClicked)
            return;

        var form = FindForm<FormFriends>();
        if (form == null) return;
        VisitAction action = new VisitAction(friend.uid, false);
        // The guard flag is set only when the action ran. A failed visit therefore leaves the
        // button usable again.
        if (ExecuteAction(action, false))
        {
            _visitClicked = true;
            App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);
            Destroy();
        }
    }

    void OnViewSquad(int squadId)
    {
        // For the player's own squad, when a squad object exists and at least a level-one squad
        // builder is built, the active tool's child is replaced with a SquadTool, and this path
        // returns early.
        if (squadId == ClassSingleton<LibModel>.get.squadId)
        {
            MapObject squad = View.FindSquad();
            if (squad != null &&
                SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
            {
                var parent = View.ActiveTool;
                parent.RemoveChildTool();
                var t = new SquadTool(parent.GetToolView(), squad);
                t.SetupTool();
                parent.AddChildTool(t);
                return;
            }
        }

        // In every other case, this tool's forms and child are cleared. A SquadInfoTool is then
        // opened in view mode on the members tab, but only under a MainBuilderTool whose login
        // check passes.
        CloseForms();
        RemoveChildTool();

        if (View.ActiveTool != null && View.ActiveTool is MainBuilderTool)
        {
            if (((View.ActiveTool as MainBuilderTool).OpenLoginCheck()))
            {
                var t = new SquadInfoTool(View, null, squadId, FormSquadInfo.Mode.View, FormSquadInfo.ContentType.Members);
                t.SetupTool();
                AddChildTool(t);
            }
        }
    }

    protected override void OnChildRemoved()
    { 
		// The friends form is shown again after a child tool closes, unless the view is being torn
		// down or CloseClicked is set.
		if((View as BuilderMapView).Destroying || CloseClicked)
		{
			return;
		}
        FormFriends form = FindForm<FormFriends>();
        if (form != null)
        {
            ShowForm(form);
        }
    }

    void InviteHandler(SocialAPI.Friend friend)
    {
        // An invite is sent only when the helper allows this friend's uid and the player has a
        // squad. Otherwise, including when there is no squad, the invitation-sent message is
        // shown.
        if (InviteToSquadHelper.CanSendInvitation(friend.uid) && View.Squad != null)
        {
            SquadInviteFriend squadInviteFriendAction = new SquadInviteFriend(View.Squad.Code, View.Squad.State, View.Squad.ObjectId, friend.uid);
            ExecuteAction(squadInviteFriendAction);
        }
        else
        {
            ShowMessage(GlobalConstants.FormFriendsStrings.InvitationHasBeenSent, MessageDetailsType.Normal);
        }
    }

    void FBInviteHandler()
    {
        // Unlinked users are sent to connect to Facebook instead of opening the invite dialog.
        if (SocialAPI.get.SocialUser.has_fb())
        {
            SocialAPI.get.fbInviteDialog();
        }
        else
        {
            SocialConnectionHelper.get.ConnectToFacebookWithoutDialog();
        }
    }

    void AchievmentsHandler()
    { 
        // The achievements screen opens only with a Google connection. The connection dialog call
        // runs either way and decides for itself whether to appear.
        if (SocialConnectionHelper.get.CheckConnection(SocialType.gc))
        {
            SocialAPI.get.showAchievementGUI();
        }
        SocialConnectionHelper.get.ShowConnectionDialogIfNeeded();
    }

    void ShowMesageBoxYesNo()
    {
        FormMessageBoxYesNo form = FindForm<FormMessageBoxYesNo>();
        if (form != null)
        {
            ShowForm(form);
        }
    }

    private void SetupFormByNoConnection()
    {
        FormMessageBoxYesNo form = FindForm<FormMessageBoxYesNo>();
        if (form == null)
            return;

        // On Android the text is gpFailed; every other platform gets gcFailed.
        if (Application.platform == RuntimePlatform.Android)
        {
            form.SetMessage(GlobalConstants.DialogStrings.NoConnection, GlobalConstants.FormFriendsStrings.gpFailed, string.Empty, false, ResourceType.none);
        }
        else
        {
            form.SetMessage(GlobalConstants.DialogStrings.NoConnection, GlobalConstants.FormFriendsStrings.gcFailed, string.Empty, false, ResourceType.none);
        }
    }

    void Closehandler()
    {
        if (_closeClicked)
            return;

        // Repeated close clicks destroy the tool only once.
        _closeClicked = true;
        Destroy();
    }

    void NoHandler()
    {
        // The message box buttons are ignored while a child tool is open.
        if (ChildTool != null)
            return;

        HideMessageBox();
    }

    void YesHandler(object sender)
    {
        if (ChildTool != null)
            return;

        // This tool is destroyed first, and the SettingsTool is then attached to whichever tool is
        // active after that.
        Destroy();
        var t = View.ActiveTool;
        if (t != null)
        {
            var st = new SettingsTool(t.GetToolView());
            st.SetupTool();
            t.AddChildTool(st);
        }
    }

    void HideMessageBox()
    {
        FormMessageBoxYesNo form = FindForm<FormMessageBoxYesNo>();
        if (form != null)
        {
            CloseForm(form);
        }
    }
}

/*
 * Shows one squad's details in FormSquadInfo and handles joining it, visiting a member and saving
 * its settings. When no SquadInfo is passed in, SquadInfo sends a fetch action and a coroutine job
 * waits for LibModel.me.Squads before filling the form; a missing id or command center destroys
 * the tool instead. Join and save both ask in a FormMessageBoxYesNo, whose action string
 * YesHandler reads to pick ProcessJoinSquad or ProcessSavingSettings. Progress and error text goes
 * into the active tool's FormMessageBox, and a second job waits for OurSquadBasicInfo after
 * joining or saving, then closes that box and destroys this tool.
 */
using System.Collections;
using System;
using PureGUI;

public class SquadInfoTool : ToolBase
{
    /// <summary>
    /// -1 means no squad, and SquadInfo destroys the tool in that case.
    /// </summary>
    private int _squadId = -1;
    /// <summary>
    /// Null until loaded, and several steps check it to tell loading apart from loaded.
    /// </summary>
    private SyncData.SquadInfo _squadInfo;
    private FormSquadInfo.Mode _mode;
    private FormSquadInfo.ContentType _contentType;
    private bool _joined = true;
    /// <summary>
    /// Makes VisitHandler act only on the first successful visit.
    /// </summary>
    private bool _visitClicked;
    /// <summary>
    /// Coroutine jobs; KillAllJobs stops both before a new one starts and in Destroy.
    /// </summary>
    private Job _waitingForSquadInfoJob;
    private Job _ourSquadInfoLoadingJob;

    public SquadInfoTool(MapView view, SyncData.SquadInfo squadInfo, int squadId, FormSquadInfo.Mode mode, FormSquadInfo.ContentType contentType)
        : base(view, true)
    {
        _squadInfo = squadInfo;
        _mode = mode;
        _contentType = contentType;
        _squadId = squadId;
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormMessageBoxYesNo).Name)
        {
            FormMessageBoxYesNo form = GUIBehaviour.me.FindForm<FormMessageBoxYesNo>();
            form.YesCallback += YesHandler;
            form.NoCallback += NoHandler;
            Forms.Add(form);
        }

        if (type == typeof(FormSquadInfo).Name)
        {
            FormSquadInfo form = GUIBehaviour.me.FindForm<FormSquadInfo>();
            form.OnCloseCallback += CloseSquadHandler;
            form.OnBackCallback += SquadInfoBackHandler;
            form.OnJoinSquadCallback += JoinSquadHandler;
            form.OnVisitCallback += VisitHandler;
            form.OnSaveSquadEditChangesCallback += SaveSquadSettingsHandler;
            Forms.Add(form);
            ShowForm(form);
            // Loading starts only once FormSquadInfo has been added and shown, so UpdateSquadInfo
            // always finds the form on its first run.
            SquadInfo();
        }
    }

    public override void AddAllForms()
    {
        // The yes/no box is added before FormSquadInfo, whose AddForm starts loading at once.
        AddForm(typeof(FormMessageBoxYesNo).Name);
        AddForm(typeof(FormSquadInfo).Name);
    }

    public override void RemoveAllForms()
    {
        FormMessageBoxYesNo messageFormYesNo = FindForm<FormMessageBoxYesNo>();
        if (messageFormYesNo != null)
        {
            messageFormYesNo.YesCallback -= YesHandler;
            messageFormYesNo.NoCallback -= NoHandler;
        }
        FormSquadInfo form = FindForm<FormSquadInfo>();
        if (form != null)
        {
            form.OnCloseCallback -= CloseSquadHandler;
            form.OnBackCallback -= SquadInfoBackHandler;
            form.OnJoinSquadCallback -= JoinSquadHandler;
            form.OnVisitCallback -= VisitHandler;
            form.OnSaveSquadEditChangesCallback -= SaveSquadSettingsHandler;
        }
    }

    private void VisitHandler(string playerUid)
    {
        var action = new VisitAction(playerUid, false);

        // ExecuteAction runs on every click, but only the first successful one blurs the screen
        // and removes the active tool's child.
        if (ExecuteAction(action, false))
        {
            if (_visitClicked)
                return;
            _visitClicked = true;
            App.me.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, true, false);
            View.ActiveTool.RemoveChildTool(false);
        }
    }

    private void SaveSquadSettingsHandler(SyncData.SquadInfo squad)
    {
        FormMessageBoxYesNo form = FindForm<FormMessageBoxYesNo>();
        if (form != null)
        {
            // The message carries the Save action string, which YesHandler compares in order to
            // run ProcessSavingSettings.
            form.SetButtons(GlobalConstants.FormSquadControlConstants.SaveChangesButtonText, GlobalConstants.DialogStrings.No);
            form.SetMessage(GlobalConstants.DialogStrings.AreYouSure, GlobalConstants.FormSquadControlConstants.SaveSquadSettings,
                GlobalConstants.SquadUserActions.Save);
            ShowForm(form);
        }
    }

    private void SquadInfoBackHandler()
    {
        Destroy(false);
    }

    private void UpdateSquadInfo()
    {
        var formSquadInfo = FindForm<FormSquadInfo>();
        if (formSquadInfo != null)
        {
            formSquadInfo.DisableScroll();
            if (_squadInfo != null)
            {
                // Members are sorted in place by SquadTool before the form shows them.
                SquadTool.SortSquadMembers(_squadInfo.members);
                formSquadInfo.CurrentMode = _mode;
                formSquadInfo.CurrentContentType = _contentType;
                // Type 0 gets the plain join text and every other type the join-request text;
                // ProcessJoinSquad likewise treats 1 as a request and 2 as closed.
                formSquadInfo.JoinButtonTextSprite.Text = _squadInfo.type == 0 ? GlobalConstants.FormSquadControlConstants.SquadInfoJoinButton : GlobalConstants.FormSquadControlConstants.SquadJoinRequestButton;
                // Disable join button if squad is closed, player is already in a squad or squad is full.
                formSquadInfo.SetJoinButtonEnabled(_squadInfo.type != 2 && LibModel.me.squadId == 0 && _squadInfo.members_count < ConfigConstants.squad_max_members);
            }
            else
            {
                // While loading, only the title shows the loading text, and UpdateSquadInfoData
                // still runs with null.
                formSquadInfo.FormTitleSprite.Text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
            }

            formSquadInfo.UpdateSquadInfoData(_squadInfo);
        }
    }

    private void KillWaitingForSquadInfoJob()
    {
        if (_waitingForSquadInfoJob != null)
            _waitingForSquadInfoJob.kill();
    }

    private void SquadInfo()
    {
        // A squad id of -1 or a missing command center ends the tool before any request is sent.
        if (_squadId == -1)
        {
            Destroy(false);
            return;
        }

        if (View.CommandCenter == null)
        {
            Destroy(false);
            return;
        }

        // The form is filled once now, showing either the given info or the loading title.
        UpdateSquadInfo();

        if (_squadInfo == null)
        {
            var action = new SquadsGetInfoAction(40101, -1, View.CommandCenter.ObjectId, _squadId);

            if (ExecuteAction(action, true))
            {
                // ResetSquadsInfo runs before the wait job starts, and that job polls until
                // LibModel.me.Squads is non-null.
                LibModel.me.ResetSquadsInfo();
                KillAllJobs();
                _waitingForSquadInfoJob = new Job(SquadInfoWaitingRoutine());
            }
            else
            {
                // If the action cannot be executed the tool destroys itself.
                Destroy(false);
                return;
            }
        }
    }

    private IEnumerator SquadInfoWaitingRoutine()
    {
        // Polls once per frame until squad data exists and the camera snapshot has stopped
        // animating.
        while (LibModel.me.Squads == null || PureCamera_Snapshot.IsAnimating)
            yield return null;

        // Squads is keyed by the id as a string, and a response without this squad destroys the
        // tool.
        if (!LibModel.me.Squads.ContainsKey(_squadId.ToString()))
        {
            Destroy(false);
        }

        else
        {
            _squadInfo = LibModel.me.Squads[_squadId.ToString()];
            UpdateSquadInfo();
        }
    }

    protected override void Initialize()
    {
        // Removed in UnsubscribeToEvents, which first checks that SyncQueue still exists.
        SyncQueue.me.NotifyOnlyErrorsCallback += NotifyOnlyErrorsHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        if (SyncQueue.isInstantinated)
        {
            SyncQueue.me.NotifyOnlyErrorsCallback -= NotifyOnlyErrorsHandler;
        }
    }

    private void NotifyOnlyErrorsHandler()
    {
        // On a sync error all pending jobs stop; if nothing was loaded yet the loading label turns
        // into an error, and the active tool's message box closes.
        ClearAllMessages();
        KillAllJobs();

        if (_squadInfo == null)
        {
            var formSquadInfo = FindForm<FormSquadInfo>();
            if (formSquadInfo != null)
            {
                formSquadInfo.LoadingSprite.Text = GlobalConstants.DialogStrings.Error;
                formSquadInfo.LoadingSprite.Active = true;
            }
        }

        CloseMessageBox();
    }

    private void CloseMessageBox()
    {
        // Only MainBuilderTool and AsteroidsCampaignTool are handled; for any other active tool
        // nothing is closed.
        var mainBuilderTool = View.ActiveTool as MainBuilderTool;
        if (mainBuilderTool != null)
        {
            mainBuilderTool.CloseMessageBoxHandler(null);
        }
        else
        {
            var asteroidsCampaignTool = View.ActiveTool as AsteroidsCampaignTool;
            if (asteroidsCampaignTool != null)
            {
                asteroidsCampaignTool.CloseMessageBoxHandler(null);
            }
        }
    }

    private void SquadInfoToolSetupMessageBox(string title, string message, string button)
    {
        // Writes into the active tool's FormMessageBox, not a form of this tool, with its buttons
        // hidden; SquadInfoToolShowMessageBoxWithButtons shows them again where a dismiss is
        // needed.
        if (View.ActiveTool == null) return;
        FormMessageBox form = View.ActiveTool.FindForm<FormMessageBox>();
        if (form != null)
        {
            form.SetupForm(title, message, button);
            form.HideButtons();
        }
    }

    private void JoinSquadHandler(SyncData.SquadInfo squad)
    {
        FormMessageBoxYesNo formMessageBoxYesNo = FindForm<FormMessageBoxYesNo>();
        // Confirmation is asked only once the squad data is loaded, and the name shown comes from
        // _squadInfo.
        if (formMessageBoxYesNo != null && _squadInfo != null)
        {
            formMessageBoxYesNo.SetMessage(GlobalConstants.DialogStrings.AreYouSure, 
                string.Format(GlobalConstants.DialogStrings.JoinSquadQuestionFormat, _squadInfo.name), GlobalConstants.SquadUserActions.Join);
            ShowForm(formMessageBoxYesNo);
        }
    }

    private void ProcessJoinSquad()
    {
        MapObject squad = View.FindSquad();

        // Joining needs our own squad building and at least squad level one built, and each
        // missing step shows its own message.
        if (squad == null)
        {
            ShowBuildSquad();
            return;
        }

        if (!SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
        {
            ShowBuildSquadWithOk();
            return;
        }

        // Type 2 is refused with a message, type 1 sends a join request and marks it sent, and any
        // other type joins directly through the active tool with checks and prompts.
        if (_squadInfo.type == 2)
        {
            SquadInfoToolSetupMessageBox(GlobalConstants.DialogStrings.JoiningSquad, GlobalConstants.DialogStrings.SquadIsClosedForJoining,
                GlobalConstants.DialogStrings.Ok);
            SquadInfoToolShowMessageBoxWithButtons();
        }
        else if (_squadInfo.type == 1)
        {
            var action = new SquadsSendRequestAction(squad.Code, squad.State, squad.ObjectId, _squadInfo.id);
            ExecuteAction(action, true);
            SetRequestSent();
        }
        else
        {
            var action = new SquadsJoinOpenAction(squad.Code, squad.State, squad.ObjectId, _squadInfo.id);

            // The progress text is written before the action, but the box is shown only in
            // AfterJoinedCallback.
            SquadInfoToolSetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.DialogStrings.JoiningSquad,
                GlobalConstants.DialogStrings.Ok);
            
            if (View.ActiveTool != null)
            {
                View.ActiveTool.ExecuteActionWithChecksAndPrompts(action, AfterJoinedCallback, null);
            }
        }
    }
    
    private void ShowBuildSquadWithOk()
    {
        if (View.ActiveTool != null)
        {
            View.ActiveTool.WaitForSquadBaseMessage();
        }
    }

    private void AfterJoinedCallback(object obj)
    {
        if (View.ActiveTool != null)
        {
            // Shows the progress box prepared in ProcessJoinSquad, then waits for our squad info.
            ShowForm(View.ActiveTool.FindForm<FormMessageBox>());
        }

        KillAllJobs();
        _ourSquadInfoLoadingJob = new Job(WaitingForOurSquadInfo());
    }

    private void SetRequestSent()
    {
        FormSquadInfo form = FindForm<FormSquadInfo>();
        if (form != null)
        {
            // Only the join button is disabled, and the tool stays open after a request.
            form.SetJoinButtonEnabled(false);
            ShowMessage(GlobalConstants.FormSearchJoinCreateSquadConstants.RequestSent, MessageDetailsType.Normal);
        }
    }

    private IEnumerator WaitingForOurSquadInfo()
    {
        // Ends only when the info appears or the job is killed.
        while (LibModel.me.OurSquadBasicInfo == null)
            yield return null;

        if (_joined)
            _joined = false;

        // Closes the active tool's message box first, then this tool.
        CloseMessageBox();
        Destroy(false);
    }

    private void KillOurSquadInfoLoadingJob()
    {
        if (_ourSquadInfoLoadingJob != null)
            _ourSquadInfoLoadingJob.kill();
    }

    private void KillAllJobs()
    {
        KillWaitingForSquadInfoJob();
        KillOurSquadInfoLoadingJob();
    }

    private void YesHandler(object obj)
    {
        // Each action string has its own check, so an unknown string runs neither branch, and
        // NoHandler closes the yes/no box afterwards in every case.
        if (obj.ToString() == GlobalConstants.SquadUserActions.Join)
        {
            ProcessJoinSquad();
        }

        if (obj.ToString() == GlobalConstants.SquadUserActions.Save)
        {
            ProcessSavingSettings();
        }

        NoHandler();
    }

    private string ValidateSquadParams(string name, string description)
    {
        // Only the name is checked, and an empty return means valid; for example, with limits 3
        // and 16 the name "  ab " trims to "ab", which has 2 chars and fails.
        name = name.Trim();

        if (string.IsNullOrEmpty(name) || name.Length < ConfigConstants.squad_name_min_chars ||
            name.Length > ConfigConstants.squad_name_max_chars)
        {
            SquadInfoToolSetupMessageBox(GlobalConstants.FormSquadControlConstants.SquadSavingError,
                GlobalConstants.FormSquadControlConstants.SquadNameValidationError, GlobalConstants.DialogStrings.Ok);
            // The error box gets its buttons so the player can dismiss it.
            SquadInfoToolShowMessageBoxWithButtons();
            return GlobalConstants.FormSquadControlConstants.SquadNameValidationError;
        }

        return string.Empty;
    }

    private void SquadInfoToolShowMessageBoxWithButtons()
    {
        if (View.ActiveTool == null) return;
        FormMessageBox form = View.ActiveTool.FindForm<FormMessageBox>();
        if (form != null)
        {
            form.ShowButtons();
            ShowForm(form);
        }
    }

    private void ProcessSavingSettings()
    {
        MapObject squad = View.FindSquad();

        if (squad == null)
        {
            ShowBuildSquad();
            return;
        }

        if (!SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
        {
            ShowBuildSquadWithOk();
            return;
        }

        // The edited values are read from FormSquadInfo, and without that form nothing is saved.
        var savingParams = FindForm<FormSquadInfo>();

        if (savingParams == null)
        {
            return;
        }

        var errorMessage = ValidateSquadParams(savingParams.GetSquadName(), savingParams.GetSquadDescription());

        if (string.IsNullOrEmpty(errorMessage))
        {
            // The action is built from the form's description, minimum fame, type and badge.
            var action = new SquadChangeSettingsAction(squad.Code, squad.State, squad.ObjectId, 
                savingParams.GetSquadDescription(), savingParams.SquadMinFame, savingParams.SquadType, savingParams.BadgeEdit.Badge);
            ExecuteAction(action, true);

            SquadInfoToolSetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.FormSquadControlConstants.SquadSaving,
                GlobalConstants.DialogStrings.Ok);
            
            if (View.ActiveTool != null)
            {
                ShowForm(View.ActiveTool.FindForm<FormMessageBox>());
            }

            // Our detailed squad info is reset, then the wait job starts; it closes the message
            // box and destroys the tool once OurSquadBasicInfo is available.
            LibModel.me.ResetOurSquadDetailedInfo();

            KillAllJobs();
            _ourSquadInfoLoadingJob = new Job(WaitingForOurSquadInfo());
        }
    }

    private void ShowBuildSquad()
    {
        if (View.ActiveTool != null)
        {
            View.ActiveTool.BuildSquadBaseMessage();
        }
    }

    private void NoHandler()
    {
        CloseForm(FindForm<FormMessageBoxYesNo>());
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying) return;
        // Jobs are killed before the base teardown so neither coroutine runs on against a
        // destroyed tool.
        KillAllJobs();
        base.Destroy(stopAllJobs);
    }

    private void CloseSquadHandler()
    {
        // CloseClicked is set on whichever of these parent types is present, and then the active
        // tool's child is removed.
        if (ParentTool is TopTool)
        {
            (ParentTool as TopTool).CloseClicked = true;
        }
        if (ParentTool is FriendsTool)
        {
            (ParentTool as FriendsTool).CloseClicked = true;
        }
        if (ParentTool is ScanAndHistoryTool)
        {
            (ParentTool as ScanAndHistoryTool).CloseClicked = true;
        }
        if (ParentTool is SquadTool)
        {
            (ParentTool as SquadTool).CloseClicked = true;
        }
        if (ParentTool is InboxTool)
        {
            (ParentTool as InboxTool).CloseClicked = true;
        }
        View.ActiveTool.RemoveChildTool(false);
    }
}

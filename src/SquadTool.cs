/*
 * Runs the squad screens. It binds handlers to five shared forms and uses LibModel's squad info to
 * decide between two views: the squad control form (chat, members, reinforcement request) or the
 * search/join/create form. It also reacts to SmartFox chat, room and donation events. Server work
 * is started through action objects, and Job coroutines poll LibModel loading states every frame
 * until they reach LOADED, then fill the forms. One yes/no dialog serves every confirmation: the
 * action string given to SetMessage comes back to YesHandler, and the clicked user's uid and
 * target role wait in fields until then. SetupTool must run before InitSquadData does anything.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PureGUI;

public class SquadTool : ToolBase
{
    /// <summary>
    /// The five form types this tool works with. They are the same types AddAllForms registers, in
    /// the same order.
    /// </summary>
    public static System.Type[] ToolForms = new System.Type[] 
                                    { 
                                        typeof(FormSquadControl),
                                        typeof(FormSearchJoinCreateSquad),
                                        typeof(FormMessageBoxYesNo),
                                        typeof(FormMessageBox),
                                        typeof(FormDonateUnits)
                                    };
    
    /// <summary>
    /// Map object whose Code, State and ObjectId are passed to every squad action built here. When
    /// it is null, InitSquadData and SearchSquadsHandler return without doing anything.
    /// </summary>
    private MapObject _squad;
    /// <summary>
    /// Set only by SetupTool. Until then InitSquadData returns early, so forms added before setup
    /// show no squad data.
    /// </summary>
    private bool _initialized = false;
    /// <summary>
    /// When true, OnChildRemoved no longer reloads squad data. The shown code only reads it; it is
    /// public so it can be set from outside.
    /// </summary>
    public bool CloseClicked = false;
    /// <summary>
    /// Latches after the first successful visit so a repeated click cannot blur the screen and
    /// destroy the tool a second time.
    /// </summary>
    private bool _visitClicked = false;

    //jobs
    private Job _squadFindToJoinJob;
    /// <summary>
    /// Polls LibModel until OurSquadBasicInfo appears after a create request, then reloads the
    /// squad view.
    /// </summary>
    private Job _waitingForSquadCreationJob;
    /// <summary>
    /// Waits for the text search started by SearchSquadsHandler to reach LOADED.
    /// </summary>
    private Job _squadSearchJob;
    /// <summary>
    /// Chat messages as displayed, newest first. GetChatHistory rebuilds it, NewMessageHandler
    /// prepends to it, and RemoveMessageAfterFadeout removes entries whose fade-out has finished.
    /// </summary>
    private List<SyncData.ChatMessage> _messagesQueue = new List<SyncData.ChatMessage>();

    //Request reinforcements section
    private int _requestCost;
    /// <summary>
    /// _requestCost and this value cache the reinforcement request price in spice. A cost of 0
    /// means "not fetched yet", so UpdateRequestsButton queries it again until a cost arrives or
    /// ResetRequestCost zeroes it.
    /// </summary>
    private CostValueType _requestCostValue;

    // distribution of our squad
    private Job _ourSquadInfoLoadingJob;

    //other squad action data
    private SquadMemberRole _changeRoleTo = SquadMemberRole.recruit;
    /// <summary>
    /// Uid from the last accept, reject, promote, demote or kick click. It is held until the dialog
    /// is confirmed; while it is empty, the Process methods skip the server call and simply reload
    /// the view.
    /// </summary>
    private string _clickedUserUID = string.Empty;
    /// <summary>
    /// Set by ReconnectMessage so that closing the message box tries to rejoin the squad chat room
    /// once.
    /// </summary>
    private bool _reconnect = false;

    /// <summary>
    /// Only stores the squad object. No forms or data are touched until SetupTool and AddForm run.
    /// </summary>
    public SquadTool(MapView view, MapObject squad)
        : base(view, true)
    {
        _squad = squad;
    }

#region Base methods

    /// <summary>
    /// Base setup runs first, then the flag is raised, then data loads. Calling InitSquadData
    /// before the flag is set would return immediately and leave the forms empty.
    /// </summary>
    public override void SetupTool()
    {
        base.SetupTool();
        _initialized = true;
        InitSquadData();
    }
    
    /// <summary>
    /// Reloads squad data when a child tool, such as a SquadInfoTool opened from this one, is
    /// removed. The reload is skipped outside play mode, when there is no parent tool, while the
    /// view is being destroyed, or after a close click.
    /// </summary>
    protected override void OnChildRemoved()
    {
        //if it is first init in case of attack we may have no parent tool, skip the following
        if (Application.isPlaying
            && ParentTool != null
            && !((BuilderMapView)View).Destroying
            && !CloseClicked)
        {
            // if child tool removed (what was happened only in squad info case), refresh squad info
            InitSquadData();
        }
    }

    /// <summary>
    /// Matches the type by class name. Each branch fetches the form instance from GUIBehaviour,
    /// subscribes this tool's handlers and adds the form to Forms. Every subscription here has a
    /// matching unsubscription in RemoveAllForms; a handler added here without a removal there
    /// stays attached to the form after this tool is gone.
    /// </summary>
    public override void AddForm(string type)
    {
        if (type == typeof(FormSquadControl).Name)
        {
            FormSquadControl squadControl = GUIBehaviour.Instance.FindForm<FormSquadControl>();
            squadControl.OnCloseCallback += CloseSquadHandler;
            squadControl.OnSendMessageCallback += SendMessageHanlder;
            squadControl.OnLeaveSquadCallback += SquadLeaveHandler;
            squadControl.OnSquadRequestCallback += SquadRequestHandler;
            squadControl.OnSquadInfoCallback += OurSquadInfo;
            squadControl.OnAcceptAllClicked += AcceptAllHandler;
            squadControl.OnRejectAllClicked += RejectAllHandler;
            squadControl.OnPromoteToSergeantCallback += PromoteToSergeantHandler;
            squadControl.OnPromoteToCommanderCallback += PromoteToCommanderHandler;
            squadControl.OnAcceptMenuCallback += AcceptInviteHandler;
            squadControl.OnRejectMenuCallback += RejectHandler;
            squadControl.OnDemoteToRecruitCallback += DemoteToRecruitHandler;
            squadControl.OnVisitCallback += VisitHandler;
            squadControl.OnKickCallback += KickHandler;
            squadControl.OnDonateChatMessageClicked += DonateHandler;
            squadControl.ReplayClicked += SharedReplayHandler;
            squadControl.FadeoutCompleted += RemoveMessageAfterFadeout;

            // Scroll positions are reset so a reopened form starts at the top instead of where it
            // was last left.
            squadControl.ResetScrollsPositions();
            Forms.Add(squadControl);

            // Runs last in the branch, once the form is subscribed and registered, so the data
            // load can fill this form.
            InitSquadData();
        }

        if (type == typeof(FormSearchJoinCreateSquad).Name)
        {
            FormSearchJoinCreateSquad searchJoinCreate = GUIBehaviour.Instance.FindForm<FormSearchJoinCreateSquad>();
            searchJoinCreate.OnCloseCallback += CloseSquadHandler;
            
            searchJoinCreate.CreateSquadClicked += CreateSquadHandler;
            searchJoinCreate.ViewSquadClickedCallback += SquadInfoHandler;
            searchJoinCreate.SearchSheetSearchSquadButtonClickedCallback += SearchSquadsHandler;
            
            Forms.Add(searchJoinCreate);
            // Sets the sheet to JoinSquad before InitSquadData, because InitJoinSquadSearch only
            // keeps showing earlier text-search results while that sheet is current and already
            // holds results.
            searchJoinCreate.CurrentSheet = FormSearchJoinCreateSquad.SheetType.JoinSquad;
            searchJoinCreate.ResetScrollsPositions();

            // When AddAllForms runs, this is the second InitSquadData call. The first one ran
            // before this form was registered, so the create/join path gets another chance to find
            // the form.
            InitSquadData();
        }

        // Shared confirmation dialog. Its Yes result is dispatched on the action string passed to
        // SetMessage.
        if (type == typeof(FormMessageBoxYesNo).Name)
        {
            FormMessageBoxYesNo messageDialog = GUIBehaviour.Instance.FindForm<FormMessageBoxYesNo>();

            messageDialog.YesCallback += YesHandler;
            messageDialog.NoCallback += NoHandler;

            Forms.Add(messageDialog);
        }

        if (type == typeof(FormMessageBox).Name)
        {
             // One message box serves both the connecting/loading notice and error messages. OK
             // and close both route to CloseMessageBoxHandler.
             FormMessageBox connectingDialog = GUIBehaviour.Instance.FindForm<FormMessageBox>();
            
            connectingDialog.OnClose += CloseMessageBoxHandler;
            connectingDialog.OnOk += CloseMessageBoxHandler;

            Forms.Add(connectingDialog);
        }

        if (type == typeof(FormDonateUnits).Name)
        {
            FormDonateUnits form = GUIBehaviour.Instance.FindForm<FormDonateUnits>();
            form.OnCloseClickedCallback += DonateFormCloseHandler;
            form.OnDonateUnitClickedCallback += DonateUnitHandler;

            Forms.Add(form);
        }
    }

    /// <summary>
    /// Registers the squad control form first and the search/join/create form second; each of these
    /// triggers InitSquadData, so data loads once per registration.
    /// </summary>
    public override void AddAllForms()
    {
        AddForm(typeof(FormSquadControl).Name);
        AddForm(typeof(FormSearchJoinCreateSquad).Name);
        AddForm(typeof(FormMessageBoxYesNo).Name);
        AddForm(typeof(FormMessageBox).Name);
        AddForm(typeof(FormDonateUnits).Name);
    }
       
    /// <summary>
    /// Mirrors the subscriptions made in AddForm. Each form is null-checked because any of them may
    /// never have been added.
    /// </summary>
    public override void RemoveAllForms()
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            squadControl.OnCloseCallback -= CloseSquadHandler;
            squadControl.OnSendMessageCallback -= SendMessageHanlder;
            squadControl.OnLeaveSquadCallback -= SquadLeaveHandler;
            squadControl.OnSquadRequestCallback -= SquadRequestHandler;
            squadControl.OnSquadInfoCallback -= OurSquadInfo;
            squadControl.OnPromoteToSergeantCallback -= PromoteToSergeantHandler;
            squadControl.OnPromoteToCommanderCallback -= PromoteToCommanderHandler;
            squadControl.OnAcceptMenuCallback -= AcceptInviteHandler;
            squadControl.OnRejectMenuCallback -= RejectHandler;
            squadControl.OnAcceptAllClicked -= AcceptAllHandler;
            squadControl.OnRejectAllClicked -= RejectAllHandler;
            squadControl.OnDemoteToRecruitCallback -= DemoteToRecruitHandler;
            squadControl.OnVisitCallback -= VisitHandler;
            squadControl.OnKickCallback -= KickHandler;
            squadControl.OnDonateChatMessageClicked -= DonateHandler;
            squadControl.ReplayClicked -= SharedReplayHandler;
            squadControl.FadeoutCompleted -= RemoveMessageAfterFadeout;
        }

        FormSearchJoinCreateSquad searchJoinCreate = FindForm<FormSearchJoinCreateSquad>();
        if(searchJoinCreate != null)
        {
            searchJoinCreate.OnCloseCallback -= CloseSquadHandler;            
            searchJoinCreate.CreateSquadClicked -= CreateSquadHandler;
            searchJoinCreate.ViewSquadClickedCallback -= SquadInfoHandler;
            searchJoinCreate.SearchSheetSearchSquadButtonClickedCallback -= SearchSquadsHandler;

        }

        FormMessageBoxYesNo messageDialog = FindForm<FormMessageBoxYesNo>();
        if (messageDialog != null)
        {
            messageDialog.YesCallback -= YesHandler;
            messageDialog.NoCallback -= NoHandler;
        }

        FormMessageBox connectingDialog = FindForm<FormMessageBox>();
        if (connectingDialog != null)
        {
            connectingDialog.OnOk -= CloseMessageBoxHandler;
            connectingDialog.OnClose -= CloseMessageBoxHandler;
        }

        FormDonateUnits donateForm = FindForm<FormDonateUnits>();
        if (donateForm != null)
        {
            donateForm.OnCloseClickedCallback -= DonateFormCloseHandler;
            donateForm.OnDonateUnitClickedCallback -= DonateUnitHandler;
        }
    }
#endregion
    /// <summary>
    /// Handles one unit donated to a chat request. The donation is ignored when the message is
    /// missing, no longer accepts donations, or the smallest remaining limit is below the unit's
    /// housing space; for example, 4 space left and a unit needing 5 does nothing. Otherwise the
    /// donation is queued, the active builder tool is asked to send it, and the form is refreshed.
    /// </summary>
    private void DonateUnitHandler(DonateUnitsItemWidget widget, UnitDetails unit, SyncData.ChatMessage message)
    {
        // Read before the donation is queued so the form receives the limit as it was before this
        // unit, alongside the new values.
        int oldLimitLeft = message != null ? message.MinLimitLeftWithAllRequests() : 0;
        if (message == null || !message.CanDonate()
            || message.MinLimitLeftWithAllRequests() < unit.HousingSpace)
        {
            return;
        }


        // Queued under the requester's uid. DonateRequestHandler later confirms it by action_id
        // when the server echoes the request.
        DonateData.EnqueueAction(message.sender_uid, unit.Code);
        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
        if (tool != null)
        {
            tool.RunSendUnitsJob();
        }
        
        FormDonateUnits form = FindForm<FormDonateUnits>();
        if (form != null)
        {
            bool canDonate = message.CanDonate();
            // The second argument is the amount this user has already given. With a per-user limit
            // of 8 and 3 left, it is 8 − 3 = 5.
            form.Refresh(ConfigConstants.one_user_donate_limit,
                ConfigConstants.one_user_donate_limit - message.CurrentUserDonateLimitLeft(),
                oldLimitLeft,
                canDonate,
                message);

            // Checked again after the refresh so the form closes as soon as this donation uses up
            // what the request accepts.
            if (!message.CanDonate())
            {
                DonateFormCloseHandler();
            }
        }
    }

    /// <summary>
    /// Opens the donate form for someone else's request; the player's own requests are ignored.
    /// Every unit in the catalogue is marked unavailable first, and only units whose Classes
    /// include "units" are passed on, so the form decides availability from the limits it receives.
    /// </summary>
    private void DonateHandler(SyncData.ChatMessage message)
    {
        if (message == null || message.IsItOurs())
        {
            return;
        }

        FormDonateUnits form = FindForm<FormDonateUnits>();
        if (form != null)
        {
            Dictionary<string, UnitDetails> allUnitsDictionary = AllUnits.GetAllUnits();
            List<UnitDetails> allUnits = new List<UnitDetails>();
            foreach (var unitPair in allUnitsDictionary)
            {
                unitPair.Value.Available = false;
                if (Array.IndexOf(unitPair.Value.Classes, "units") != -1)
                {
                    allUnits.Add(unitPair.Value);
                }
            }

            form.UpdateUnitsInfo(allUnits.ToArray(), 
                ConfigConstants.one_user_donate_limit,
                ConfigConstants.one_user_donate_limit - message.CurrentUserDonateLimitLeft(),
                message.MinLimitLeftWithAllRequests(),
                message.CanDonate(),
                message);
            ShowForm(form);
        }
    }
    
    /// <summary>
    /// Starts a replay shared in chat. The ident is converted from URL-friendly Base64, decrypted
    /// once the protocol cipher is ready, and the decoded JSON is executed as a URL action. The
    /// blur screen and Destroy run at once, without waiting for the decrypt callback.
    /// </summary>
    private void SharedReplayHandler(object chatMessage)
    {
        SyncData.ChatMessage message = chatMessage as SyncData.ChatMessage;
        if (message == null)
        {
            return;
        }

        // Messages whose ai_version is below 12 show the replay-unavailable error and go no
        // further.
        if (message.ai_version < 12)
        {
            ShowMessage(GlobalConstants.SquadErrorCodes.ReplayIsNotAvailable, MessageDetailsType.Critical);
            return;
        }
        
        string replayIdent = message.replay_ident;
        
        ProtocolCipher.Instance.waitForProtocolOrExecuteImmediately(
            delegate
            {
                // ConvertFromBase64Safely returns null for input that is not valid Base64, which
                // leads to the error log in the else branch.
                byte[] enc = CryptoUtils.ConvertFromBase64Safely(CryptoUtils.ConvertBase64FromUrlFriendly(replayIdent));
                if (enc != null)
                {
                    ProtocolCipher.Instance.Decrypt(enc,
                        delegate(string decoded)
                        {
                            fxLog.Debug(this, "Got JSON: " + decoded);
                            
                            ProcessUrlAction action = new ProcessUrlAction(decoded, replayIdent);
                            
                            action.Execute(false, true, true);
                        });
                }
                else
                {
                    fxLog.Error(this, "URL var is invalid (trying to replay in squad)");
                }
            });

        App.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true);
        
        // The tool tears itself down before the replay loads; the blur screen covers the
        // transition.
        Destroy();
    }

    /// <summary>
    /// Used both for the form's own close button and whenever a request can no longer take
    /// donations.
    /// </summary>
    private void DonateFormCloseHandler()
    {
        FormDonateUnits form = FindForm<FormDonateUnits>();
        CloseForm(form);
    }

    /// <summary>
    /// Only asks for confirmation; ProcessRejectAll runs after Yes is clicked in YesHandler.
    /// </summary>
    private void RejectAllHandler()
    {
        FormMessageBoxYesNo dialog = FindForm<FormMessageBoxYesNo>();
        if (dialog != null)
        {
            dialog.SetMessage(GlobalConstants.DialogStrings.AreYouSure, GlobalConstants.DialogStrings.RejectAllInvitees,
                              GlobalConstants.SquadUserActions.RejectAll);
            ShowForm(dialog);
        }
    }

    /// <summary>
    /// Only asks for confirmation; ProcessAcceptAll runs after Yes is clicked in YesHandler.
    /// </summary>
    private void AcceptAllHandler()
    {
        FormMessageBoxYesNo dialog = FindForm<FormMessageBoxYesNo>();
        if (dialog != null)
        {
            dialog.SetMessage(GlobalConstants.DialogStrings.AreYouSure, GlobalConstants.DialogStrings.AcceptAllInvitees,
                              GlobalConstants.SquadUserActions.AcceptAll);
            ShowForm(dialog);
        }
    }

    /// <summary>
    /// The uid is stored only when the dialog exists, so a stale uid can remain if the dialog is
    /// missing. ProcessAcceptInvite reads the stored uid after confirmation.
    /// </summary>
    private void AcceptInviteHandler(string userUid, string name)
    {
        FormMessageBoxYesNo dialog = FindForm<FormMessageBoxYesNo>();
        if (dialog != null)
        {
            _clickedUserUID = userUid;
            dialog.SetMessage(GlobalConstants.DialogStrings.AreYouSure, string.Format(GlobalConstants.DialogStrings.AcceptPlayerFormat, name), GlobalConstants.SquadUserActions.AcceptInvite);
            ShowForm(dialog);
        }
    }

    /// <summary>
    /// Same pattern as accept: the uid waits in _clickedUserUID until ProcessRejectApplication
    /// runs.
    /// </summary>
    private void RejectHandler(string userUid, string name)
    {
        FormMessageBoxYesNo dialog = FindForm<FormMessageBoxYesNo>();
        if (dialog != null)
        {
            _clickedUserUID = userUid;
            dialog.SetMessage(GlobalConstants.DialogStrings.AreYouSure, string.Format(GlobalConstants.DialogStrings.RejectPlayerFormat, name), GlobalConstants.SquadUserActions.RejectApplication);
            ShowForm(dialog);
        }   
    }

    /// <summary>
    /// If the visit action succeeds, the squad tool blurs the screen and destroys itself.
    /// _visitClicked makes sure that teardown happens only once.
    /// </summary>
    private void VisitHandler(string playerUid)
    {
        VisitAction action = new VisitAction(playerUid, false);
        if (ExecuteAction(action, false))
        {
            if (_visitClicked)
            {
                return;
            }
            _visitClicked = true;
            App.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true);
            Destroy();
        }
    }

    /// <summary>
    /// Does not change _changeRoleTo, because the Demote branch of YesHandler builds a recruit
    /// action directly.
    /// </summary>
    private void DemoteToRecruitHandler(string userUid, string name)
    {
        ProcessChangeRole(userUid, GlobalConstants.FormSquadControlConstants.DialogTitleDemote,
                          string.Format(GlobalConstants.FormSquadControlConstants.DemoteToRecruitDialogText, name),
                          GlobalConstants.SquadUserActions.Demote);
    }

    /// <summary>
    /// The target role is set before the dialog opens; ProcessPromote reads it when the shared
    /// Promote action is confirmed.
    /// </summary>
    private void PromoteToSergeantHandler(string userUid, string name)
    {
        _changeRoleTo = SquadMemberRole.sergeant;
        ProcessChangeRole(userUid, GlobalConstants.FormSquadControlConstants.DialogTitlePromote,
                          string.Format(GlobalConstants.FormSquadControlConstants.PromoteToSergeantDialogText, name),
                          GlobalConstants.SquadUserActions.Promote);
    }

    /// <summary>
    /// Uses the same Promote action string as the sergeant case; _changeRoleTo is what makes
    /// ProcessPromote build a commander action instead.
    /// </summary>
    private void PromoteToCommanderHandler(string userUid, string name)
    {
        _changeRoleTo = SquadMemberRole.commander;
        ProcessChangeRole(userUid, GlobalConstants.FormSquadControlConstants.DialogTitleAttention,
                          string.Format(GlobalConstants.FormSquadControlConstants.PromoteToCommanderDialogText, name),
                          GlobalConstants.SquadUserActions.Promote);
    }

    /// <summary>
    /// Shared by demote, promote and kick. It stores the target uid and opens the yes/no dialog;
    /// the action string decides which Process method YesHandler calls.
    /// </summary>
    private void ProcessChangeRole(string userUid, string title, string message, string action)
    {
        FormMessageBoxYesNo dialog = FindForm<FormMessageBoxYesNo>();
        if (dialog != null)
        {
            _clickedUserUID = userUid;
            dialog.SetMessage(title, message, action);
            ShowForm(dialog);
        }
    }

    /// <summary>
    /// The confirmed kick is carried out by ProcessKick using the stored uid.
    /// </summary>
    private void KickHandler(string userUid, string name)
    {
        ProcessChangeRole(userUid, GlobalConstants.FormSquadControlConstants.DialogTitleKickOut,
                          string.Format(GlobalConstants.FormSquadControlConstants.KickOutDialogText, name),
                          GlobalConstants.SquadUserActions.Kick);
    }

    /// <summary>
    /// Opens detail view for the player's own squad. If the model has no instance, no basic info,
    /// or a different squad id, it reloads squad data instead. Otherwise the forms close and any
    /// child tool is replaced by a SquadInfoTool, but only when the active builder tool passes its
    /// login check. Role 0 gets the editable description; every other role gets a read-only view.
    /// </summary>
    private void OurSquadInfo(SyncData.SquadInfo squad)
    {
        if(!ClassSingleton<LibModel>.isInstantinated || ClassSingleton<LibModel>.Instance.OurSquadBasicInfo == null || ClassSingleton<LibModel>.Instance.OurSquadBasicInfo.id != squad.id)
        {
            InitSquadData();
            return;
        }

        CloseForms();
        RemoveChildTool(false);
        MainBuilderTool builderTool = View.ActiveTool as MainBuilderTool;
        if (builderTool != null && builderTool.OpenLoginCheck())
        {
            SquadInfoTool squadInfoTool;

            if(ClassSingleton<LibModel>.Instance.OurSquadBasicInfo.role == 0)
            {
                squadInfoTool = new SquadInfoTool(View, squad, squad.id, FormSquadInfo.Mode.EditDescription, FormSquadInfo.ContentType.DescriptionEdit);
            }
            else
            {
                squadInfoTool = new SquadInfoTool(View, squad, squad.id, FormSquadInfo.Mode.ViewDescription, FormSquadInfo.ContentType.Description);
            }

            squadInfoTool.SetupTool();
            AddChildTool(squadInfoTool);
        }
    }

    /// <summary>
    /// Opens a squad picked from search results. No squad data is passed, only the id, and the tool
    /// opens on the members list in view mode.
    /// </summary>
    private void SquadInfoHandler(SyncData.SquadInfo squad)
    {
        CloseForms();
        RemoveChildTool(false);
        if (View.ActiveTool != null && View.ActiveTool is MainBuilderTool && ((MainBuilderTool)View.ActiveTool).OpenLoginCheck())
        {
            SquadInfoTool squadInfoTool = new SquadInfoTool(View, null, squad.id, FormSquadInfo.Mode.View, FormSquadInfo.ContentType.Members);
            squadInfoTool.SetupTool();
            AddChildTool(squadInfoTool);
        }
    }

    /// <summary>
    /// Subscribes to squad-object, view, sync, SmartFox and builder-tool events.
    /// UnsubscribeToEvents removes the same set.
    /// </summary>
    protected override void Initialize()
    {
        if(_squad is SquadBuilderMapObject)
        {
            ((SquadBuilderMapObject)_squad).RequestExpiredCallback += RequestExpiredHandler;
        }

        // New units can change what the open donate form may offer, so each creation refreshes
        // that one entry.
        View.UnitCreatedCallback += UnitCreatedHandler;
        SyncQueue.Instance.NotifyOnlyErrorsCallback += NotifyOnlyErrorsHandler;
        SmartFoxManager.onNewPublicMessage += NewMessageHandler;
        SmartFoxManager.onHistoryLoaded += HistoryloadedHandler;
        SmartFoxManager.onSquadChanged += SquadChangedHandler;
        // Enter and leave both map to one handler, which recomputes every member's online flag
        // from the room list.
        SmartFoxManager.onUserEnter += UpdateUserStatus;
        SmartFoxManager.onUserLeave += UpdateUserStatus;
        SmartFoxManager.onDonateRequest += DonateRequestHandler;
        SmartFoxManager.onDonateRequestDeleted += DonateRequestDeletedHandler;
        SmartFoxManager.onDonateLimitReached += DonateLimitReached;
        
        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
        if (tool != null)
        {
            tool.DonatedCallback += DonatedHandler;
            tool.UnitReceivedCallback += UnitReceivedHandler;
        }
    }

    /// <summary>
    /// Checks isInstantinated before using the SyncQueue and SmartFoxManager singletons, so
    /// teardown does not touch them when they do not exist.
    /// </summary>
    protected override void UnsubscribeToEvents()
    {
        View.UnitCreatedCallback -= UnitCreatedHandler;
        if (SyncQueue.isInstantinated)
        {
            SyncQueue.Instance.NotifyOnlyErrorsCallback -= NotifyOnlyErrorsHandler;
        }

        if (SmartFoxManager.isInstantinated)
        {
            SmartFoxManager.onNewPublicMessage -= NewMessageHandler;
            SmartFoxManager.onHistoryLoaded -= HistoryloadedHandler;
            SmartFoxManager.onSquadChanged -= SquadChangedHandler;
            SmartFoxManager.onUserEnter -= UpdateUserStatus;
            SmartFoxManager.onUserLeave -= UpdateUserStatus;
            SmartFoxManager.onDonateRequest -= DonateRequestHandler;
            SmartFoxManager.onDonateRequestDeleted -= DonateRequestDeletedHandler;
            SmartFoxManager.onDonateLimitReached -= DonateLimitReached;
        }

        // The builder tool is looked up again here. Its callbacks are removed from whichever tool
        // is active at teardown.
        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
        if (tool != null)
        {
            tool.DonatedCallback -= DonatedHandler;
            tool.UnitReceivedCallback -= UnitReceivedHandler;
        }

        if (_squad is SquadBuilderMapObject)
        {
            ((SquadBuilderMapObject)_squad).RequestExpiredCallback -= RequestExpiredHandler;
        }
    }

    /// <summary>
    /// Shows a countdown while a request is active and the squad has room. Otherwise it shows the
    /// request button using the cost cached by UpdateRequestsButton. Button text: Full when full,
    /// RequestNow when the last request time is above 0, Request otherwise. The button is enabled
    /// only for RequestNow; for example, not full with time 30 gives an enabled RequestNow, and
    /// time 0 gives a disabled Request.
    /// </summary>
    public void UpdateRequestReinforcementTime()
    {
        SquadBuilderMapObject squad = View.Squad as SquadBuilderMapObject;
        if (squad == null)
        {
            return;
        }

        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            bool full = squad.Full();
            int formationTime = squad.GetLastRequestTime();
            if (squad.HasActiveRequestAndNormalState() && !full)
            {
                squadControl.ShowRequestReinforcementTimer(formationTime);
            }
            else
            {
                bool requestAvailable = formationTime > 0;
                string buttonText = full ? GlobalConstants.FormSelectedObjectConstants.ButtonFull : requestAvailable ? GlobalConstants.FormSelectedObjectConstants.ButtonRequestNow : GlobalConstants.FormSelectedObjectConstants.ButtonRequest;
                squadControl.SetupRequestCostValue(_requestCostValue, requestAvailable && !full, buttonText, !full);
                squadControl.HideRequestReinforcementTimer();
            }
        }
    }
    
    /// <summary>
    /// Refreshes an open donate form after a limit is reached. With no message list the form
    /// closes. If the requester's donate message is gone, the form closes; DonateHandler then
    /// receives null and returns at once.
    /// </summary>
    private void DonateLimitReached(string recipientUid, string unit_code, int action_id)
    {
        List<SyncData.ChatMessage> messages = SmartFoxManager.Instance.SquadMessages();
        FormDonateUnits donateForm = FindForm<FormDonateUnits>();
        if (donateForm == null || !donateForm.Widget.Active)
        {
            return;
        }

        if (messages == null)
        {
            CloseForm(donateForm);
            return;
        }
        
        SyncData.ChatMessage msg = messages.Find(m => m.sender_uid == recipientUid &&
                                                      m.type == ChatMessageMode.DonateMessage);
        if (msg == null)
        {
            CloseForm(donateForm);
        }

        DonateHandler(msg);
    }

    /// <summary>
    /// Closes the donate form only when it is showing the deleted request's sender.
    /// </summary>
    private void DonateRequestDeletedHandler(string uid)
    {
        FormDonateUnits form = FindForm<FormDonateUnits>();
        if (form != null && form.Widget.Active && form.Message != null
            && form.Message.sender_uid == uid)
        {
            CloseForm(form);
        }
    }

    /// <summary>
    /// Receiving units can change the squad's fill level, so the request button state is
    /// recomputed.
    /// </summary>
    private void UnitReceivedHandler()
    {
        UpdateRequestsButton();
    }
    
    /// <summary>
    /// Refreshes a single unit row instead of the whole list. This relies on an active donate form
    /// always holding a message.
    /// </summary>
    private void UnitCreatedHandler(string unitCode)
    {
        FormDonateUnits form = FindForm<FormDonateUnits>();
        if (form != null && form.Widget.Active)
        {
            form.RefreshOneUnit(unitCode, false, form.Message.MinLimitLeftWithAllRequests(), form.Message.CanDonate());
        }
    }
    
    /// <summary>
    /// Closes the builder's buy-for-spice prompt, since the request it was for has expired, and
    /// then recomputes the request button.
    /// </summary>
    private void RequestExpiredHandler()
    {
        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
        if(tool != null)
        {
            tool.CloseBuyForSpiceHandler();
        }

        UpdateRequestsButton();
    }

    /// <summary>
    /// Refreshes the donated count in the open form. Old and new limit values are read at the same
    /// moment here, so both arguments come from the current state.
    /// </summary>
    private void DonatedHandler(string code)
    {
        FormDonateUnits form = FindForm<FormDonateUnits>();
        if (form != null && form.Widget.Active) // refresh donated count (near code number)
        {
            int oldMinLimitLeft = form.Message.MinLimitLeftWithAllRequests();
            bool canDonate = form.Message.CanDonate();
            form.Refresh(ConfigConstants.one_user_donate_limit, ConfigConstants.one_user_donate_limit - form.Message.CurrentUserDonateLimitLeft(), oldMinLimitLeft, canDonate, form.Message);
        }
    }

    /// <summary>
    /// Handles a donation update from the server. An action_id other than -1 confirms the matching
    /// queued donation. A request that is now fully donated starts fading out once; repeat events
    /// for a message already fading are ignored. The chat is then rebuilt and this message redrawn.
    /// </summary>
    private void DonateRequestHandler(SyncData.ChatMessage msg)
    {
        if (msg.action_id != -1)
        {
            DonateData.ConfirmDonate(msg.sender_uid, msg.action_id);
        }

        if (msg.type == ChatMessageMode.DonateMessage && msg.RequestFullyDonated())
        {
            if (msg.fadeout)
            {
                return;
            }

            msg.fadeout = true;
        }
        
        GetChatHistory();
        // RefreshOneMessage returns before scrolling when its third argument is true. Here that
        // argument is true unless the message is the player's own and has no per-user limits.
        bool doNotScroll = msg.IsItOurs() && (msg.users_limits_left == null || msg.users_limits_left.Count == 0);
        RefreshOneMessage(msg, false, !doNotScroll);
        RefreshDonateForm(msg);
        // Only the player's own request changes the reinforcement button, so others' updates skip
        // the cost and state refresh.
        if (msg.IsItOurs())
        {
            UpdateRequestsButton();
        }
    }

    /// <summary>
    /// Refreshes the donate form only when it is open on a donate message from the same sender. If
    /// that request no longer accepts donations, the form is closed instead.
    /// </summary>
    public void RefreshDonateForm(SyncData.ChatMessage msg)
    {
        FormDonateUnits form = FindForm<FormDonateUnits>();
        if (form != null && form.Widget.Active && form.Message != null
            && msg.type == ChatMessageMode.DonateMessage
            && form.Message.sender_uid == msg.sender_uid)
        {
            if (msg.CanDonate())
            {
                form.Refresh(ConfigConstants.one_user_donate_limit, ConfigConstants.one_user_donate_limit - msg.CurrentUserDonateLimitLeft(), msg.MinLimitLeftWithAllRequests(), msg.CanDonate(), msg);
            }
            else
            {
                DonateFormCloseHandler();
            }
        }  
    }

    /// <summary>
    /// Asks the chat list to fade the message out after the configured delay; FadeoutCompleted then
    /// calls RemoveMessageAfterFadeout.
    /// </summary>
    private void MessageFadeout(SyncData.ChatMessage msg)
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            squadControl.FadeoutChatMessage(msg, ConfigConstants.chat_message_fadeout_seconds_delay);
        }
    }

    /// <summary>
    /// Clearing fadeout matters: GetChatHistory drops fully donated messages that are not fading,
    /// so the message stays out of later rebuilds.
    /// </summary>
    private void RemoveMessageAfterFadeout(SyncData.ChatMessage msg)
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            msg.fadeout = false;
            _messagesQueue.Remove(msg);
            squadControl.UpdateChatScrollList(_messagesQueue);
        }
    }

    private void RefreshChatMessages()
    {
        GetChatHistory();

        FormSquadControl squadControl = FindForm<FormSquadControl>();

        if (squadControl != null)
        {
            squadControl.UpdateChatScrollList(_messagesQueue);
        }
    }
    
    /// <summary>
    /// The user argument is ignored and may be null. Online flags are recomputed for all members
    /// from the current room list.
    /// </summary>
    private void UpdateUserStatus(Sfs2X.Entities.User user)
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null && ClassSingleton<LibModel>.Instance.OurSquadInfo != null)
        {
            UpdateSquadMembersStatus(ClassSingleton<LibModel>.Instance.OurSquadInfo.members);
            squadControl.UpdateScrollMembersData(ClassSingleton<LibModel>.Instance.OurSquadInfo.members);
            squadControl.UpdateScrollSquadMembers();
        }
    }

    /// <summary>
    /// A member counts as online when some room user's Name equals the member uid. If the room list
    /// is null, every member is marked offline; if chat is unavailable, the flags are left
    /// unchanged.
    /// </summary>
    private void UpdateSquadMembersStatus(SyncData.SquadMember[] squadMembers)
    {
        if (squadMembers == null || !SmartFoxManager.isInstantinated || !SmartFoxManager.Instance.isSquadChatAvailable())
        {
            return;
        }

        List<Sfs2X.Entities.User> users = SmartFoxManager.Instance.SquadRoomUsers();
        bool noRoomUsers = users == null;
        for(int i = 0; i < squadMembers.Length; i++)
        {
            Sfs2X.Entities.User user = noRoomUsers ? null : users.Find(u =>  u.Name == (squadMembers[i].uid.ToString()));
            squadMembers[i].online = user != null;
        }
    }

    /// <summary>
    /// Reload is skipped while the info-loading job runs, because that job will redraw the form.
    /// Otherwise the cached detail is dropped and the view reloads, unless a child dialog is open.
    /// </summary>
    private void SquadChangedHandler()
    {
        if (_ourSquadInfoLoadingJob != null && _ourSquadInfoLoadingJob.running)
        {
            return;
        }
        // The detailed info is reset so InitSquadData sees EMPTY and asks the server again.
        ClassSingleton<LibModel>.Instance.ResetOurSquadDetailedInfo();

        if (ChildTool == null) // if we do not have other dialogs
        {
            InitSquadData();
        }
    }

    /// <summary>
    /// Called when SmartFox finishes loading history. It swaps the loading indicator for the chat
    /// list and rebuilds the messages.
    /// </summary>
    private void HistoryloadedHandler()
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            squadControl.HideLoadingMessagesHistoryAndShowChatScroll();
            RefreshChatMessages();
        }
    }

    /// <summary>
    /// Shows an empty chat list with the history indicator hidden.
    /// </summary>
    private void ResetChatScrollListMessages()
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            squadControl.HideLoadingMessagesHistoryAndShowChatScroll();
            squadControl.UpdateChatScrollList(new List<SyncData.ChatMessage>());
        }
    }

    /// <summary>
    /// Rebuilds _messagesQueue from the chat server, newest first. The newest message is recorded
    /// as last seen. A fully donated request is kept only while it is fading, and its fade is
    /// started here; otherwise it is dropped. Building stops once chat_max_messages entries are
    /// kept; with a cap of 50, the 50th kept message ends the loop.
    /// </summary>
    private void GetChatHistory()
    {
        if (!SmartFoxManager.isInstantinated || !SmartFoxManager.Instance.isSquadChatAvailable())
        {
            return;
        }
        
        // Member online flags are refreshed whenever the history is rebuilt.
        UpdateUserStatus(null);

        _messagesQueue.Clear();
        List<SyncData.ChatMessage> messages = SmartFoxManager.Instance.SquadMessages();
        // Sorts the returned list in place by descending timestamp, so index 0 is the newest
        // message.
        messages.Sort((l, r) => r.timestamp.CompareTo(l.timestamp));

        for (int i = 0; i < messages.Count; i++)
        {
            if (i == 0)
            {
                SaveLastMessage(messages[i]);
            }

            if (messages[i].type == ChatMessageMode.DonateMessage && messages[i].RequestFullyDonated())
            {
                if (messages[i].fadeout)
                {
                    MessageFadeout(messages[i]);
                }
                else
                {
                    continue;
                }
            }

            _messagesQueue.Add(messages[i]);
            if (_messagesQueue.Count >= ConfigConstants.chat_max_messages)
            {
                break;
            }
        }
    }

    /// <summary>
    /// New chat messages go to the front of the list, and the view scrolls by the rules in
    /// RefreshOneMessage.
    /// </summary>
    private void NewMessageHandler(SyncData.ChatMessage msg)
    {
        RefreshOneMessage(msg, true, false);
    }

    /// <summary>
    /// Records the message as last seen, optionally prepends it, and redraws the chat. When a
    /// scroll is allowed: the player's own messages and room messages jump to the top; a donate
    /// message already on screen scrolls to index 0; others shift the list down one element so the
    /// reader's place is kept.
    /// </summary>
    private void RefreshOneMessage(SyncData.ChatMessage msg, bool insert, bool doNotScroll)
    {
        SaveLastMessage(msg);
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            if (insert)
            {
                _messagesQueue.Insert(0, msg);
            }

            squadControl.UpdateChatScrollList(_messagesQueue);
            if (doNotScroll)
            {
                return;
            }
            
            if (msg.IsItOurs() || msg.type == ChatMessageMode.MessageToRoom)
            {
                if (msg.type == ChatMessageMode.DonateMessage && squadControl.ChatScrollList.GetUsedElementItem(msg) != null) // donate message new or update
                {
                    squadControl.ChatScrollList.ScrollTo(0, true);
                }
                else
                {
                    PureScrollListHelper.ScrollInstantlyToBeginAndLiftDownOneElement(squadControl.ChatScrollList);
                }
            }
            else
            {
                PureScrollListHelper.ScrollLiftDownOneElement(squadControl.ChatScrollList);
            }
        }
    }

    /// <summary>
    /// Resets the builder tool's unread counter and stores this message's timestamp as the last one
    /// seen.
    /// </summary>
    private void SaveLastMessage(SyncData.ChatMessage msg)
    {
        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
        if (tool != null)
        {
            tool.ResetNewSquadMessages();
            tool.SaveLastChatMessageTimestamp(msg);
        }
    }

    /// <summary>
    /// Runs after a sync error. Jobs are killed and the message box closed before
    /// SquadChangedHandler runs, since that handler skips its reload while the info-loading job is
    /// still running.
    /// </summary>
    private void NotifyOnlyErrorsHandler()
    {
        KillAllJobs();
        CloseMessageBoxHandler(null);
        SquadChangedHandler();
    }

    /// <summary>
    /// Entry point for showing squad state. With no basic info, it shows create/join. Otherwise it
    /// requests detail info if none is cached, shows the squad form in loading state, joins the
    /// squad chat room, fills the chat, and starts the job that finishes the form once detail info
    /// is LOADED.
    /// </summary>
    private void InitSquadData()
    {
        if (_squad == null || !_initialized)
        {
            return;
        }
                
        // Any earlier wait is killed, because a new one is started at the end of this branch.
        KillOurSquadInfoLoadingJob();
        // Closes any connecting or loading box left over from an earlier action before the view is
        // redrawn.
        CloseForm(FindForm<FormMessageBox>());
        if (ClassSingleton<LibModel>.Instance.OurSquadBasicInfo == null )
        {
            ShowCreateSquadDialog();
        }
        else
        {
            if (ClassSingleton<LibModel>.Instance.OurSquadInfoLoadingState == LoadingStateEnum.EMPTY && ClassSingleton<LibModel>.Instance.OurSquadBasicInfo != null)
            {
                fxLog.Debug(this, "Our squad info was not loaded. Loading");
                
                // Marked LOADING before the request is sent, so another call during the wait sees
                // a state other than EMPTY and does not send a second request.
                ClassSingleton<LibModel>.Instance.OurSquadInfoLoadingState = LoadingStateEnum.LOADING;
                SquadsGetInfoAction squadsGetInfoAction = new SquadsGetInfoAction(_squad.Code, _squad.State, _squad.ObjectId, ClassSingleton<LibModel>.Instance.OurSquadBasicInfo.id);
                squadsGetInfoAction.Execute(false, true, true);
            }
            
            SetLoadingMessageFormSquadControlAndShow();
            if (SmartFoxManager.isInstantinated)
            {
                // Joins the chat room for the current squad id, or switches to it if already
                // connected.
                SmartFoxManager.Instance.ConnectToSFOrChangeSquadRoom(ClassSingleton<LibModel>.Instance.squadId);
            }
            RefreshChatMessages();
            ShowFirstChatMessage();
            // The form stays in loading state until waitForOurSquadInfo sees LOADED and calls
            // InitSquadControlForm.
            _ourSquadInfoLoadingJob = new Job(waitForOurSquadInfo());
        }
    }

    private void ShowFirstChatMessage()
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            PureScrollListHelper.ScrollInstantlyToBeginAndLiftDownOneElement(squadControl.ChatScrollList);
        }
    }
    
    /// <summary>
    /// Clears the chat and shows the squad form with a loading overlay and whatever squad info is
    /// cached. The history spinner is shown only while squad chat is unavailable.
    /// </summary>
    private void SetLoadingMessageFormSquadControlAndShow()
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            squadControl.UpdateChatScrollList(new List<SyncData.ChatMessage>());
            squadControl.ShowLoadingMessageAndHideContent();
            squadControl.UpdateSquadInfoData(ClassSingleton<LibModel>.Instance.OurSquadInfo);

            if (SmartFoxManager.isInstantinated && SmartFoxManager.Instance.isSquadChatAvailable())
            {
                squadControl.HideLoadingMessagesHistoryAndShowChatScroll();
            }
            else
            {
                squadControl.ShowLoadingMessagesHistoryAndHideChatScroll();
            }
            
            ShowForm(squadControl);
        }
    }

    /// <summary>
    /// Shows the create/join form for a player without a squad. A create action with an empty name
    /// and default badge is executed with its first flag set, to read back its error and
    /// CreateCost. Only the two error codes checked below put text in the button hint; other errors
    /// leave the hint hidden.
    /// </summary>
    private void ShowCreateSquadDialog()
    {
        ClearChatMessage();

        FormSearchJoinCreateSquad searchJoinCreate = FindForm<FormSearchJoinCreateSquad>();
        if(searchJoinCreate != null)
        {
            // The hint is hidden first so an error from an earlier visit does not stay on screen.
            searchJoinCreate.CreateSquadButtonHintText.Active = false; //hide any error message without restarting squad tool
            
            SquadCreateAction action = new SquadCreateAction(_squad.Code, _squad.State, _squad.ObjectId, string.Empty, string.Empty, 0, new SyncData.Badge(), SquadType.closed);  
            string errorMessage = action.Execute(true, true, true);

            if (!string.IsNullOrEmpty(errorMessage))
            {
                if(action.ErrorCode(action.GetFirstError()) == "command center upgrade level mismatch")
                {
                    searchJoinCreate.CreateSquadButtonHintText.Active = true;
                    searchJoinCreate.CreateSquadButtonHintText.Text = errorMessage;
                }
                else if(action.ErrorCode(action.GetFirstError()) == "storage or collector limit reached")
                {
                    searchJoinCreate.CreateSquadButtonHintText.Active = true;
                    searchJoinCreate.CreateSquadButtonHintText.Text = errorMessage;
                }
            }

            searchJoinCreate.UpdateCreateSquadButton(action.CreateCost);
            searchJoinCreate.DisableScrolls();
            ShowForm(searchJoinCreate);
            // Also starts loading the suggested squads for the join sheet.
            InitJoinSquadSearch();
        }
    }

    private void ClearChatMessage()
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            squadControl.ClearTextAndShowPrompt();
        }
    }

    /// <summary>
    /// Asks for confirmation with the trimmed name; the creation itself runs in ProcessCreateSquad
    /// after Yes.
    /// </summary>
    private void CreateSquadHandler()
            {
        FormSearchJoinCreateSquad searchJoinCreate = FindForm<FormSearchJoinCreateSquad>();
        FormMessageBoxYesNo dialog = FindForm<FormMessageBoxYesNo>();
        if (dialog !=null && searchJoinCreate != null)
        {            
            dialog.SetMessage(GlobalConstants.DialogStrings.AreYouSure, string.Format(GlobalConstants.DialogStrings.CreateSquadQuestionFormat, searchJoinCreate.NewSquadName.Trim()), GlobalConstants.SquadUserActions.Create);
            ShowForm(dialog);
        }
    }

    /// <summary>
    /// Validates the name, then sends the create action through the builder tool's checks and
    /// prompts with AfterCreatedCallback. If no child tool opened, action errors are highlighted
    /// with a dialog, or the view's highlight is reset when there were none.
    /// </summary>
    private void ProcessCreateSquad()
    {
        FormSearchJoinCreateSquad searchJoinCreate = FindForm<FormSearchJoinCreateSquad>();
        if (searchJoinCreate != null)
        {

            string validationError = ValidateSquadParams(searchJoinCreate.NewSquadName, searchJoinCreate.NewSquadDescription);
        
            if(string.IsNullOrEmpty(validationError))
            {
                SquadCreateAction action = new SquadCreateAction(_squad.Code, 
                                                                 _squad.State, 
                                                                 _squad.ObjectId, 
                                                                 searchJoinCreate.NewSquadName.Trim(), 
                                                                 searchJoinCreate.NewSquadDescription, 
                                                                 searchJoinCreate.NewSquadMinFame,
                                                                 searchJoinCreate.Badge.Badge,
                                                                 searchJoinCreate.NewSquadType);

                // Only configures the box; AfterCreatedCallback shows it once the builder tool
                // reports back.
                SetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.DialogStrings.CreatingSquad, GlobalConstants.DialogStrings.Ok);        
                if (View.ActiveTool is MainBuilderTool)
                {
                    ((MainBuilderTool)View.ActiveTool).ExecuteActionWithChecksAndPrompts(action, AfterCreatedCallback);
                }

                if (action != null && ChildTool == null)
                {
                    if (action.errors != null && action.errors.Count > 0)
                    {
                        HighlightWithDialog(action, string.Empty, true);
                    }
                    else
                    {
                        View.ResetHighlightClassAndAction();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requests suggested squads once, while the random-search state is EMPTY, then waits for
    /// LOADED in a job. A join sheet already holding text-search results keeps those results with a
    /// loading note; otherwise the suggestion list is cleared until data arrives.
    /// </summary>
    private void InitJoinSquadSearch()
    {
        KillWaitingForSquadFindToJoinJob();

        if (ClassSingleton<LibModel>.Instance.SquadsSearchRandomLoadingState == LoadingStateEnum.EMPTY)
        {
            ClassSingleton<LibModel>.Instance.SquadsSearchRandomLoadingState = LoadingStateEnum.LOADING;
            SquadsFindToJoinAction action = new SquadsFindToJoinAction(_squad.Code, _squad.State, _squad.ObjectId);
            action.Execute(false, true, true);
        }

        FormSearchJoinCreateSquad searchJoinCreate = FindForm<FormSearchJoinCreateSquad>();
        if (searchJoinCreate != null)
        {
            if (searchJoinCreate.CurrentSheet == FormSearchJoinCreateSquad.SheetType.JoinSquad && 
                (searchJoinCreate.SearchSheetMode == FormSearchJoinCreateSquad.SearchSquadSheetMode.ContainsSearchResults))
            {
                searchJoinCreate.UpdateSearchResults(ClassSingleton<LibModel>.Instance.SquadSearchResults, GlobalConstants.DialogStrings.Loading);
            }
            else
            {
                searchJoinCreate.UpdateFindToJoinResults(null);
            }
        }

        _squadFindToJoinJob = new Job(FindToJoinRoutine());
    }

    /// <summary>
    /// Polls every frame with no timeout, and fills the join list once the random search is LOADED.
    /// </summary>
    private IEnumerator FindToJoinRoutine()
    {
        while (ClassSingleton<LibModel>.Instance.SquadsSearchRandomLoadingState != LoadingStateEnum.LOADED)
        {
            yield return null;
        }
        FormSearchJoinCreateSquad form = FindForm<FormSearchJoinCreateSquad>();
        
        if(form != null)
        {
            form.UpdateFindToJoinResults(ClassSingleton<LibModel>.Instance.SquadSearchResultsRandom);
        }
    }

    private void KillWaitingForSquadFindToJoinJob()
    {
        if (_squadFindToJoinJob != null)
            _squadFindToJoinJob.kill();
    }

    /// <summary>
    /// Shows the connecting box, stops all other waits, and polls for the new squad's basic info.
    /// </summary>
    private void AfterCreatedCallback(object obj)
    {
        ShowForm(FindForm<FormMessageBox>());
        KillAllJobs();
        _waitingForSquadCreationJob = new Job(WaitingForSquadCreationRoutine());
    }

    private void KillWaitingForSquadCreationJob()
    {
        if (_waitingForSquadCreationJob != null)
            _waitingForSquadCreationJob.kill();
    }
    
    private void KillAllJobs()
    {
        KillOurSquadInfoLoadingJob();
        KillSquadSearchJob();
        KillWaitingForSquadCreationJob();
        KillWaitingForSquadFindToJoinJob();
    }

    /// <summary>
    /// Once basic info exists, InitSquadData takes the squad-control path instead of create/join.
    /// </summary>
    private IEnumerator WaitingForSquadCreationRoutine()
    {
        while (ClassSingleton<LibModel>.Instance.OurSquadBasicInfo == null)
        {
            yield return null;
        }
        CloseForms();
        InitSquadData();
    }

    private void KillSquadSearchJob()
    {
        if (_squadSearchJob != null)
            _squadSearchJob.kill();
    }

    /// <summary>
    /// Starts a text search. Input that is empty after trimming is ignored, as is any request while
    /// a search is already LOADING. Earlier results are reset and any earlier wait is killed before
    /// the request is sent.
    /// </summary>
    private void SearchSquadsHandler(string text)
    {
        text = text.Trim();
        if (_squad == null || string.IsNullOrEmpty(text))
        {
            return;
        }


        if (ClassSingleton<LibModel>.Instance.SquadsSearchLoadingState == LoadingStateEnum.LOADING)
        {
            return;
        }

        FormSearchJoinCreateSquad form = FindForm<FormSearchJoinCreateSquad>();
        form.MessagePanelSearchSquadText.Text = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSearching;

        if (form != null && form.SearchSheetMode == FormSearchJoinCreateSquad.SearchSquadSheetMode.ContainsSearchResults)
        {
            form.UpdateSearchResults(null, GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSearching);
        }

        KillSquadSearchJob();
        ClassSingleton<LibModel>.Instance.ResetSquadsSearchResults();
        SquadsSearchAction action = new SquadsSearchAction(_squad.Code, _squad.State, _squad.ObjectId, text);
        action.Execute(false, true, true);
        _squadSearchJob = new Job(waitForSquadSearch());

    }

    /// <summary>
    /// Waits for the search to reach LOADED. A null or empty result shows the not-found message;
    /// otherwise the message is empty.
    /// </summary>
    private IEnumerator waitForSquadSearch()
    {
        while (ClassSingleton<LibModel>.Instance.SquadsSearchLoadingState != LoadingStateEnum.LOADED)
        {
            yield return null;
        }

        FormSearchJoinCreateSquad form = FindForm<FormSearchJoinCreateSquad>();
        if (form != null)
        {
            string msg = string.Empty;
            if (ClassSingleton<LibModel>.Instance.SquadSearchResults == null || ClassSingleton<LibModel>.Instance.SquadSearchResults.Length == 0)
            {
                msg = GlobalConstants.FormSearchJoinCreateSquadConstants.SearchSquadSearchSheetMessagePanelSquadsNotFound;
            }
            form.UpdateSearchResults(ClassSingleton<LibModel>.Instance.SquadSearchResults, msg);
        }
    }

    /// <summary>
    /// Only asks for confirmation; the Leave branch of YesHandler performs the action.
    /// </summary>
    private void SquadLeaveHandler(SyncData.SquadInfo squad)
    {
        FormMessageBoxYesNo dialog = FindForm<FormMessageBoxYesNo>();
        if (dialog != null)
        {
            dialog.SetMessage(GlobalConstants.DialogStrings.AreYouSure, string.Format(GlobalConstants.DialogStrings.LeaveSquadQuestionFormat, squad.name), GlobalConstants.SquadUserActions.Leave);
            ShowForm(dialog);
        }
    }

    /// <summary>
    /// The chat input loses focus before the builder tool opens the reinforcement request, so
    /// typing does not go to the chat field.
    /// </summary>
    private void SquadRequestHandler(SyncData.SquadInfo squad)
    {
        if (View.ActiveTool is MainBuilderTool)
        {
            FormSquadControlChatKeyboardLeaveTarget();
            ((MainBuilderTool)View.ActiveTool).ReinforcementRequest(_squad);
        }
    }

    public void FormSquadControlChatKeyboardLeaveTarget()
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            squadControl.ChatKeyboardLeaveTarget();
        }
    }

    public void ResetRequestCost()
    {
        _requestCost = 0;
    }

    /// <summary>
    /// Fetches the request cost only while the cached value is 0, using a RequestNowAction with its
    /// first flag set. If the action returns no cost, the value stays 0 and is queried again next
    /// time. Button text and enabled state follow the same rules as UpdateRequestReinforcementTime.
    /// </summary>
    public void UpdateRequestsButton()
    {
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null)
        {
            SquadBuilderMapObject squad = _squad as SquadBuilderMapObject;
            if (squad != null)
            {
                if (_requestCost == 0)
                {
                    RequestNowAction action = new RequestNowAction(squad.Code, squad.State, squad.ObjectId);
                    action.Execute(true, true, true);
                    if (action.RequestCost != null)
                    {
                        _requestCost = action.RequestCost.Value;
                    }
                    
                    _requestCostValue = new CostValueType(_requestCost, ResourceType.spice);
                }

                bool full = squad.Full();
                int formationTime = squad.GetLastRequestTime();
                bool requestAvailable = formationTime > 0;
                string buttonText = full ? GlobalConstants.FormSelectedObjectConstants.ButtonFull : requestAvailable ? GlobalConstants.FormSelectedObjectConstants.ButtonRequestNow : GlobalConstants.FormSelectedObjectConstants.ButtonRequest;
                squadControl.SetupRequestCostValue(_requestCostValue, requestAvailable && !full, buttonText, !full);
            }
        }
    }

    /// <summary>
    /// Dispatches a confirmed dialog on the action string passed to SetMessage. The dialog closes
    /// first, and the string matches at most one branch. Leave resets the local squad state after
    /// the server action succeeds.
    /// </summary>
    private void YesHandler(object obj)
    {
        string action = obj.ToString();
        CloseForm(FindForm<FormMessageBoxYesNo>());
        if (action == GlobalConstants.SquadUserActions.Leave)
        {
            SquadLeaveAction leaveAction = new SquadLeaveAction(_squad.Code, _squad.State, _squad.ObjectId);
            if (ExecuteAction(leaveAction, true))
            {
                // This stored value is zeroed on leaving, along with the cached squad info and
                // squad id.
                PlayerPrefsManager.SetInt("replay_shared_time", 0);
                ClassSingleton<LibModel>.Instance.ResetOurSquadInfo();
                ClassSingleton<LibModel>.Instance.squadId = 0;
                // Only a SelectObjectTool parent exposes the request button, so other parents are
                // left alone.
                if (ParentTool is SelectObjectTool)
                {
                    ((SelectObjectTool)ParentTool).DisableRequestButton();
                }
                Destroy();
            }
        }
        
        if (action == GlobalConstants.SquadUserActions.Create)
        {
            ProcessCreateSquad();
        }

        if (action == GlobalConstants.SquadUserActions.Kick)
        {
            ProcessKick();
        }

        if (action == GlobalConstants.SquadUserActions.Promote)
        {
            ProcessPromote();
        }

        if (action == GlobalConstants.SquadUserActions.AcceptInvite)
        {
            ProcessAcceptInvite();
        }

        if (action == GlobalConstants.SquadUserActions.AcceptAll)
        {
            ProcessAcceptAll();
        }

        if (action == GlobalConstants.SquadUserActions.RejectAll)
        {
            ProcessRejectAll();
        }

        if (action == GlobalConstants.SquadUserActions.RejectApplication)
        {
            ProcessRejectApplication();
        }

        if (action == GlobalConstants.SquadUserActions.Demote)
        {
            ProcessDemote();
        }
    }

    private void ProcessRejectAll()
    {
        ProcessAcceptRejectAll(false);
    }

    private void ProcessAcceptAll()
    {
        ProcessAcceptRejectAll(true);
    }
    /// <summary>
    /// Collects members whose type is 3 and sends one accept or reject action for all their uids.
    /// On success, cached detail info is reset and the squad form is shown again once it reloads.
    /// With no members, no matching members or a failed action, the forms close and the view
    /// reloads at once.
    /// </summary>
    private void ProcessAcceptRejectAll(bool accept)
    {
        SyncData.SquadMember[] members = (ClassSingleton<LibModel>.Instance.OurSquadInfo != null) ? ClassSingleton<LibModel>.Instance.OurSquadInfo.members : null;
        if (members != null)
        {
            SyncData.SquadMember[] invitees = Array.FindAll(members, i => i.type == 3);
            if (invitees != null && invitees.Length > 0)
            {
                List<string> invites = new List<string>();
                foreach (SyncData.SquadMember invitee in invitees)
                {
                    invites.Add(invitee.uid);
                }

                ActionBase action;
                if (accept)
                {
                    action = new SquadAcceptInviteAction(_squad.Code, _squad.State, _squad.ObjectId, invites);
                }
                else
                {
                    action = new SquadRejectInviteAction(_squad.Code, _squad.State, _squad.ObjectId, invites);
                }

                if (ExecuteAction(action, true))
                {
                    //squad info is unloaded here
                    SetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.FormSquadControlConstants.LoadingSquadInfo, GlobalConstants.DialogStrings.Ok);
                    ShowForm(FindForm<FormMessageBox>());
                    // Jobs are killed after the reset, and the new wait starts last so it is the
                    // only job watching the loading state.
                    ClassSingleton<LibModel>.Instance.ResetOurSquadDetailedInfo();
                    KillAllJobs();
                    _ourSquadInfoLoadingJob = new Job(waitForOurSquadInfo()); //after that the squad form will be show
                    return;
                }
            }
        }
        CloseForms();
        InitSquadData();
    }

    /// <summary>
    /// Rejects one applicant using the stored uid; on success it waits for reloaded squad info,
    /// like the bulk version.
    /// </summary>
    private void ProcessRejectApplication()
    {
        if (!string.IsNullOrEmpty(_clickedUserUID))
        {
            ActionBase action = new SquadRejectInviteAction(_squad.Code, _squad.State, _squad.ObjectId, new List<string> { _clickedUserUID });
            if (ExecuteAction(action, true))
            {
                //squad info is unloaded here
                SetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.FormSquadControlConstants.LoadingSquadInfo, GlobalConstants.DialogStrings.Ok);
                ShowForm(FindForm<FormMessageBox>());
                ClassSingleton<LibModel>.Instance.ResetOurSquadDetailedInfo();
                KillAllJobs();
                _ourSquadInfoLoadingJob = new Job(waitForOurSquadInfo()); //after that the squad form will be show
                return;
                
            }
        }
        CloseForms();
        InitSquadData();
    }

    /// <summary>
    /// Accepts one applicant using the stored uid; the success and failure paths match
    /// ProcessAcceptRejectAll.
    /// </summary>
    private void ProcessAcceptInvite()
    {
        if (!string.IsNullOrEmpty(_clickedUserUID))
        {
            ActionBase action = new SquadAcceptInviteAction(_squad.Code, _squad.State, _squad.ObjectId, new List<string> { _clickedUserUID });
            if (ExecuteAction(action, true))
            {
                //squad info is unloaded here
                SetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.FormSquadControlConstants.LoadingSquadInfo, GlobalConstants.DialogStrings.Ok);
                ShowForm(FindForm<FormMessageBox>());
                ClassSingleton<LibModel>.Instance.ResetOurSquadDetailedInfo();
                KillAllJobs();
                _ourSquadInfoLoadingJob = new Job(waitForOurSquadInfo()); //after that the squad form will be show
                return;
            }
        }
        CloseForms();
        InitSquadData();
    }

    /// <summary>
    /// Builds the action from _changeRoleTo. For commander, a locally cached role of 0 is changed
    /// to 2 before the action is sent. If neither role matches, no action is sent and the view
    /// simply reloads.
    /// </summary>
    private void ProcessPromote()
    {
        if (!string.IsNullOrEmpty(_clickedUserUID))
        {
            ActionBase action = null;
            if (_changeRoleTo == SquadMemberRole.commander)
            {
                if (ClassSingleton<LibModel>.Instance.OurSquadBasicInfo != null && ClassSingleton<LibModel>.Instance.OurSquadBasicInfo.role == 0)
                {
                    ClassSingleton<LibModel>.Instance.OurSquadBasicInfo.role = 2;
                }
                action = new SquadMakeCommanderAction(_squad.Code, _squad.State, _squad.ObjectId, _clickedUserUID);
            }
            
            if (_changeRoleTo == SquadMemberRole.sergeant)
            {
                action = new SquadMakeSergeantAction(_squad.Code, _squad.State, _squad.ObjectId, _clickedUserUID);
            }

            if (action != null)
            {
                if (ExecuteAction(action, true))
                {
                    //squad info is unloaded here
                    SetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.FormSquadControlConstants.LoadingSquadInfo, GlobalConstants.DialogStrings.Ok);
                    ShowForm(FindForm<FormMessageBox>());
                    ClassSingleton<LibModel>.Instance.ResetOurSquadDetailedInfo();
                    KillAllJobs();
                    _ourSquadInfoLoadingJob = new Job(waitForOurSquadInfo()); //after that the squad form will be show
                    return;
                }
            }
        }
        CloseForms();
        InitSquadData();
    }

    /// <summary>
    /// Sends the recruit action for the stored uid, then follows the same reload paths as the other
    /// member actions.
    /// </summary>
    private void ProcessDemote()
    {
        if (!string.IsNullOrEmpty(_clickedUserUID))
        {
            SquadMakeRecruitAction action = new SquadMakeRecruitAction(_squad.Code, _squad.State, _squad.ObjectId, _clickedUserUID);
            if (ExecuteAction(action, true))
            {
                //squad info is unloaded here
                SetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.FormSquadControlConstants.LoadingSquadInfo, GlobalConstants.DialogStrings.Ok);
                ShowForm(FindForm<FormMessageBox>());
                ClassSingleton<LibModel>.Instance.ResetOurSquadDetailedInfo();
                KillAllJobs();
                _ourSquadInfoLoadingJob = new Job(waitForOurSquadInfo()); //after that the squad form will be show
                return;
            }
        }
        CloseForms();
        InitSquadData();
    }

    /// <summary>
    /// Removes the stored member from the squad and waits for the squad info to reload before
    /// showing the form again.
    /// </summary>
    private void ProcessKick()
    {
        if (!string.IsNullOrEmpty(_clickedUserUID))
        {
            SquadKickAction action = new SquadKickAction(_squad.Code, _squad.State, _squad.ObjectId, _clickedUserUID);
            if (ExecuteAction(action, true))
            {
                //squad info is unloaded here
                SetupMessageBox(GlobalConstants.DialogStrings.Connecting, GlobalConstants.FormSquadControlConstants.LoadingSquadInfo, GlobalConstants.DialogStrings.Ok);
                ShowForm(FindForm<FormMessageBox>());
                ClassSingleton<LibModel>.Instance.ResetOurSquadDetailedInfo();
                KillAllJobs();
                _ourSquadInfoLoadingJob = new Job(waitForOurSquadInfo()); //after that the squad form will be show
                return;
            }
        }
        CloseForms();
        InitSquadData();
    }

    /// <summary>
    /// Returns an empty string when the name is valid, otherwise the error text after showing it in
    /// the message box. The name is trimmed, then checked against the configured minimum and
    /// maximum lengths; with a minimum of 3, "  ab " fails as "ab".
    /// </summary>
    private string ValidateSquadParams(string name, string description)
    {
        name = name.Trim();
        if (string.IsNullOrEmpty(name) || name.Length < ConfigConstants.squad_name_min_chars || name.Length > ConfigConstants.squad_name_max_chars )
        {
            SetupMessageBox(GlobalConstants.FormSquadControlConstants.SquadSavingError, GlobalConstants.FormSquadControlConstants.SquadNameValidationError, GlobalConstants.DialogStrings.Ok);
            ShowMessageBoxWithButtons();

            return GlobalConstants.FormSquadControlConstants.SquadNameValidationError;
        }
        
        return string.Empty;
    }

    private void NoHandler()
    {
        CloseForm(FindForm<FormMessageBoxYesNo>());
    }

    private void KillOurSquadInfoLoadingJob()
    {
        if (_ourSquadInfoLoadingJob != null)
            _ourSquadInfoLoadingJob.kill();
    }

    /// <summary>
    /// Polls once per frame with no timeout; the callers kill it before starting a replacement.
    /// </summary>
    private IEnumerator waitForOurSquadInfo()
    {
        while(ClassSingleton<LibModel>.Instance.OurSquadInfoLoadingState != LoadingStateEnum.LOADED)
        {
            //wait
            yield return null;
        }
        InitSquadControlForm();
    }

    /// <summary>
    /// Final step of loading: closes the loading box, refreshes online flags, sorts members, fills
    /// the form, shows the history spinner if chat is down, refreshes the request button and shows
    /// the form. Nothing is shown when detail info is still null.
    /// </summary>
    private void InitSquadControlForm()
    {
        CloseForm(FindForm<FormMessageBox>());
        FormSquadControl squadControl = FindForm<FormSquadControl>();
        if (squadControl != null && ClassSingleton<LibModel>.Instance.OurSquadInfo != null)
        {
            UpdateSquadMembersStatus(ClassSingleton<LibModel>.Instance.OurSquadInfo.members);
            SortSquadMembers(ClassSingleton<LibModel>.Instance.OurSquadInfo.members);
            squadControl.UpdateSquadInfoData(ClassSingleton<LibModel>.Instance.OurSquadInfo);
            if (!SmartFoxManager.isInstantinated || !SmartFoxManager.Instance.isSquadChatAvailable())
            {
                squadControl.ShowLoadingMessagesHistoryAndHideChatScroll();
            }
         
            UpdateRequestsButton();

            ShowForm(squadControl);
        }
    }

    /// <summary>
    /// Ranks members in place using two sorts. The first orders by old_fame and writes old_rank;
    /// the second orders by fame and writes rank. Higher fame comes first, ties go by name, and
    /// null names become empty strings. The current user's fame and level are refreshed from
    /// UserInfo first; a single member gets rank 1 for both.
    /// </summary>
    public static void SortSquadMembers(SyncData.SquadMember[] listForSort)
    {
        if (listForSort == null || listForSort.Length == 0)
        {
            return;
        }

        if (listForSort.Length == 1)
        {
            listForSort[0].rank = 1;
            listForSort[0].old_rank = 1;
            return;
        }

        SyncData.SquadMember currentUser = System.Array.Find(listForSort, u => u.uid == MonoSingleton<UserInfo>.Instance.uniqueIdentifier);
        if (currentUser != null)
        {
            currentUser.fame = MonoSingleton<UserInfo>.Instance.fame;
            currentUser.level = MonoSingleton<UserInfo>.Instance.level;
        }
        
        // Returning 1 when p1 has less fame puts higher fame first; for example, fames 500 and 300
        // give ranks 1 and 2.
        System.Array.Sort<SyncData.SquadMember>(listForSort, delegate(SyncData.SquadMember p1, SyncData.SquadMember p2)
        {
            int fameOne = p1.old_fame;
            int fameTwo = p2.old_fame;

            if (p1.type == 3)
            {
                // Type-3 members are shifted down by the same constant on both sides. Two type-3
                // members still compare by fame, but a type-3 member ranks below a non-type-3
                // member unless their fames differ by more than that constant.
                fameOne = p1.old_fame - 16769023;
            }
            if (p2.type == 3)
            {
                fameTwo = p2.old_fame - 16769023;
            }

            if (p1.name == null)
            {
                p1.name = string.Empty;
            }

            if (p2.name == null)
            {
                p2.name = string.Empty;
            }

            // Equal fame falls back to string.CompareTo on names, so "Ann" comes before "Bob".
            if (fameOne == fameTwo)
            {
                return p1.name.CompareTo(p2.name);
            }

            if (fameOne < fameTwo)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        });

        // Positions are 1-based: the first entry after the old-fame sort gets old_rank 1.
        for (int i = 0; i < listForSort.Length; i++)
        {
            listForSort[i].old_rank = (i + 1);
        }


        // Same comparison as the first sort, but on current fame. Rank against old_rank shows how
        // each member has moved.
        System.Array.Sort<SyncData.SquadMember>(listForSort, delegate(SyncData.SquadMember p1, SyncData.SquadMember p2)
        {
            int fameOne = p1.fame;
            int fameTwo = p2.fame;

            if (p1.type == 3)
            {
                fameOne = p1.fame - 16769023;
            }
            if (p2.type == 3)
            {
                fameTwo = p2.fame - 16769023;
            }

            if (p1.name == null)
            {
                p1.name = string.Empty;
            }

            if (p2.name == null)
            {
                p2.name = string.Empty;
            }

            if (fameOne == fameTwo)
            {
                return p1.name.CompareTo(p2.name);
            }

            if (fameOne < fameTwo)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        });

        for (int i = 0; i < listForSort.Length; i++)
        {
            listForSort[i].rank = (i + 1);
        }
    }

    /// <summary>
    /// Runs only once per tool. Jobs are killed before base teardown so no coroutine reaches forms
    /// that are being removed. The unread counter is updated unless the whole view is being
    /// destroyed.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
        {
            return;
        }
        
        KillAllJobs();
        base.Destroy(stopAllJobs);
        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;
        if (tool != null && !((BuilderMapView)View).Destroying)
        {
            tool.UpdateNewMessagesCounter();
        }
    }

    private void CloseSquadHandler()
    {
        Destroy();
    }
    
    /// <summary>
    /// Tries to rejoin the chat room only when the box was raised by ReconnectMessage, chat is
    /// still down, and the player is in a squad. The flag is cleared on every close.
    /// </summary>
    private void CloseMessageBoxHandler(object obj)
    {
        if (_reconnect && !SmartFoxManager.Instance.isSquadChatAvailable() && ClassSingleton<LibModel>.Instance.IsInSquad)
        {
            SmartFoxManager.Instance.ConnectToSFOrChangeSquadRoom(ClassSingleton<LibModel>.Instance.squadId);
        }

        _reconnect = false;
        FormMessageBox dialog = FindForm<FormMessageBox>();
        CloseForm(dialog);
    }
    
    /// <summary>
    /// When squad chat is down, the typed text goes back into the input and the reconnect box is
    /// shown; otherwise the message is sent to the squad room.
    /// </summary>
    private void SendMessageHanlder(string message)
    {
        if (!SmartFoxManager.Instance.isSquadChatAvailable())
        {
            FormSquadControl squadControl = FindForm<FormSquadControl>();
            if (squadControl != null)
            {
                squadControl.RestoreMessage(message);
            }
            ReconnectMessage();
        }
        else
        {
            SmartFoxManager.Instance.SendChatMessageToSquad(message);
        }
    }

    /// <summary>
    /// Sets the flag that makes closing this box try to reconnect the squad chat.
    /// </summary>
    private void ReconnectMessage()
    {
        _reconnect = true;
        SetupMessageBox(GlobalConstants.DialogStrings.Error, GlobalConstants.FormSquadControlConstants.ChatConnectionError, GlobalConstants.DialogStrings.Reconnect);
        ShowMessageBoxWithButtons();
    }

    /// <summary>
    /// Public way for other tools to refresh members' online state without a specific user.
    /// </summary>
    public void RefreshMembers()
    {
        UpdateUserStatus(null);
    }
}

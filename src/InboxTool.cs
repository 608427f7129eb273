/*
 * Runs the inbox window. It binds the inbox form's buttons to handlers and fills the inbox list
 * from LibModel's inbox actions. It also keeps a newest-first list of global chat messages for the
 * chat scroll. Opening the inbox asks SmartFoxManager to connect or join global chat; the login
 * event then joins global chat, and the history-loaded event rebuilds the chat list through a Job
 * that yields between reading history and redrawing. Live chat messages are pushed onto the front
 * of the same list, and destroying the tool leaves global chat and resets the builder's inbox
 * counter.
 */
using System;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class InboxTool : ToolBase
{
    /// <summary>
    /// Read in OnChildRemoved: while false, closing a child tool shows the inbox form again; when
    /// true the inbox stays closed.
    /// </summary>
    public bool CloseClicked;

    /// <summary>
    /// Chat messages for the chat scroll, newest first: GetChatHistory fills it from the sorted
    /// history and NewMessageHandler inserts live messages at index 0 to keep that order. Muted
    /// senders are left out on both paths.
    /// </summary>
    private List<SyncData.ChatMessage> _messagesQueue = new List<SyncData.ChatMessage>();
    /// <summary>
    /// Set by ReconnectMessage so that closing the error box retries the connection;
    /// CloseMessageBoxHandler clears it on every close.
    /// </summary>
    private bool _reconnect;
    /// <summary>
    /// Latched after the first accepted visit so a second click does not start the loading blur and
    /// Destroy again.
    /// </summary>
    private bool _visitClicked;
    /// <summary>
    /// This flag and the report flag below block a second mute or report dialog while one is open;
    /// MessageBoxYesNoHandlerNo resets both, and the Yes path also runs through it.
    /// </summary>
    private bool _muteClicked;
    private bool _reportClicked;
    /// <summary>
    /// Target uid and message text captured when the mute or report dialog opens, read back by
    /// MessageBoxYesNoHandlerYes once the user confirms.
    /// </summary>
    private string _uidToMuteOrReport = string.Empty;
    private string _muteOrReportMessage = string.Empty;
    /// <summary>
    /// The running chat refresh, kept so UpdateChatScroll and Destroy can kill it before another
    /// starts or the tool goes away.
    /// </summary>
    private Job _updateScrollJob;

    public InboxTool(MapView view)
        : base(view)
    {
    }

    public static Type[] ToolForms = new[] { typeof(FormInbox), typeof(FormMessageBox), typeof(FormMessageBoxYesNo) };

    protected override void OnChildRemoved()
    {
        // The view is cast without a check, so this tool expects a BuilderMapView; while the view
        // itself is being torn down nothing is shown again.
        var builderMapView = View as BuilderMapView;

        if (builderMapView.Destroying)
        {
            return;
        }

        if (!CloseClicked)
        {
            // A child tool such as the squad view hid the inbox through AddChildTool, so the inbox
            // form is shown again and its widgets refreshed.
            var form = FindForm<FormInbox>();
            if (form != null)
            {
                ShowForm(form);
                form.UpdateWidgets();
            }
        }
    }

    public override void AddChildTool(ToolBase nextTool)
    {
        // Hides the inbox forms before the child opens its own; OnChildRemoved shows them again
        // later.
        CloseForms();
        base.AddChildTool(nextTool);
    }

    protected override void Initialize()
    {
        // Chat events drive the chat list: login joins global chat, history loading rebuilds the
        // list, and each new public message is added live.
        SmartFoxManager.onNewGlobalChatPublicMessage += NewMessageHandler;
        SmartFoxManager.onHistoryLoaded += HistoryloadedHandler;
        SmartFoxManager.onLoggedIn += OnSFLoginHandler;

        // The friends event is hooked only if SocialAPI already exists at this point.
        if (SocialAPI.isInstantinated)
        {
            SocialAPI.fbFriendsGotEvent += RebindFriendsAndRefreshInboxMessagesScroll;
        }

        LibModel.get.InboxMessageAdded += InboxMessageAddedHandler;
    }

    protected override void UnsubscribeToEvents()
    {
        // Each singleton is checked before unsubscribing because it may already be gone when the
        // tool is torn down.
        if (SmartFoxManager.isInstantinated)
        {
            SmartFoxManager.onNewGlobalChatPublicMessage -= NewMessageHandler;
            SmartFoxManager.onHistoryLoaded -= HistoryloadedHandler;
            SmartFoxManager.onLoggedIn -= OnSFLoginHandler;
        }

        if (SocialAPI.isInstantinated)
        {
            SocialAPI.fbFriendsGotEvent -= RebindFriendsAndRefreshInboxMessagesScroll;
        }

        if (LibModel.isInstantinated)
        {
            LibModel.get.InboxMessageAdded -= InboxMessageAddedHandler;
        }
    }

    private void InboxMessageAddedHandler()
    {
        var form = FindForm<FormInbox>();

        if (form != null)
        {
            // A new inbox action resets scroll positions, shows the loading state and fills the
            // list at once; the list is filled again after friends are rebound.
            form.ResetInboxScrollPositions();
            form.ShowLoadingMessageAndHideInboxMessagesScroll();
            form.UpdateInboxMessagesScrollList(GetInboxMessages());
            RebindFriendsAndRefreshInboxMessagesScroll();
        }
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormInbox).Name)
        {
            // The seven handlers hooked here must match the seven unhooked in RemoveAllForms.
            var form = GUIBehaviour.get.FindForm<FormInbox>();
            Forms.Add(form);

            form.OnCloseCallback += CloseSquadHandler;
            form.OnVisitCallback += VisitHandler;
            form.OnViewSquadCallback += ViewSquadHandler;
            form.OnMuteCallback += MuteHandler;
            form.OnReportCallback += ReportHandler;
            form.OnSendMessageCallback += SendMessageHanlder;
            form.InboxMessageButtonClicked += InboxButtonClickedHandler;

            // Both scrolls start in their loading state; the inbox list is filled just below,
            // while the chat side waits for chat history to arrive.
            form.ResetScrollsPositions();
            form.ShowLoadingMessageAndHideInboxMessagesScroll();
            form.ShowLoadingMessagesHistoryAndHideChatGroup();

            ShowForm(form);

            form.ClearChatScrollList();
            form.UpdateInboxMessagesScrollList(GetInboxMessages());
            RebindFriendsAndRefreshInboxMessagesScroll();

            // Connecting comes last, after the form is added and shown, so the login and history
            // handlers that follow find it.
            SmartFoxManager.get.ConnectToSFOrJoinGlobalChat();
        }
        
        if (type == typeof(FormMessageBox).Name)
        {
            var form = GUIBehaviour.get.FindForm<FormMessageBox>();
            form.OnClose += CloseMessageBoxHandler;
            form.OnOk += CloseMessageBoxHandler;
            Forms.Add(form);
        }

        if (type == typeof(FormMessageBoxYesNo).Name)
        {
            var form = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
            form.YesCallback += MessageBoxYesNoHandlerYes;
            form.NoCallback += MessageBoxYesNoHandlerNo;
            Forms.Add(form);
        }
    }

    /// <summary>
    /// Returns every inbox action when the social user has_gc; otherwise entries flagged
    /// google_quest are dropped and the rest kept in order. Example: actions A, B (google_quest), C
    /// give A, C without has_gc and all three with it.
    /// </summary>
    public SyncData.InboxMessage[] GetInboxMessages()
    {
        if (SocialAPI.get.SocialUser.has_gc())
        {
            return LibModel.get.InboxActions.ToArray();
        }

        var inboxMessages = new List<SyncData.InboxMessage>();

        foreach (var inboxMessage in LibModel.get.InboxActions)
        {
            if (inboxMessage.google_quest)
            {
                continue;
            }

            inboxMessages.Add(inboxMessage);
        }

        return inboxMessages.ToArray();
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormInbox).Name);
        AddForm(typeof(FormMessageBox).Name);
        AddForm(typeof(FormMessageBoxYesNo).Name);
    }

    public override void RemoveAllForms()
    {
        // Each form is unhooked only if found; the handlers mirror those added in AddForm.
        var form = FindForm<FormInbox>();
        if (form != null)
        {
            form.OnCloseCallback -= CloseSquadHandler;
            form.OnSendMessageCallback -= SendMessageHanlder;
            form.OnVisitCallback -= VisitHandler;
            form.OnViewSquadCallback -= ViewSquadHandler;
            form.OnMuteCallback -= MuteHandler;
            form.OnReportCallback -= ReportHandler;
            form.InboxMessageButtonClicked -= InboxButtonClickedHandler;
        }

        var okForm = FindForm<FormMessageBox>();
        if (okForm != null)
        {
            okForm.OnOk -= CloseMessageBoxHandler;
            okForm.OnClose -= CloseMessageBoxHandler;
        }

        var yesNoForm = FindForm<FormMessageBoxYesNo>();
        if (yesNoForm != null)
        {
            yesNoForm.YesCallback -= MessageBoxYesNoHandlerYes;
            yesNoForm.NoCallback -= MessageBoxYesNoHandlerNo;
        }
    }

    private void InboxButtonClickedHandler(SyncData.InboxMessage message)
    {
        // ExecuteInboxMessage reports failure as a non-empty string; null or empty means the
        // message ran, so its sound plays and the list is rebuilt.
        string error = LibModel.get.ExecuteInboxMessage(message);

        if (!string.IsNullOrEmpty(error))
        {
            ShowMessage(error, MessageDetailsType.Critical);
        }
        else
        {
            if (!string.IsNullOrEmpty(message.sound_id))
            {
                MapView.PlaySound2D(message.sound_id);
            }

            var form = FindForm<FormInbox>();
            if (form != null)
            {
                form.UpdateInboxMessagesScrollList(GetInboxMessages());
            }
        }
    }

    private void CloseMessageBoxHandler(object obj)
    {
        // Retries only when this box was the reconnect prompt and chat is still down; the chat
        // group goes back to its loading state while connecting.
        if (_reconnect && !SmartFoxManager.get.isGlobalChatAvailable())
        {
            var form = FindForm<FormInbox>();
            if (form != null)
            {
                form.ShowLoadingMessagesHistoryAndHideChatGroup();
            }

            SmartFoxManager.get.ConnectToSFOrJoinGlobalChat();
        }

        // Cleared on every close so a later, unrelated message box does not trigger a reconnect.
        _reconnect = false;

        var msgForm = FindForm<FormMessageBox>();
        CloseForm(msgForm);
    }

    private void SendMessageHanlder(string message)
    {
        // With global chat down, the typed text is put back in the input so it is not lost, and
        // the user is offered a reconnect.
        if (!SmartFoxManager.get.isGlobalChatAvailable())
        {
            var form = FindForm<FormInbox>();
            if (form != null)
            {
                form.RestoreMessage(message);
            }

            ReconnectMessage();
        }
        else
        {
            SmartFoxManager.get.SendChatMessageToGlobalChat(message);
        }
    }

    private void ReconnectMessage()
    {
        // The flag is set before the box opens so that closing it reconnects.
        _reconnect = true;
        SetupMessageBox(GlobalConstants.DialogStrings.Error,
            GlobalConstants.FormSquadControlConstants.ChatConnectionError, (GlobalConstants.DialogStrings.Reconnect));
        ShowMessageBoxWithButtons();
    }

    private void CloseSquadHandler()
    {
        Destroy();
    }

    private void NewMessageHandler(SyncData.ChatMessage msg)
    {
        // Mute
        if (ChatMuteHelper.IsMuted(msg.sender_uid))
        {
            return;
        }

        var form = FindForm<FormInbox>();
        if (form != null)
        {
            // Inserted at the front so the list stays newest first like GetChatHistory's output;
            // messages arriving while the form is missing are not queued.
            _messagesQueue.Insert(0, msg);

            form.UpdateChatScrollList(_messagesQueue);

            // player`s message
            if (msg.sender_uid == UserInfo.get.uniqueIdentifier)
            {
                form.ChatScrollList.ScrollInstantlyToBeginAndLiftDownOneElement();
            }
            else
            {
                form.ChatScrollList.ScrollLiftDownOneElement();
            }

            // IsItOurs decides the received sound separately from the uid check above.
            if (!msg.IsItOurs())
            {
                MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "message_recd"));
            }
        }
    }

    private void OnSFLoginHandler()
    {
        SmartFoxManager.get.ConnectToGlobalChat();
    }

    private void HistoryloadedHandler()
    {
        UpdateChatScroll();
    }

    private void GetChatHistory()
    {
        // Without an available global chat, the current list is kept unchanged.
        if (!SmartFoxManager.isInstantinated || !SmartFoxManager.get.isGlobalChatAvailable())
        {
            return;
        }

        _messagesQueue.Clear();

        var globalChatMessages = SmartFoxManager.get.GlobalChatMessages();
        // Comparing r to l sorts by descending timestamp. Example: timestamps 5, 9, 7 become 9, 7,
        // 5.
        globalChatMessages.Sort((l, r) => r.timestamp.CompareTo(l.timestamp));

        for (var i = 0; i < globalChatMessages.Count; i++)
        {
            // Removes Muted users from chat
            if (ChatMuteHelper.IsMuted(globalChatMessages[i].sender_uid))
            {
                continue;
            }

            _messagesQueue.Add(globalChatMessages[i]);

            // The cap is checked after each add and counts only kept messages. Example: with a cap
            // of 50 and 80 messages of which 10 are muted, the 50 newest unmuted ones are kept.
            if (_messagesQueue.Count >= ConfigConstants.global_chat_max_messages)
            {
                break;
            }
        }
    }

    private void VisitHandler(string playerUid)
    {
        var visitAction = new VisitAction(playerUid);

        // Only a visit action that ExecuteAction accepts starts loading and closes the tool.
        if (ExecuteAction(visitAction, false))
        {
            if (_visitClicked)
            {
                return;
            }

            _visitClicked = true;

            App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true);
            Destroy();
        }
    }

    private void MuteHandler(string uid, string name, string message)
    {
        if (_muteClicked)
        {
            return;
        }

        _muteClicked = true;

        // The action constant passed to SetMessage comes back to MessageBoxYesNoHandlerYes, which
        // tells mute from report by comparing against it; the target is stored only when the
        // dialog exists.
        var form = FindForm<FormMessageBoxYesNo>();
        if (form != null)
        {
            _uidToMuteOrReport = uid;
            _muteOrReportMessage = message;

            // Changes dialog text depending on priefs setting
            form.SetMessage(GlobalConstants.DialogStrings.MutePlayerDialogTitle,
                string.Format(Feature.SaveToPrefMutedPlayersInChat() ? GlobalConstants.DialogStrings.MutePlayerDialogMessage : GlobalConstants.DialogStrings.MutePlayerThisSessionDialogMessage, name),
                GlobalConstants.FormInboxConstants.MuteAction);

            ShowForm(form);
        }
    }

    private void ReportHandler(string uid, string name, string message)
    {
        if (_reportClicked)
        {
            return;
        }
        _reportClicked = true;

        var form = FindForm<FormMessageBoxYesNo>();
        if (form != null)
        {
            _uidToMuteOrReport = uid;
            _muteOrReportMessage = message;

            form.SetMessage(GlobalConstants.DialogStrings.ReportPlayerDialogTitle,
                string.Format(GlobalConstants.DialogStrings.ReportPlayerDialogMessage, name),
                GlobalConstants.FormInboxConstants.ReportAction);

            ShowForm(form);
        }
    }

    private void ViewSquadHandler(int squadId)
    {
        // Zero is treated as no squad and ignored.
        if (squadId == 0)
        {
            return;
        }

        // The inbox forms close and any current child is removed before the squad view opens.
        CloseForms();
        RemoveChildTool();

        // The squad view opens only when the main builder tool is active and its login check
        // passes.
        if (View.ActiveTool is MainBuilderTool && (View.ActiveTool as MainBuilderTool).OpenLoginCheck())
        {
            var squadInfoTool = new SquadInfoTool(View, null, squadId,
                FormSquadInfo.Mode.View,
                FormSquadInfo.ContentType.Members);
            squadInfoTool.SetupTool();
            AddChildTool(squadInfoTool);
        }
    }

    private void MessageBoxYesNoHandlerYes(object obj)
    {
        // Runs the No handler first to close the dialog and reset the click latches, then applies
        // the chosen action.
        MessageBoxYesNoHandlerNo();

        var message = obj.ToString();

        if (message == GlobalConstants.FormInboxConstants.MuteAction)
        {
            // After muting, the list is rebuilt from history so the muted sender's messages
            // disappear.
            ChatMuteHelper.Mute(_uidToMuteOrReport);

            var form = FindForm<FormInbox>();
            if (form != null)
            {
                form.ShowLoadingMessagesHistoryAndHideChatGroup();
            }

            UpdateChatScroll();
        }
        else if (message == GlobalConstants.FormInboxConstants.ReportAction)
        {
            ChatMuteHelper.Report(_uidToMuteOrReport, _muteOrReportMessage);
        }
    }

    private void UpdateChatScroll()
    {
        // Only one refresh runs at a time: the previous job is killed before a new one starts.
        KillUpdateScrollJobJob();
        _updateScrollJob = new Job(this.UpdateChatScrollRoutine());
    }

    private System.Collections.IEnumerator UpdateChatScrollRoutine()
    {
        var form = FindForm<FormInbox>();
        if (form != null)
        {
            // The two yields split the work: history is read after one yield and the list redrawn
            // after the next.
            yield return null;
            GetChatHistory();
            yield return null;
            form.UpdateChatScrollList(_messagesQueue);
        }
    }

    private void KillUpdateScrollJobJob()
    {
        if (_updateScrollJob != null)
        {
            _updateScrollJob.kill();
        }
    }

    private void MessageBoxYesNoHandlerNo()
    {
        _muteClicked = false;
        _reportClicked = false;

        var form = FindForm<FormMessageBoxYesNo>();
        CloseForm(form);
    }

    private void RebindFriendsAndRefreshInboxMessagesScroll()
    {
        // The callback looks the form up again because it may have closed by the time friends are
        // bound.
        SocialAPI.get.bindFriends(() =>
        {
            var form = FindForm<FormInbox>();
            if (form != null)
            {
                form.UpdateInboxMessagesScrollList(GetInboxMessages());
            }
        });
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // Guards against running teardown twice.
        if (_isDestroying)
        {
            return;
        }

        KillUpdateScrollJobJob();

        var builderTool = View.ActiveTool as MainBuilderTool;

        // The inbox counter is reset only while the view stays alive; global chat is left whenever
        // the manager exists.
        if (builderTool != null && !(View as BuilderMapView).Destroying)
        {
            builderTool.ResetInboxCounterAndSave();
        }

        if (SmartFoxManager.isInstantinated)
        {
            SmartFoxManager.get.LeaveGlobalChat();
        }

        base.Destroy(stopAllJobs);
    }
}

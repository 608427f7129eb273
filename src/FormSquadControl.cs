/*
 * Shows the player's own squad and turns its clicks into callbacks. The tool pushes squad info,
 * members and chat messages in through the public Update, Show and Fadeout methods. The form keeps
 * only the last squad, the ordered member rows and the member whose menu is open.
 * UpdateScrollMembersData must run before UpdateScrollSquadMembers, which reads the kept rows to
 * show the applicant buttons and to refill the list; the player's own role is looked up in those
 * same rows. A member's row menu is built by MemberItemMenu_PureMessage and answered by
 * SquadItemMenuButtonClicked_PureMessage through the remembered member.
 */
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

/// <summary>
/// The own squad's window: the squad's header, the squad chat with its input line (join requests,
/// donation requests and shared replays arrive as chat messages), the members list with applicants
/// first, the reinforcement request button with its cost or countdown, and the leave and info
/// buttons. A member row's menu offers what the player's role allows over that member.
/// </summary>
public class FormSquadControl : ChatInputForm
{
    public Callback OnCloseCallback;
    public CallbackSquad OnLeaveSquadCallback;
    public CallbackSquad OnSquadRequestCallback;
    public CallbackSquad OnSquadInfoCallback;
    public Callback OnAcceptAllClicked;
    public Callback OnRejectAllClicked;
    public CallbackSS OnPromoteToSergeantCallback;
    public CallbackSS OnPromoteToCommanderCallback;
    public CallbackSS OnAcceptMenuCallback;
    public CallbackSS OnRejectMenuCallback;
    public CallbackSS OnDemoteToRecruitCallback;
    public CallbackS OnVisitCallback;
    public CallbackSS OnKickCallback;
    public CallbackCM OnDonateChatMessageClicked;
    public CallbackObject ReplayClicked;
    public CallbackCM FadeoutCompleted;

    public PureWidget ContentGroup;
    public PureFXFLabelWidget LoadingText;

    public PureFXFLabelWidget SquadNameText;
    public PureFXFLabelWidget MembersCountText;
    public PureFXFLabelWidget TotalFameText;
    public BadgeWidget Badge;
    public PureFXFLabelWidget LeaveButtonText;

    public PureWidget ChatGroup;
    public PureScrollList ChatScrollList;
    public PureFXFLabelWidget ChatLoadingText;

    public PureScrollList MembersScrollList;
    public PureWidget ApplicantsButtonsGroup;
    public PureFXFLabelWidget AcceptAllButtonText;
    public PureFXFLabelWidget RejectAllButtonText;

    public PureButton RequestButton;
    public PureFXFLabelWidget RequestButtonText;
    public IconValueCostCounter RequestCostCounter;
    public PureWidget RequestTimerGroup;
    public PureFXFLabelWidget RequestTimerText;

    /// <summary>
    /// The last squad passed to UpdateSquadInfoData, possibly null. The leave, info and request
    /// callbacks receive it as it is, so before the squad has loaded they get null.
    /// </summary>
    private SyncData.SquadInfo _squad;
    /// <summary>
    /// The rows of the members list in display order, including separator rows that carry only
    /// separator_text. UpdateScrollMembersData rebuilds it, and MyRole searches it for the player.
    /// </summary>
    private List<SyncData.SquadMember> _members = new List<SyncData.SquadMember>();
    /// <summary>
    /// The member whose row menu was opened last. It stays set until the next menu opens, so a menu
    /// click is answered for that member.
    /// </summary>
    private SyncData.SquadMember _menuMember;
    /// <summary>
    /// Holds one fade-out job per chat message. A new fade for the same message kills the old job
    /// first. A job removes its own entry when it completes.
    /// </summary>
    private readonly Dictionary<SyncData.ChatMessage, Job> _fadeoutJobs = new Dictionary<SyncData.ChatMessage, Job>();

    protected override void OnEnable()
    {
        base.OnEnable();
        LeaveButtonText.Text = GlobalConstants.FormSquadControlConstants.SquadInfoLeaveButton;
        AcceptAllButtonText.Text = GlobalConstants.FormSquadControlConstants.AcceptAllBtnTextSquadItemWidget;
        RejectAllButtonText.Text = GlobalConstants.FormSquadControlConstants.RejectAllBtnTextSquadItemWidget;
    }

    protected override void OnDestroy()
    {
        // Kills the fade-out jobs that are still waiting, so that none of them calls back into
        // this form after it is destroyed.
        foreach (var job in _fadeoutJobs.Values)
        {
            JobHelper.kill_job(job);
        }
        _fadeoutJobs.Clear();
        base.OnDestroy();
    }

    #region squad

    public void ShowLoadingMessageAndHideContent()
    {
        LoadingText.Text = GlobalConstants.FormSquadControlConstants.LoadingSquadInfo;
        LoadingText.Active = true;
        ContentGroup.Active = false;
    }

    /// <summary>
    /// Null while the squad is still loading: the loading text stays.
    /// </summary>
    public void UpdateSquadInfoData(SyncData.SquadInfo squad)
    {
        _squad = squad;
        // The squad is stored even when it is null, but the shown texts and the loading state are
        // left as they are.
        if (squad == null)
        {
            return;
        }

        LoadingText.Active = false;
        ContentGroup.Active = true;
        SquadNameText.Text = squad.name;
        // For example, 12 members with a maximum of 30 show as "12/30".
        MembersCountText.Text = string.Format("{0}/{1}", squad.members_count, ConfigConstants.squad_max_members);
        TotalFameText.Text = PureTextHelper.ToDigitNumber(squad.total_fame);
        // Without a badge, the badge widget keeps whatever it showed before.
        if (squad.badge != null)
        {
            Badge.InitWithBadge(squad.badge);
        }
    }

    private void Leave_PureMessage(object sender)
    {
        // Like the other button handlers, this closes any open member menu before passing the
        // click on.
        SelectedItemMenu.Hide();
        if (OnLeaveSquadCallback != null)
        {
            OnLeaveSquadCallback(_squad);
        }
    }

    private void SquadInfo_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (OnSquadInfoCallback != null)
        {
            OnSquadInfoCallback(_squad);
        }
    }

    private void Close_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }

    public void ResetScrollsPositions()
    {
        ChatScrollList.ResetScroll();
        MembersScrollList.ResetScroll();
    }

    #endregion

    #region reinforcement request

    /// <summary>
    /// showCost puts the cost on the button instead of its text; enabled decides whether it can be
    /// pressed.
    /// </summary>
    public void SetupRequestCostValue(CostValueType cost, bool showCost, string buttonText, bool enabled)
    {
        RequestButton.Active = true;
        RequestButton.Enabled = enabled;
        RequestButton.SetGrayscalesValueForStates(!enabled);
        RequestButtonText.Text = buttonText;

        // A null cost hides the counter even when showCost asks for it.
        if (showCost && cost != null)
        {
            RequestCostCounter.Setup(cost);
            RequestCostCounter.Show();
        }
        else
        {
            RequestCostCounter.Hide();
        }
    }

    /// <summary>
    /// seconds until the running request is formed.
    /// </summary>
    public void ShowRequestReinforcementTimer(int seconds)
    {
        RequestTimerGroup.Active = true;
        // A negative count of seconds is shown as zero.
        RequestTimerText.Text = FormUtility.FormatSeconds(Mathf.Max(0, seconds), false, true);
        // The timer takes the button's place; HideRequestReinforcementTimer brings the button
        // back.
        RequestButton.Active = false;
    }

    public void HideRequestReinforcementTimer()
    {
        RequestTimerGroup.Active = false;
        RequestButton.Active = true;
    }

    private void Request_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (OnSquadRequestCallback != null)
        {
            OnSquadRequestCallback(_squad);
        }
    }

    #endregion

    #region members

    /// <summary>
    /// Keeps the members for the list: applicants first, under the applications header, then the
    /// members in the order given.
    /// </summary>
    public void UpdateScrollMembersData(SyncData.SquadMember[] members)
    {
        // The rows are cleared first, so a null array leaves the list empty.
        _members.Clear();
        if (members == null)
        {
            return;
        }

        // Example: A (apprentice), B (recruit) and C (commander) become the applications header,
        // A, the members header, B, C. Without applicants the rows are just B, C, with no headers.
        var applicants = members.Where(m => (SquadMemberRole)m.type == SquadMemberRole.apprentice).ToList();
        var others = members.Where(m => (SquadMemberRole)m.type != SquadMemberRole.apprentice).ToList();
        if (applicants.Count > 0)
        {
            _members.Add(new SyncData.SquadMember { separator_text = GlobalConstants.FormSquadControlConstants.ApplicationsHeader });
            _members.AddRange(applicants);
            _members.Add(new SyncData.SquadMember { separator_text = GlobalConstants.FormSquadControlConstants.SquadInfoTitlesMembers });
        }
        _members.AddRange(others);
    }

    public void UpdateScrollSquadMembers()
    {
        // Separator rows are skipped, so only real applicants count.
        bool hasApplicants = _members.Exists(m => m.separator_text == null && (SquadMemberRole)m.type == SquadMemberRole.apprentice);
        // The accept-all and reject-all buttons appear only when there are applicants and the
        // player is a sergeant or commander.
        ApplicantsButtonsGroup.Active = hasApplicants && CanAnswerApplicants(MyRole);
        MembersScrollList.Refresh(_members.Cast<IScrollItemData>().ToList());
    }

    private SquadMemberRole MyRole
    {
        get
        {
            string myUid = MonoSingleton<UserInfo>.get.uniqueIdentifier;
            var me = _members.Find(m => m.uid == myUid);
            // A player who is not in the rows, as before the members arrive, is treated as a
            // recruit. A recruit's menus offer only the visit entry.
            return me == null ? SquadMemberRole.recruit : (SquadMemberRole)me.type;
        }
    }

    private static bool CanAnswerApplicants(SquadMemberRole role)
    {
        return role == SquadMemberRole.sergeant || role == SquadMemberRole.commander;
    }

    /// <summary>
    /// A commander may promote, demote and kick; a sergeant may kick recruits; both may answer
    /// applicants. Everyone may visit.
    /// </summary>
    private void MemberItemMenu_PureMessage(object sender)
    {
        var item = PureScrollListHelper.FindScrollItem(sender);
        _menuMember = item == null ? null : item.ScrollItemData as SyncData.SquadMember;
        // Separator rows and the player's own row open no menu; an open menu is closed instead.
        if (_menuMember == null || _menuMember.separator_text != null || _menuMember.uid == MonoSingleton<UserInfo>.get.uniqueIdentifier)
        {
            SelectedItemMenu.Hide();
            return;
        }

        SquadMemberRole myRole = MyRole;
        SquadMemberRole role = (SquadMemberRole)_menuMember.type;
        // Visit is always the first entry. The role checks below only add entries after it.
        var titles = new List<string> { GlobalConstants.FormSquadControlConstants.Visit };
        // An applicant's row offers only accept and reject, and only to a sergeant or commander,
        // whatever the player's other rights.
        if (role == SquadMemberRole.apprentice)
        {
            if (CanAnswerApplicants(myRole))
            {
                titles.Add(GlobalConstants.FormSquadControlConstants.AcceptMenu);
                titles.Add(GlobalConstants.FormSquadControlConstants.RejectMenu);
            }
        }
        else if (myRole == SquadMemberRole.commander)
        {
            if (role == SquadMemberRole.recruit)
            {
                titles.Add(GlobalConstants.FormSquadControlConstants.PromoteToSergeant);
            }
            else if (role == SquadMemberRole.sergeant)
            {
                titles.Add(GlobalConstants.FormSquadControlConstants.PromoteToCommander);
                titles.Add(GlobalConstants.FormSquadControlConstants.DemoteToRecruit);
            }
            if (role != SquadMemberRole.commander)
            {
                titles.Add(GlobalConstants.FormSquadControlConstants.KickFromSquad);
            }
        }
        else if (myRole == SquadMemberRole.sergeant && role == SquadMemberRole.recruit)
        {
            titles.Add(GlobalConstants.FormSquadControlConstants.KickFromSquad);
        }

        // The entries are shown next to the row's menu widget, in the order they were added.
        SelectedItemMenu.ShowAt(sender as PureWidget, null, titles.ToArray());
    }

    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        var button = sender as PureButton;
        // Without a remembered member, as when the row was a separator, the click does nothing
        // beyond closing the menu.
        if (_menuMember == null || button == null)
        {
            return;
        }

        // The action is chosen by comparing the button's title text, so these titles must equal
        // the ones added in MemberItemMenu_PureMessage.
        string title = button.Content.ContentString;
        string uid = _menuMember.uid;
        string name = _menuMember.name;
        if (title == GlobalConstants.FormSquadControlConstants.Visit)
        {
            if (OnVisitCallback != null) OnVisitCallback(uid);
        }
        else if (title == GlobalConstants.FormSquadControlConstants.AcceptMenu)
        {
            if (OnAcceptMenuCallback != null) OnAcceptMenuCallback(uid, name);
        }
        else if (title == GlobalConstants.FormSquadControlConstants.RejectMenu)
        {
            if (OnRejectMenuCallback != null) OnRejectMenuCallback(uid, name);
        }
        else if (title == GlobalConstants.FormSquadControlConstants.PromoteToSergeant)
        {
            if (OnPromoteToSergeantCallback != null) OnPromoteToSergeantCallback(uid, name);
        }
        else if (title == GlobalConstants.FormSquadControlConstants.PromoteToCommander)
        {
            if (OnPromoteToCommanderCallback != null) OnPromoteToCommanderCallback(uid, name);
        }
        else if (title == GlobalConstants.FormSquadControlConstants.DemoteToRecruit)
        {
            if (OnDemoteToRecruitCallback != null) OnDemoteToRecruitCallback(uid, name);
        }
        else if (title == GlobalConstants.FormSquadControlConstants.KickFromSquad)
        {
            if (OnKickCallback != null) OnKickCallback(uid, name);
        }
    }

    private void AcceptAll_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (OnAcceptAllClicked != null)
        {
            OnAcceptAllClicked();
        }
    }

    private void RejectAll_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        if (OnRejectAllClicked != null)
        {
            OnRejectAllClicked();
        }
    }

    #endregion

    #region chat

    public void ShowLoadingMessagesHistoryAndHideChatScroll()
    {
        ChatLoadingText.Text = GlobalConstants.FormSquadControlConstants.LoadingMessagesHistory;
        ChatLoadingText.Active = true;
        ChatGroup.Active = false;
    }

    public void HideLoadingMessagesHistoryAndShowChatScroll()
    {
        ChatLoadingText.Active = false;
        ChatGroup.Active = true;
    }

    public void UpdateChatScrollList(List<SyncData.ChatMessage> messages)
    {
        ChatScrollList.Refresh(messages.Cast<IScrollItemData>().ToList());
    }

    /// <summary>
    /// After delaySeconds the message fades out on screen; FadeoutCompleted then lets the tool drop
    /// it. A message not on screen completes without the animation.
    /// </summary>
    public void FadeoutChatMessage(SyncData.ChatMessage message, int delaySeconds)
    {
        Job job;
        // Fading a message again restarts its delay from now instead of running two jobs.
        if (_fadeoutJobs.TryGetValue(message, out job))
        {
            JobHelper.kill_job(job);
        }
        _fadeoutJobs[message] = new Job(FadeoutRoutine(message, delaySeconds));
    }

    private System.Collections.IEnumerator FadeoutRoutine(SyncData.ChatMessage message, int delaySeconds)
    {
        // The delay is measured in real time since startup, so Time.timeScale does not stretch or
        // pause it.
        float fadeAt = Time.realtimeSinceStartup + delaySeconds;
        while (Time.realtimeSinceStartup < fadeAt)
        {
            yield return null;
        }

        // The row is looked up only when the delay ends, so the message's row on screen at that
        // moment is used. With no row, or no fade component on it, the fade completes at once.
        PureScrollItem item = ChatScrollList.GetUsedElementItem(message);
        ChatMessageFadeout fadeout = item == null ? null : item.GetComponent<ChatMessageFadeout>();
        if (fadeout != null)
        {
            fadeout.StartAnimation(null, () => CompleteFadeout(message));
        }
        else
        {
            CompleteFadeout(message);
        }
    }

    private void CompleteFadeout(SyncData.ChatMessage message)
    {
        // The entry is removed before the tool is told, so a new fade started from
        // FadeoutCompleted is kept.
        _fadeoutJobs.Remove(message);
        if (FadeoutCompleted != null)
        {
            FadeoutCompleted(message);
        }
    }

    public void ClearTextAndShowPrompt()
    {
        // The text is emptied before UpdatePrompt, so the prompt can show again.
        ChatMessageLbl.Text = string.Empty;
        UpdatePrompt();
    }

    /// <summary>
    /// Takes the keyboard off the chat input line.
    /// </summary>
    public void ChatKeyboardLeaveTarget()
    {
        ChatKeyboard.ResetTarget(null);
        // The prompt is updated after the keyboard leaves, so the input line shows its prompt
        // again.
        UpdatePrompt();
    }

    private static SyncData.ChatMessage FindChatMessage(object sender)
    {
        // The chat buttons sit inside a ChatMessageWidget row. The message is that row's data, or
        // null when no such parent is found.
        var item = FormUtility.FindParentWidgetItem<ChatMessageWidget>(sender as PureWidget);
        return item == null ? null : item.ScrollItemData as SyncData.ChatMessage;
    }

    private void ChatYes_PureMessage(object sender)
    {
        // A join request in the chat is answered through the same accept and reject callbacks as
        // the member menu, with the sender's uid and name.
        var message = FindChatMessage(sender);
        if (message != null && OnAcceptMenuCallback != null)
        {
            OnAcceptMenuCallback(message.sender_uid, message.sender_name);
        }
    }

    private void ChatNo_PureMessage(object sender)
    {
        var message = FindChatMessage(sender);
        if (message != null && OnRejectMenuCallback != null)
        {
            OnRejectMenuCallback(message.sender_uid, message.sender_name);
        }
    }

    private void ChatDonate_PureMessage(object sender)
    {
        var message = FindChatMessage(sender);
        if (OnDonateChatMessageClicked != null)
        {
            OnDonateChatMessageClicked(message);
        }
    }

    private void ChatReplay_PureMessage(object sender)
    {
        var message = FindChatMessage(sender);
        if (message != null && ReplayClicked != null)
        {
            ReplayClicked(message);
        }
    }

    private void ChatVisit_PureMessage(object sender)
    {
        // Visiting from the chat goes to the message's sender.
        var message = FindChatMessage(sender);
        if (message != null && OnVisitCallback != null)
        {
            OnVisitCallback(message.sender_uid);
        }
    }

    #endregion
}

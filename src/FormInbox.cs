/*
 * Shows two server-fed lists, inbox messages and the global chat, each paired with a loading
 * label. The Show...Loading methods turn that label on and hide the list, and the Update...
 * methods do the reverse and refill the list. Clicks inside a row are traced back to the row's
 * data through its parent item widget and handed unchanged to the callback fields set by the
 * owner. The chat menu works in two steps: ChatItemMenu_PureMessage remembers the clicked message
 * in _menuMessage and builds the titles, and SquadItemMenuButtonClicked_PureMessage later matches
 * the pressed title and reads that stored message.
 */
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

/// <summary>
/// The inbox: the list of inbox messages with their action buttons, and the global chat with its
/// input line. A chat message's menu offers visit, view squad, mute and report of its sender.
/// </summary>
public class FormInbox : ChatInputForm
{
    /// <summary>
    /// Every callback is optional and is null-checked before use, so an unset one makes its button
    /// do nothing.
    /// </summary>
    public Callback OnCloseCallback;
    public CallbackS OnVisitCallback;
    public CallbackI OnViewSquadCallback;
    public CallbackSSS OnMuteCallback;
    public CallbackSSS OnReportCallback;
    public CallbackInboxMessage InboxMessageButtonClicked;

    public PureFXFLabelWidget TitleText;
    public PureFXFLabelWidget GlobalChatLabelText;

    public PureScrollList InboxMessagesScrollList;
    public PureFXFLabelWidget InboxLoadingText;

    public PureWidget ChatGroup;
    public PureScrollList ChatScrollList;
    public PureFXFLabelWidget ChatLoadingText;

    /// <summary>
    /// Message whose menu was opened last. ChatItemMenu_PureMessage writes it and
    /// SquadItemMenuButtonClicked_PureMessage reads it. It is null when the last menu request found
    /// no message.
    /// </summary>
    private SyncData.ChatMessage _menuMessage;

    protected override void OnEnable()
    {
        base.OnEnable();
        TitleText.Text = GlobalConstants.FormInboxConstants.TitleText;
        GlobalChatLabelText.Text = GlobalConstants.FormInboxConstants.GlobalChatLabelText;
    }

    #region inbox messages

    public void UpdateInboxMessagesScrollList(SyncData.InboxMessage[] messages)
    {
        InboxLoadingText.Active = false;
        InboxMessagesScrollList.Active = true;
        // A null array gives an empty list, so old rows are cleared rather than kept.
        InboxMessagesScrollList.Refresh(messages == null ? new List<IScrollItemData>() : messages.Cast<IScrollItemData>().ToList());
    }

    public void ShowLoadingMessageAndHideInboxMessagesScroll()
    {
        InboxLoadingText.Text = GlobalConstants.DialogStrings.Loading;
        InboxLoadingText.Active = true;
        InboxMessagesScrollList.Active = false;
    }

    public void ResetInboxScrollPositions()
    {
        InboxMessagesScrollList.ResetScroll();
    }

    private void InboxMessageButton_PureMessage(object sender)
    {
        // The sender is a button inside a row, and the item widget found above it carries the
        // message. A sender that is not a PureWidget is passed on as null.
        var item = FormUtility.FindParentWidgetItem<InboxItemWidget>(sender as PureWidget);
        var message = item == null ? null : item.ScrollItemData as SyncData.InboxMessage;
        if (message != null && InboxMessageButtonClicked != null)
        {
            InboxMessageButtonClicked(message);
        }
    }

    #endregion

    #region chat

    public void ShowLoadingMessagesHistoryAndHideChatGroup()
    {
        ChatLoadingText.Text = GlobalConstants.FormSquadControlConstants.LoadingMessagesHistory;
        ChatLoadingText.Active = true;
        ChatGroup.Active = false;
    }

    public void UpdateChatScrollList(List<SyncData.ChatMessage> messages)
    {
        ChatLoadingText.Active = false;
        ChatGroup.Active = true;
        // Unlike the inbox update, null is not turned into an empty list here, and Cast throws on
        // a null source, so callers pass a list.
        ChatScrollList.Refresh(messages.Cast<IScrollItemData>().ToList());
    }

    public void ClearChatScrollList()
    {
        // Empties the chat rows only; the loading label and the group's visibility stay as they
        // were.
        ChatScrollList.Refresh(new List<IScrollItemData>());
    }

    public void ResetScrollsPositions()
    {
        InboxMessagesScrollList.ResetScroll();
        // ResetInboxScrollPositions resets only the inbox list; this resets both lists.
        ChatScrollList.ResetScroll();
    }

    /// <summary>
    /// Opens the menu for another player's chat message.
    /// </summary>
    private void ChatItemMenu_PureMessage(object sender)
    {
        var item = FormUtility.FindParentWidgetItem<ChatMessageWidget>(sender as PureWidget);
        // Stored even when null, so a later menu button click finds null and does nothing.
        _menuMessage = item == null ? null : item.ScrollItemData as SyncData.ChatMessage;
        if (_menuMessage == null)
        {
            SelectedItemMenu.Hide();
            return;
        }

        var titles = new List<string> { GlobalConstants.SelectedItemMenuConstants.Visit };
        // Example: squad_id 0 gives Visit, Mute, Report; squad_id 12 gives Visit, View squad,
        // Mute, Report.
        if (_menuMessage.squad_id > 0)
        {
            titles.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);
        }
        titles.Add(GlobalConstants.SelectedItemMenuConstants.Mute);
        titles.Add(GlobalConstants.SelectedItemMenuConstants.Report);

        SelectedItemMenu.ShowAt(sender as PureWidget, null, titles.ToArray());
    }

    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        // The menu closes on every menu button click, even when no action follows.
        SelectedItemMenu.Hide();
        var button = sender as PureButton;
        if (_menuMessage == null || button == null)
        {
            return;
        }

        // The action is chosen by the button's shown string, so it must equal the constants used
        // when the titles were built.
        string title = button.Content.ContentString;
        if (title == GlobalConstants.SelectedItemMenuConstants.Visit)
        {
            if (OnVisitCallback != null)
            {
                OnVisitCallback(_menuMessage.sender_uid);
            }
        }
        else if (title == GlobalConstants.SelectedItemMenuConstants.ViewSquad)
        {
            if (OnViewSquadCallback != null)
            {
                OnViewSquadCallback(_menuMessage.squad_id);
            }
        }
        else if (title == GlobalConstants.SelectedItemMenuConstants.Mute)
        {
            if (OnMuteCallback != null)
            {
                OnMuteCallback(_menuMessage.sender_uid, _menuMessage.sender_name, _menuMessage.message);
            }
        }
        else if (title == GlobalConstants.SelectedItemMenuConstants.Report)
        {
            if (OnReportCallback != null)
            {
                OnReportCallback(_menuMessage.sender_uid, _menuMessage.sender_name, _menuMessage.message);
            }
        }
    }

    #endregion

    private void Close_PureMessage(object sender)
    {
        // Closing also hides a chat menu that is still open.
        SelectedItemMenu.Hide();
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }
}

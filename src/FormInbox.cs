using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

/// <summary>
/// The inbox: the list of inbox messages with their action buttons, and the global chat with its
/// input line. A chat message's menu offers visit, view squad, mute and report of its sender.
/// </summary>
public class FormInbox : PureForm
{
    public Callback OnCloseCallback;
    public CallbackS OnVisitCallback;
    public CallbackI OnViewSquadCallback;
    public CallbackSSS OnMuteCallback;
    public CallbackSSS OnReportCallback;
    public CallbackS OnSendMessageCallback;
    public CallbackInboxMessage InboxMessageButtonClicked;

    public PureFXFLabelWidget TitleText;
    public PureFXFLabelWidget GlobalChatLabelText;

    public PureScrollList InboxMessagesScrollList;
    public PureFXFLabelWidget InboxLoadingText;

    public PureWidget ChatGroup;
    public PureScrollList ChatScrollList;
    public PureFXFLabelWidget ChatLoadingText;
    public PureFXFLabelWidget ChatMessageLbl;
    public PureFXFLabelWidget ChatPromptText;
    public Keyboard ChatKeyboard;

    public SquadItemWidgetMenu SelectedItemMenu;

    private SyncData.ChatMessage _menuMessage;

    protected override void OnEnable()
    {
        base.OnEnable();
        TitleText.Text = GlobalConstants.FormInboxConstants.TitleText;
        GlobalChatLabelText.Text = GlobalConstants.FormInboxConstants.GlobalChatLabelText;
        ChatPromptText.Text = GlobalConstants.FormSquadControlConstants.ClickToTypeMessage;
        ChatKeyboard.InputCompletedByEnterKey += EnterKeyHandler;
        SelectedItemMenu.Hide();
        UpdatePrompt();
    }

    protected override void OnDisable()
    {
        ChatKeyboard.InputCompletedByEnterKey -= EnterKeyHandler;
        base.OnDisable();
    }

    #region inbox messages

    public void UpdateInboxMessagesScrollList(SyncData.InboxMessage[] messages)
    {
        InboxLoadingText.Active = false;
        InboxMessagesScrollList.Active = true;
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
        ChatScrollList.Refresh(messages.Cast<IScrollItemData>().ToList());
    }

    public void ClearChatScrollList()
    {
        ChatScrollList.Refresh(new List<IScrollItemData>());
    }

    public void ResetScrollsPositions()
    {
        InboxMessagesScrollList.ResetScroll();
        ChatScrollList.ResetScroll();
    }

    /// <summary>
    /// Puts text that could not be sent back into the input line.
    /// </summary>
    public void RestoreMessage(string message)
    {
        ChatMessageLbl.Text = message;
        UpdatePrompt();
    }

    private void UpdatePrompt()
    {
        ChatPromptText.Active = string.IsNullOrEmpty(ChatMessageLbl.Text);
    }

    private void ChatInput_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        ChatPromptText.Active = false;
        ChatKeyboard.ResetTarget(ChatMessageLbl);
    }

    private void EnterKeyHandler(string text, bool value)
    {
        Send(text);
    }

    private void Send_PureMessage(object sender)
    {
        Send(ChatMessageLbl.Text);
    }

    /// <summary>
    /// Blank text is not sent; sent text leaves the input line empty.
    /// </summary>
    private void Send(string text)
    {
        if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
        {
            return;
        }
        ChatMessageLbl.Text = string.Empty;
        UpdatePrompt();
        if (OnSendMessageCallback != null)
        {
            OnSendMessageCallback(text);
        }
    }

    /// <summary>
    /// Opens the menu for another player's chat message.
    /// </summary>
    private void ChatItemMenu_PureMessage(object sender)
    {
        var item = FormUtility.FindParentWidgetItem<ChatMessageWidget>(sender as PureWidget);
        _menuMessage = item == null ? null : item.ScrollItemData as SyncData.ChatMessage;
        if (_menuMessage == null)
        {
            SelectedItemMenu.Hide();
            return;
        }

        var titles = new List<string> { GlobalConstants.SelectedItemMenuConstants.Visit };
        if (_menuMessage.squad_id > 0)
        {
            titles.Add(GlobalConstants.SelectedItemMenuConstants.ViewSquad);
        }
        titles.Add(GlobalConstants.SelectedItemMenuConstants.Mute);
        titles.Add(GlobalConstants.SelectedItemMenuConstants.Report);

        var widget = sender as PureWidget;
        SelectedItemMenu.Transform.X = widget.transform.position.x;
        SelectedItemMenu.Transform.Y = -widget.transform.position.y;
        SelectedItemMenu.Transform.UpdateTransform();
        SelectedItemMenu.SetupButtonsCustomButtonsSetup(SquadItemWidgetMenu.VerticalAlingmentMode.Top, item, ChatScrollList, null, titles.ToArray());
        SelectedItemMenu.Show();
    }

    public void SquadItemMenuButtonClicked_PureMessage(object sender)
    {
        SelectedItemMenu.Hide();
        var button = sender as PureButton;
        if (_menuMessage == null || button == null)
        {
            return;
        }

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
        SelectedItemMenu.Hide();
        if (OnCloseCallback != null)
        {
            OnCloseCallback();
        }
    }
}

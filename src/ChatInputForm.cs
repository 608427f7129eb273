using PureGUI;

/// <summary>
/// A form with a chat input line (the inbox's global chat, the squad chat): the prompt shows while
/// the line is empty, a click on the line gives it the keyboard, and Send or the enter key sends
/// the text through OnSendMessageCallback.
/// </summary>
public class ChatInputForm : PureForm
{
    public CallbackS OnSendMessageCallback;

    public PureFXFLabelWidget ChatMessageLbl;
    public PureFXFLabelWidget ChatPromptText;
    public Keyboard ChatKeyboard;
    public SquadItemWidgetMenu SelectedItemMenu;

    protected override void OnEnable()
    {
        base.OnEnable();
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

    /// <summary>
    /// Puts text that could not be sent back into the input line.
    /// </summary>
    public void RestoreMessage(string message)
    {
        ChatMessageLbl.Text = message;
        UpdatePrompt();
    }

    protected void UpdatePrompt()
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
}

using PureGUI;

/// <summary>
/// The main screen's inbox button with the number of inbox messages that arrived since the inbox
/// was last opened.
/// </summary>
public class FormInboxButton : PureForm
{
    public PureButton InboxButton;
    public PureFXFLabelWidget ButtonText;
    public Callback InboxCallback;

    public PureWidget MessagesCounterGroup;
    public PureFXFLabelWidget CounterMessages;

    protected override void OnEnable()
    {
        base.OnEnable();
        ButtonText.Text = GlobalConstants.GuiButtons.InboxText;
    }

    private void Inbox_PureMessage(object sender)
    {
        if (InboxCallback != null)
        {
            InboxCallback();
        }
    }

    /// <summary>
    /// Zero or less hides the counter; counts above 19 show an exclamation sign.
    /// </summary>
    public void UpdateMessagesCounter(int counter)
    {
        if (counter <= 0)
        {
            MessagesCounterGroup.Active = false;
            return;
        }
        MessagesCounterGroup.Active = true;
        CounterMessages.Text = counter > 19 ? GlobalConstants.DialogStrings.SignExclamation : counter.ToString();
    }
}

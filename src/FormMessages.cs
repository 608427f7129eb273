using System.Collections.Generic;
using PureGUI;
using UnityEngine;

/// <summary>
/// Short notices over the game screen ("out of bounds", errors from the server). Each message is
/// shown for ShowSeconds and then dropped; the newest message is on top, and a message equal to one
/// already shown only restarts that one's time. Critical messages use their own style.
/// </summary>
public class FormMessages : PureForm
{
    private class Message
    {
        public string Text;
        public MessageDetailsType Type;
        public float ShownAt;
    }

    /// <summary>One label per line, top line first.</summary>
    public List<PureFXFLabelWidget> MessageLabels = new List<PureFXFLabelWidget>();
    public exSpriteFontStyle NormalStyle;
    public exSpriteFontStyle CriticalStyle;
    public float ShowSeconds = 3f;

    private readonly List<Message> _messages = new List<Message>();

    public void AddMessage(string text, MessageDetailsType type = MessageDetailsType.Normal)
    {
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        _messages.RemoveAll(m => m.Text == text);
        _messages.Insert(0, new Message { Text = text, Type = type, ShownAt = Time.realtimeSinceStartup });

        // Only as many messages as there are lines are kept.
        int maxMessages = Mathf.Max(1, MessageLabels.Count);
        if (_messages.Count > maxMessages)
        {
            _messages.RemoveRange(maxMessages, _messages.Count - maxMessages);
        }
        fxLog.Debug(this, "AddMessage: " + text);
        UpdateWidgets();
    }

    public void ClearAllMessages()
    {
        _messages.Clear();
        UpdateWidgets();
    }

    public override void UpdateWidgets()
    {
        for (int i = 0; i < MessageLabels.Count; i++)
        {
            PureFXFLabelWidget label = MessageLabels[i];
            if (i >= _messages.Count)
            {
                label.Active = false;
                continue;
            }

            Message message = _messages[i];
            label.Active = true;
            exSpriteFontStyle style = message.Type == MessageDetailsType.Critical ? CriticalStyle : NormalStyle;
            if (style != null)
            {
                label.FontStyle = style;
            }
            label.TextWithColor = message.Text;
        }
    }

    private void Update()
    {
        if (_messages.Count == 0)
        {
            return;
        }
        float now = Time.realtimeSinceStartup;
        if (_messages.RemoveAll(m => now - m.ShownAt >= ShowSeconds) > 0)
        {
            UpdateWidgets();
        }
    }
}

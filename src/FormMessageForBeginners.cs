/*
 * Shows a simple message window with a title, a message and one button, and invokes OnOk or
 * OnClose from its handlers. SetupForm stores the texts and calls UpdateWidgets. UpdateWidgets
 * writes the labels and then recomputes the window height from the measured message height.
 */
using UnityEngine;
using PureGUI;

public class FormMessageForBeginners : PureForm
{
    //GUI
    public PureFXFLabelWidget   TitleSprite;
    public PureFXFLabelWidget   MessageSprite;
    public PureFXFLabelWidget   ButtonTextSprite;
    public BorderedWindowSizeManager SizeManager;

    //Внутренние данные
    [HideInInspector] public string Title = string.Empty;
    [HideInInspector] public string Message = string.Empty;
    [HideInInspector] public string ButtonText = string.Empty;

    public Callback OnOk;
    public Callback OnClose;

    //для вычисления размера окна и высоты текста в нём
    public Vector2 DefaultWindowSize;
    public float MessageTextSpriteDefaultY;
    public int ResizeModeMessageTopBottomOffset;
    /// <summary>
    /// Message Y recorded on the first layout and restored on each later one.
    /// </summary>
    public float? DefaultMessageTextSpriteY = null;

    public float Width
    {
        get
        {
            return SizeManager.Width;
        }

        set
        {
            SizeManager.Width = value;
        }
    }

    public float Height
    {
        get
        {
            return SizeManager.Height;
        }

        set
        {
            SizeManager.Height = value;
        }
    }

    public override void UpdateWidgets()
    {
        TitleSprite.Text = Title;
        MessageSprite.TextWithColor = Message;
        ButtonTextSprite.Text = ButtonText;

        ControlWindowHeight();
    }

    public void SetupForm(string title, string message, string button)
    {
        Title = title;
        Message = message;
        MessageSprite.TextWithColor = Message;
        ButtonText = button;

        UpdateWidgets();
    }

    #region CALLBACKS
    private void Close_PureMessage(object sender)
    {
        if (OnClose != null)
            OnClose();
    }

    private void Ok_PureMessage(object sender)
    {
        if (OnOk != null)
            OnOk();
    }
    #endregion

    /// <summary>
    /// Height is half the title plus the text height, two padding units, half the button text and
    /// the top-left border. Example: 20 + 80 + 20 + 15 + 16 = 151.
    /// </summary>
    private void ControlWindowHeight()
    {
        if (!DefaultMessageTextSpriteY.HasValue)
            DefaultMessageTextSpriteY = MessageSprite.Transform.Y;
        
        MessageSprite.Transform.Y = DefaultMessageTextSpriteY.Value;
        MessageSprite.Transform.UpdateTransform();

        Width = DefaultWindowSize.x;
        Height = TitleSprite.Transform.Height / 2f + MessageSprite.GetTextHeight()
               + 2 * ResizeModeMessageTopBottomOffset + ButtonTextSprite.Transform.Height / 2f + SizeManager.WidnowBorderTopLeft.Transform.Height;
    }
}

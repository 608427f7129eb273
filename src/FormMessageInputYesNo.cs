/*
 * Configures the whole dialog in one SetupForm call: title style, button texts, whether the input
 * line shows, and whether the apply button shows a cost. The length limit is stored in
 * _maxInputLength and applied twice, once to the starting text and again to the text passed to
 * OnApplyCallback. Apply and Cancel both end keyboard input before calling back. The form does not
 * close itself; closing is left to the callbacks.
 */
using PureGUI;
using UnityEngine;

/// <summary>
/// A dialog with a one-line text input and apply/cancel buttons, e.g. the message sent with a
/// reinforcement request. Apply hands the typed text to OnApplyCallback.
/// </summary>
public class FormMessageInputYesNo : PureForm
{
    public CallbackS OnApplyCallback;
    public Callback OnCancelCallback;

    public PureFXFLabelWidget TitleSprite;
    public PureFXFLabelWidget MessageLbl;
    public PureFXFLabelWidget ApplyButtonText;
    public PureFXFLabelWidget CancelButtonText;
    public PureButton ApplyButton;
    public PureWidget InputGroup;
    public IconValueCostCounter ApplyButtonCostCounter;
    public Keyboard InputKeyboard;

    public exSpriteFontStyle TitleNormalStyle;
    public exSpriteFontStyle TitleErrorStyle;
    public exSpriteFontStyle CostAvailableStyle;
    public exSpriteFontStyle CostUnavailableStyle;

    /// <summary>
    /// Zero or negative means no limit, since LimitLength only trims when the value is above zero.
    /// </summary>
    private int _maxInputLength;

    /// <summary>
    /// applyCost shows a cost on the apply button instead of its text when given and showCost is
    /// set. maxInputLength 0 means no limit. beginInput opens the keyboard at once.
    /// </summary>
    public void SetupForm(string title, string applyText, string cancelText, string inputText, CostValueType applyCost,
                          bool showInput, bool applyEnabled, bool showCost, bool error, int maxInputLength, bool beginInput)
    {
        TitleSprite.Text = title;
        exSpriteFontStyle titleStyle = error ? TitleErrorStyle : TitleNormalStyle;
        if (titleStyle != null)
        {
            TitleSprite.FontStyle = titleStyle;
        }

        ApplyButtonText.Text = applyText;
        CancelButtonText.Text = cancelText;
        ApplyButton.Enabled = applyEnabled;

        // Must be set before LimitLength on the following lines, which reads it.
        _maxInputLength = maxInputLength;
        InputGroup.Active = showInput;
        // Example: a limit of 5 with "reinforce" gives "reinf".
        MessageLbl.Text = LimitLength(inputText ?? string.Empty);

        if (showCost && applyCost != null)
        {
            ApplyButtonText.Active = false;
            // The cost uses the unavailable style whenever the apply button is disabled.
            ApplyButtonCostCounter.Setup(applyCost, applyEnabled ? CostAvailableStyle : CostUnavailableStyle);
            ApplyButtonCostCounter.Show();
        }
        else
        {
            ApplyButtonText.Active = true;
            ApplyButtonCostCounter.Hide();
        }

        // Keyboard input starts only if the input group is visible.
        if (showInput && beginInput)
        {
            InputKeyboard.ResetTarget(MessageLbl);
        }
    }

    private string LimitLength(string text)
    {
        // Example: limit 3 and "abcdef" gives "abc"; limit 3 and "ab" returns "ab" unchanged.
        if (_maxInputLength > 0 && text.Length > _maxInputLength)
        {
            return text.Substring(0, _maxInputLength);
        }
        return text;
    }

    private void InputBox_PureMessage(object sender)
    {
        InputKeyboard.ResetTarget(MessageLbl);
    }

    private void Apply_PureMessage(object sender)
    {
        // Input is ended before the label is read, so the text passed on is the final one.
        InputKeyboard.BreakInput(true);
        // The limit is applied again, so the callback never gets more than _maxInputLength
        // characters when a limit is set.
        string text = LimitLength(MessageLbl.Text ?? string.Empty);
        if (OnApplyCallback != null)
        {
            OnApplyCallback(text);
        }
    }

    private void Cancel_PureMessage(object sender)
    {
        InputKeyboard.BreakInput(true);
        if (OnCancelCallback != null)
        {
            OnCancelCallback();
        }
    }
}

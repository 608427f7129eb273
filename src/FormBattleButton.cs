using PureGUI;

/// <summary>
/// The main screen's battle button, with a counter of the attacks on the base that the player has
/// not seen yet. The button turns grey when no PvP battle can be started.
/// </summary>
public class FormBattleButton : PureForm
{
    public PureButton BattleButton;
    public PureFXFLabelWidget ButtonText;
    public Callback BattleCallback;

    public PureWidget CounterAttacksGroup;
    public PureFXFLabelWidget CounterAttacks;

    public exSpriteFontStyle NormalFontStyle;
    public exSpriteFontStyle GrayFontStyle;

    private BTN_VISUAL_GREY_STATE_ENUM _currentState;

    protected override void OnEnable()
    {
        base.OnEnable();
        ButtonText.Text = GlobalConstants.GuiButtons.BattleText;
    }

    private void Battle_PureMessage(object sender)
    {
        if (BattleCallback != null)
        {
            BattleCallback();
        }
    }

    /// <summary>
    /// Counts above 19 show an exclamation sign instead of the number.
    /// </summary>
    public void EnableCounterAttacks(int count)
    {
        CounterAttacksGroup.Active = true;
        CounterAttacks.Text = count > 19 ? GlobalConstants.DialogStrings.SignExclamation : count.ToString();
    }

    public void SetBattleButtonColor(BTN_VISUAL_GREY_STATE_ENUM state)
    {
        if (_currentState == state)
            return;
        _currentState = state;
        bool grey = _currentState == BTN_VISUAL_GREY_STATE_ENUM.GREY_STATE;
        BattleButton.SetGrayscalesValueForStates(grey);
        exSpriteFontStyle style = grey ? GrayFontStyle : NormalFontStyle;
        if (style != null)
        {
            ButtonText.FontStyle = style;
        }
    }
}

/*
 * Shows the settings button with its localized label, forwards clicks to
 * SettingButtonClickedCallback when it is set, and on every visual state change repositions the
 * label through a shared helper, using the button's Y recorded in Awake as the base.
 */
using PureGUI;

public class FormSettingsButton : PureForm
{
	public Callback SettingButtonClickedCallback;
	public PureButton Button;
	public PureFXFLabelWidget ButtonText;
	float _buttonInitialY;

	void Awake()
	{
		// Awake runs before OnEnable, so the base Y is captured before any state change can move
		// the button.
		_buttonInitialY = Button.Transform.Y;
	}

    protected override void OnEnable()
    {
        base.OnEnable();
        Button.PureWidgetStateChange += OnButtonStateChange;
        ButtonText.Text = GlobalConstants.GuiButtons.SettingsText;
    }
    protected override void OnDisable()
    {
        base.OnDisable();
        Button.PureWidgetStateChange -= OnButtonStateChange;
    }

    void OnSettingsButtonClicked_PureMessage(object sender)
    {
        if (this.SettingButtonClickedCallback != null)
        {
            this.SettingButtonClickedCallback();
        }
    }

	void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
	{
		GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, 0, Button, _buttonInitialY, in_toState);
	}
}

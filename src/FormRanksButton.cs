/*
 * Shows a ranks button that runs RanksButtonCallback when clicked. On each visual state change it
 * passes the button and the Y recorded in Awake to a shared positioning helper.
 */
using PureGUI;
using UnityEngine;

public class FormRanksButton : PureForm
{
	public Callback RanksButtonCallback;
	public PureButton Button;
	public PureFXFLabelWidget ButtonText;

	private float _buttonInitialY;

	private void Awake()
	{
		_buttonInitialY = Button.Transform.Y;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		ButtonText.Text = GlobalConstants.GuiButtons.ChartText;
		// Subscribed on each enable and removed on disable, so re-enabling does not add a second
		// handler.
		Button.PureWidgetStateChange += OnButtonStateChange;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Button.PureWidgetStateChange -= OnButtonStateChange;
	}

	private void RanksClicked_PureMessage(object sender)
	{
		if (RanksButtonCallback != null)
			RanksButtonCallback();
	}

	private void OnButtonStateChange(PureWidget in_targetWidget, 
		WIDGET_VISUAL_STATE_ENUM in_fromState, 
		WIDGET_VISUAL_STATE_ENUM in_toState)
	{
		GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, 0, Button, _buttonInitialY, in_toState);
	}
}

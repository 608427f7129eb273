/*
 * Shows a pulsing button that calls Clicked. The pulse restarts on each enable, but only once the
 * tutorial is completed, and stops when the button is clicked. Visual state changes move the label
 * from its Awake position through the shared helper, using OnClickedOffset.
 */
using PureGUI;
using UnityEngine;
public class FormRecommendAchButton : PureForm
{
	public PureButton Button;
	public SpritePulse Pulse;
	public Callback Clicked;
    public PureFXFLabelWidget ButtonText;
	public float OnClickedOffset;

    private float _buttonTextInitialY;

    private void Awake()
    {
        _buttonTextInitialY = ButtonText.Transform.Y;
    }

	protected override void OnEnable()
	{
		base.OnEnable();

		StartPulse();
		// Added on each enable and removed on disable, so re-enabling does not stack handlers.
		Button.PureWidgetStateChange += OnButtonStateChange;
		ButtonText.Text = GlobalConstants.GuiButtons.IncomingText;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		Button.PureWidgetStateChange -= OnButtonStateChange;
	}

	private void Clicked_PureMessage(object sender)
	{
		StopPulse();
		
		if (Clicked != null)
			Clicked();
	}

	private void OnButtonStateChange(PureWidget in_targetWidget, 
		WIDGET_VISUAL_STATE_ENUM in_fromState, 
		WIDGET_VISUAL_STATE_ENUM in_toState)
	{
		GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(ButtonText, _buttonTextInitialY, null, 0, in_toState, OnClickedOffset);
	}

	public void StartPulse()
	{ 
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
			Pulse.StartPulse();
	}

	public void StopPulse()
	{
		Pulse.StopPulse();
	}
}

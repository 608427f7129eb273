/*
 * A friends HUD button that forwards its Friends message to FriendsCallback. On every visual state
 * change it re-lays out its text relative to the Y captured in Awake. The state handler is
 * attached in OnEnable and detached in OnDisable.
 */
using PureGUI;
using UnityEngine;

public class FormFriendsButton : PureForm
{
    public Callback FriendsCallback;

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

        ButtonText.Text = GlobalConstants.GuiButtons.FriendsText;
        Button.PureWidgetStateChange += OnButtonStateChange;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        Button.PureWidgetStateChange -= OnButtonStateChange;
    }

    private void Friends_PureMessage(object sender)
    {
        if (FriendsCallback != null)
            FriendsCallback();
    }

    private void OnButtonStateChange(PureWidget in_targetWidget,
            WIDGET_VISUAL_STATE_ENUM in_fromState,
            WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        // Uses the same layout helper as the earn button, with null and 0 in place of a counter
        // group.
        GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, 0, Button, _buttonInitialY, in_toState);
    }
}

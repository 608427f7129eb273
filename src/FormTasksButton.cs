/*
 * Shows a button that opens the goals view, with a counter badge and a pulse effect.
 * EnableAchievementsCounter shows the count, and it starts or stops the pulse only when the count
 * changes. DisableAchievementsCounter resets the count to zero, stops the pulse and hides the
 * badge. While the snapshot layer captures a screenshot the badge is hidden, and it is restored
 * when the capture is cleared. Button state changes reposition the label from the Y recorded in
 * Awake.
 */
using PureGUI;
using UnityEngine;

public class FormTasksButton : PureForm
{
    #region Callbacks
    public Callback TasksCallback;
    #endregion

    #region PureGUI references
    public SpritePulse Pulse;
    public PureButton Button;
    public PureFXFLabelWidget ButtonText;
    public PureWidget AchievementsCounterGroup;
    public PureFXFLabelWidget CounterAchievements;
    /// <summary>
    /// Set once in Awake. OnButtonStateChange uses it as the base position for each visual state.
    /// </summary>
    private float _buttonInitialY;
    #endregion

    /// <summary>
    /// Starts at -1, so the first EnableAchievementsCounter call with any count of zero or more
    /// counts as a change and sets the pulse.
    /// </summary>
    private int achievementsCounter = -1;
    /// <summary>
    /// Badge visibility to restore after a capture. Enable and Disable update it too, so a clear
    /// that follows a change made during a capture restores the new state.
    /// </summary>
    private bool m_activeStateBeforeCapture;

    private void Awake()
    {
        _buttonInitialY = Button.Transform.Y;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // The handler is attached only if the snapshot layer exists. OnDisable makes the same
        // check before it detaches.
        if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += OnSnapShotHandler;
        }

        ButtonText.Text = GlobalConstants.GuiButtons.GoalsText;
        Button.PureWidgetStateChange += OnButtonStateChange;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback -= OnSnapShotHandler;
        }

        Button.PureWidgetStateChange -= OnButtonStateChange;
    }

    public void StartPulse()
    {
        // The pulse starts only after the tutorial is complete. Stopping has no such condition.
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            Pulse.StartPulse();
        }
    }

    public void StopPulse()
    {
        Pulse.StopPulse();
    }

    private void Tasks_PureMessage(object sender)
    {
        // The pulse stops on every click, whether or not a callback is set.
        Pulse.StopPulse();
        if (TasksCallback != null)
        {
            TasksCallback();
        } 
    }

    public void SetAchievementsCounter(int counter)
    {
        // Stores the count only. A later EnableAchievementsCounter with the same value then leaves
        // the pulse as it is. For example, Set(3) followed by Enable(3) shows the badge without
        // starting the pulse.
        achievementsCounter = counter;
    }

    public void EnableAchievementsCounter(int counter)
    {
        // For example, going from 0 to 3 starts the pulse, 3 to 3 leaves it alone, and 3 to 0
        // stops it.
        if (counter != achievementsCounter)
        {
            achievementsCounter = counter;

            if (achievementsCounter > 0)
            {
                StartPulse();
            }
            else
            {
                StopPulse();
            }
        }

        // The badge is shown even when the counter is zero.
        AchievementsCounterGroup.Active = true;
        m_activeStateBeforeCapture = true;
        CounterAchievements.Text = counter.ToString();
    }

    public void DisableAchievementsCounter()
    {
        // Zero, so a later EnableAchievementsCounter(0) counts as no change and leaves the pulse
        // alone.
        achievementsCounter = 0;
        StopPulse();
        AchievementsCounterGroup.Active = false;
        m_activeStateBeforeCapture = false;
    }

    private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
	{
        // Only the target state and the recorded Y are supplied; null and 0 are passed for the
        // other parameters.
        GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, 0f, Button, _buttonInitialY, in_toState, null);
    }

    private void OnSnapShotHandler(bool m_isCapture)
    {
        // True when a capture starts and false when it is cleared. The badge's current visibility
        // is saved before it is hidden.
        if (m_isCapture)
        {
            m_activeStateBeforeCapture = AchievementsCounterGroup.Active;
            AchievementsCounterGroup.Active = false;
        }
        else
        {
            AchievementsCounterGroup.Active = m_activeStateBeforeCapture;
        }
    }
}

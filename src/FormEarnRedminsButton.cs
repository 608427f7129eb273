/*
 * An earn button with a pulse animation and an achievements counter badge. The pulse starts only
 * after the tutorial is completed, and it is restarted or stopped only when the counter value
 * changes. During a screenshot capture the badge is hidden and then restored from
 * m_activeStateBeforeCapture. Enabling or disabling the counter also writes that field, so the
 * restored state matches the latest request. Button state changes re-lay out the text relative to
 * the Y captured in Awake.
 */
using PureGUI;
using UnityEngine;

public class FormEarnRedminsButton : PureForm
{
    public SpritePulse Pulse;
    public PureButton Button;
    public PureFXFLabelWidget ButtonText;

    public Callback EarnRedminsCallback;

    public PureWidget AchievementsCounterGroup;
    public PureFXFLabelWidget CounterAchievements;

    private float _buttonInitialY;
    /// <summary>
    /// -1 acts as "unset", so the first EnableAchievementsCounter call with any non-negative count
    /// is treated as a change.
    /// </summary>
    private int achievementsCounter = -1;
    bool m_activeStateBeforeCapture = false;

    private void Awake()
    {
        // Captured before any state change can move the button, so it stays the reference position
        // for every later layout.
        _buttonInitialY = Button.Transform.Y;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // The snapshot handler is attached only if the snapshot layer exists at enable time;
        // OnDisable checks the same condition before detaching.
        if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += OnSnapShotHandler;
        }

        ButtonText.Text = GlobalConstants.GuiButtons.EarnText;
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
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
            Pulse.StartPulse();
    }

    public void StopPulse()
    {
        Pulse.StopPulse();
    }

    private void Tasks_PureMessage(object sender)
    {
        Pulse.StopPulse();

        if (EarnRedminsCallback != null)
            EarnRedminsCallback();
    }

    /// <summary>
    /// Stores the value without touching the pulse, so a later EnableAchievementsCounter with the
    /// same value will not start or stop it.
    /// </summary>
    public void SetAchievementsCounter(int counter)
    {
        achievementsCounter = counter;
    }

    public void EnableAchievementsCounter(int counter)
    {
        if (counter != achievementsCounter) // перестартововало только если значение счетчика изменилось
        {
            achievementsCounter = counter;
            // Going from 0 to 3 starts the pulse if the tutorial is done, going from 3 to 0 stops
            // it, and 3 to 3 leaves it unchanged.
            if (achievementsCounter > 0)
                StartPulse();
            else
                StopPulse();
        }

        AchievementsCounterGroup.Active = true;
        m_activeStateBeforeCapture = true;

        // The label is updated on every call, even when the value did not change.
        CounterAchievements.Text = counter.ToString();
    }

    public void DisableAchievementsCounter()
    {
        // Resetting to 0 means a later EnableAchievementsCounter(0) counts as unchanged and does
        // not call StopPulse again.
        achievementsCounter = 0;
        StopPulse();

        AchievementsCounterGroup.Active = false;
        m_activeStateBeforeCapture = false;
    }

    private void OnButtonStateChange(PureWidget in_targetWidget,
            WIDGET_VISUAL_STATE_ENUM in_fromState,
            WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, 0, Button, _buttonInitialY, in_toState);
    }

    private void OnSnapShotHandler(bool m_isCapture)
    {
        // A capture remembers whether the badge was visible and hides it; the clear event puts
        // back that remembered state.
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

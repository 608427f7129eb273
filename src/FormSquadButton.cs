/*
 * Controls the squad button: a message counter badge, a pulse effect that draws attention, and a
 * grey or normal look. A positive message count shows the badge and restarts the pulse when the
 * count changes, while a count of zero or less hides the badge and stops the pulse. During
 * screenshot capture, the badge is hidden and its earlier visibility is restored afterwards.
 * Clicks stop the pulse and invoke SquadCallback.
 */
using PureGUI;
using UnityEngine;

public class FormSquadButton : PureForm
{
  public SpritePulse Pulse;
  public PureButton SquadButton;
  public PureFXFLabelWidget ButtonText;
  public Callback SquadCallback;
  public PureWidget MessagesCounterGroup;
  public PureFXFLabelWidget CounterMessages;
  private int messagesCounter;
  public exSpriteFontStyle NormalFontStyle;
  public exSpriteFontStyle GrayFontStyle;
  private BTN_VISUAL_GREY_STATE_ENUM _currentState;
  private float _buttonInitialY;
  /// <summary>
  /// Mirrors the badge's intended visibility, so a capture ending restores the latest state set by
  /// the counter methods.
  /// </summary>
  private bool m_activeStateBeforeCapture;

  private void Awake()
  {
    this._buttonInitialY = this.SquadButton.Transform.Y;
  }

    protected override void OnEnable()
    {
        base.OnEnable();
        if (PureCamera.IsSnapshotLayerInstantiated)
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += new PureInBoolCallback(this.OnSnapShotHandler);
        this.ButtonText.Text = GlobalConstants.GuiButtons.SquadText;
        this.SquadButton.PureWidgetStateChange += new OnPureWidgetStateChange(this.OnButtonStateChange);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        if (PureCamera.IsSnapshotLayerInstantiated)
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback -= new PureInBoolCallback(this.OnSnapShotHandler);
        this.SquadButton.PureWidgetStateChange -= new OnPureWidgetStateChange(this.OnButtonStateChange);
    }

    public void StartPulse()
    {
        // The pulse starts only once the tutorial is complete; otherwise the call does nothing.
        if(ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            this.Pulse.StartPulse();
        }
    }

    public void StopPulse()
    {
        this.Pulse.StopPulse();
    }

    private void Squad_PureMessage(object sender)
    {
        this.Pulse.StopPulse();
        if(this.SquadCallback != null)
        {
            this.SquadCallback();
        }
    }

    /// <summary>
    /// Repeating the same count does not restart the pulse. If a click stopped it, a second update
    /// with 3 keeps it off, but a change to 4 starts it again.
    /// </summary>
    public void UpdateMessagesCounter(int counter)
    {
        if(counter <= 0)
        {
            this.DisableMessagesCounter();
        }
        else
        {
            if(counter != this.messagesCounter)
            {
                this.messagesCounter = counter;
                if(this.messagesCounter > 0)
                {
                    this.StartPulse();
                }
                else
                {
                    this.StopPulse();
                }
            }
            this.MessagesCounterGroup.Active = true;
            this.m_activeStateBeforeCapture = true;
            // Counts above 19 show the exclamation string instead of a number: 7 shows "7" and 25
            // shows the exclamation string.
            this.CounterMessages.Text = ((counter > 19) ? GlobalConstants.DialogStrings.SignExclamation : (counter.ToString()));
        }
    }

    private void DisableMessagesCounter()
    {
        // Resetting the stored count to 0 makes the next positive count look like a change, so the
        // pulse restarts.
        this.messagesCounter = 0;
        this.StopPulse();
        this.MessagesCounterGroup.Active = false;
        this.m_activeStateBeforeCapture = false;
    }

    private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        float? yBottomPure = null;
        // Unlike the shop button, this passes 0 as the first offset and uses the cached initial Y
        // only as the button base.
        GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, 0f, this.SquadButton, this._buttonInitialY, in_toState, yBottomPure);
    }

    public void SetSquadButtonColor(BTN_VISUAL_GREY_STATE_ENUM state)
    {
        // Returns early when the state is unchanged, so grayscale and font are set only on real
        // transitions.
        if (this._currentState == state)
            return;
        this._currentState = state;
        switch (this._currentState)
        {
            case BTN_VISUAL_GREY_STATE_ENUM.DEFAULT_STATE:
                this.SquadButton.SetGrayscalesValueForStates(false);
                this.ButtonText.FontStyle = this.NormalFontStyle;
                break;
            case BTN_VISUAL_GREY_STATE_ENUM.GREY_STATE:
                this.SquadButton.SetGrayscalesValueForStates(true);
                this.ButtonText.FontStyle = this.GrayFontStyle;
                break;
            // Any other state looks the same as DEFAULT_STATE.
            default:
                this.SquadButton.SetGrayscalesValueForStates(false);
                this.ButtonText.FontStyle = this.NormalFontStyle;
                break;
        }
    }

  private void OnSnapShotHandler(bool m_isCapture)
  {
    if (m_isCapture)
    {
      this.m_activeStateBeforeCapture = this.MessagesCounterGroup.Active;
      this.MessagesCounterGroup.Active = false;
    }
    else
      this.MessagesCounterGroup.Active = this.m_activeStateBeforeCapture;
  }
}

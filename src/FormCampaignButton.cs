/*
 * Runs the missions button: it forwards clicks to CampaignCallback and shows a message counter
 * badge that starts the pulse when the count changes. It hides that badge while a screenshot is
 * captured and restores it afterwards. m_activeStateBeforeCapture links the counter updates and
 * the snapshot handler.
 */
using PureGUI;
using UnityEngine;

public class FormCampaignButton : PureForm
{
	public Callback CampaignCallback;


    public PureButton Button;
    public PureFXFLabelWidget ButtonText;
    public SpritePulse Pulse;

    public PureWidget MessagesCounterGroup;
    public PureFXFLabelWidget CounterMessages;

    /// <summary>
    /// Last positive count shown, so the pulse restarts only when the number changes; reset to 0
    /// when the badge is hidden.
    /// </summary>
    private int messagesCounter = 0;

	public FormCampaignButton()
    {
    }

    private float _buttonInitialY;
    /// <summary>
    /// Visibility to restore after a capture; the counter methods update it too, so a change made
    /// during a capture survives the restore.
    /// </summary>
    private bool m_activeStateBeforeCapture;

    private void Awake()
    {
        _buttonInitialY = Button.Transform.Y;
	}

	protected override void OnEnable()
	{
		base.OnEnable();

        // Without an instantiated snapshot layer the badge is not hidden for captures.
        if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.OnScreenshotCaptureOrClearCallback += OnSnapShotHandler;
        }

        ButtonText.Text = GlobalConstants.GuiButtons.MissionsText;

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

	void Campaign_PureMessage(object sender)
    {
        if (CampaignCallback != null)
        {
            CampaignCallback.Invoke();
        }
	}

    public void StartPulse()
    {
        // The pulse is suppressed until the tutorial is completed, even when new messages arrive.
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            Pulse.StartPulse();
        }
    }

    public void StopPulse()
    {
        Pulse.StopPulse();
    }

    public void UpdateMessagesCounter(int counter)
    {
        if (counter <= 0)
        {
            DisableMessagesCounter();
            return;
        }
        
        if (counter != messagesCounter)
        {
            messagesCounter = counter;
            if (messagesCounter > 0)
            {
                StartPulse();
            }
            else
            {
                StopPulse();
            }
        }

        MessagesCounterGroup.Active = true;
		m_activeStateBeforeCapture = true;
        // Counts above 19 collapse into the exclamation sign: 19 shows "19", 20 shows the sign.
        CounterMessages.Text = counter <= 19 ? counter.ToString() : GlobalConstants.DialogStrings.SignExclamation;
    }

    private void DisableMessagesCounter()
    {
        messagesCounter = 0;
        StopPulse();
        MessagesCounterGroup.Active = false;
		m_activeStateBeforeCapture = false;
    }
    
    private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, 0.0f, Button, _buttonInitialY, in_toState);
    }

    private void OnSnapShotHandler(bool m_isCapture)
    {
        if (m_isCapture)
        {
            m_activeStateBeforeCapture = MessagesCounterGroup.Active;
            MessagesCounterGroup.Active = false; 
        }
        else
        {
			MessagesCounterGroup.Active = m_activeStateBeforeCapture;
		}
    }
}

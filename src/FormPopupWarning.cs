/*
 * Shows a warning popup with a title, a message, a countdown text and progress bar, and at most
 * one bottom button. InitializePopup stores the parameters and a handler. ShowPopup then starts a
 * countdown job that moves the bar from current_time to total_time, and when that job completes
 * the handler gets the warning's action and url. An optional auto-handler job kills the countdown
 * early after a delay. ClosePopup unhooks the handler, detaches and kills the countdown, resets
 * the widgets and raises OnClosed.
 */
using System.Collections;
using PureGUI;
using UnityEngine;

public class FormPopupWarning : PureForm, PopupInterface
{
    /// <summary>
    /// Called with the warning's action and url when the countdown completes; InitializePopup adds
    /// its handler here and ClosePopup removes it.
    /// </summary>
    public OnPopupActionQuery OnFinished;
	public PureFXFLabelWidget TitleTextSprite;
	public PureFXFLabelWidget MessageTextSprite;
	public PureFXFLabelWidget TimeTextSprite;
	public PureSprite ProgressScale;
	public PureSprite ProgressBack;
	public ProgressScaleMotionSimulator ProgressMotionSmulator;
	public PureWidget ProgressElementsContainer;
    public PureButton ButtonBottomSprite;
	public PureFXFLabelWidget ButtonBottomTextSprite;
    [HideInInspector]
    public bool BottomButtonDisableBlurscreen = false;

    /// <summary>
    /// Set by InitializePopup and cleared by ClosePopup; ShowPopup does nothing while it is null,
    /// and the countdown reads its times from it.
    /// </summary>
    private PopupWarningParam _warningParams;
    private float _maxScaleWidth;

    private string bottomButtonText = string.Empty;
    private bool bottomButtonVisibility = true;
    [HideInInspector]
    public string BottomButtonAction = string.Empty;
    [HideInInspector]
    public string BottomButtonUrl = string.Empty;
    [HideInInspector]
    public string BottomButtonText
    {
        get { return bottomButtonText; }
        set
        {
            bottomButtonText = value;
			ButtonBottomTextSprite.Text = bottomButtonText;
        }
    }
    public bool BottomButtonVisibility
    {
        get { return bottomButtonVisibility; }
        set
        {
            bottomButtonVisibility = value;
            ButtonBottomSprite.Active = value;
            ButtonBottomTextSprite.Active = value;
        }
    }

    private Job timerJob;
    private OnPopupActionQuery onActionQueryHandler;
    public event OnPopupClosed OnClosed;
    /// <summary>
    /// Called with the button's action, url and blur-screen flag when the bottom button is clicked;
    /// with no subscribers the click just closes the popup.
    /// </summary>
    public OnPopupActionQuery OnBottomButtonClickedCallback;

    private string timeText = string.Empty;
    [HideInInspector]
    public string TimeText
    {
        get { return timeText; }
        set
        {
            timeText = value;
			TimeTextSprite.Text = timeText;
        }
    }
    private string titleText = string.Empty;
    [HideInInspector]
    public string TitleText
    {
        get { return titleText; }
        set
        {
            titleText = value;
			TitleTextSprite.Text = titleText;
        }
    }
    private string messageText = string.Empty;
    [HideInInspector]
    protected string MessageText
    {
        get { return messageText; }
        set
        {
            messageText = value;
			MessageTextSprite.Text = messageText;
        }
    }

    #region PopupInterface

	/// <summary>
	/// Without warning parameters it returns before changing anything, so a following ShowPopup
	/// does nothing unless earlier parameters are still stored.
	/// </summary>
	public void InitializePopup(PopupParameters param, OnPopupActionQuery onActionQuery = null)
	{
		if (param == null || param.warning_param == null)
			return;

		_warningParams = param.warning_param;

		onActionQueryHandler = onActionQuery;
	    _maxScaleWidth = ProgressBack.Transform.Width;

		// The same handler goes to OnFinished here and to the button callback below, so it hears
		// both outcomes; ClosePopup removes it from both.
		if (null != onActionQueryHandler)
			OnFinished += onActionQueryHandler;

		if (null != param.buttons && param.buttons.Length > 0)
		{
			// we don't need 2. Only 1.
			PopupButton button = param.buttons[0];

			BottomButtonAction = button.action;
			BottomButtonText = param.localized ? button.text : button.GetButtonText();
			BottomButtonUrl = button.url;
			BottomButtonDisableBlurscreen = button.disable_blurscreen;
			if (null != onActionQueryHandler)
				OnBottomButtonClickedCallback += onActionQueryHandler;

			//we show bottom buttons even it is visible because it flashes when button became visisble.
			BottomButtonVisibility = true;
		}
		else
		{
			BottomButtonVisibility = false;
		}

		TitleText = param.localized ? param.title : param.GetTitle();
		MessageText = param.localized ? param.description : param.GetDescription();
		TimeText = string.Empty;
		
		// auto_handler_in counts seconds of real time; zero or less lets the countdown run its
		// full length.
		if (param.auto_handler_in > 0)
		{
			BeginAutoHandlerJob(param.auto_handler_in);
		}
	}

    /// <summary>
    /// The auto-handler is killed first so it cannot end a countdown in the middle of the close,
    /// and OnClosed is raised last, after the widget is hidden.
    /// </summary>
    public void ClosePopup()
    {
	    JobHelper.kill_job(_autoHandlerJob);
	   
		if (null != onActionQueryHandler)
		{
			if (null != OnFinished)
				OnFinished -= onActionQueryHandler;

			if (null != OnBottomButtonClickedCallback)
				OnBottomButtonClickedCallback -= onActionQueryHandler;

			onActionQueryHandler = null;
		}

		TimeText = string.Empty;
		_warningParams = null;
		BottomButtonText = string.Empty;
		BottomButtonVisibility = false;
		TimeText = string.Empty;
		SetProgressScale(0);
		// The timer is detached before it is killed, so its completion does not reach the finish
		// handler during close.
		if (timerJob != null)
		{
			Job closingJob = timerJob;
			ReleaseTimerJob();
			closingJob.kill();
		}
		
		Widget.Active = false;
		if (OnClosed != null)
			OnClosed(this);
    }

    /// <summary>
    /// Each call starts a fresh countdown, killing any running one.
    /// </summary>
    public void ShowPopup()
    {
		if (_warningParams == null)
			return;

		Widget.Active = true;
		CreateTimerJob();
    }

	public bool IsActive()
	{
		return Widget.Active;
	}

    public bool IgnoreBackButton()
    {
        return true;
    }

    #endregion

    private void BottomButtonClicked_PureMessage(object sender)
    {
        if (OnBottomButtonClickedCallback != null)
	        OnBottomButtonClickedCallback(BottomButtonAction, BottomButtonUrl, BottomButtonDisableBlurscreen);
        else
            ClosePopup();
    }

    protected override void OnDisable()
    {
		base.OnDisable();

	    if (timerJob != null)
		    timerJob.kill();

	    JobHelper.kill_job(_autoHandlerJob);
		
		SwitchOffProgressScale();
	}

    private void CreateTimerJob()
    {
        if (timerJob != null)
			timerJob.kill();

		timerJob = new Job(ControlTime());

		timerJob.jobComplete += TimerJobComplete;
    }

    private void ReleaseTimerJob()
    {
		timerJob.jobComplete -= TimerJobComplete;
		timerJob = null;
    }

    /// <summary>
    /// Detaches from the finished job first, so a later ClosePopup finds no timer. With no
    /// OnFinished listener the popup closes itself; otherwise closing is left to the listener.
    /// </summary>
    private void TimerJobComplete(bool complete)
    {
		ReleaseTimerJob();
		
		if (OnFinished != null)
	    {
		    string action = string.Empty;
		    string url = string.Empty;
		    if (_warningParams != null)
		    {
			    action = _warningParams.action;
			    url = _warningParams.url;
		    } 
		    
			// False sits where a button click passes its blur-screen flag; empty strings are sent
			// if the parameters were already cleared.
			OnFinished(action, url, false);
		}
		else
		{
			ClosePopup();
		}           
    }

    /// <summary>
    /// Advances currentTime by the real time measured since the last step, stepping only once more
    /// than a second has passed, and refreshes the remaining-time text and the bar fraction at each
    /// step. The coroutine ends, letting the job complete, when currentTime reaches total_time, or
    /// at once when total_time is not positive.
    /// </summary>
    private IEnumerator ControlTime()
    {
        var startTime = Time.realtimeSinceStartup;
	    if (_warningParams == null || _warningParams.total_time <= 0f)
	    {
            fxLog.Warn(this, "warningParams == null");
		    yield break;
	    }
        
	    // Example: total_time 10 and current_time 4 give a 0.4 bar and 6 seconds left.
	    var percentage = Mathf.Clamp01(_warningParams.current_time / (float)_warningParams.total_time);
	    var totalTimeLeft = _warningParams.total_time - _warningParams.current_time;
	    float currentTime = _warningParams.current_time;
  
	    SetProgressText(_warningParams.total_time - currentTime);
	    SetProgressScale(percentage);
	    
		float delta = 0;
	    while (currentTime < _warningParams.total_time)
	    {
			if (_warningParams == null)
			{
                fxLog.Warn(this, "warningParams == null");
				yield break;
			}

			delta = Time.realtimeSinceStartup - startTime;
			if (delta > 1f)
			{
				currentTime += delta;
				percentage = Mathf.Clamp01(currentTime / _warningParams.total_time);
				
				SetProgressText(_warningParams.total_time - currentTime);
				SetProgressScale(percentage);
				startTime = Time.realtimeSinceStartup;
			}

		    yield return null;
        }
    }

    public override void UpdateWidgets()
    {
        base.UpdateWidgets();
    }

    /// <summary>
    /// The last step can overshoot total_time, so negatives show as zero; the cast drops fractions,
    /// so 5.9 seconds shows as 5.
    /// </summary>
    private void SetProgressText(float seconds)
    {
	    if (seconds < 0)
		    seconds = 0;
	    TimeText = FormUtility.FormatSeconds((int)seconds, false, true);
    }

    /// <summary>
    /// The first call starts the motion simulator at this fraction; later calls only set its
    /// Percentage.
    /// </summary>
    private void SetProgressScale(float percent)
    {
		if (!ProgressMotionSmulator.Running)
		{
			ProgressMotionSmulator.StartSimulation(percent);
		}
		else
		{
			ProgressMotionSmulator.Percentage = percent;
		}
    }
    
    private void SwitchOffProgressScale()
    {
		ProgressMotionSmulator.StopSimulation();
	    ProgressScale.Active = false;
    }

    private  Job _autoHandlerJob;

    private void BeginAutoHandlerJob(int delay)
    {
	    JobHelper.kill_job(_autoHandlerJob);
	    _autoHandlerJob = new Job(AutoHandlerRoutine(delay));
    }

    /// <summary>
    /// Waits delay seconds of real time, then kills the countdown job; unlike ClosePopup, it leaves
    /// TimerJobComplete attached.
    /// </summary>
    private IEnumerator AutoHandlerRoutine(int delay)
    {
	    var clickAt = Time.realtimeSinceStartup + delay;
	    while (Time.realtimeSinceStartup < clickAt)
		    yield return null;

	    JobHelper.kill_job(timerJob);
    }
}

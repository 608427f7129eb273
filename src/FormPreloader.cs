/*
 * Shows a loading screen whose progress bar eases toward a per-stage percentage, with a stage
 * message, a help text and a random localized hint. The stage table and texts are built lazily, by
 * the States getter or on the first Update after each enable. SetState raises the target, Update
 * lerps the value toward it at a decaying speed, and SetProgressWidth turns the value into a bar
 * width. While enabled it turns off the app camera and the snapshot layer's animation, restoring
 * both on disable.
 */
using PureGUI;
using System.Collections.Generic;
using UnityEngine;

public class FormPreloader : PureForm
{
	public PureWidget HintsGroup;
	public PureSprite ProgressBorder;
	public PureSprite Progress;
	public PureFXFLabelWidget LoadingText;
	public PureFXFLabelWidget HintsText;
	public PureFXFLabelWidget HelpText;
	public PureSprite HintsBack;
	public PureWidget ProgressElementsContainer;
	public float ProgressHintsGap = 5.0f;

	/// <summary>
	/// Maps each stage to its message and bar percentage, from 20 for Initializing to 100 for
	/// Final.
	/// </summary>
	private Dictionary<PreloaderState, KeyValuePair<string, int>> _states;
	private float realWidth = 0f;
	private float value = 0f;
	private float targetValue = 0f;
	
	private const float _progressBarMarginOffset = 70f;
	private const float PERCENT = 0.01f;
	private const int HUNDRED = 100;
	private const float MIN_LERP_SPEED = 0.1f;

	public float HintsBackWidthOversize = 0f;
	public float HintsBackHeightOversize = 0f;

	public Dictionary<PreloaderState, KeyValuePair<string, int>> States
	{
		get
		{
			if (_states == null)
				Init();

			return _states;
		}
	}

	private bool _inited = false;
	private float _previousTime;
	private PreloaderState _previousState;
	private float _currentSpeed;
	public float progressSpeed = 0.1f;
	public bool PauseProgress = false;
	private bool _progressElementsVisibility = true;

	/// <summary>
	/// Each Update multiplies the speed by 0.995 and clamps it to 0.1..1; a progressSpeed of 1
	/// falls to about 0.61 after 100 frames, and values below 0.1 are raised to 0.1 on the first
	/// frame.
	/// </summary>
	private const float reductionFactor = 0.995f;
	private const float minSpeed = 0.1f;
	private const float maxSpeed = 1.0f;

	

	private void Init()
	{
		ResetHint();
		
		var locale = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();
		// The locale is checked against the hint table only, and any locale missing there falls
		// back to "en" for both the messages and the hints.
		var safeLocale = GlobalConstants.HintsStrings.Hints.ContainsKey(locale) ? locale : "en";
		var loadingMessages = GlobalConstants.HintsStrings.PreloaderMessages[safeLocale];

		_states = new Dictionary<PreloaderState, KeyValuePair<string, int>>
		{
			{ PreloaderState.Initializing, new KeyValuePair<string, int>(loadingMessages["init"], 20) },
			{ PreloaderState.InitializingGUI, new KeyValuePair<string, int>(loadingMessages["gui"], 40) },
			{ PreloaderState.WaitingForServerData, new KeyValuePair<string, int>(loadingMessages["data"], 60) },
			{ PreloaderState.UpdatingConfig, new KeyValuePair<string, int>(loadingMessages["config"], 70) },
			{ PreloaderState.LoadingScene, new KeyValuePair<string, int>(loadingMessages["scene"], 99) },
			{ PreloaderState.Final, new KeyValuePair<string, int>(loadingMessages["done"], 100) }
		};
		
		HelpText.Text = loadingMessages["help_text"];
		
		var index = Random.Range(0, GlobalConstants.HintsStrings.Hints[safeLocale].Count);
		HintsText.Text = GlobalConstants.HintsStrings.Hints[safeLocale][index];
		ControlHintBackSize ();

		// Places the hint group above the bar by half of each height plus the gap: container Y 0,
		// border height 20, hint back height 40 and gap 5 give Y 35.
		HintsGroup.Transform.Y = ProgressElementsContainer.Transform.Y + ProgressBorder.Transform.Height/2 + HintsBack.Transform.Height/2 + ProgressHintsGap;
		HintsGroup.Transform.UpdateTransform();
	}

	private void ControlHintBackSize()
	{
		HintsBack.Active = true;

		HintsBack.Transform.Width = HintsText.GetTextWidth() + HintsBackWidthOversize;
		HintsBack.Transform.Height = HintsText.GetTextHeight() + HintsBackHeightOversize;
		HintsBack.Transform.UpdateTransform ();
	}

	public bool ProgressElementsVisibility
	{
		get { return _progressElementsVisibility; }
		set
		{
			_progressElementsVisibility = value;
			if (null != ProgressElementsContainer)
				ProgressElementsContainer.Active = value;
		}
	}

	private void Start()
	{
		if (!ProgressElementsVisibility)
			ProgressElementsVisibility = true;
	}

	protected override void OnEnable()
	{
		App.DisableCamera();

		base.OnEnable();
		
		if (PureCamera.SnapshotLayer != null)
		{
			PureCamera.SnapshotLayer.DisableAnimationAllowance();
		}
	}

	protected override void OnDisable()
	{
		App.EnableCamera();
		
		base.OnDisable();

		if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.EnableAnimationAllowance();
        }

        ResetHint();
		_inited = false;
	}

	private void ResetHint()
	{
		if (!MonoSingleton<App>.isInstantinated)
			return;

		DeactivateHintBack ();

		HintsText.Text = string.Empty;
	}

	private void DeactivateHintBack()
	{
		if (HintsBack != null && HintsBack.Transform != null) {
			HintsBack.Transform.Width = 0f;
			HintsBack.Transform.Height = 0f;
			HintsBack.Transform.UpdateTransform ();
			HintsBack.Active = false;
		}
	}

	/// <summary>
	/// Caches the full-bar width on the first read that finds a nonzero width; SetProgressWidth
	/// reads it before writing, so later shrinking does not change the 100% width.
	/// </summary>
	private float RealWidth
	{
		get
		{
			if (realWidth == 0)
			{
				realWidth = Progress.Transform.Width;
			}
			return realWidth;
		}
	}

	private void Log(PreloaderState state)
	{
		float interval = Time.realtimeSinceStartup - _previousTime;
		fxLog.Warn(this, string.Format("[LOADER] Last state {0} -> interval: {1}. New state: {2}", _previousState, interval, state));
		_previousTime = Time.realtimeSinceStartup;
		_previousState = state;
	}

	/// <summary>
	/// The stage is logged even when it is ignored. Without setImmediately a lower percentage is
	/// dropped: Initializing (0.2) after WaitingForServerData (0.6) leaves the text and target
	/// alone. With setImmediately the bar jumps at once.
	/// </summary>
	public void SetState(PreloaderState state, bool setImmediately = false)
	{
		_currentSpeed = progressSpeed;
		Log(state);
		var newValue = States[state].Value * PERCENT;
		if (newValue < value && !setImmediately)
			return;

		SetLoadingText(States[state].Key);
		if (setImmediately)
			value = newValue;

		targetValue = newValue;
	}

	public void ReloadData()
	{
		// Snaps the bar to the InitializingGUI percentage (0.4) without moving the target, so
		// Update eases on from there.
		value = States[PreloaderState.InitializingGUI].Value*PERCENT;
		SetProgressWidth();
		_currentSpeed = progressSpeed;
	}

	public float GetValue()
	{
		return value*100f;
	}

	public void Reset()
	{
		value = 0;
		targetValue = 0;
		_previousTime = Time.realtimeSinceStartup;
		
		// While a FormPopupWarning is the current popup, visibility is left as it is.
		if (PopupManager.CurrentPopup == null)
		{
			ProgressElementsVisibility = true;
		}
		else if (PopupManager.CurrentPopup != null && PopupManager.CurrentPopup.GetType() != typeof(FormPopupWarning))
		{
			ProgressElementsVisibility = true;
		}
	}

	public void HideProgress()
	{
		ProgressElementsVisibility = false;
	}

	public void ShowProgress()
	{
		ProgressElementsVisibility = true;
	}

	public void SetLoadingText(string text)
	{
		LoadingText.Text = text;
	}

	private void Update()
	{
		if (!_inited)
		{
			Init();
			_inited = true;
		}

		// Each frame covers smoothDeltaTime times speed of the remaining gap: at speed 0.1 and 60
		// fps, going from 0.2 toward 0.6 moves about 0.0007.
		value = Mathf.Lerp(value, targetValue, Time.smoothDeltaTime*_currentSpeed);
		SetProgressWidth();
		_currentSpeed = Mathf.Clamp(_currentSpeed*reductionFactor, minSpeed, maxSpeed);
	}

	private void SetProgressWidth()
	{
		// While paused the bar stays frozen, though Update keeps moving the value.
		if (Progress == null || PauseProgress)
		{
			return;
		}
		value = Mathf.Clamp01(value);
		float newWidth = RealWidth*value;
		Progress.Transform.Width = newWidth;

		Progress.Transform.UpdateTransform();
	}
}

/*
 * Drives the web settings panel: fullscreen and sound buttons and a zoom group that slides in on
 * hover. Hover and out events on three buttons start a Job running SlideRouting, which moves the
 * zoom group along PositionCurveX forward or backward. The shared _currentTime lets a reversed
 * slide continue from where the previous one stopped. OnEnable subscribes to the events, places
 * the panel by app state and resets the slide. OnDisable unsubscribes and resets.
 */
using PureGUI;
using System.Collections;
using UnityEngine;

public class FormWebSettingsButton : PureForm
{
	/// <summary>
	/// Equals the 0.1 step used by the zoom handlers.
	/// </summary>
	private const float ZOOM_STEP = 0.1f;

	/// <summary>
	/// Null until the first ControlInitialPosition, which stores the panel's layout Y once so later
	/// calls can restore it.
	/// </summary>
	private float? _rootInitialY;

	public Callback FullScreenButtonClickedCallback;

	public CallbackB OnSoundControlButtonClickedCallback;

	public PureWidget Root;

	public AnimationCurve PositionCurveX;

	public PureButton FullscreenButton;

	public PureButton SoundOnButton;

	public PureButton SoundOffButton;

	public PureWidget ZoomGroup;

	public PureWidget ZoomInButton;

	public PureWidget ZoomOutButton;

	public PureWidget ClippingAreaWidget;

	private float _zoomGroupOriginalX;

	private Job _slideJob;

	/// <summary>
	/// Current point on PositionCurveX, shared between slide jobs; ResetZoomButtons sets it back to
	/// 0.
	/// </summary>
	private float _currentTime;

	private bool _soundOn = true;

	/// <summary>
	/// Panel Y used instead of the stored initial Y while the app is in the Replay state.
	/// </summary>
	public float ReplayRootY;

	/// <summary>
	/// Setting the value shows exactly one of the two sound buttons, the one matching the new
	/// state.
	/// </summary>
	public bool SoundOn
	{
		get
		{
			return this._soundOn;
		}
		set
		{
			this._soundOn = value;
			this.SoundOnButton.Active = value;
			this.SoundOffButton.Active = !value;
		}
	}

	public FormWebSettingsButton()
	{
	}

	private void Awake()
	{
		this.ClippingAreaWidget.Active = false;
		// The zoom group's layout X is stored before any slide; every slide offset is added to it.
		this._zoomGroupOriginalX = this.ZoomGroup.Transform.X;
	}

	private void ControlInitialPosition()
	{
		if (!this._rootInitialY.HasValue)
		{
			this._rootInitialY = new float?(this.Root.Transform.Y);
		}
		// Outside Replay the stored initial Y is put back, so leaving Replay undoes the replay
		// offset.
		this.Root.Transform.Y = (MonoSingleton<App>.get.AppState != AppState.Replay ? this._rootInitialY.Value : this.ReplayRootY);
		this.Root.Transform.UpdateTransform();
	}

	private void HoverHandler(object obj)
	{
		this.Slide(false);
	}

	/// <summary>
	/// Stops any slide and snaps the zoom group to its resting X with the clipping area hidden.
	/// </summary>
	public void ResetZoomButtons()
	{
		JobHelper.kill_job(this._slideJob);
		if (this.ClippingAreaWidget != null)
		{
			this.ClippingAreaWidget.Active = false;
		}
		this._currentTime = 0f;
		this.ZoomGroup.Transform.X = this._zoomGroupOriginalX;
		this.ZoomGroup.Transform.UpdateTransform();
	}

	/// <summary>
	/// Only one slide runs at a time: a running job is killed before the new one starts.
	/// </summary>
	private void Slide(bool fadeOut = false)
	{
		if (this._slideJob != null && this._slideJob.running)
		{
			this._slideJob.kill();
		}
		this._slideJob = new Job(this.SlideRouting(fadeOut));
	}

	private IEnumerator SlideRouting(bool fadeOut)
	{
		// Waits one frame before moving.
		yield return null;
		float beginTime = this.PositionCurveX[0].time;
		float endTime = this.PositionCurveX[this.PositionCurveX.length - 1].time;
		// Sliding in runs forward to the last key time; sliding out runs back to the first.
		float targetTime = (!fadeOut ? endTime : beginTime);
		int sign = (!fadeOut ? 1 : -1);
		if (!fadeOut)
		{
			this.ClippingAreaWidget.Active = true;
		}
		// Exact float equality ends the loop because the clamp lands on the bound exactly; for
		// example, keys at 0 and 0.3 with 0.02 s frames take about 15 frames.
		while (this._currentTime != targetTime)
		{
			this._currentTime += Time.deltaTime * sign;
			this._currentTime = Mathf.Clamp(this._currentTime, beginTime, endTime);
			this.ZoomGroup.Transform.X = this._zoomGroupOriginalX + this.PositionCurveX.Evaluate(this._currentTime);
			this.ZoomGroup.Transform.UpdateTransform();
			yield return null;
		}
		// The clipping area is hidden only once the slide-out has finished, so the group stays
		// clipped while it moves back.
		if (fadeOut)
		{
			this.ClippingAreaWidget.Active = false;
		}
	}

	private void OnFullScreenButtonClicked_PureMessage(object sender)
	{
		if (this.FullScreenButtonClickedCallback != null)
		{
			this.FullScreenButtonClickedCallback();
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		this.ResetZoomButtons();
		// Removal works with a new delegate because delegates to the same method on the same
		// object compare equal.
		this.FullscreenButton.Hover -= new PureCallback(this.HoverHandler);
		this.ZoomInButton.Hover -= new PureCallback(this.HoverHandler);
		this.ZoomOutButton.Hover -= new PureCallback(this.HoverHandler);
		this.FullscreenButton.Out -= new PureCallback(this.OutHandler);
		this.ZoomInButton.Out -= new PureCallback(this.OutHandler);
		this.ZoomOutButton.Out -= new PureCallback(this.OutHandler);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		this.ControlInitialPosition();
		this.FullscreenButton.Hover += new PureCallback(this.HoverHandler);
		this.ZoomInButton.Hover += new PureCallback(this.HoverHandler);
		this.ZoomOutButton.Hover += new PureCallback(this.HoverHandler);
		this.FullscreenButton.Out += new PureCallback(this.OutHandler);
		this.ZoomInButton.Out += new PureCallback(this.OutHandler);
		this.ZoomOutButton.Out += new PureCallback(this.OutHandler);
		// Reset runs after subscribing so the panel always opens with the zoom group at rest.
		this.ResetZoomButtons();
		this.SoundOn = WebSoundController.SoundOn;
	}

	private void OnSoundButtonControlClicked_PureMessage(object sender)
	{
		// The state flips first, and the callback receives the new value.
		this.SoundOn = !this.SoundOn;
		if (this.OnSoundControlButtonClickedCallback != null)
		{
			this.OnSoundControlButtonClickedCallback(this.SoundOn);
		}
	}

	private void OutHandler(object obj)
	{
		this.Slide(true);
	}

	private void ZoomInClicked_PureMessage(object sender)
	{
		// Zoom in lowers the camera height percent by 0.1 and zoom out raises it, relative to the
		// current percent.
		MonoSingleton<GameCamera>.get.heightControl.SetTargetPercent(MonoSingleton<GameCamera>.get.heightControl.Percent - 0.1f);
	}

	private void ZoomOutClicked_PureMessage(object sender)
	{
		MonoSingleton<GameCamera>.get.heightControl.SetTargetPercent(MonoSingleton<GameCamera>.get.heightControl.Percent + 0.1f);
	}
}

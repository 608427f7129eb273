/*
 * Maps a zoom percentage in 0..1 to the main camera's local position, interpolated between
 * positions[0] and positions[1]. A two-finger pinch adjusts the target percentage, and each frame
 * the current percentage eases toward that target and is applied to the camera. While pinching,
 * the sibling drag control's CameraDrag is turned off. Outback mode sets a floor that the target
 * eases back up to after release. High performance mode swaps in a shortened position pair and a
 * scale factor that also changes the easing speed and the default height.
 */
using UnityEngine;

[RequireComponent(typeof(CameraViewControl))]
public class CameraHeightControl : MonoBehaviour {

	/** Минимальное 2-пальцевое растояние, которое учатсвует в определении высоты камеры */
	public float min2FingerDistance  = 30f;
	
	/**Минимальное значение 2-пальцевой дельты для возможности масштабирования камеры */
	public float heightMinForce  = 1.0f;
	public float heightLerpSpeed  = 1.0f;
	public float heightPinchSpeed  = 0.01f;
	  
	public float heightLerpOrthoSpeed  = 1.0f;
	const float MIN_LERP_SPEED = 3f;
	const float MAX_LERP_SPEED = 6f;


	
	public MinMax ortho = new MinMax(10, 20);
	
	
	public float defaultHeight = 0.5f;
	
	CameraViewControl _viewControl;
	
	private float _percent  = 0.0f;
	private float _percentTo  = 0.0f;
	
	public float HeightPercent 
	{
		get
		{
			return _percent;
		}
	}
	

	public float comebackLerpSpeed = 1;
	
	public Vector3[] positions;
	[HideInInspector] public Vector3[] lowPerfomancePositions;
	[HideInInspector] public Vector3[] highPerfomancePositions;

	[HideInInspector] public bool zooming;
	[HideInInspector] public bool zooming_happened; //была ли вообще хотя бы 1 пинч-сессия
	
	[HideInInspector] public float scaleFactor = 1;
	bool highPerfomanceMode = false;
	
	void Awake()
	{
		_viewControl = GetComponent<CameraViewControl>();
		// The inspector pair is kept so that low performance mode can put it back. Arrays are
		// references, so both fields point to the same array.
		lowPerfomancePositions = positions;
		_percent = _percentTo = defaultHeight;
	}
	
	
	public void SetCameraToHighPerfomanceMode()
	{
		if (highPerfomanceMode)
			return;
		
		Vector3 nextPosition = positions[1] - positions[0];
		// The second point lies high_perfomance_scale_factor percent of the way from the first
		// point to the second. A factor of 60 gives positions[0] + 0.6 × (positions[1] −
		// positions[0]), and the same fraction becomes scaleFactor.
		Vector3 highPerfomancePosition = positions[0] + nextPosition * ConfigConstants.high_perfomance_scale_factor / 100f;
		highPerfomancePositions[0] = positions[0];
		highPerfomancePositions[1] = highPerfomancePosition;
		
		positions = highPerfomancePositions;
		// Called after positions is swapped, so GameCamera reads the new pair.
		MonoSingleton<GameCamera>.get.SetHieghtInitialPositions();
		
		scaleFactor = ConfigConstants.high_perfomance_scale_factor / 100f;
		highPerfomanceMode = true;
	}
	
	public void SetCameraToLowPerfomanceMode()
	{
		if (!highPerfomanceMode)
			return;
			
		positions = lowPerfomancePositions;
		MonoSingleton<GameCamera>.get.SetHieghtInitialPositions();
		
		scaleFactor = 1f;
		highPerfomanceMode = false;
	}
	
	float _outbackPercent = 0;

	public void SwitchPerfomanceMode()
	{
		if (highPerfomanceMode)
		{
			SetCameraToLowPerfomanceMode();
		}
		else
		{
			SetCameraToHighPerfomanceMode();
		}
	}
	
	/// <summary>
	/// Acts only when the OutbackHeight feature is on. Otherwise the outback flag and floor stay as
	/// they were.
	/// </summary>
	public void CheckOutback(bool enable)
	{
		if (Feature.OutbackHeight())
		{
			if (enable)
			{
				_outbackPercent = ConfigConstants.outback_height_percent * 0.01f;
				Outback = true;
			}
			else
			{
				_outbackPercent = 0;
				Outback = false;
			}
		}
	}

	bool _outback = false;	
	public bool Outback 
	{ 
		get {return _outback;}
		// The floor is recomputed only when the flag actually changes.
		set 
		{
			if (value != _outback)
			{
				_outback = value;
				_outbackPercent = _outback ? ConfigConstants.outback_height_percent * 0.01f : 0;
			}
		}
	}

	void Update () 
	{
		if (MonoSingleton<TouchControl>.get.Locked)
		{
			return;
		}
		bool scrolling = MonoSingleton<GameCamera>.get.viewControl.scrolling;
		if (MonoSingleton<TouchControl>.get.touchCount == 2)
		{
			// && binds tighter than ||. An ongoing pinch therefore continues even over GUI, while
			// a new pinch needs the GUI camera instance and a touch away from GUI.
			if (zooming || (PureGUI.PureCamera.Instance != null) && !PureGUI.PureCamera.Instance.IsOverGUI)
			{
				if (MonoSingleton<GameCamera>.isInstantinated && !scrolling)
				{	
					bool cameraZoomingBegin = true;
					
					// A pinch can begin only with the fingers at least min2FingerDistance apart,
					// scaled by the DPI ratio.
					cameraZoomingBegin = 
						Vector3.Distance(MonoSingleton<TouchControl>.get.firstTouch.Value.position, MonoSingleton<TouchControl>.get.secondTouch.Value.position) 
						>= min2FingerDistance * GameCamera.GetDPIRatio();
					
					// Zoom begins only once the pinch delta reaches heightMinForce in either
					// direction. From then on it also disables camera panning.
					if (!zooming && cameraZoomingBegin && Mathf.Abs(MonoSingleton<TouchControl>.get.pinchDistanceDelta) >= heightMinForce)
					{
						zooming = true;
						zooming_happened = true;
						MonoSingleton<GameCamera>.get.dragControl.CameraDrag = false;
					}
					
					if (zooming)
					{
						// A positive delta lowers the percentage. A delta of 20 with
						// heightPinchSpeed 0.01 subtracts 0.2, and the result is clamped into
						// 0..1.
						_percentTo = Mathf.Clamp01(_percentTo + MonoSingleton<TouchControl>.get.pinchDistanceDelta * -heightPinchSpeed);
					}
				}
			}
		}
		else if (zooming)
		{
			zooming = false;
			MonoSingleton<GameCamera>.get.dragControl.CameraDrag = true;
		}

		// After release, a target below the outback floor eases up toward it. A target above the
		// floor is left alone.
		if (!zooming && _percentTo < _outbackPercent)	
		{
			_percentTo = Mathf.Lerp(_percentTo, _outbackPercent, Easing.EaseOut(MonoSingleton<GameCamera>.get.realDeltaTime * comebackLerpSpeed, EasingType.Sine));
		}

		// Cleared only when all fingers are lifted, so tap and drag suppression in
		// CameraDragControl lasts for the whole touch.
		if (MonoSingleton<TouchControl>.get.touchCount == 0)
		{
			zooming_happened = false;
		}
		
		// Dividing by scaleFactor speeds up easing in high performance mode. A scaleFactor of 0.6
		// makes it about 1.67 times faster.
		_percent = Mathf.Lerp(_percent, _percentTo, heightLerpSpeed * MonoSingleton<GameCamera>.get.realDeltaTime / scaleFactor);
		
		_viewControl.mainCamera.transform.localPosition = Vector3.Lerp(positions[0], positions[1], _percent);
	}

	/// <summary>
	/// Setting jumps straight to the clamped value, for both current and target, and moves the
	/// camera immediately.
	/// </summary>
	public float Percent
	{
		set
		{
			var p = value;
			p = Mathf.Clamp01(p);
			_percent = p;
			_percentTo = p;

			_viewControl.mainCamera.transform.localPosition = Vector3.Lerp(positions[0], positions[1], _percent);
		}
	
		get 
		{
			return _percent;
		}	
	}
	
	public void SetTargetPercent(float target)
	{
		_percentTo = Mathf.Clamp01(target);
	}
	
	public void CameraToDefaultHeight()
	{
		fxLog.Debug(this, "CameraToDefaultHeight. defaultHeight: " + defaultHeight);
		// Divided by scaleFactor and then clamped. A defaultHeight of 0.5 with scaleFactor 0.6
		// gives about 0.83.
		Percent = defaultHeight / scaleFactor;
	}

	internal void SetMaxPercent()
	{
		Percent = 1f;
	}
}

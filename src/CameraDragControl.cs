/*
 * Turns single-finger touches into camera panning over the ground plane, and into tap, hold, drag
 * and auto-touch callbacks for other code. Each touch point is cast as a ray from the main camera
 * onto GameCamera's ground plane. Once a touch moves past minDragPoint, the slide of the ground
 * point is added to _dragTarget, and every frame the transform eases toward that target within
 * CameraLimitControl's bounds. The sibling rotation, height and view controls are read so that
 * pinch, rotate or scroll gestures suppress tap and drag events. Timers based on Time.fixedTime
 * decide when the pre-stationary, stationary and auto-touch callbacks fire.
 */
using UnityEngine;

[RequireComponent(typeof(CameraLimitControl))]
[RequireComponent(typeof(CameraViewControl))]
public class CameraDragControl : MonoBehaviour
{
	/** Перемещения меньше этой дельты не считаются за перетаскивание камеры. */
	public float minDragPoint = 0;
	
	public bool AutoTouchEnabled = false;
	
	
	public delegate void TouchDelegate(Vector3 hit);
	public delegate void TouchWithRayParamDelegate(Ray ray, float dist);
	
	public TouchDelegate OnTouchCallback;
	public Callback OnAnyTouchCallback;
	public TouchDelegate OnDragCallback;
	public TouchDelegate OnStationaryCallback;
	public TouchDelegate OnTouchDownCallback;
	public TouchDelegate OnAutoTouchCallback;
	public TouchDelegate OnPreStationaryCallback;
	public TouchWithRayParamDelegate OnTouchWithRayParamCallback;
	public Callback OnTouchEndedCallback;
	
	
	private bool _anyTouchHappened;
	
	private CameraViewControl _viewControl;
	private CameraLimitControl _limitControl;
	private CameraHeightControl _heightControl;
	private CameraRotationControl _rotationControl;
		
	/// <summary>
	/// A value of -1 means no single touch is being tracked. It is reset whenever the touch count
	/// is not exactly one, so the next single touch is treated as new.
	/// </summary>
	private int _lastTouchId = -1;
	
	
	/// <summary>
	/// Set when a new single touch begins over GUI. While it is set, _lastTouchId stays -1, so that
	/// touch produces no down, drag, idle or tap events until the touch count leaves one.
	/// </summary>
	private bool _lockedDragByUI;
	bool _idleEventHappened;
	bool _preIdleDelayHappened;
	bool _touchHappened;
	bool _autoTouch;
	
	/// <summary>
	/// These are seconds compared against Time.fixedTime differences: 0.5 s of holding still for
	/// stationary, 0.15 s for pre-stationary, and 0.2 s between auto-touch events.
	/// </summary>
	float _idleDelay = 0.5f;
	float _preIdleDelay = 0.15f;
	float _autoTouchDelay = 0.2f;
	float _idleTimer;
	float _autoTouchTimer;
	
	Transform _cachedTransform;
	
	Vector3 _dragTarget;
	/// <summary>
	/// Screen position where the current touch began. It is the origin for both the drag threshold
	/// and the tap test on release.
	/// </summary>
	Vector3 _cachedTouchHit = Vector3.zero;
	
	/// <summary>
	/// Set once the camera has actually panned during this touch. It suppresses idle and tap
	/// handling, and it is cleared only when the touch count leaves one.
	/// </summary>
	bool drag_happened;
	Ray _cachedRay = new Ray();
	/// <summary>
	/// Ground point under the finger at its last processed position. Update shifts it by the
	/// camera's own movement so that drag deltas measure finger motion only.
	/// </summary>
	Vector3 _cachedRaycastPoint = Vector3.zero;
	
	public void SetDragTarget(Vector3 newTarget)
	{
		_dragTarget = newTarget;
		_inertion = Vector3.zero;
	}
	
	Vector3 _defaultPosition = Vector3.zero;

	public Vector3 DefaultPosition
	{
		get { return _defaultPosition; }
	}
	
	bool _dragEnabled = false;

	public Ray GetRayFromScreenPoint(Vector3 pos)
	{
		return _viewControl.mainCamera.ScreenPointToRay(pos);
	}
	
	private bool _cameraDrag = true;
	/// <summary>
	/// When false, Update neither pans nor eases the camera, and moves emit auto-touch events
	/// instead. CameraHeightControl turns it off during a pinch and back on afterward.
	/// </summary>
	public bool CameraDrag
	{
		set
		{
			_cameraDrag = value;			
			_inertion = Vector3.zero;
		}
		get
		{
			return _cameraDrag;
		}
	}

	void Awake()
	{
		_cachedTransform = gameObject.transform;
		
		_viewControl = GetComponent<CameraViewControl>();
		_limitControl = GetComponent<CameraLimitControl>();
		_heightControl = GetComponent<CameraHeightControl>();
		_rotationControl = GetComponent<CameraRotationControl>();
		_defaultPosition = _cachedTransform.position;
		ResetDragTarget();
		// The threshold is multiplied here once, so the inspector value is in unscaled units and
		// is converted by the GUI camera's DPI factor.
		minDragPoint *= PureGUI.PureCamera.Instance.AspectDPI;
	}
	
	public void ResetDragTarget()
	{
		_dragTarget = _cachedTransform.position;
	}

	/// <summary>
	/// Reports the ground point under the mouse whenever the mouse has moved since the previous
	/// call. The first call only records the position.
	/// </summary>
	void ControlMouseMove()
	{
		if (ConfigConstants.mouse_move_control == 0)
		{
			return;
		}

		if (_lastMousePosition != null && _lastMousePosition.Value != Input.mousePosition)
		{
			var ray = _viewControl.mainCamera.ScreenPointToRay(Input.mousePosition);
			MonoSingleton<GameCamera>.get.GroundPlane.Raycast(ray, out var interceptDist);
			if (OnMouseMoveCallback != null)
			{
				OnMouseMoveCallback(ray.GetPoint(interceptDist));
			}
		}
		_lastMousePosition = Input.mousePosition;

	}
	
	void Update() 
	{
		if(PureGUI.PureCamera.Instance.GuiIsLock)
		{
			return;
		} 
		
		if (MonoSingleton<TouchControl>.get.Locked)
		{
			return;
		}
	
		TouchControl.Phase phase = TouchControl.Phase.Null;
		
		// A Began phase on the first touch fires OnAnyTouchCallback before any GUI-lock or gesture
		// check, whatever the touch count.
		if (MonoSingleton<TouchControl>.get.touchCount >= 1) 
		{
			phase = MonoSingleton<TouchControl>.get.firstTouch.Value.phase;
			
			if (phase == TouchControl.Phase.Began && OnAnyTouchCallback != null)
			{
				OnAnyTouchCallback();
			}	
			
			if (!_anyTouchHappened)
			{
				_anyTouchHappened = true;
			}
		}
			
		
		// Read once before touch handling, so this frame's pinch, rotate or scroll state gates
		// every callback below.
		bool rotatingZoomingOrScrolling = RotationZoomingOrScrollingHappened();
		
		if (MonoSingleton<TouchControl>.get.touchCount == 1)
		{
			// First frame of a single-touch session: the GUI lock is decided once here, and
			// inertia is cleared.
			if (_lastTouchId == -1)
			{
				if (PureGUI.PureCamera.Instance.IsOverGUI)
					_lockedDragByUI = true;
					
				_inertion = Vector3.zero;
			}
			
			float fixedTime = Time.fixedTime;			
		
			if (!_lockedDragByUI)
			{
				// A different touch ID means a new touch. Timers and flags are reset, and the
				// start point is cached both on screen and on the ground, so drag deltas measure
				// from here.
				if (_lastTouchId != MonoSingleton<TouchControl>.get.firstTouch.Key)
				{
					_idleEventHappened = false;
					_touchHappened = false;
					_idleTimer = 0;
					_autoTouchTimer = 0;
					_lastTouchId = MonoSingleton<TouchControl>.get.firstTouch.Key;
					_cachedTouchHit = MonoSingleton<TouchControl>.get.touches[_lastTouchId].position;
					_autoTouch = false;
					_dragEnabled = false;
					float dist;
					
					var ray = _viewControl.mainCamera.ScreenPointToRay(_cachedTouchHit);
					
					MonoSingleton<GameCamera>.get.GroundPlane.Raycast(ray, out dist);

					_cachedRay = ray;
					_cachedRaycastPoint = _cachedRay.GetPoint(dist);

					if (!rotatingZoomingOrScrolling)
					{
						if (OnTouchDownCallback != null)
						{
							OnTouchDownCallback(ray.GetPoint(dist));
						}
					}
				}
			}


			
			if (_lastTouchId != -1)
			{
				Vector3 touchPoint = MonoSingleton<TouchControl>.get.touches[_lastTouchId].position;	
				
				var ray = _viewControl.mainCamera.ScreenPointToRay(touchPoint);		
				float dist;
				
				MonoSingleton<GameCamera>.get.GroundPlane.Raycast(ray, out dist);

				if (phase == TouchControl.Phase.Moved)
				{ 
					_idleTimer = 0;
					
					if (!_dragEnabled)
	                {
						// Drag starts once either screen axis moves more than minDragPoint from
						// the touch start. With minDragPoint 10, a move of (12, 3) enables it,
						// while (8, 8) does not.
						if (Mathf.Abs(touchPoint.x - _cachedTouchHit.x) > minDragPoint || Mathf.Abs(touchPoint.y - _cachedTouchHit.y) > minDragPoint)
						{
							_dragEnabled = true;
						}
	                }					
					if (_dragEnabled)
					{
						if (!rotatingZoomingOrScrolling && OnDragCallback != null)
						{
							OnDragCallback(ray.GetPoint(dist));
						}
						
						// In auto-touch mode, or with camera drag off, movement emits auto-touch
						// events at most every _autoTouchDelay seconds instead of panning.
						if ((_autoTouch || !CameraDrag) && !rotatingZoomingOrScrolling)
						{						
							if (fixedTime - _autoTouchTimer >= _autoTouchDelay)
							{
								if (OnAutoTouchCallback != null)
								{
									OnAutoTouchCallback(ray.GetPoint(dist));
								}
								
								_autoTouchTimer = fixedTime;					
							}		
						}
						else if (CameraDrag)
						{
							drag_happened = true;
							// Adds how far the ground point slid under the finger, so the target
							// moves opposite to the finger and the ground follows it. For example,
							// a cached x of 5 and a new x of 3 push the target +2 on x.
							_dragTarget += _cachedRaycastPoint - ray.GetPoint(dist);
							_cachedRaycastPoint = ray.GetPoint(dist);
						}
					}					
				}
				else if (phase == TouchControl.Phase.Idle && !rotatingZoomingOrScrolling && !drag_happened)
				{
					
					
					// Zero doubles as "not started" for these timers. The first idle frame stamps
					// the current fixed time.
					if (_autoTouchTimer == 0)
					{
						_autoTouchTimer = fixedTime;
					}
					
					
					if (!_idleEventHappened)
					{
						if (_idleTimer == 0)
						{
							_idleTimer = fixedTime;
						}
						
						// Stationary fires after 0.5 s of holding still. Before that,
						// pre-stationary fires once after 0.15 s, and its flag stays set until the
						// touch-ended check below clears it.
						if (fixedTime - _idleTimer >= _idleDelay)
						{
							_idleEventHappened = true;
							
							if (OnStationaryCallback != null)
							{	
								OnStationaryCallback(ray.GetPoint(dist));
							}
							
							_idleTimer = 0;
						}
						else if (!_preIdleDelayHappened && fixedTime - _idleTimer >= _preIdleDelay)
						{						
							if (OnPreStationaryCallback != null)
							{	
								OnPreStationaryCallback(ray.GetPoint(dist));
							}
							
							_preIdleDelayHappened = true;					
						}
					}
					else if (fixedTime - _autoTouchTimer >= _autoTouchDelay) 
					{
						if (AutoTouchEnabled && !drag_happened)
						{
							_autoTouch = true;
							
							if (OnAutoTouchCallback != null)
							{
								OnAutoTouchCallback(ray.GetPoint(dist));
							}
							
							_autoTouchTimer = 0f;					
						}			
					}
				}
				else if (phase == TouchControl.Phase.Ended && !drag_happened && !rotatingZoomingOrScrolling)
				{					
					_touchHappened = true;
					
					if (OnTouchWithRayParamCallback != null)
					{									
						OnTouchWithRayParamCallback(ray, dist);
					}	
					
					// A release within minDragPoint of the start on both axes counts as a tap; any
					// other release goes to OnDragCallback. The test here is strict (<) while
					// enabling drag uses >, so a move of exactly minDragPoint neither starts a
					// drag nor counts as a tap, and it reaches OnDragCallback.
					if (OnTouchCallback != null && Mathf.Abs(touchPoint.x - _cachedTouchHit.x) < minDragPoint && Mathf.Abs(touchPoint.y - _cachedTouchHit.y) < minDragPoint)
					{
						OnTouchCallback(ray.GetPoint(dist));
					}
					else if (OnDragCallback != null)
					{
						OnDragCallback(ray.GetPoint(dist));
					}
				} 
				
			}
		}
		else 
		{
			// Any touch count other than one ends the session. The GUI lock and drag flag are
			// cleared, and an ID of -1 makes the next single touch start fresh.
			_lockedDragByUI = false;
			drag_happened = false;

			_lastTouchId = -1;
		}
		
		// OnTouchEndedCallback fires only for sessions that reached the pre-stationary point. It
		// fires once, as soon as the touch is lifted or turns into a gesture, a pan, auto-touch,
		// stationary or a tap.
		if (_anyTouchHappened && _preIdleDelayHappened)
		{
			if (MonoSingleton<TouchControl>.get.touchCount == 0 || rotatingZoomingOrScrolling || drag_happened || _autoTouch || _idleEventHappened || _touchHappened)
			{
				_anyTouchHappened = false;
				_preIdleDelayHappened = false;
				
				if (OnTouchEndedCallback != null)
				{
					OnTouchEndedCallback();
				}
			}
		}
		
		if (CameraDrag)
		{
			// The target is clamped first, so it cannot run past the limits while the finger keeps
			// dragging.
			_limitControl.UpdateLimits( ref _dragTarget);
			
			// With two fingers down the camera holds still, which leaves the frame to pinch zoom.
			if (MonoSingleton<TouchControl>.get.touchCount != 2)
			{
				Vector3 resultCameraPosition = _cachedTransform.position;
				// Moves 7 times realDeltaTime of the remaining gap per frame. At 0.02 s, the
				// camera covers 14% of the gap. Height is forced to 0, so the rig stays on the
				// ground plane.
				Vector3 targetPosition = Vector3.Lerp(_cachedTransform.position, _dragTarget, MonoSingleton<GameCamera>.get.realDeltaTime * 7f);
				targetPosition.y = 0;
				
				_limitControl.UpdateLimits(ref targetPosition);
				
				_cachedTransform.position = targetPosition;
				
				// Shifts the cached ground point by the camera's travel, so the next drag delta is
				// not inflated by the camera's own easing.
				_cachedRaycastPoint += _cachedTransform.position - resultCameraPosition;
			}
		}
	}
	
	/// <summary>
	/// Setting jumps the camera with no limit clamp, and it moves the drag target too, so Update
	/// does not pull the camera back.
	/// </summary>
	public Vector3 Position
	{
		set
		{
			_dragTarget = value;
			_cachedTransform.position = _dragTarget;
		}
		
		get
		{
			return _cachedTransform.position;
		}
	}

	/// <summary>
	/// Unlike Position, this clamps the target to the limits before moving.
	/// </summary>
	public void SetPositionWithinLimit(Vector3 target)
	{
		_dragTarget = target;
		_limitControl.UpdateLimits(ref _dragTarget);
		_cachedTransform.position = _dragTarget;
	}
	
	bool RotationZoomingOrScrollingHappened()
	{
	  return ( _rotationControl.rotating_happened || _heightControl.zooming_happened || _viewControl.scrolling_happened);
	}

	/// <summary>
	/// Resets height, view angle, position and rotation. The position used is the one captured in
	/// Awake.
	/// </summary>
	public void CameraToDefaultPosition()
	{
		_heightControl.CameraToDefaultHeight();
		_viewControl.CameraToDefaultAngle();
		Position = _defaultPosition;
		_inertion = Vector3.zero;
		_rotationControl.CameraToDefaultRotation();
	}

	public float inertionSensitivity = 1f;
	public float inertionDamping = 1f;
	Vector3 _inertion = Vector3.zero;
	
	public bool DoubleClickEnabled = true;
	public float doubleTouchMaxTime = 0.3f;
	public float DragLerpSpeed = 10f;
	
	Vector3? _lastMousePosition;
	public TouchDelegate OnMouseMoveCallback;
}

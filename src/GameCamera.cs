/*
 * Acts as the single game camera: on Awake it caches the sibling control components that
 * RequireComponent guarantees, snapshots their starting limits and height path, and optionally
 * locks input. Locking works by deactivating the TouchControl object, so IsCameraLocked only
 * reports that object's active state. IsTutorMode stretches the height path and widens the limits.
 * Leaving it restores the snapshots and rescales the zoom percent using the path lengths l1 and
 * l2. GameCameraMode swaps culling masks between the normal and asteroid views, recording each
 * camera's mask once so it can be put back. Each frame it measures unscaled delta time, moves the
 * skybox and periodically reports the zoom level.
 */
using UnityEngine;
using System.Xml.Serialization;

[RequireComponent(typeof(CameraHeightControl))]
[RequireComponent(typeof(CameraDragControl))]
[RequireComponent(typeof(CameraLimitControl))]
[RequireComponent(typeof(CameraRaycastControl))]
[RequireComponent(typeof(CameraViewControl))]
[RequireComponent(typeof(CameraRotationControl))]
public class GameCamera : MonoSingleton<GameCamera>
{
    /// <summary>
    /// Multiplier for the height path in tutor mode: the far end is moved to four times its
    /// distance from the near end.
    /// </summary>
    private const float SCALE_FACTOR_IN_FLYBY = 4.0f;

    // controls
    private CameraDragControl _dragControl;
	
    public CameraDragControl dragControl
    {
        get { return _dragControl; }
    }

    private CameraRotationControl _rotationControl;
    public CameraRotationControl rotationControl
    {
        get { return _rotationControl; }
    }

    private CameraViewControl _viewControl;
    public CameraViewControl viewControl
    {
        get { return _viewControl; }
    }

    private CameraLimitControl _limitControl;
    public CameraLimitControl limitControl
    {
        get { return _limitControl; }
    }

    private CameraRaycastControl _raycastControl;
    public CameraRaycastControl raycastControl
    {
        get { return _raycastControl; }
    }

    private CameraHeightControl _heightControl;
    public CameraHeightControl heightControl
    {
        get { return _heightControl; }
    }

    /// <summary>
    /// LookCamera is not among the required components, so GetComponent may leave this null.
    /// </summary>
    private LookCamera _lookCamera;
    public LookCamera lookCamera
    {
        get { return _lookCamera; }
    }


    ///////////// CAMERAS FOR SWTICHING LOCATIONS

    public Camera SecondCamera;
    public Camera FlyingObjectsLayerCamera;
    public Camera EnvironmentBackgroundLayerCamera;
    public Camera OverlappingEffectsLayerCamera;

    private float _previousTime;
    private float _deltaTime;
    private float _lastZoomStatSend;
    /// <summary>
    /// Ratio of a 300 dpi reference to the screen's reported density; for example a 150 dpi screen
    /// gives 2.
    /// </summary>
    public static float GetDPIRatio()
    {
        return 300 / Screen.dpi;
    }
	
	/// <summary>
	/// Horizontal plane at y = 0 facing up, used as the ground when turning screen points into
	/// world points (see TouchControl.SetTouch).
	/// </summary>
	private Plane _groundPlane = new Plane(Vector3.up, Vector3.zero);
    public Plane GroundPlane
    {
        get { return _groundPlane; }
    }

    public Vector3[] heightInitialPositions;
	
	private void Awake()
	{
		_dragControl		= GetComponent<CameraDragControl>();
		_rotationControl	= GetComponent<CameraRotationControl>();
		_viewControl		= GetComponent<CameraViewControl>();
		_limitControl		= GetComponent<CameraLimitControl>();
		_raycastControl		= GetComponent<CameraRaycastControl>();		
		_heightControl		= GetComponent<CameraHeightControl>();		
		_lookCamera         = GetComponent<LookCamera>();

        // The starting limits are snapshotted here so that leaving tutor mode can restore them
        // after the setter overwrites them.
        initialXLimits = limitControl.x;
        initialYLimits = limitControl.y;
        initialViewLimits = viewControl.CameraScrollLimits;

        // Also records l1, the original path length that the tutor-mode exit needs for rescaling.
        SetHieghtInitialPositions();

        if (PureGUI.PureCamera.SnapshotLayer != null)
        {
            PureGUI.PureCamera.SnapshotLayer.SetupAdditionalCameras(viewControl.mainCamera, viewControl.m_addititionalCameraArray);
        }

		if (LockOnStart)
		{
			LockCamera();
		}

        // Seeds the timer so the first realDeltaTime is measured from Awake rather than from zero.
        _previousTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Stores the current height path and its length l1; at least two positions are required since
    /// indices 0 and 1 are read.
    /// </summary>
    public void SetHieghtInitialPositions()
    {
        heightInitialPositions = _heightControl.positions;
        l1 = (heightInitialPositions[0] - heightInitialPositions[1]).magnitude;
    }

    public bool LockOnStart = true;

    private void LateUpdate()
    {
        // Throttles zoom reports to one per zoom_send_interval seconds of real time; a Percent of
        // 0.374 is sent as 37.
        if ( _lastZoomStatSend + ConfigConstants.zoom_send_interval < Time.realtimeSinceStartup)
        {
            _lastZoomStatSend = Time.realtimeSinceStartup;
            if(_heightControl != null && StatUtils.isInstantinated)
            {
                StatUtils.get.sendZoomLevel( Mathf.FloorToInt(_heightControl.Percent * 100));
            }
        }

        if (PureGUI.PureCamera.IsInstantiated)
        {
            PureGUI.PureCamera.Instance.GetRotator().UnlockGameCameraLateUpdate();
        }
    }

    void Update()
    {
       // realtimeSinceStartup ignores Time.timeScale, so realDeltaTime keeps advancing even when
       // the game is paused with timeScale 0.
       _deltaTime = Time.realtimeSinceStartup - _previousTime;
        _previousTime = Time.realtimeSinceStartup;

        // update cube map
        SubsystemMgrBase<SceneRenderMgr>.instance.SetSkyboxPosition(viewControl.mainCamera.transform.position);
    }

    public float realDeltaTime
    {
        get { return _deltaTime; }
    }
	
	/// <summary>
	/// Locked means TouchControl exists and its object is inactive; with no TouchControl at all the
	/// camera counts as unlocked.
	/// </summary>
	public bool IsCameraLocked()
	{
		return TouchControl.isInstantinated && !TouchControl.get.gameObject.activeInHierarchy;
	}
	
	public void LockCamera()
	{
        fxLog.Debug(this, "Deactivating camera. Counter");
		// Touches are cleared first because LateUpdate on the deactivated object no longer
		// refreshes them.
		TouchControl.get.touches.Clear();
		 TouchControl.get.gameObject.SetActive(false);
        // Resetting the send time lets the next LateUpdate report the zoom level at once, provided
        // the interval is shorter than the time since startup.
        _lastZoomStatSend = 0;
	}
	
	public void UnlockCamera()
	{
        fxLog.Debug(this, "Activating camera. Counter");
		TouchControl.get.gameObject.SetActive(true);
        _lastZoomStatSend = 0;
	}
	
    /// <summary>
    /// The flag is set first, which stretches the path and limits through the setter, before
    /// Outback is turned off.
    /// </summary>
    public void EnableTutorMode()
    {
        IsTutorMode = true;
        _heightControl.Outback = false;
    }
    public void DisableTutorMode()
    {
        IsTutorMode = false;
        _heightControl.CheckOutback(true);
    }

    private bool _isTutorMode;
    public bool IsTutorMode
    {
        get
        {
            return _isTutorMode;
        }
        set
        {
            // Repeated sets are ignored, so entering twice cannot stretch the path twice and
            // exiting twice cannot rescale twice.
            if (_isTutorMode == value)
            {
                return;
            }
            if (value)
            {
                // Pushes the far end out along the same direction: with positions (0,10,0) and
                // (0,20,0), dir is (0,10,0) and the new far end is (0,50,0). Only these two
                // positions are kept.
                Vector3 dir = (heightControl.positions[1] - heightControl.positions[0]);
                Vector3 p = heightControl.positions[0] + dir * SCALE_FACTOR_IN_FLYBY;
                heightControl.positions = new Vector3[] { heightControl.positions[0], p };
                // l2 is always four times the first segment of the path, 40 against an l1 of 10 in
                // the example above.
                l2 = (heightControl.positions[0] - heightControl.positions[1]).magnitude;
                limitControl.x = new MinMax(-100, 100);
                limitControl.y = new MinMax(-100, 100);
                viewControl.CameraScrollLimits = new MinMax(-50, 50);
                viewControl.SetFarClipForFrontSceneCameras(200);
            }
            else
            {
                // Converts the tutor-mode percent to the same distance on the original path: with
                // l1 = 10 and l2 = 40, a HeightPercent of 0.2 (8 units) becomes 0.8.
                float p = heightControl.HeightPercent * l2 / l1;
                // Restores the array saved in Awake, and the far clip goes back from 200 to 100.
                heightControl.positions = heightInitialPositions;
                viewControl.SetFarClipForFrontSceneCameras(100);
                heightControl.Percent = p;
                limitControl.x = initialXLimits;
                limitControl.y = initialYLimits;
                viewControl.CameraScrollLimits = initialViewLimits;
            }
            _isTutorMode = value;
        }
    }

    public enum CameraMode
    {
        Normal,
        Asteroids
    }

    CameraMode _gameCameraMode;
    public CameraMode GameCameraMode
    {
        get
        {
            return _gameCameraMode;
        }
        set
        {
            // Without the asteroid campaign feature the mode never changes and stays at its
            // default, Normal.
            if (!Feature.AsteroidCampaign())
            {
                return;
            }

            // Cameras are switched only on an actual change, so each transition runs its switch
            // once.
            if (_gameCameraMode == value)
            {
                return;
            }
            _gameCameraMode = value;

            switch (_gameCameraMode)
            {
                case CameraMode.Normal:
                    SwitchCamerasToBuilderMode();
                    break;
                case CameraMode.Asteroids:
                    SwitchCamerasToCampaignMode();
                    break;
                default:
                    break;
            }
        }
    }

    void SwitchCamerasToBuilderMode()
    {
        // Recording first guarantees the .Value reads below succeed even if no campaign switch has
        // happened yet.
        RememberCullingMask();

        FlyingObjectsLayerCamera.cullingMask = _initialFlyingObjectsLayerCameraCullingMaskValue.Value;
        OverlappingEffectsLayerCamera.cullingMask = _initialOverlappingEffectsLayerCameraCullingMaskValue.Value;
        viewControl.mainCamera.cullingMask = _initialMainCameraCullingMaskValue.Value;

        if (PureGUI.PureCamera.isInstantinated)
        {
            PureGUI.PureCamera.get.camera.cullingMask = _initialPureCameraCullingMaskValue.Value;
        }

        // Leaving the asteroid view also stops any camera follow in progress.
        if (TargetWatcher.isInstantinated)
        {
            TargetWatcher.get.Stop();
        }
    }

    void SwitchCamerasToCampaignMode()
    {
	    if (!Feature.AsteroidCampaign())
		{
    		return;
		}
		
        // Masks are recorded only on the first call, so the originals survive repeated switching.
        RememberCullingMask();

        FlyingObjectsLayerCamera.LayerCullingHide(_initialFlyingObjectsLayerCameraCullingMaskValue.Value);
        OverlappingEffectsLayerCamera.LayerCullingHide(_initialOverlappingEffectsLayerCameraCullingMaskValue.Value);
        viewControl.mainCamera.LayerCullingHide(_initialMainCameraCullingMaskValue.Value);
        viewControl.mainCamera.LayerCullingShow("AsteroidsMap");

        if (PureGUI.PureCamera.isInstantinated)
        {
            PureGUI.PureCamera.get.camera.LayerCullingHide("MainBubbles");
            PureGUI.PureCamera.get.camera.LayerCullingShow("AsteroidBubbles");
            PureGUI.PureCamera.get.camera.LayerCullingShow("PureGUI_Asteroids");
        }
    }

    /// <summary>
    /// Each nullable stays empty until recorded, is filled once and never cleared, so later calls
    /// keep the first values. The GUI camera's mask waits until that camera exists.
    /// </summary>
    private void RememberCullingMask()
    {
        if (!_initialMainCameraCullingMaskValue.HasValue)
        {
            _initialMainCameraCullingMaskValue = viewControl.mainCamera.cullingMask;
        }

        if (!_initialFlyingObjectsLayerCameraCullingMaskValue.HasValue)
        {
            _initialFlyingObjectsLayerCameraCullingMaskValue = FlyingObjectsLayerCamera.cullingMask;
        }

        if (!_initialOverlappingEffectsLayerCameraCullingMaskValue.HasValue)
        {
            _initialOverlappingEffectsLayerCameraCullingMaskValue = OverlappingEffectsLayerCamera.cullingMask;
        }

        if (!_initialPureCameraCullingMaskValue.HasValue && PureGUI.PureCamera.isInstantinated)
        {
            _initialPureCameraCullingMaskValue = PureGUI.PureCamera.get.camera.cullingMask;
        }
    }

    private System.Nullable<int> _initialMainCameraCullingMaskValue;
    private System.Nullable<int> _initialFlyingObjectsLayerCameraCullingMaskValue;
    private System.Nullable<int> _initialOverlappingEffectsLayerCameraCullingMaskValue;
    private System.Nullable<int> _initialPureCameraCullingMaskValue;

    private MinMax initialXLimits;
    private MinMax initialYLimits;
    private MinMax initialViewLimits;

    /// <summary>
    /// l1 and l2 are the original and tutor-mode height path lengths used to rescale the zoom
    /// percent.
    /// </summary>
    public float l1, l2, angle;
}

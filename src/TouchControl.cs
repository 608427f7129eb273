/*
 * Collects touch input each LateUpdate into a dictionary of Info records and derives two-finger
 * gestures from it: pinch distance change, turn angle change and a vertical two-finger scroll.
 * MobileUpdate rebuilds the dictionary from Input.touches every frame and stamps the last touch
 * time; CalculateMobileMotion then compares the first two raw touches with the previous frame.
 * SetTouch fakes a tap at a screen point for the GUI and the ground. Static helpers lock and
 * unlock touch and GUI together, with CheckLock choosing from tutorial state.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchControl : MonoSingleton<TouchControl>
{
    // controls
    #region pinch
    // gesture properties	
    private const float _pinchTurnRatio = 0.5f * Mathf.PI;
    private const float _minTurnAngle = 0;
    private const float _pinchRatio = 1;
    private const float _minPinchDistance = 0;
    private const float _panRatio = 1;
    private const float _minPanDistance = 0;
    #endregion

    #region vars
    private float _turnAngleDelta;
    private float _turnAngle;

    private float _prevAngle = 0;

    private float _pinchDistanceDelta;
    private float _pinchDistance;
    private Vector2 _prevTouch1 = Vector2.zero;
    private Vector2 _prevTouch2 = Vector2.zero;
    private float _prevDistance = 0;

    private float _twoFingerScroll;

    private bool _twoTouches;
    private bool _twoFingersScrollEnabled = false;
    #endregion

    public bool rightMouseButton = true;
    private bool _locked = false;

    private float _lastTouchTime;

    /// <summary>
    /// Platform-neutral touch record; beganPosition is filled only when the record is created in
    /// the Began phase.
    /// </summary>
    public class Info
    {
        public Phase phase;
        public Vector3 position = Vector3.zero;
        public Vector3 beganPosition = Vector3.zero;		

        public override string ToString()
        {
            return string.Format("[Info position={0},beganPosition={1},phase={2}]",position.ToString(),beganPosition.ToString(),phase.ToString());
        }
    }
	

    #region properties
    public float turnAngleDelta
    {
        get
        {
            return _turnAngleDelta;
        }
    }

    public float turnAngle
    {
        get
        {
            return _turnAngle;
        }
    }

    public float pinchDistanceDelta
    {
        get
        {
            return _pinchDistanceDelta;
        }
    }

    public float pinchDistance
    {
        get
        {
            return _pinchDistance;
        }
    }

    public float twoFingerScroll
    {
        get
        {
            return _twoFingerScroll;
        }
    }

    public Vector3 mousePosition { get { return Input.mousePosition; } }

    #endregion

    /// <summary>
    /// Keys are finger ids from MobileUpdate and 0 or 1 from the editor path.
    /// </summary>
    private Dictionary<int, Info> _touches = new Dictionary<int, Info>();
	
	private void LateUpdate()
	{
		UpdateTouches();
	}
	
    public void SetTouch(Vector2 pos)
    {
        //Start
        if (PureGUI.PureCamera.isInstantinated == false || GameCamera.isInstantinated == false)
        {
            return;
        }
        // Replays an empty frame, a Began frame, an Ended frame and another empty frame, updating
        // the GUI after each so it sees a complete tap.
        touches.Clear();
        PureGUI.PureCamera.get.UpdateGUI(true);

        //Click
        touches.Add(0, new Info() { beganPosition = pos, phase = Phase.Began, position = pos });
        PureGUI.PureCamera.get.UpdateGUI(true);

        touches.Clear();
        touches.Add(0, new Info() { beganPosition = pos, phase = Phase.Ended, position = pos });
        PureGUI.PureCamera.get.UpdateGUI(true);

        touches.Clear();
        PureGUI.PureCamera.get.UpdateGUI(true);
        PureGUI.PureCamera.get.ResetIsOverGUI();
        touches.Add(0, new Info() { beganPosition = pos, phase = Phase.Began, position = pos });
        // Only when the GUI neither raised a click nor lies under the point is the ray from pos
        // intersected with the ground plane and the hit passed to the raycast control.
        if (!PureGUI.PureCamera.get.LastFrameClickedRaised && !PureGUI.PureCamera.get.IsOverGUI)
        {
            float enter;
            Ray ray = GameCamera.get.viewControl.mainCamera.ScreenPointToRay(pos);
            GameCamera.get.GroundPlane.Raycast(ray, out enter);
            GameCamera.get.raycastControl.OnTouch(ray.GetPoint(enter));
        }
        touches.Clear();
    }

    private void CalculateMobileMotion()
    {
        // Outputs are zeroed first, so they hold only this frame's gesture; the raw positions come
        // from Input.touches, and touches.Count only gates the calculation.
        _pinchDistance = _pinchDistanceDelta = 0;
        _turnAngle = _turnAngleDelta = 0;
        _twoFingerScroll = 0;
        if (touches.Count == 2)
        {
            _twoTouches = true;

            Touch touch1 = Input.touches[0];
            Touch touch2 = Input.touches[1];
            Vector2 pos1 = touch1.position;
            Vector2 pos2 = touch2.position;
            // When either finger has just landed, the baseline is reset so the first delta is zero
            // instead of a jump from an older pair.
            if (touch1.phase == TouchPhase.Began || touch2.phase == TouchPhase.Began)
            {
                _prevDistance = Vector2.Distance(pos1, pos2);
                _prevAngle = GetAngle(pos1, pos2);
                _prevTouch1 = pos1;
                _prevTouch2 = pos2;
            }
            Vector2 diff1 = pos1 - _prevTouch1;
            Vector2 diff2 = pos2 - _prevTouch2;

            if (touch1.phase == TouchPhase.Moved || touch2.phase == TouchPhase.Moved)
            {
                _pinchDistance = Vector2.Distance(pos1, pos2);
                // For example, fingers moving from 200 to 230 pixels apart give a
                // pinchDistanceDelta of +30.
                _pinchDistanceDelta = _pinchDistance - _prevDistance;
                _pinchDistanceDelta *= _pinchRatio;
                _prevDistance = _pinchDistance;
                _turnAngle = GetAngle(pos1, pos2);
                // DeltaAngle keeps the step within -180..180, so going from 359 to 1 degree counts
                // as +2, not -358.
                _turnAngleDelta = Mathf.DeltaAngle(_prevAngle, _turnAngle);
                _turnAngleDelta *= _pinchTurnRatio;
                _prevAngle = _turnAngle;
            }
            // Angle tolerance in degrees, 20 when no game camera exists.
            float devAngle = GameCamera.isInstantinated ? GameCamera.get.viewControl.verticalDeviation : 20f;
            if (touch1.phase == TouchPhase.Moved && touch2.phase == TouchPhase.Moved)
            {
                // Scroll mode starts when the line between the fingers is near horizontal (within
                // devAngle of 0, 180 or 360). Both fingers must also move more vertically than
                // horizontally, in the same vertical direction. Once on, it stays on until
                // two-finger contact ends.
                if (_twoFingersScrollEnabled == true ||
                    ((_turnAngle > 360 - devAngle || _turnAngle < devAngle || (_turnAngle > 180 - devAngle && _turnAngle < 180 + devAngle)) 
                    && 
                    (Mathf.Abs(diff1.x) < Mathf.Abs(diff1.y) && Mathf.Abs(diff2.x) < Mathf.Abs(diff2.y) &&
                    (Mathf.Sign(diff1.y) == Mathf.Sign(diff2.y)))))
                {
                    _twoFingersScrollEnabled = true;
                    // In scroll mode pinch and turn are suppressed, and the larger vertical move
                    // is reported: moves of 4 and 7 give 7.
                    _pinchDistanceDelta = _turnAngleDelta = 0;
                    float diff = Mathf.Abs(diff1.y) < Mathf.Abs(diff2.y) ? diff2.y : diff1.y;
                    _twoFingerScroll = diff;
                }
            }
            _prevTouch1 = pos1;
            _prevTouch2 = pos2;
        }
        else
        {
            // Lifting a finger re-arms scroll detection for the next two-finger gesture.
            if (_twoTouches == true)
            {
                _twoTouches = false;
                _twoFingersScrollEnabled = false;
            }
        }
    }

    /// <summary>
    /// Mouse emulation: in the two-touch state, vertical mouse motion is the scroll, half the
    /// horizontal motion is the turn, and the wheel times 500 is the pinch. _pinchDistance and
    /// _turnAngle hold the last mouse y and x here.
    /// </summary>
    private void CalculateEditorMotion()
    {
        _pinchDistanceDelta = _turnAngleDelta = 0;
        if (touches.Count == 2)
        {
            _twoFingerScroll = Input.mousePosition.y - _pinchDistance;
            _pinchDistance = Input.mousePosition.y;
            _turnAngleDelta = (Input.mousePosition.x - _turnAngle) * 0.5f;
            _turnAngle = Input.mousePosition.x;
            _pinchDistanceDelta = Input.GetAxis("Mouse ScrollWheel") * 500;
        }
        else
        {
            _pinchDistance = Input.mousePosition.y;
            _turnAngle = Input.mousePosition.x;
            _twoFingerScroll = 0;
        }
    }

    public int touchCount
    {
        get
        {
            return _touches.Count;
        }
    }

    public Dictionary<int, Info> touches
    {
        get
        {
            return _touches;
        }
    }

    /// <summary>
    /// The entry that enumerates first counts as first; an empty dictionary gives a default pair
    /// whose Info is null.
    /// </summary>
    public KeyValuePair<int, Info> firstTouch
    {
        get
        {
            foreach (KeyValuePair<int, Info> kvp in _touches)
            {
                return kvp;
            }
            return new KeyValuePair<int, TouchControl.Info>();
        }
    }

    /// <summary>
    /// The entry that enumerates second counts as second; with fewer than two touches the result is
    /// a default pair with null Info.
    /// </summary>
    public KeyValuePair<int, Info> secondTouch
    {
        get
        {
            if (_touches.Count > 1)
            {
                int i = 0;
                foreach (KeyValuePair<int, Info> kvp in _touches)
                {
                    if (i == 1)
                    {
                        return kvp;
                    }
                    i++;
                }
            }
            return new KeyValuePair<int, TouchControl.Info>();
        }
    }

    public bool Locked
    {
        get { return _locked; }
    }

    /// <summary>
    /// MobileUpdate must run first, because CalculateMobileMotion reads the rebuilt touches.
    /// </summary>
    public void UpdateTouches()
    {
        MobileUpdate();
        CalculateMobileMotion();
    }

    public void Lock()
    {
        _locked = true;
    }

    public void Unlock()
    {
        _locked = false;
    }

    /// <summary>
    /// Each step checks existence and current state, so calling this when already unlocked only
    /// logs.
    /// </summary>
    public static void UnlockTouchControlAndGUI()
    {
        fxLog.Debug("TouchControl", "Unlocking camera");
        if (TouchControl.isInstantinated && TouchControl.get.Locked)
        {
            TouchControl.get.Unlock();
        }
        if (PureGUI.PureCamera.IsInstantiated && PureGUI.PureCamera.Instance.GuiIsLock)
        {
            PureGUI.PureCamera.Instance.GuiIsLock = false;
        }
    }

    /// <summary>
    /// Touch is always locked if present, while the GUI is locked only when lockGui is true.
    /// </summary>
    public static void LockTouchControlAndGUI(bool lockGui = true)
    {
        fxLog.Debug("TouchControl", string.Format("Locking camera. Gui is locking = {0}", lockGui));
        if (TouchControl.isInstantinated && !TouchControl.get.Locked)
        {
            TouchControl.get.Lock();
        }
        if (PureGUI.PureCamera.IsInstantiated && !PureGUI.PureCamera.Instance.GuiIsLock && lockGui)
        {
            PureGUI.PureCamera.Instance.GuiIsLock = true;
        }
    }

    public static void CheckLock()
    {
        // Locks while an unfinished tutorial asks for a camera lock, sparing the GUI when the
        // tutorial says so or tutor_version is 1; every other case unlocks both.
        if (LibModel.isInstantinated && !LibModel.get.TutorialCompleted() && LibModel.get.CameraLock())
        {
            bool lockGui = LibModel.get.DoNotLockGUI() == false && ConfigConstants.tutor_version != 1;
            LockTouchControlAndGUI(lockGui);
        }
        else
        {
            UnlockTouchControlAndGUI();
        }
    }

    void EditorUpdate()
    {
        rightMouseButton = Input.GetMouseButton(1);
        // Right button or wheel simulates two touches (slots 0 and 1), left button one (slot 0),
        // and nothing gives -1 with no touches.
        int touchCount = ((Input.GetMouseButton(1) || Input.GetAxis("Mouse ScrollWheel") != 0) ? 1 : (Input.GetMouseButton(0) ? 0 : -1));

        // A _lastTouchTime of 0 means never set, so the first call stamps it even without input.
        if ((touchCount != -1) || (_lastTouchTime == 0))
        {
            _lastTouchTime = Time.realtimeSinceStartup;
        }

        for (int i = 0; i < 2; i++)
        {
            Vector3 mousePos = Input.mousePosition;
            if (touchCount >= i)
            {
                if (!_touches.ContainsKey(i))
                {
                    _touches.Add(i, new Info());
                    _touches[i].phase = Phase.Began;
                    _touches[i].beganPosition = _touches[i].position = mousePos;
                }
                else if (_touches[i].position != mousePos)
                {
                    _touches[i].phase = Phase.Moved;
                    _touches[i].position = mousePos;
                }
                else
                {
                    _touches[i].phase = Phase.Idle;
                    _touches[i].position = mousePos;
                }
            }
			else 
			if(_touches.ContainsKey(i))
			{
				// A released slot reports Ended for one frame and is removed on the next.
				if(_touches[i].phase != Phase.Ended)
				{
					_touches[i].phase = Phase.Ended;
					_touches[i].position = mousePos;
				}
				else
				_touches.Remove(i);
			}
        }
    }

    public float LastTouchTime
    {
        get { return _lastTouchTime; }
        set { _lastTouchTime = value; }
    }

    void MobileUpdate()
    {
        // Rebuilt from scratch each frame, so records never carry state between frames.
        _touches.Clear();
        if (Input.touches.Length > 0 || _lastTouchTime == 0)
        {
            _lastTouchTime = Time.realtimeSinceStartup;
        }
        foreach (Touch touch in Input.touches)
        {
            Info cur = new Info();

            if (touch.phase == TouchPhase.Began)
            {
                cur.phase = Phase.Began;
            }
            else if (touch.phase == TouchPhase.Moved)
            {
                cur.phase = Phase.Moved;
            }
            else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                cur.phase = Phase.Ended;
            }
            else if (touch.phase == TouchPhase.Stationary)
            {
                cur.phase = Phase.Idle;
            }
            else cur.phase = Phase.Null;

            cur.position = touch.position;
            if (cur.phase == Phase.Began)
            {
                cur.beganPosition = cur.position;
            }
            _touches.Add(touch.fingerId, cur);
        }
    }

    /// <summary>
    /// Returns the direction from pos1 to pos2 in degrees 0..360 counterclockwise from +x.
    /// Vector2.Angle gives 0..180, and a positive cross z (pos2 below pos1) flips it: (0,-1) gives
    /// 360 - 90 = 270.
    /// </summary>
    float GetAngle(Vector2 pos1, Vector2 pos2)
    {
        Vector2 initialVector = pos2 - pos1;
		Vector2 referenceVector = new Vector2(1.0f, 0.0f); 
        Vector3 cross =Vector3.Cross(initialVector, referenceVector);
        
		float initialAngle = Vector2.Angle(initialVector, referenceVector);
        if (cross.z > 0)
            initialAngle = 360-initialAngle;
        return initialAngle;
    }

    /// <summary>
    /// Null marks any Unity touch phase that MobileUpdate does not map.
    /// </summary>
    public enum Phase
    {
        Null,
        Began,
        Moved,
        Idle,
        Ended
    }
}

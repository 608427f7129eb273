/*
 * Relays touch events from the required CameraDragControl to this component's public delegate
 * fields, which other code assigns to receive hit points on the ground. Awake wires each
 * drag-control event to one private handler. Most handlers drop the event when PureCamera exists
 * and reports the pointer over GUI, and otherwise invoke the matching public delegate if one is
 * set. The drag, touch-ended and pre-idle handlers forward without the GUI check.
 * GetRaycastFromCenter projects the screen centre onto GameCamera's ground plane.
 */
using PureGUI;
using UnityEngine;

/// <summary>
/// The required component guarantees that the GetComponent call in Awake finds a CameraDragControl
/// to subscribe to.
/// </summary>
[RequireComponent(typeof(CameraDragControl))]
public class CameraRaycastControl : MonoBehaviour
{
    public LayerMask layerMask; //raycast mask

    private CameraDragControl _dragControl;

    private GameObject _cursor;
    public RaycastHitDelegate OnRaycastHitCallback;
    public RaycastHitDelegate OnDragCallback;
    public RaycastHitDelegate OnStationaryCallback;
    public RaycastHitDelegate OnTouchDownCallback;
    public RaycastHitDelegate OnAutoTouchCallback;
    public RaycastHitDelegate OnPreIdleCallback;

    public RaycastHitWithRayParamDelegate OnRaycastHitWithRayParamCallback;

    public Callback OnTouchEndedCallback;

    public float raySize = 100f;

    public delegate void RaycastHitDelegate(Vector3 hit);

    public delegate void RaycastHitWithRayParamDelegate(Ray ray, float dist);

    /// <summary>
    /// Builds a ray through the screen centre (half of PureCamera's screen width and height) using
    /// the drag control's ray conversion, then returns the point at the distance where that ray
    /// meets the ground plane.
    /// </summary>
    public Vector3 GetRaycastFromCenter()
    {
        var ray = _dragControl.GetRayFromScreenPoint(new Vector3(PureCamera.Instance.ScreenWidth / 2f, PureCamera.Instance.ScreenHeight / 2f, 0f));
        float farr;
        GameCamera.Instance.GroundPlane.Raycast(ray, out farr);
        return ray.GetPoint(farr);
    }

    void Awake()
    {
        // Consumers subscribe to this component's delegate fields rather than to the drag control,
        // so each drag-control event passes through one handler below first.
        _dragControl = GetComponent<CameraDragControl>();
        _dragControl.OnTouchCallback += OnTouch;
        _dragControl.OnDragCallback += OnDrag;
        _dragControl.OnStationaryCallback += OnStationary;
        _dragControl.OnTouchDownCallback += OnTouchDown;
        _dragControl.OnAutoTouchCallback += OnAutoTouch;
        _dragControl.OnTouchEndedCallback += OnTouchEnded;
        _dragControl.OnPreStationaryCallback += OnPreIdle;
        // This event carries the ray and a distance instead of a hit point, and its handler
        // forwards both unchanged.
        _dragControl.OnTouchWithRayParamCallback += OnRaycastHitWithRayParam;
    }

    private void CreateCursor(Vector3 hit)
    {
    }

    private void DestroyCursor()
    {
    }

    private void MoveCursor(Vector3 hit)
    {
    }

    private void OnAutoTouch(Vector3 hit)
    {
        // IsInstantiated is checked first so that PureCamera.Instance is only read when a
        // PureCamera exists; without one, the touch is always forwarded.
        if (PureCamera.IsInstantiated && PureCamera.Instance.IsOverGUI)
        {
            return;
        }
        if (OnAutoTouchCallback != null)
        {
            MoveCursor(hit);
            OnAutoTouchCallback(hit);
        }
    }

    private void OnRaycastHitWithRayParam(Ray ray, float dist)
    {
        if (PureCamera.IsInstantiated && PureCamera.Instance.IsOverGUI)
        {
            return;
        }
        if (OnRaycastHitWithRayParamCallback != null)
        {
            OnRaycastHitWithRayParamCallback(ray, dist);
        }
    }

    private void OnTouchDown(Vector3 hit)
    {
        if (PureCamera.IsInstantiated && PureCamera.Instance.IsOverGUI)
        {
            return;
        }
        MoveCursor(hit);
        if (OnTouchDownCallback != null)
        {
            OnTouchDownCallback(hit);
        }
    }

    /// <summary>
    /// Unlike the other handlers, this one is public, so other code can also raise a touch hit
    /// directly.
    /// </summary>
    public void OnTouch(Vector3 hit)
    {
        if (PureCamera.IsInstantiated && PureCamera.Instance.IsOverGUI)
        {
            return;
        }
        if (OnRaycastHitCallback != null)
        {
            MoveCursor(hit);
            OnRaycastHitCallback(hit);
        }
    }

    /// <summary>
    /// Forwarded with no GUI check, so a drag keeps reporting hit points even while the pointer is
    /// over GUI.
    /// </summary>
    private void OnDrag(Vector3 hit)
    {
        MoveCursor(hit);
        if (OnDragCallback != null)
        {
            OnDragCallback(hit);
        }
    }

    private void OnStationary(Vector3 hit)
    {
        if (PureCamera.IsInstantiated && PureCamera.Instance.IsOverGUI)
        {
            return;
        }
        if (OnStationaryCallback != null)
        {
            MoveCursor(hit);
            OnStationaryCallback(hit);
        }
    }

    /// <summary>
    /// Touch end and pre-idle are forwarded without the GUI check, so listeners are told a touch
    /// ended even when it ended over GUI.
    /// </summary>
    private void OnTouchEnded()
    {
        if (OnTouchEndedCallback != null)
            OnTouchEndedCallback();
    }

    private void OnPreIdle(Vector3 hit)
    {
        if (OnPreIdleCallback != null)
            OnPreIdleCallback(hit);
    }
}

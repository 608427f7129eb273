/*
 * Rotates the camera around a vertical axis through a ground point when a two-finger twist is
 * detected. When rotation starts, it creates a temporary pivot object at the ground point under
 * the midpoint of the two touches, parents the camera to it and turns off camera dragging. On each
 * later frame it accumulates a target yaw from the twist, eases the pivot's yaw toward it and can
 * clamp the camera's world position through GameCamera's limit control. When the touch count
 * leaves two, it unparents the camera, destroys the pivot and turns dragging back on. Rotation
 * cannot start while CameraViewControl reports scrolling, which keeps the two gestures apart.
 */
using UnityEngine;
using PureGUI;

public class CameraRotationControl : MonoBehaviour
{
    /// <summary>
    /// Screen-space distance in pixels, scaled by GameCamera.GetDPIRatio(); with 30 and a ratio of
    /// 2, the touches must be at least 60 pixels apart to start rotating.
    /// </summary>
    public float min2FingerDistance = 30f;
    /// <summary>
    /// Threshold on the absolute turnAngleDelta needed to start; once rotating is set, the twist
    /// needs no minimum and the GUI check is skipped.
    /// </summary>
    public float rotateMinForce = 1f;
    public float rotationSpeed = 0f;
    public float returnSpeed = 0f;
    public float lerpSpeed = 0f;
    public float rotationLimit = 0f;
    public bool updateLimits = true;

    [HideInInspector]
    public bool rotating = false;
    [HideInInspector]
    public bool rotating_happened = false;

    /// <summary>
    /// Target yaw of the pivot, reset to zero at each start because a freshly created pivot has
    /// identity rotation and so already sits at yaw zero.
    /// </summary>
    float _rotationY = 0;
    float _rotationLerpY = 0;

    /// <summary>
    /// The camera's offset from the pivot, captured right after parenting; it is reapplied before
    /// each limit clamp.
    /// </summary>
    private Vector3 cachedPosition = Vector3.zero;

    private Quaternion _defaultRotation = Quaternion.identity;

    public Quaternion DefaultRotation
    {
        get
        {
            return _defaultRotation;
        }
    }

    void Awake()
    {
        _cachedTransform = transform;
        // Captured once in Awake so that CameraToDefaultRotation can restore the starting world
        // rotation.
        _defaultRotation = _cachedTransform.rotation;
    }

    void Update()
    {
        // While touch input is locked, nothing runs, including the pivot cleanup below, so a pivot
        // stays in place until unlocked.
        if (TouchControl.Instance.Locked)
        {
            return;
        }
        bool isScrolling = GameCamera.Instance.viewControl.scrolling;

        if (TouchControl.Instance.touchCount == 2 &&
            (rotating || (Mathf.Abs(TouchControl.Instance.turnAngleDelta) >= rotateMinForce && !PureCamera.Instance.IsOverGUI)))
        {
            // If any of these fail, control falls through to the cleanup code, which does nothing
            // while two touches remain.
            if (GameCamera.isInstantinated && !isScrolling && TouchControl.Instance.rightMouseButton)
            {
                bool dist = true;
                // The finger distance gates only the start of a rotation; an ongoing rotation
                // continues however close the fingers get.
                dist = Vector3.Distance(TouchControl.Instance.firstTouch.Value.position,
                                                    TouchControl.Instance.secondTouch.Value.position) >= min2FingerDistance * GameCamera.GetDPIRatio();


                if (!rotating && dist)
                {
                    _rotationY = 0f;
                    rotating = true;
                    rotating_happened = true;
                    GameCamera.Instance.dragControl.CameraDrag = false;
                    Vector3 pivotPos;

                    // Either branch gives the midpoint of the two touches: for (100,200) and
                    // (300,240) both give (200,220).
                    if (TouchControl.Instance.secondTouch.Value.position.x >
                        TouchControl.Instance.firstTouch.Value.position.x)
                    {
                        pivotPos = (TouchControl.Instance.firstTouch.Value.position +
                            ((TouchControl.Instance.secondTouch.Value.position -
                            TouchControl.Instance.firstTouch.Value.position) / 2f));
                    }
                    else
                    {
                        pivotPos = (TouchControl.Instance.secondTouch.Value.position +
                            ((TouchControl.Instance.firstTouch.Value.position -
                            TouchControl.Instance.secondTouch.Value.position) / 2f));
                    }
                    float far;
                    Ray pivotRay = GameCamera.Instance.viewControl.mainCamera.ScreenPointToRay(pivotPos);
                    // The ground point under that midpoint becomes the pivot, so the camera orbits
                    // the spot between the fingers.
                    GameCamera.Instance.GroundPlane.Raycast(pivotRay, out far);
                    pivot = new GameObject(name + "_Pivot").transform;
                    pivot.position = pivotRay.GetPoint(far);

                    // Parenting happens after the pivot is positioned and while it still has
                    // identity rotation, so the local position equals the camera's world offset
                    // from the pivot.
                    _cachedTransform.parent = pivot;
                    cachedPosition = _cachedTransform.localPosition;
                }
                if (rotating)
                {
                    // With turnAngleDelta 2 and rotationSpeed 0.5, the target yaw grows by 1
                    // degree this frame.
                    _rotationY += TouchControl.Instance.turnAngleDelta * rotationSpeed;

                    // LerpAngle follows the shorter way around; with lerpSpeed 10 and a frame time
                    // of 0.016, the pivot closes 16 percent of the remaining gap each frame.
                    _rotationLerpY = Mathf.LerpAngle(pivot.transform.eulerAngles.y, _rotationY,
                                                                       lerpSpeed * GameCamera.Instance.realDeltaTime);

                    // Keeps the yaw at 180 or below, so 270 becomes -90.
                    while (_rotationLerpY > 180)
                        _rotationLerpY -= 360;
                    pivot.transform.eulerAngles = new Vector3(
                        pivot.transform.rotation.x,
                        _rotationLerpY,
                        pivot.transform.rotation.z);

                    if (updateLimits)
                    {
                        // Resetting the offset first means each frame clamps from the freshly
                        // rotated, unclamped position, so clamps from earlier frames do not add
                        // up.
                        _cachedTransform.localPosition = cachedPosition;
                        Vector3 limitsPos = _cachedTransform.position;
                        GameCamera.Instance.limitControl.UpdateLimits(ref limitsPos);
                        _cachedTransform.position = limitsPos;
                    }
                }
                // Returning here skips the cleanup and the touch-count checks below while this
                // branch handles the gesture.
                return;
            }
        }
        if (TouchControl.Instance.touchCount != 2)
        {
            if (pivot != null)
            {
                // The camera's world position is kept across unparenting, so destroying the pivot
                // does not move it.
                Vector3 unparentPos = transform.position;
                transform.parent = null;
                Destroy(pivot.gameObject);
                transform.position = unparentPos;

                // The drag target is reset before dragging is re-enabled, which hands control back
                // to the drag control.
                GameCamera.Instance.dragControl.ResetDragTarget();
                GameCamera.Instance.dragControl.CameraDrag = true;
            }
            rotating = false;
        }
        if (TouchControl.Instance.touchCount == 0)
        {
            rotating_happened = false;
        }
    }

    public Quaternion Rotation
    {
        get
        {
            return _cachedTransform.rotation;
        }
        set
        {
            _cachedTransform.rotation = value;
        }
    }

    /// <summary>
    /// Writes through the Rotation property, which sets the world rotation of this transform.
    /// </summary>
    public void CameraToDefaultRotation()
    {
        Rotation = _defaultRotation;
    }

    Transform pivot;
    private Transform _cachedTransform;
}

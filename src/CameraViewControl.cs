/*
 * Controls camera tilt and a screen shake. This component's transform acts as the rig that
 * mainCamera looks at each LateUpdate. Update detects a two-finger scroll, records the ground
 * point under the screen centre as the tilt pivot, turns off dragging, and moves a clamped target
 * angle; the current angle eases toward that target every frame. LateUpdate aims the camera at the
 * rig, rotates the rig around the recorded ground point by the change in angle, and then applies
 * the strongest active jolt as a local offset for this frame only. It also sets the enabled state
 * and far clip of the scene cameras and tells PureCamera's rotator when it is enabled, disabled,
 * or has finished its LateUpdate.
 */
using System;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class CameraViewControl : MonoBehaviour
{
    /// <summary>
    /// One shake source; lastEffectTime counts down from effectTime, so the shake's strength fades
    /// linearly with the time remaining.
    /// </summary>
    private class JoltDesc
    {
        public float effectTime;
        public float lastEffectTime;
        public float amplitude;
        public Vector3 pos;
    }

    public Camera mainCamera = null;
    /// <summary>
    /// Кроме этого массива всегда используется mainCamera и m_backgroundSceneCamera
    /// </summary>
    public Camera[] m_addititionalCameraArray;
    public Camera m_backgroundSceneCamera = null;
    /// <summary>
    /// Built in Start from the additional cameras plus mainCamera, with the background camera
    /// removed; being a set, duplicates collapse into one entry.
    /// </summary>
    private HashSet<Camera> m_frontSceneCameraSet;

    /// <summary>
    /// Sampled with a time value that wraps within 0 to 1, so only that part of each curve is used.
    /// </summary>
    public AnimationCurve CameraJoltingXPosOffsetCurve;
    public AnimationCurve CameraJoltingYPosOffsetCurve;

    private float m_joltingAmplitudeValue;
    private float m_currentJoltingAmplitudeValue;

    private bool m_isJoltingNow;
    private bool m_needReturnCameraPos;

    private float m_currentJoltingTime;

    private Vector3 m_cameraLocalPosBeforeJolting;

    private List<JoltDesc> m_JoltDescList;

    /// <summary>
    /// Weight between quadratic and linear distance falloff in the jolt formula; at 0.5, both terms
    /// count equally.
    /// </summary>
    private const float CUBIC_OR_LINEAR_INFLUENCE = 0.5f;

    public float CameraScrollSpeed = 10;
    public float CameraScrollLerpSpeed = 20;
    public float ScrollMinForce = 5;
    public float verticalDeviation = 15;

    public MinMax CameraScrollLimits;
    [HideInInspector]
    public bool scrolling = false;
    [HideInInspector]
    public bool scrolling_happened = false;

    public float DefaultScroll = 1f;

    private float lookAngle = 0;
    private float lookAngleTo = 0;
    private Vector3 cachedPosition = Vector3.zero;
    /// <summary>
    /// The angle already applied to the rig; the difference from lookAngle is the rotation that
    /// LateUpdate applies next.
    /// </summary>
    private float _lastScroll = 1f;

    /// <summary>
    /// When set, LateUpdate skips the look-at, the tilt and the jolts, but it still restores a
    /// shaken position and unlocks the rotator.
    /// </summary>
    private bool m_lockSetTransformOnLateUpdate;

    private Plane[] m_currentMainCameraFrustumPlanes;

    public Plane[] СurrentMainCameraFrustumPlanes
    {
        get
        {
            return m_currentMainCameraFrustumPlanes;
        }
    }

    private float _defaultAngle;

    public float DefaultAngle
    {
        get
        {
            return _defaultAngle;
        }
    }

    void Awake()
    {
        lookAngle = DefaultAngle;
        lookAngleTo = DefaultAngle;
        _cachedTransform = transform;
    }

    public float LookAngleTo
    {
        get
        {
            return lookAngleTo;
        }
    }

    public float LookAngle
    {
        get
        {
            return lookAngle;
        }
    }

    public bool LockSetTransformOnLateUpdate
    {
        get
        {
            return m_lockSetTransformOnLateUpdate;
        }
        set
        {
            m_lockSetTransformOnLateUpdate = value;
        }
    }

    void Start()
    {
        m_frontSceneCameraSet = new HashSet<Camera>(m_addititionalCameraArray);
        m_frontSceneCameraSet.Add(mainCamera);
        // A Unity object tests as false when it is null or destroyed, so Remove runs only for a
        // live background camera.
        if (m_backgroundSceneCamera)
        {
            m_frontSceneCameraSet.Remove(m_backgroundSceneCamera);
        }

        m_JoltDescList = new List<JoltDesc>();
    }

    void Update()
    {
        if (Application.isPlaying)
        {
            if (TouchControl.Instance.Locked)
            {
                return;
            }

            // The frustum planes are recomputed on each unlocked frame for readers of the frustum
            // property.
            m_currentMainCameraFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(mainCamera);

            //calculate scroll
            if (TouchControl.Instance.touchCount == 2 && (scrolling || !PureCamera.Instance.IsOverGUI))
            {
                // The GUI check applies only to starting a scroll; once scrolling, it continues
                // even over GUI.
                if (!scrolling && Mathf.Abs(TouchControl.Instance.twoFingerScroll) > ScrollMinForce
                    && TouchControl.Instance.rightMouseButton)
                {
                    scrolling = true;
                    scrolling_happened = true;
                    GameCamera.Instance.dragControl.CameraDrag = false;
                    // Object of rotation defined
                    float far;
                    // The ground point under the screen centre becomes the pivot that LateUpdate
                    // tilts the rig around.
                    Ray cameraRay = mainCamera.ScreenPointToRay(
                                        new Vector3(Screen.width / 2, Screen.height / 2, 0.0f));
                    GameCamera.Instance.GroundPlane.Raycast(cameraRay, out far);
                    cachedPosition = cameraRay.GetPoint(far);
                }
            }
            if (scrolling && TouchControl.Instance.touchCount != 2)
            {
                scrolling = false;
                GameCamera.Instance.dragControl.CameraDrag = true;
            }
            if (TouchControl.Instance.touchCount == 0)
            {
                scrolling_happened = false;
            }
            if (scrolling)
            {
                // With twoFingerScroll 50, a frame time of 0.02 and speed 10, the target drops by
                // 10 degrees; a positive scroll lowers the angle.
                lookAngleTo -= TouchControl.Instance.twoFingerScroll * GameCamera.Instance.realDeltaTime * CameraScrollSpeed;
                lookAngleTo = Mathf.Clamp(lookAngleTo, CameraScrollLimits.min, CameraScrollLimits.max);

            }
            //CURVE ANGLE
            lookAngle = Mathf.Lerp(lookAngle, lookAngleTo, GameCamera.Instance.realDeltaTime * CameraScrollLerpSpeed);
        }
    }

    /// <summary>
    /// Turns the main and additional cameras on or off; the background camera is changed only if it
    /// also appears in the array.
    /// </summary>
    public void SetEnableStateForSceneCameras(bool in_is_turn_on)
    {
        if (mainCamera == null)
        {
            return;
        }
        mainCamera.enabled = in_is_turn_on;
        foreach (Camera currentCamera in m_addititionalCameraArray)
        {
            currentCamera.enabled = in_is_turn_on;
        }
    }

    void LateUpdate()
    {
        // Restores here as well in case OnPostRender has not cleared the flag, so the look-at and
        // tilt start from the unshaken position.
        if (m_needReturnCameraPos)
        {
            m_needReturnCameraPos = false;
            mainCamera.transform.localPosition = m_cameraLocalPosBeforeJolting;
        }
        if (!m_lockSetTransformOnLateUpdate && mainCamera != null)
        {
            mainCamera.transform.LookAt(_cachedTransform.position);

            // This is the angle between up and the camera-to-rig direction, plus lookAngle; above
            // 178 the tilt is skipped, and updating _lastScroll discards that change instead of
            // applying it later.
            float angle =
                Vector3.Angle(Vector3.up, _cachedTransform.position - mainCamera.transform.position) + lookAngle;
            if (angle > 178)
                _lastScroll = lookAngle;
            else
            {
                // The axis is horizontal and perpendicular to the view direction; if lookAngle
                // moves from 30 to 32, the rig turns by -2 degrees around cachedPosition.
                Vector3 axis = Vector3.Cross(mainCamera.transform.forward, Vector3.up);
                axis.Normalize();

                _cachedTransform.RotateAround(cachedPosition, axis, (_lastScroll - lookAngle));

                _lastScroll = lookAngle;
            }

            if (m_isJoltingNow && Feature.CameraHalt())
            {
                Vector3 currentCameraPosition = mainCamera.transform.position;
                float maxAmplitudeValue = 0;
                for (int i = 0; i < m_JoltDescList.Count; ++i)
                {
                    JoltDesc currentJoltDesc = m_JoltDescList[i];
                    float distance = Vector3.Distance(currentCameraPosition, currentJoltDesc.pos);
                    // The distance falloff is 1 at the source; at distance 2 it is
                    // 1/(1+4*0.5+2*0.5) = 0.25.
                    float amplitudeConstOfEffectTimeDiv = 1 / 
                        (1 + (distance * distance) * (1 - CUBIC_OR_LINEAR_INFLUENCE) + distance * CUBIC_OR_LINEAR_INFLUENCE);
                    // With 0.3 of 1.0 seconds left, the time factor is 0.3; with amplitude 2 at
                    // distance 2, the result is 0.25*0.3*2 = 0.15.
                    float currentTimeAmplitude = currentJoltDesc.lastEffectTime / currentJoltDesc.effectTime;
                    float realAmplitude = amplitudeConstOfEffectTimeDiv * currentTimeAmplitude * currentJoltDesc.amplitude;
                    // Only the strongest jolt is used; several jolts do not add together.
                    if (realAmplitude > maxAmplitudeValue)
                    {
                        maxAmplitudeValue = realAmplitude;
                    }
                    currentJoltDesc.lastEffectTime -= Time.deltaTime;
                    if (currentJoltDesc.lastEffectTime < 0)
                    {
                        // An expired entry is swapped with the last one and the list shrinks;
                        // decrementing i makes the moved entry get processed this frame, and list
                        // order is not kept.
                        int lastIndex = m_JoltDescList.Count - 1;
                        m_JoltDescList[i] = m_JoltDescList[lastIndex];
                        m_JoltDescList.RemoveAt(lastIndex);
                        --i;
                    }
                }
                if (maxAmplitudeValue != 0)
                {
                    m_needReturnCameraPos = true;
                    // The local position before the shake is saved, and OnPostRender or the next
                    // LateUpdate restores it, so the offset affects only this frame's image.
                    m_cameraLocalPosBeforeJolting = mainCamera.transform.localPosition;

                    // The shake clock wraps, so 0.98 plus 0.05 becomes 0.03.
                    m_currentJoltingTime += Time.deltaTime;
                    if (m_currentJoltingTime > 1)
                        m_currentJoltingTime -= 1;

                    float xOffset = CameraJoltingXPosOffsetCurve.Evaluate(m_currentJoltingTime);
                    float yOffset = CameraJoltingYPosOffsetCurve.Evaluate(m_currentJoltingTime);

                    Vector3 newPos = new Vector3(xOffset, yOffset);
                    // A curve value of 0.2 with a strength of 0.15 gives 0.3 units along the
                    // camera's local axis.
                    newPos *= maxAmplitudeValue * 10;
                    mainCamera.transform.Translate(newPos, Space.Self);
                }
                // When the last jolt expires, the shake stops and its clock restarts from zero for
                // the next jolt.
                if (m_JoltDescList.Count == 0)
                {
                    m_isJoltingNow = false;
                    m_currentJoltingTime = 0;
                }
            }
        }
        // This runs every LateUpdate, including frames where the transform update is locked.
        if (PureCamera.IsInstantiated)
            PureCamera.Instance.GetRotator().UnlockCameraViewControlLateUpdate();
    }

    void OnEnable()
    {
        if (PureCamera.IsInstantiated)
            PureCamera.Instance.GetRotator().NeedCheckCameraViewControl = true;
    }

    void OnDisable()
    {
        if (PureCamera.IsInstantiated)
            PureCamera.Instance.GetRotator().NeedCheckCameraViewControl = false;
    }

    /// <summary>
    /// This undoes the shake offset after the camera renders, so the offset affects only the
    /// rendered image.
    /// </summary>
    void OnPostRender()
    {
        if (m_needReturnCameraPos)
        {
            m_needReturnCameraPos = false;
            mainCamera.transform.localPosition = m_cameraLocalPosBeforeJolting;
        }
    }

    /// <summary>
    /// This sets only the target, and lookAngle eases toward it in Update; the Angle setter below
    /// jumps instead.
    /// </summary>
    public void SetTargetAngle(float angle)
    {
        lookAngleTo = angle;
    }

    public float Angle
    {
        get
        {
            return lookAngle;
        }
        // All three angles get the clamped value, so LateUpdate finds no difference and does not
        // tilt the rig; with limits 10 to 60, a value of 80 becomes 60.
        set
        {
            float angle = value;
            angle = Mathf.Clamp(angle, CameraScrollLimits.min, CameraScrollLimits.max);
            _lastScroll = angle;
            lookAngleTo = angle;
            lookAngle = angle;
        }
    }

    GameObject _cube;
    private Transform _cachedTransform;
    private void UpdateCubePosition()
    {
        if (_cube == null)
        {
            GameObject g = ResourcesManager.FindPrefabForObject("7777777", "1");

            this._cube = (GameObject)Instantiate(g, _cachedTransform.position, Quaternion.identity);
        }
        this._cube.transform.position = _cachedTransform.position;
    }

    internal void CameraToDefaultAngle()
    {
        Angle = DefaultAngle;
    }

    /// <summary>
    /// The set also includes mainCamera, which Start adds.
    /// </summary>
    public void SetFarClipForFrontSceneCameras(float in_farClipDistance)
    {
        foreach (Camera currentCamera in m_frontSceneCameraSet)
        {
            currentCamera.farClipPlane = in_farClipDistance;
        }
    }

    /// <summary>
    /// When the camera-halt feature is off, new jolts are ignored; effectTime and lastEffectTime
    /// start equal, so the time factor begins at 1.
    /// </summary>
    public void AddNewJolt(float in_time, float in_amplitude, Vector3 in_pos)
    {
        if (!Feature.CameraHalt())
        {
            return;
        }
        
        JoltDesc newJoltDesc = new JoltDesc();
        newJoltDesc.amplitude = in_amplitude;
        newJoltDesc.effectTime = newJoltDesc.lastEffectTime = in_time;
        newJoltDesc.pos = in_pos;
        m_JoltDescList.Add(newJoltDesc);
        m_isJoltingNow = true;
    }

    /// <summary>
    /// This does not touch the return flag, so a shake offset applied this frame is still undone.
    /// </summary>
    public void ClearAllJolts()
    {
        m_isJoltingNow = false;
        m_currentJoltingTime = 0;
        m_JoltDescList.Clear();
    }
}

/*
 * Animates a ring effect each time it is enabled. A job grows RadiusTransform's x and z scale
 * along RadiusCurve, fades the center point, the plane and the optional cross by OpacityCurve, and
 * turns the center point and the cross in opposite directions by PointRotationCurve. Materials,
 * their starting colors and the starting rotations are captured once and used as the base every
 * frame, so repeated plays start from the same look. Disabling the component kills the running
 * job.
 */
using UnityEngine;
using System.Collections;

public class CircleAnimation : MonoBehaviour {
    public Transform RadiusTransform = null;
    public GameObject m_centerPointObj = null;
    public GameObject m_crossObj = null;
    public GameObject m_planeObj = null;

    public float animationTimeLength = 0f;
    public AnimationCurve RadiusCurve = null;
    public AnimationCurve OpacityCurve = null;
    public AnimationCurve PointRotationCurve = null;

    private Job _circeScalingJob = null;

    private Material m_centerPointMat = null;
    private Material m_crossMat = null;
    private Material m_planeMat = null;

    private Color m_centerPointColor = Color.white;
    private Color m_crossColor = Color.white;
    private Color m_planeColor = Color.white;

    private int m_crossAndCenterShaderPropColorID = 0;
    private int m_planeShaderPropColorID = 0;

    private Transform m_centerPointTransform = null;
    private Quaternion m_startCenterPointRotation = Quaternion.identity;

    private Transform m_crossTransform = null;
    private Quaternion m_crossRotation = Quaternion.identity;

    private bool m_isInited = false;
    private float m_radiusTransformScaleMul = 1f;

    /// <summary>
    /// Extra multiplier on the curve scale, read on every frame of the running routine.
    /// </summary>
    public float ScaleMulForRadiusTransform {
        set {
            m_radiusTransformScaleMul = value;
        }
    }

    /// <summary>
    /// The center and cross use _TintColor and the plane uses _Color. Renderer.material returns a
    /// per-renderer instance, so tinting here does not change other objects that share the
    /// material.
    /// </summary>
    private void InitStartValues() {
        m_isInited = true;
        m_centerPointMat = m_centerPointObj.GetComponent<MeshRenderer>().material;
        m_planeMat = m_planeObj.GetComponent<MeshRenderer>().material;
        m_crossAndCenterShaderPropColorID = Shader.PropertyToID("_TintColor");
        m_planeShaderPropColorID = Shader.PropertyToID("_Color");

        m_centerPointColor = m_centerPointMat.GetColor(m_crossAndCenterShaderPropColorID);
        m_planeColor = m_planeMat.GetColor(m_planeShaderPropColorID);

        m_centerPointTransform = m_centerPointObj.transform;
        m_startCenterPointRotation = m_centerPointTransform.rotation;

        // The cross is optional, and the routine checks it again on every frame.
        if (m_crossObj) {
            m_crossMat = m_crossObj.GetComponent<MeshRenderer>().material;
            m_crossColor = m_crossMat.GetColor(m_crossAndCenterShaderPropColorID);
            m_crossTransform = m_crossObj.transform;
            m_crossRotation = m_crossTransform.rotation;
        }
    }

    private void OnEnable() {
        if (RadiusTransform != null) {
            // The scale resets to one on enable even when the animation will not run.
            RadiusTransform.localScale = Vector3.one;
        }
        // The animation runs only with a radius curve, a radius transform and a positive length,
        // which also keeps the division in the routine away from zero.
        if (RadiusCurve != null && RadiusTransform != null && animationTimeLength > 0f) {
            if (!m_isInited) {
                InitStartValues();
            }
            _circeScalingJob = new Job(CircleScalingRoutine());
        }
    }

    private void OnDisable() {
        if (_circeScalingJob != null && _circeScalingJob.running) {
            _circeScalingJob.kill();
        }
    }

    private IEnumerator CircleScalingRoutine() {
        float jobTime = 0;

        Vector3 newScale = Vector3.one;
        while (jobTime < animationTimeLength) {
            // Uses smoothed delta time. The final step can push the normalized value slightly
            // above 1 before the loop ends.
            jobTime += Time.smoothDeltaTime;
            float curvesXValue = jobTime / animationTimeLength;
            float scale = m_radiusTransformScaleMul * RadiusCurve.Evaluate(curvesXValue);

            newScale.x = scale;
            newScale.z = scale;
            RadiusTransform.localScale = newScale;

            float opacity = OpacityCurve.Evaluate(curvesXValue);
            // The center and cross fade through alpha, while the plane scales its RGB toward
            // black; for example, opacity 0.5 halves each channel and keeps alpha.
            Color bufferColor = m_centerPointColor;
            bufferColor.a *= opacity;
            m_centerPointMat.SetColor(m_crossAndCenterShaderPropColorID, bufferColor);

            bufferColor = m_planeColor;
            bufferColor.r *= opacity;
            bufferColor.g *= opacity;
            bufferColor.b *= opacity;
            m_planeMat.SetColor(m_planeShaderPropColorID, bufferColor);

            float rotation = PointRotationCurve.Evaluate(curvesXValue);
            // A curve value of 1 turns the center point 90 degrees around world y from its start,
            // and the cross -45 degrees.
            m_centerPointTransform.rotation = Quaternion.Euler(0f, rotation * 90f, 0f) * m_startCenterPointRotation;

            if (m_crossObj) {
                m_crossTransform.rotation = Quaternion.Euler(0f, -rotation * 45f, 0f) * m_crossRotation;
                bufferColor = m_crossColor;
                bufferColor.a *= opacity;
                m_crossMat.SetColor(m_crossAndCenterShaderPropColorID, bufferColor);
            }

            yield return null;
        }
    }
}

/*
 * Drives a cannon's shot effects. Setup parents the controller, records the particle emission
 * points and clones the muzzle-flash line renderers so there is one per center position plus a
 * mirrored side copy. StartShotCannonFX emits glow, shell and smoke particles, and
 * SetCannonFXAnimation resizes every muzzle line from curves in the shared prop holder for a
 * normalized time. Setup must run before the other two methods, because they read the arrays and
 * template particles it fills.
 */
using UnityEngine;

public class CannonShotController : MonoBehaviour {
    public CannonViewControllerPropHolder PropHolder = null;

    public GameObject ShotMuzzleCenterObj = null;
    public GameObject ShotMuzzleSideObj = null;

    public ParticleSystem ShotGlowPS = null;
    public ParticleSystem ShellPS = null;
    public ParticleSystem SmokePS = null;

    /// <summary>
    /// One renderer per muzzle center position: index 0 is the existing child object and the rest
    /// are clones of it.
    /// </summary>
    private LineRenderer[] m_shotMuzzleCenterLineRenderArray = null;
    /// <summary>
    /// Holds two entries: the original side muzzle and its mirrored clone.
    /// </summary>
    private LineRenderer[] m_shotMuzzleSideLineRenderArray = null;

    private Vector3[] m_shotGlowParticlePos = null;
    private Vector3[] m_shellParticlePos = null;
    private float m_shotMuzzleCenterSize = 0f;
    private float m_shotMuzzleSideSize = 0f;

    /// <summary>
    /// Template particles captured in Setup. Their position, and the shell's rotation axis, are
    /// overwritten before each Emit.
    /// </summary>
    private ParticleSystem.Particle m_shotGlowParticleReference = default(ParticleSystem.Particle);
    private ParticleSystem.Particle m_shellParticleReference = default(ParticleSystem.Particle);

    public void Setup(Transform in_rootTransform, Vector3[] in_shotGlowParticlePos, Vector3[] in_shellParticlePos, Vector3 in_smokePosition, Vector3[] in_muzzleCenterPos, Vector3 in_muzzleSidePos, float in_shotMuzzleCenterSize, float in_shotMuzzleSideSize) {
        Transform myTransform = transform;
        myTransform.parent = in_rootTransform;
        myTransform.localPosition = Vector3.zero;
        myTransform.localRotation = Quaternion.identity;
        myTransform.localScale = Vector3.one;

        m_shotGlowParticlePos = in_shotGlowParticlePos;
        m_shellParticlePos = in_shellParticlePos;
        SmokePS.transform.localPosition = in_smokePosition;

        // in_muzzleCenterPos needs at least one element, because index 0 is read unconditionally.
        // The first position moves the existing object, and each further position gets an
        // instantiated copy. For example, three positions give the original plus two clones in an
        // array of length 3.
        ShotMuzzleCenterObj.transform.localPosition = in_muzzleCenterPos[0];
        m_shotMuzzleCenterLineRenderArray = new LineRenderer[in_muzzleCenterPos.Length];
        m_shotMuzzleCenterLineRenderArray[0] = ShotMuzzleCenterObj.GetComponent<LineRenderer>();
        if (in_muzzleCenterPos.Length > 1) {
            for (int i = 1; i < in_muzzleCenterPos.Length; i++) {
                GameObject shotMuzzleCenterObjTmp = Instantiate(ShotMuzzleCenterObj) as GameObject;
                Transform shotMuzzleCenterTransformTmp = shotMuzzleCenterObjTmp.transform;
                shotMuzzleCenterTransformTmp.parent = myTransform;
                shotMuzzleCenterTransformTmp.localPosition = in_muzzleCenterPos[i];
                shotMuzzleCenterTransformTmp.localRotation = Quaternion.identity;
                shotMuzzleCenterTransformTmp.localScale = Vector3.one;
                m_shotMuzzleCenterLineRenderArray[i] = shotMuzzleCenterObjTmp.GetComponent<LineRenderer>();
            }
        }

        ShotMuzzleSideObj.transform.localPosition = in_muzzleSidePos;
        m_shotMuzzleSideLineRenderArray = new LineRenderer[2];
        m_shotMuzzleSideLineRenderArray[0] = ShotMuzzleSideObj.GetComponent<LineRenderer>();

        GameObject shotMuzzleSideObject = Instantiate(ShotMuzzleSideObj) as GameObject;
        Transform shotMuzzleSideTransform = shotMuzzleSideObject.transform;
        shotMuzzleSideTransform.parent = myTransform;
        // in_muzzleSidePos is a struct parameter, so negating x changes only the local copy. The
        // clone sits at the mirror image across x, for example (0.4, 0, 1) becomes (-0.4, 0, 1),
        // and is turned -90 degrees around y.
        in_muzzleSidePos.x = -in_muzzleSidePos.x;
        shotMuzzleSideTransform.localPosition = in_muzzleSidePos;
        shotMuzzleSideTransform.localRotation = Quaternion.Euler(0f, -90f, 0f);
        shotMuzzleSideTransform.localScale = Vector3.one;
        m_shotMuzzleSideLineRenderArray[1] = shotMuzzleSideObject.GetComponent<LineRenderer>();

        m_shotGlowParticleReference = GetReferenceParticleFromSystem(ShotGlowPS);
        m_shellParticleReference = GetReferenceParticleFromSystem(ShellPS);
        m_shotMuzzleCenterSize = in_shotMuzzleCenterSize;
        m_shotMuzzleSideSize = in_shotMuzzleSideSize;
        // Evaluates the curves at time 0 so the muzzles start at their initial size.
        SetCannonFXAnimation(0f);
    }

    /// <summary>
    /// Each configured glow point and each shell point emits one particle, shells get a random
    /// rotation axis, and the smoke system emits five particles.
    /// </summary>
    public void StartShotCannonFX() {
        for (int i = 0; i < m_shotGlowParticlePos.Length; i++) {
            m_shotGlowParticleReference.position = m_shotGlowParticlePos[i];
            ShotGlowPS.Emit(m_shotGlowParticleReference);
        }
        for (int i = 0; i < m_shellParticlePos.Length; i++) {
            m_shellParticleReference.position = m_shellParticlePos[i];
            m_shellParticleReference.axisOfRotation = Random.onUnitSphere;
            ShellPS.Emit(m_shellParticleReference);
        }
        SmokePS.Emit(5);
    }

    /// <summary>
    /// Size is curve(in_value) × size multiplier × base dimension. The y component becomes the line
    /// width and x the length of the second point along local z. For example, curve 0.5, size 2 and
    /// dimension (3, 0.4) give a length of 3 and a width of 0.4.
    /// </summary>
    public void SetCannonFXAnimation(float in_value) {
        float scaleCenterValue = PropHolder.ShotMuzzleCenterScaleCurve.Evaluate(in_value);
        float scaleSideValue = PropHolder.ShotMuzzleSideScaleCurve.Evaluate(in_value);
        scaleCenterValue *= m_shotMuzzleCenterSize;
        scaleSideValue *= m_shotMuzzleSideSize;

        Vector2 sizeCenter = PropHolder.ShotMuzzleCenterDimension * scaleCenterValue;
        Vector2 sizeSide = PropHolder.ShotMuzzleSideDimension * scaleSideValue;

        for (int i = 0; i < m_shotMuzzleCenterLineRenderArray.Length; i++) {
            LineRenderer render = m_shotMuzzleCenterLineRenderArray[i];
            render.SetWidth(sizeCenter.y, sizeCenter.y);
            render.SetPosition(1, new Vector3(0f, 0f, sizeCenter.x));
        }

        for (int i = 0; i < m_shotMuzzleSideLineRenderArray.Length; i++) {
            LineRenderer render = m_shotMuzzleSideLineRenderArray[i];
            render.SetWidth(sizeSide.y, sizeSide.y);
            render.SetPosition(1, new Vector3(0f, 0f, sizeSide.x));
        }
    }

    /// <summary>
    /// Clears the system, emits one particle and reads it back as a template, then clears again so
    /// the sample particle does not stay visible.
    /// </summary>
    private static ParticleSystem.Particle GetReferenceParticleFromSystem(ParticleSystem in_particleSystem) {
        const int NUMBER_OF_PARTICLES = 1;
        ParticleSystem.Particle resultParticle = new ParticleSystem.Particle();
        ParticleSystem.Particle[] references = new ParticleSystem.Particle[NUMBER_OF_PARTICLES];
        in_particleSystem.Clear();
        in_particleSystem.Emit(NUMBER_OF_PARTICLES);
        in_particleSystem.GetParticles(references);
        resultParticle = references[0];
        in_particleSystem.Clear();
        return resultParticle;
    }
}

/*
 * Plays a cannon's recoil-and-fire animation. On first enable it instantiates the shot effect
 * object under the gun and configures it with this component's positions and sizes. An attack
 * trigger starts a job that waits the prop holder's shot delay and then calls StartShot, which
 * resets the clock and fires the particles. Update then advances normalized time each frame,
 * moving the turret, gun and shell and resizing the muzzle flash from the shared curves until the
 * configured length is reached.
 */
using UnityEngine;
using System.Collections;

public class CannonViewController : EffectsControllerBase {
    public float TurretMoveAmp = 1f;
    public float GunMoveAmp = 1f;
    public float ShellMoveAmp = 1f;
    public float ShotMuzzleCenterSize = 1f;
    public float ShotMuzzleSideSize = 1f;

    public CannonViewControllerPropHolder PropHolder = null;

    public GameObject ShotEffectReference = null;

    public Transform TurretTransform = null;
    public Transform GunTransform = null;
    public Transform ShellTransform = null;

    public Vector3[] ShotGlowParticlePos = null;
    public Vector3[] ShellParticlePos = null;
    public Vector3 SmokePosition = Vector3.zero;

    public Vector3[] MuzzleCenterPos = null;
    public Vector3 MuzzleSidePos = Vector3.zero;

    public bool UnscaledDeltaTime = false;

    private Job m_shotAnimationDelayJob = null;

    private float m_currentAnimationTime = 0f;
    private bool m_animationIsComplite = true;

    private CannonShotController m_shotEffect = null;

    private bool m_isInited = false;

    /// <summary>
    /// The flag ensures the shot effect is created at most once, even when the component is enabled
    /// again.
    /// </summary>
    private void TryInit() {
        if (m_isInited) {
            return;
        }
        m_isInited = true;
        if (m_shotEffect == null) {
            GameObject newShotObj = Instantiate(ShotEffectReference) as GameObject;
            m_shotEffect = newShotObj.GetComponent<CannonShotController>();
            m_shotEffect.Setup(GunTransform, ShotGlowParticlePos, ShellParticlePos, SmokePosition, MuzzleCenterPos, MuzzleSidePos, ShotMuzzleCenterSize, ShotMuzzleSideSize);
        }
    }

    private void OnEnable() {
        TryInit();
    }

    private void Update() {
        if (!m_animationIsComplite) {
            float deltaTime;
            // Unscaled time lets the animation keep running when the game's time scale changes.
            if (UnscaledDeltaTime) {
                deltaTime = Time.unscaledDeltaTime;
            } else {
                deltaTime = Time.deltaTime;
            }
            m_currentAnimationTime += deltaTime;
            // For example, a length of 0.8 with 0.4 elapsed gives 0.5. The last frame can go
            // slightly past 1, because the end check comes after the evaluation.
            float normalizedTime = m_currentAnimationTime / PropHolder.ShotAnimationTimeLenght;
            SetCannonAnimation(normalizedTime);
            m_shotEffect.SetCannonFXAnimation(normalizedTime);
            if (m_currentAnimationTime >= PropHolder.ShotAnimationTimeLenght) {
                m_currentAnimationTime = 0f;
                m_animationIsComplite = true;
            }
        }
    }

    public override void StartAttackRepeatableEffectsImpl() {
        m_shotAnimationDelayJob = Job.make(StartShotDelayRoutine());
    }

    private IEnumerator StartShotDelayRoutine() {
        yield return new WaitForSeconds(PropHolder.ShotDelay);

        StartShot();
    }

    /// <summary>
    /// Calling this during a running animation restarts it from time zero.
    /// </summary>
    public void StartShot() {
        m_currentAnimationTime = 0f;
        m_animationIsComplite = false;
        m_shotEffect.StartShotCannonFX();
    }

    /// <summary>
    /// The turret and gun slide along local z and the shell along local y, each scaled by its own
    /// amplitude.
    /// </summary>
    private void SetCannonAnimation(float in_value) {
        float value = TurretMoveAmp * PropHolder.TurretMoveCurve.Evaluate(in_value);
        TurretTransform.localPosition = new Vector3(0f, 0f, value);

        value = GunMoveAmp * PropHolder.GunMoveCurve.Evaluate(in_value);
        GunTransform.localPosition = new Vector3(0f, 0f, value);

        value = ShellMoveAmp * PropHolder.ShellMoveCurve.Evaluate(in_value);
        ShellTransform.localPosition = new Vector3(0f, value, 0f);
    }
}

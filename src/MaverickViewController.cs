/*
 * Drives a missile model's visuals: jet flames that scale with a noise flicker, a one-shot flight
 * along curves with a spiral offset, and pooled explosion effects. Effect callbacks and
 * animation-name changes only set flags and counters. Update reads them each frame, advances the
 * jet amplitude and the flight progress, and writes the results to transforms through SetJetAmp
 * and SetFlyValue. All tuning comes from PropHolder. TryInit must run before any jet work, so both
 * OnEnable and ResetJetAnimations call it.
 */
using UnityEngine;

public class MaverickViewController : EffectsControllerBase
{
    public MaverickViewControllerPropHolder PropHolder;

    //transform, where explosion fx will be displayed, when maverick is on ground
    public Transform ExplosionOnGroundFXTransform;

    //transform, where explosion fx will be displayed, when maverick is on air
    public Transform ExplosionOnAirFXTransform;

    public Transform[] JetFlameTransform;
    public Transform FlyRootTransform;

    //trail rocket on object
    public GameObject TrailGameObj;

    private bool m_isInit                               = false;
    private float m_currentJetAmplitudeTime             = 0f;
    private float[] m_jetFlameNoiseValue                = null;
    /// <summary>
    /// Gates all jet work in Update; m_jetIsActive only sets the ramp direction, so a fade-out
    /// keeps playing after the jet is switched off.
    /// </summary>
    private bool m_jetAnimationIsActive                 = false;
    private bool m_jetIsActive                          = false;

    /// <summary>
    /// Selects the idle_2 mode, where the amplitude comes straight from
    /// SpecialIdleAnimationAmpCurve instead of the linear ramp.
    /// </summary>
    private bool m_usingCustomAmpAnimationNow           = false;  
    /// <summary>
    /// Time of that curve's last key, cached in TryInit; the idle_2 pulse ends once the elapsed
    /// time reaches it.
    /// </summary>
    private float m_specialIdleAnimationAmpCurveTimeLenght= 0f;

    private float m_currentFlyAnimationValue            = 0f;
    private float m_heightMul                           = 1f;
    private float m_sideOffsetMul                       = 1f;
    private float m_spiralTurnCount                     = 1f;
    private float m_spiralOffsetAmplitude               = 1f;
    private bool m_flyAnimationDone                     = true;
    private Quaternion m_sideOffsetDirectionRotation    = Quaternion.identity;

    private bool m_objectIsDestroyed                   = false;

    public override void OnStartSpecialMoveEffectImpl(MapObject obj)
    {
        ResetJetAnimations();

        m_jetAnimationIsActive = true;
        m_jetIsActive          = true;
    }

    public override void OnStopSpecialMoveEffectImpl(MapObject obj)
    {
        // Only the direction flips; the animation stays active, so Update runs the ramp back down
        // and calls ResetJetAnimations when it reaches zero.
        m_jetIsActive = false;
    }

    public override void OnAnimationChangeImpl(MapObject in_target, string animationName)
    {
        // idle_2 starts the curve-driven jet pulse, run switches the jet off at once, and any
        // other name leaves the jet state unchanged.
        if (animationName == "idle_2")
        {
            ResetJetAnimations();

            m_jetAnimationIsActive    = true;
            m_usingCustomAmpAnimationNow = true;
        }
        if (animationName == "run")
        {
            ResetJetAnimations();
        }
    }

    private void ResetJetAnimations()
    {
        TryInit();

        m_jetIsActive                   = false;
        m_jetAnimationIsActive          = false;
        m_usingCustomAmpAnimationNow    = false;

        m_currentJetAmplitudeTime       = 0f;
        SetJetAmp(0f);
    }

    private void OnEnable()
    {
        TryInit();

        ResetJetAnimations();
        ResetFlyAnimation();
    }

    private void OnDestroy()
    {
        m_objectIsDestroyed = true;
    }

	// Update is called once per frame
	private void Update () 
    {
        // Ramp example: with SwitchJetAnimationTimeLenght 0.416, after 0.208 s of active jet the
        // amplitude is 0.5, and after a stop call it takes another 0.208 s to fall back to zero.
        if(m_jetAnimationIsActive)
        {
            float deltatime = Time.deltaTime;
            float jetAmp = 0f;

            if (m_usingCustomAmpAnimationNow)
            {
                m_currentJetAmplitudeTime += deltatime;

                jetAmp = PropHolder.SpecialIdleAnimationAmpCurve.Evaluate(m_currentJetAmplitudeTime);

                if (m_currentJetAmplitudeTime >= m_specialIdleAnimationAmpCurveTimeLenght)
                {
                    ResetJetAnimations();
                }
            }
            else
            {
		        m_currentJetAmplitudeTime += m_jetIsActive ? deltatime : -deltatime;
                jetAmp = m_currentJetAmplitudeTime / PropHolder.SwitchJetAnimationTimeLenght;

                // At or below zero the fade-out is over; the reset has already scaled the flames
                // to zero, so the noise step and SetJetAmp are skipped.
                if (jetAmp <= 0f)
                {
                    ResetJetAnimations();
                    return;
                }
                else if(jetAmp > 1f)
                {
                    // Clamping means a later stop call starts fading from full amplitude straight
                    // away.
                    m_currentJetAmplitudeTime = PropHolder.SwitchJetAnimationTimeLenght;
                }
            }

            // Phases advance by NoiseScaleAnimationSpeed cycles per second and wrap at 1; for
            // example, speed 1, phase 0.9 and a 0.2 s frame give 0.1.
            var noiseDt = deltatime * PropHolder.NoiseScaleAnimationSpeed;

            for (int i = 0; i < JetFlameTransform.Length; i++)
            {
                float jetNoiseValue = m_jetFlameNoiseValue[i] + noiseDt;
                jetNoiseValue %= 1f;

                m_jetFlameNoiseValue[i] = jetNoiseValue;
            }

            SetJetAmp(jetAmp);
        }

        // Progress grows by deltaTime / FlyAnimationReferenceTime, so 0.5 s into a 2 s reference
        // time it is 0.25. At 1 it is clamped, the flight is marked done and the trail is hidden,
        // and the final pose is still written below.
        if (!m_flyAnimationDone)
        {
            var deltaTime = Time.deltaTime;

            m_currentFlyAnimationValue += deltaTime / PropHolder.FlyAnimationReferenceTime;
            if (m_currentFlyAnimationValue >= 1f)
            {
                //fly animation done
                m_currentFlyAnimationValue = 1f;
                m_flyAnimationDone = true;
                TrailGameObj.SetActive(false);
            }

            SetFlyValue(m_currentFlyAnimationValue);
        }
	}

    /// <summary>
    /// Each flame's scale is its start scale times the noise curve at its phase times the shared
    /// amplitude. JetFlameStartScale is read with the same index, so it needs at least as many
    /// entries as JetFlameTransform.
    /// </summary>
    private void SetJetAmp(float in_jetAmplitude)
    {
        if (m_objectIsDestroyed)
            return;

        for (int i = 0; i < JetFlameTransform.Length; i++)
        {
            float jetAmp = PropHolder.NoiseScaleJetCurve.Evaluate(m_jetFlameNoiseValue[i]);
            jetAmp *= in_jetAmplitude;

            JetFlameTransform[i].localScale = jetAmp * PropHolder.JetFlameStartScale[i];
        }
    }

    /// <summary>
    /// Uses the lower bound (x) of every range, no side turn and no spiral sign flip, so this path
    /// is the same every time.
    /// </summary>
    public void StartFlyDefaultMinimal()
    {
        m_flyAnimationDone          = false;
        m_currentFlyAnimationValue  = 0f;
        
        m_heightMul                 = PropHolder.HeightMulRange.x;
        m_sideOffsetMul             = PropHolder.SideMulRange.x;
        m_spiralOffsetAmplitude     = PropHolder.SpiralOffsetAmplitudeRange.x;
        m_spiralTurnCount           = PropHolder.SpiralTurnCountRange.x;

        m_sideOffsetDirectionRotation = Quaternion.AngleAxis(0f, Vector3.up);

        TrailGameObj.SetActive(true);
    }

    public void StartFlyRandom()
    {
        m_flyAnimationDone          = false;
        m_currentFlyAnimationValue  = 0f;

        //height
        m_heightMul = Random.Range(PropHolder.HeightMulRange.x, PropHolder.HeightMulRange.y);

        //side
        m_sideOffsetMul         = Random.Range(PropHolder.SideMulRange.x, PropHolder.SideMulRange.y);
        m_spiralOffsetAmplitude = Random.Range(PropHolder.SpiralOffsetAmplitudeRange.x, PropHolder.SpiralOffsetAmplitudeRange.y);
        m_spiralTurnCount       = Random.Range(PropHolder.SpiralTurnCountRange.x, PropHolder.SpiralTurnCountRange.y);

        // A coin flip on a fresh System.Random picks the spiral's turning direction by negating
        // the turn count.
        System.Random rnd = new System.Random();
        if (rnd.NextDouble() > 0.5)
        {
            m_spiralTurnCount = -m_spiralTurnCount;
        }
        
        m_sideOffsetDirectionRotation = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.up);

        TrailGameObj.SetActive(true);
    }

    /// <summary>
    /// Rebuilds the pose from zero on each call, so the result depends only on in_value and the
    /// values chosen at launch, not on earlier frames.
    /// </summary>
    private void SetFlyValue(float in_value)
    {
        FlyRootTransform.localPosition = Vector3.zero;
        FlyRootTransform.localRotation = m_sideOffsetDirectionRotation;

        Vector3 heightPosition = Vector3.zero;
        heightPosition.y = m_heightMul * PropHolder.HeightVelocityCurve.Evaluate(in_value);
        heightPosition.z = m_sideOffsetMul * PropHolder.SplineAngleCurve.Evaluate(in_value);

        FlyRootTransform.Translate(heightPosition);

        // rotate missile
        var angle = PropHolder.MoveRotationAngleCurve.Evaluate(in_value);
        FlyRootTransform.Rotate(Vector3.right, angle, Space.Self);

        //missile offset
        FlyRootTransform.Rotate(Vector3.up, PropHolder.SpiralMoveAmplitudeCurve.Evaluate(in_value) * in_value * 360 * m_spiralTurnCount, Space.Self);

        // The yaw just before this turns by curve × progress × 360 × turn count degrees; for
        // example, curve 1, progress 0.5 and 2 turns give 360. This push along the turned local x
        // then traces the spiral, so it has to come after that rotation.
        FlyRootTransform.Translate(new Vector3(PropHolder.SpiralMoveAmplitudeCurve.Evaluate(in_value) * m_spiralOffsetAmplitude, 0, 0), Space.Self);
    }

    private void ResetFlyAnimation()
    {
        if (m_objectIsDestroyed)
            return;

        m_currentFlyAnimationValue = 0f;
        m_flyAnimationDone = true;

        FlyRootTransform.localPosition = Vector3.zero;

        TrailGameObj.SetActive(false);
    }

    /// <summary>
    /// Runs once, on whichever of OnEnable or a jet callback comes first. It gives each flame a
    /// random start phase in [0, 1] and caches the idle curve's length, which needs at least one
    /// key.
    /// </summary>
    private void TryInit()
    {
        if (m_isInit)
            return;

        m_isInit = true;

        m_jetFlameNoiseValue = new float[JetFlameTransform.Length];
        for (int i = 0; i < JetFlameTransform.Length; i++)
        {
            m_jetFlameNoiseValue[i] = Random.Range(0f, 1f);
        }

        m_specialIdleAnimationAmpCurveTimeLenght = PropHolder.SpecialIdleAnimationAmpCurve.keys[PropHolder.SpecialIdleAnimationAmpCurve.length - 1].time;
    }

    /// <summary>
    /// The position and the effect name follow in_isOnAir, but the rotation is taken from the
    /// ground transform in both cases.
    /// </summary>
    public void MakeExplosion(int in_objectId, bool in_isOnAir)
    {
        var position = in_isOnAir ? ExplosionOnAirFXTransform.position : ExplosionOnGroundFXTransform.position;
        var rotation = ExplosionOnGroundFXTransform.rotation;

        ObjectsPool.instance.request_effect_instantiation(
                                                    in_isOnAir ? PropHolder.ExplosionOnAirEffectName : PropHolder.ExplosionOnGroundEffectName,
                                                    "1",
                                                    position,
                                                    rotation,
                                                    in_objectId,
                                                    null,
                                                    string.Empty,
                                                    2.5f);
    }
}

/*
 * Plays a looping laser shot effect for a tower. Each attack cycle drives glow, ray, flash and
 * hit-particle opacity along timed curves. AttackTransformStrobe sets the state and resets the
 * timer, and Update advances the timer, changes state at the configured delay, and applies the
 * curves and billboarding. Timing, curves and the sound name come from a LaserShotEffectPropHolder
 * on a prefab. The visual parts are instantiated under this object in Awake.
 */
using UnityEngine;

public class LaserShotEffectController : DefenceBuildingEffectControllerBase
{
	/// <summary>
	/// SLEEP skips Update. WAIT_FOR_FIRST_ATTACK holds until the first delay has passed. ATTACK
	/// loops. PLAY_ATTACK_TO_END runs one more delay and then sleeps.
	/// </summary>
	private enum LASER_TOWER_ATTACK_STATE_ENUM
	{
		SLEEP,
		WAIT_FOR_FIRST_ATTACK,
		ATTACK,
		PLAY_ATTACK_TO_END
	}

	public GameObject PropHolderPref;

	public ObjectPropertiesCommon prop;

	public Color MainColor;

	private LaserShotEffectPropHolder m_propHolder;

	private LaserShotEffectTransformHolder m_transformHolder;

	private GameObject m_laserEffectTransform;

	private ParticleSystem m_damageEffectParticle;

	private Material m_ShotGlowMat;

	private Material m_ShotBlinkMat;

	private Material m_RayMat;

	private Material m_DamageParticleMat;

	private Transform m_cameraTransform;

	private Transform m_laserRayTransform;

	private int m_tintColorShaderPropID;

	private float m_currentAttackTime;

	private LASER_TOWER_ATTACK_STATE_ENUM m_effectState;

	private bool m_needPlaySound;

	private bool is_targetingNow;

	/// <summary>
	/// Builds the effect object under this transform with zero local offset and rotation, hidden
	/// until the first attack. Its ray is handed to prop as the continuous-attack laser. The
	/// materials must be set up before SetAnimationValue(0) because it writes to them.
	/// </summary>
	private void Awake()
	{
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			m_cameraTransform = MonoSingleton<GameCamera>.get.viewControl.mainCamera.transform;
		}
		else
		{
			m_cameraTransform = Camera.allCameras[0].transform;
		}
		m_propHolder = PropHolderPref.GetComponent<LaserShotEffectPropHolder>();
		GameObject gameObject = Object.Instantiate(m_propHolder.LaserShotEffectTransformHolderObj) as GameObject;
		gameObject.transform.parent = base.transform;
		gameObject.transform.localRotation = Quaternion.identity;
		gameObject.transform.localPosition = Vector3.zero;
		m_laserEffectTransform = gameObject;
		m_laserEffectTransform.SetActive(false);
		m_transformHolder = gameObject.GetComponent<LaserShotEffectTransformHolder>();
		m_laserRayTransform = m_transformHolder.Ray.transform;
		prop.LasersContinuousAttack = new Transform[1] { m_laserRayTransform };
		m_tintColorShaderPropID = Shader.PropertyToID("_TintColor");
		m_damageEffectParticle = m_transformHolder.DamageParticle.GetComponent<ParticleSystem>();
		SetupElementMaterials();
		SetAnimationValue(0f);
	}

	private void OnDisable()
	{
		SetAnimationValue(0f);
		m_needPlaySound = false;
	}

	private void Update()
	{
		if (m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.SLEEP)
		{
			return;
		}
		float deltaTime = Time.deltaTime;
		// While targeting, the timer runs AnimationSpeedMulOnTargeting times faster, and it wraps
		// at AttackTimeInterval.
		m_currentAttackTime += ((!is_targetingNow) ? deltaTime : (deltaTime * m_propHolder.AnimationSpeedMulOnTargeting));
		if (m_currentAttackTime > m_propHolder.AttackTimeInterval)
		{
			m_currentAttackTime -= m_propHolder.AttackTimeInterval;
		}
		// The curve time lags the attack timer by the delay and wraps within the interval. For
		// example, with an interval of 1, a delay of 0.3 and a timer of 0.1, the curve time is
		// -0.2 + 1 = 0.8.
		float curveTime = m_currentAttackTime - m_propHolder.EffectAnimationDelayFromStartAttack;
		if (curveTime < 0f)
		{
			curveTime += m_propHolder.AttackTimeInterval;
		}
		if (m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.WAIT_FOR_FIRST_ATTACK && m_currentAttackTime >= m_propHolder.EffectAnimationDelayFromStartAttack)
		{
			m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.ATTACK;
			curveTime = 0f;
			m_laserEffectTransform.SetActive(true);
		}
		// After a stop the timer starts again at 0, so the effect fades out over one delay before
		// it hides and sleeps.
		if (m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.PLAY_ATTACK_TO_END && m_currentAttackTime > m_propHolder.EffectAnimationDelayFromStartAttack)
		{
			m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.SLEEP;
			SetAnimationValue(0f);
			m_laserEffectTransform.SetActive(false);
		}
		// A queued shot sound waits until the effect is past its delay and no longer waiting for
		// the first attack.
		if (m_needPlaySound && m_currentAttackTime > m_propHolder.EffectAnimationDelayFromStartAttack && m_effectState != LASER_TOWER_ATTACK_STATE_ENUM.WAIT_FOR_FIRST_ATTACK)
		{
			m_needPlaySound = false;
			Play3DSound();
		}
		if (m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.ATTACK || m_effectState == LASER_TOWER_ATTACK_STATE_ENUM.PLAY_ATTACK_TO_END)
		{
			SetAnimationValue(curveTime);
			TransformHelper.RotateLaserGroupBillboard(m_laserRayTransform, m_cameraTransform);
			TransformHelper.RotateBillboard(m_transformHolder.GlowGroupTransform, m_cameraTransform);
		}
	}

	/// <summary>
	/// Continuous starts or stops the looping effect. EveryAttack restarts the cycle at 0 and
	/// queues a sound. Targeting copies its flag into is_targetingNow; when the flag is set, the
	/// ray is hidden, the timer speeds up, and any queued sound plays at once.
	/// </summary>
	public override void AttackTransformStrobe(STROBE_TYPE_ENUM in_strobeType, bool in_isOnDisable)
	{
		switch (in_strobeType)
		{
		case STROBE_TYPE_ENUM.Continuous:
			if (in_isOnDisable)
			{
				m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.PLAY_ATTACK_TO_END;
				m_currentAttackTime = 0f;
			}
			else
			{
				SetAnimationValue(0f);
				m_effectState = LASER_TOWER_ATTACK_STATE_ENUM.WAIT_FOR_FIRST_ATTACK;
				m_currentAttackTime = 0f;
			}
			break;
		case STROBE_TYPE_ENUM.EveryAttack:
			if (!in_isOnDisable)
			{
				m_currentAttackTime = 0f;
				m_needPlaySound = true;
			}
			break;
		case STROBE_TYPE_ENUM.Targeting:
			is_targetingNow = in_isOnDisable;
			if (in_isOnDisable && m_needPlaySound)
			{
				m_needPlaySound = false;
				Play3DSound();
			}
			m_transformHolder.Ray.SetActive(!in_isOnDisable);
			break;
		}
	}

	private void SetupElementMaterials()
	{
		m_ShotGlowMat = m_transformHolder.ShotGlow.renderer.material;
		m_ShotBlinkMat = m_transformHolder.ShotBlink.renderer.material;
		m_RayMat = m_transformHolder.Ray.renderer.material;
		m_DamageParticleMat = m_damageEffectParticle.renderer.material;
		m_ShotGlowMat.SetColor(m_tintColorShaderPropID, MainColor);
		m_ShotBlinkMat.color = MainColor;
		m_RayMat.color = MainColor;
		// Puts the hit particles one render queue after the ray, so they draw later.
		m_DamageParticleMat.renderQueue = m_RayMat.renderQueue + 1;
	}

	/// <summary>
	/// Sets the glow alpha from one curve. The ray, flash and hit particles share the alpha from
	/// the other curve, all on MainColor.
	/// </summary>
	private void SetAnimationValue(float in_animationTime)
	{
		Color color = MainColor;
		color.a = m_propHolder.GlowOpacityCurve.Evaluate(in_animationTime);
		m_ShotGlowMat.SetColor(m_tintColorShaderPropID, color);
		Color color2 = MainColor;
		color2.a = m_propHolder.RayAndBlinkOpacityCurve.Evaluate(in_animationTime);
		m_RayMat.color = color2;
		m_ShotBlinkMat.color = color2;
		m_DamageParticleMat.color = color2;
	}

	private void Play3DSound()
	{
		if (MasterAudioConstants.SoundsEnabled())
		{
			MasterAudio.PlaySound3DAtTransformAndForget(m_propHolder.ShotSoundName, base.transform);
		}
	}
}

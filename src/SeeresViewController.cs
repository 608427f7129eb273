/*
 * Drives an attacker unit's effects through overrides of EffectsControllerBase callbacks. A target
 * change stores the target's damage point, or its object position. Each repeatable attack lazily
 * takes a shot effect from ObjectsPool, parents it under ShotEffectRootTransform, and fires it at
 * that stored point; stopping the continuous effects returns the effect to the pool. An idle
 * effect instanced from IdleEffectPrefObj follows IdleAnimationEffectLinkTransform and is active
 * only while the "idle_2" animation plays. In GUI mode its particles restart each root clip length
 * of unscaled time.
 */
using UnityEngine;

public class SeeresViewController : EffectsControllerBase
{
	/// <summary>
	/// Pool key, always requested and returned with the variant "1" and ObjectPrefabType.Effect.
	/// </summary>
	private const string SEERES_SHOT_EFFECT_NAME = "seeres_shot_effect";
	private const string SEERES_IDLE_ANIMATION_NAME = "idle_2";

	public Transform ShotEffectRootTransform;
	public Transform IdleAnimationEffectLinkTransform;
	public GameObject IdleEffectPrefObj;
	public Animation RootAnimation;

	private const float SEERES_IDLE_EFFECT_TIMELIVE = 5f;
	/// <summary>
	/// Height added to the idle effect each frame after its local position is reset.
	/// </summary>
	private const float SEERES_IDLE_EFFECT_OFFSET = 0.3f;

	private bool m_shotEffectIsInited;
	private GameObject m_shotEffect;
	private SeeresShotViewController m_shotController;
	private Vector3 m_shotTargetPos;

	private GameObject m_idleEffect;
	private Transform m_idleEffectTransform;
	private bool m_idleEffectIsInit;
	private bool m_idleEffectIsExist;
	private bool m_isGUI;
	private float m_currentAnimationTime;
	private float m_animationTimeLenght = 1;
	/// <summary>
	/// Stops TryInitIdleEffect from instantiating anything once this object is being destroyed.
	/// </summary>
	private bool m_objectIsDestroyed;

	private void OnDestroy()
	{
		m_objectIsDestroyed = true;
	}

	private void TryInitShotEffect()
	{
		if (m_shotEffectIsInited)
		{
			return;
		}
		// The flag is set before the request, so a null result is not requested again until
		// TryBackShotEffectToPool clears the flag.
		m_shotEffectIsInited = true;

		m_shotEffect = ObjectsPool.instance.request_obj_instance(SEERES_SHOT_EFFECT_NAME, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Effect);

		if (m_shotEffect != null)
		{
			m_shotEffect.transform.parent = ShotEffectRootTransform;
			m_shotEffect.transform.localPosition = Vector3.zero;
			m_shotEffect.transform.localRotation = Quaternion.identity;
			m_shotController = m_shotEffect.GetComponent<SeeresShotViewController>();
		}
	}

	private void TryBackShotEffectToPool()
	{
		if (m_shotEffectIsInited)
		{
			// The flag is cleared so the next attack requests a fresh instance from the pool.
			m_shotEffectIsInited = false;
			if (m_shotEffect != null)
			{
				ObjectsPool.instance.disable_obj(m_shotEffect, SEERES_SHOT_EFFECT_NAME, "1", ObjectPrefabType.Effect, false);
			}
			m_shotEffect = null;
			m_shotController = null;
		}
	}

	public override void OnTargetChangeImpl(Unit in_attacker)
	{
		if (in_attacker == null)
		{
			return;
		}

		// Without a target object, the previously stored position is kept.
		if (in_attacker.Target == null || in_attacker.Target.GameObject == null)
		{
			return;
		}

		// DamagePoint is preferred when present. Otherwise the target's root position is used.
		if (in_attacker.Target.DamagePoint != null)
		{
			m_shotTargetPos = in_attacker.Target.DamagePoint.position;
		}
		else
		{
			m_shotTargetPos = in_attacker.Target.GameObject.transform.position;
		}
	}

	public override void StopAttackContinuousffectsImpl()
	{
		TryBackShotEffectToPool();
	}

	public override void StartAttackRepeatableEffectsImpl()
	{
		TryInitShotEffect();
		// Aims at the position from the latest OnTargetChangeImpl, which is the zero vector before
		// any target was set.
		m_shotController.ShotTo(m_shotTargetPos);
	}

	public void Update()
	{
		if (m_idleEffectIsExist)
		{
			// The local position is reset before each Translate, so the offset does not build up:
			// the effect stays 0.3 units above the link every frame.
			m_idleEffectTransform.localPosition = Vector3.zero;
			if (m_isGUI)
			{
				// Unscaled time keeps the GUI cycle independent of Time.timeScale.
				float deltaTime = Time.unscaledDeltaTime;
				m_currentAnimationTime += deltaTime;

				if (m_currentAnimationTime >= m_animationTimeLenght)
				{
					m_idleEffect.GetComponent<UnscaledTimeParticleController>().ResetParticles();
					// Example: with a length of 2 and time 2.1, the particles restart and time
					// carries over as 0.1.
					m_currentAnimationTime %= m_animationTimeLenght;
				}

				// In GUI mode the offset is in ShotEffectRootTransform's local axes; otherwise it
				// is along world Y.
				m_idleEffectTransform.Translate(new Vector3(0, SEERES_IDLE_EFFECT_OFFSET, 0), ShotEffectRootTransform);
			}
			else
			{
				m_idleEffectTransform.Translate(new Vector3(0, SEERES_IDLE_EFFECT_OFFSET, 0), Space.World);
			}
		}
	}

	public override void OnAnimationChangeImpl(MapObject in_target, string animationName)
	{
		// Any other animation name hides the idle effect if it exists.
		if (animationName == SEERES_IDLE_ANIMATION_NAME)
		{
			TryInitIdleEffect();
			if (m_idleEffect != null)
			{
				m_idleEffect.SetActive(true);
				m_idleEffect.GetComponent<UnscaledTimeParticleController>().ResetParticles();
			}
		}
		else
		{
			if (m_idleEffect != null)
			{
				m_idleEffect.SetActive(false);
			}
		}
	}

	public override void OnGUISetupImpl(MapObject in_logicMapObject)
	{
		TryInitIdleEffect();
		m_isGUI = true;
		m_currentAnimationTime = 0;
		// The cycle length is the length of the state for the Animation's default clip.
		m_animationTimeLenght = RootAnimation[RootAnimation.clip.name].length;
	}

	private void TryInitIdleEffect()
	{
		if (m_idleEffectIsInit)
		{
			return;
		}
		// The flag is set before the destroyed check, so instantiation is tried at most once.
		m_idleEffectIsInit = true;

		if (m_objectIsDestroyed)
		{
			return;
		}

		m_idleEffect = Instantiate(IdleEffectPrefObj) as GameObject;
		if (m_idleEffect != null)
		{
			m_idleEffectIsExist = true;
			m_idleEffectTransform = m_idleEffect.transform;
			// Parenting makes the effect follow the link transform; Update adds the offset on top.
			m_idleEffectTransform.parent = IdleAnimationEffectLinkTransform;
			m_idleEffectTransform.localPosition = Vector3.zero;
			m_idleEffectTransform.localRotation = Quaternion.identity;
		}
	}
}

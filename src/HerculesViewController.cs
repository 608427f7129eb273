/*
 * Drives two visual sequences for a shield-and-hammer character, each run as a Job coroutine: a
 * timed shield explosion and a hammer damage effect. Settings come from a
 * HerculesViewControllerPropHolder that is read once into a static field and shared by every
 * instance. A damage point transform is reparented onto either a shield target or a chest target.
 * Once the explosion starts, the damage point stays on the chest until Reset clears the flag. The
 * hammer effect is taken from the object pool on the first attack, kept under the hammer, and
 * switched on and off for later attacks.
 */
using UnityEngine;
using System;
using System.Collections;
public class HerculesViewController : EffectsControllerBase
{
	public GameObject HerculesViewPropHolderObj;
	public GameObject ShieldObj;
	
	public Transform DamagePointTransform;
	public Transform DamagePointChestTargetTransform;
	public Transform DamagePointShieldTargetTransform;
	public Transform HammerTransform;
	
	/// <summary>
	/// Static, so it is filled from whichever instance first runs TryInitPropHolder. Later
	/// instances read that holder, not their own HerculesViewPropHolderObj.
	/// </summary>
	private static HerculesViewControllerPropHolder s_propHolder;
	private Job _switchAnimation;
	/// <summary>
	/// Set when the explosion routine starts and cleared only by Reset. While it is true,
	/// SetDamagePointToShield does nothing, so the damage point stays on the chest.
	/// </summary>
	private bool _shieldExplosionBegan;
	
	
	private bool m_damageEffectIsInited;
	private bool m_damageEffectExist;
	private GameObject m_damageEffect;
	private GameObject m_damageFire_part1;
	private GameObject m_damageFire_part2;
	private GameObject m_damageParticle;
	private Transform m_damageFireTransform_part1;
	private Transform m_damageFireTransform_part2;
	private Material  m_damageFireMaterial;
	
	static int m_colorShaderID;
	
	private static bool s_propHolderIsInited = false;
	private void TryInitPropHolder()
	{
		if (s_propHolderIsInited)
		{
			return;
		}
		// The flag is static and is set before the lookup, so the holder is fetched at most once
		// for the whole class, even if the lookup finds nothing.
		s_propHolderIsInited = true;
		s_propHolder = HerculesViewPropHolderObj.GetComponent<HerculesViewControllerPropHolder>();
	}

	public void Reset()
	{
		_shieldExplosionBegan = false;
		// Both routines are stopped before the shield is reactivated, so a running explosion
		// routine cannot hide the shield again after Reset shows it.
		JobHelper.kill_job(_switchAnimation);
		JobHelper.kill_job(_attackJob);
		ShieldObj.SetActive(true);
		SetDamagePointToShield();
	}
	
	public void StartPlaySwitchAnimation()
	{
		// The damage point moves before the routine sets _shieldExplosionBegan. Once that flag is
		// set, SetDamagePointToShield cannot move it back.
		SetDamagePointToChest();
		_switchAnimation = Job.make(ShieldBeforeExplosionRoutine());
	}
	
	private IEnumerator ShieldBeforeExplosionRoutine()
	{
		_shieldExplosionBegan = true;
		TryInitPropHolder();
		PlayShieldExplosionSound();
		// The effect is parented to the shield and given ShieldDiactivatedTime, the same span the
		// loop below waits before the shield is hidden.
		GameObject beforeExplosionEffect = ObjectsPool.instance.request_effect_instantiation(s_propHolder.ShieldBeforeExplosionEffectPrefabCode, "1", Vector3.zero, Quaternion.identity, -1, ShieldObj.transform, string.Empty, s_propHolder.ShieldDiactivatedTime);

		float currentTime = 0;
		// Sums frame deltas until ShieldDiactivatedTime has passed. With the 1.16 s default at 60
		// fps, that is about 70 frames.
		while (currentTime < s_propHolder.ShieldDiactivatedTime)
		{
			float dt = Time.deltaTime;
			currentTime += dt;
			yield return null;
		}
		ShieldObj.SetActive(false);
		// The explosion is spawned at the shield's last position with no parent, so it stays
		// visible after the shield is deactivated.
		Vector3 explosionPosition = ShieldObj.transform.position;
		GameObject explosionEffect = ObjectsPool.instance.request_effect_instantiation(s_propHolder.ShieldExplosionEffectPrefabCode, "1", explosionPosition, Quaternion.Euler(90f, 0f, 0f), -1, null, String.Empty, 5f);
	}
	
	public void SetDamagePointToChest()
	{
		SetDamagePointToParent(DamagePointChestTargetTransform);
	}
	
	public void SetDamagePointToShield()
	{
		if (_shieldExplosionBegan)
		{
			return;
		}
		SetDamagePointToParent(DamagePointShieldTargetTransform);
	}
	
	/// <summary>
	/// Zeroing the local position and rotation snaps the point exactly onto the target. The method
	/// does nothing when no DamagePointTransform is assigned.
	/// </summary>
	private void SetDamagePointToParent(Transform in_parent)
	{
		if (DamagePointTransform == null)
		{
			return;
		}
		DamagePointTransform.parent = in_parent;
		DamagePointTransform.localPosition = Vector3.zero;
		DamagePointTransform.localRotation = Quaternion.identity;
	}

	private void TryInitDamageEffect()
	{
		if (m_damageEffectIsInited)
		{
			return;
		}
		// Set before the pool request, so a null result is never retried. m_damageEffectExist then
		// tells the routine whether anything can be shown.
		m_damageEffectIsInited = true;
		
		// Depends on s_propHolder already being set; HammerDamageRoutine calls TryInitPropHolder
		// before calling this.
		m_damageEffect = ObjectsPool.instance.request_obj_instance(s_propHolder.DamageEffectPrefabCode, "1", Vector3.zero, Quaternion.identity, ObjectPrefabType.Effect);
		if (m_damageEffect != null)
		{
			m_damageEffectExist = true;
			
			m_damageEffect.transform.parent = HammerTransform;
			m_damageEffect.transform.localPosition = s_propHolder.DamageEffectOffset;
			m_damageEffect.transform.localRotation = Quaternion.Euler(90, 0, 0);
			
			m_damageEffect.SetActive(false);
			
			// Passing true includes inactive children, which is needed because the effect was just
			// deactivated. If two children share a name, the later one found wins.
			Transform[] transformsArray = m_damageEffect.GetComponentsInChildren<Transform>(true);
			foreach (Transform aTransform in transformsArray)
			{
				if (aTransform.name == s_propHolder.DamageFireName_part1)
				{
					m_damageFireTransform_part1 = aTransform;
					m_damageFire_part1 = aTransform.gameObject;
				}
				else
				if (aTransform.name == s_propHolder.DamageFireName_part2)
				{
					m_damageFireTransform_part2 = aTransform;
					m_damageFire_part2 = aTransform.gameObject;
				}
				else
				if (aTransform.name == s_propHolder.DamageParticleName)
				{
					m_damageParticle = aTransform.gameObject;
				}
			}
			
			m_colorShaderID = Shader.PropertyToID("_TintColor");
			// Reading .material gives part1 its own material instance. Assigning that same
			// instance to part2 lets the single SetColor in HammerDamageRoutine tint both fire
			// parts.
			m_damageFireMaterial = m_damageFire_part1.renderer.material;
			m_damageFire_part2.renderer.material = m_damageFireMaterial;
			
		}
		else
		{
			m_damageEffectExist = false;
		}
		
		
	}
	
	private Job _attackJob;
	public override void StartAttackRepeatableEffectsImpl()
	{
		_attackJob = Job.make(HammerDamageRoutine());		
	}
	
	public virtual void StopAttackRepeatableEffectsImpl()
	{
	}

	private IEnumerator HammerDamageRoutine()
	{
		TryInitPropHolder();
		// Waits DamageEffectStartDelay seconds before the pooled effect is created or shown.
		yield return new WaitForSeconds(s_propHolder.DamageEffectStartDelay);
		
		TryInitDamageEffect();
		
		if (!m_damageEffectExist)
		{
			yield break;
		}
		m_damageEffect.SetActive(true);
		
		float currentTime = 0;
		// Each frame, the curves are evaluated at the elapsed seconds. For example, at 0.25 s both
		// fire parts are scaled uniformly to their curve values at 0.25.
		while (currentTime < s_propHolder.DamageEffectLenght)
		{
			float dt = Time.deltaTime;
			currentTime += dt;
			
			m_damageFireTransform_part1.localScale = Vector3.one * s_propHolder.DamageFireScale_part1.Evaluate(currentTime);
			m_damageFireTransform_part2.localScale = Vector3.one * s_propHolder.DamageFireScale_part2.Evaluate(currentTime);
			
			Color newFireColor = Color.white;
			// The RGB stays white and only the alpha follows the transparency curve.
			newFireColor.a = s_propHolder.DamageFireTransparency.Evaluate(currentTime);
			m_damageFireMaterial.SetColor(ShaderPropertyIDHolder.TintColor, newFireColor);
			
			yield return null;
		}
		// The effect is hidden but stays under the hammer, so the next attack reuses it without
		// another pool request.
		m_damageEffect.SetActive(false);
		
	}
	
	public void ResetHammerDamageEffect()
	{
	}

	private void PlayShieldExplosionSound()
	{
		// When sounds are disabled, the explosion plays silently and nothing else changes.
		if (!MasterAudioConstants.SoundsEnabled())
		{
			return;
		}
		
		MasterAudio.PlaySound3DAtTransformAndForget("galiaph_shield_explosion", this.transform);
	}
	
	public void HideShield()
	{
		ShieldObj.SetActive(false);
	}

	public void SetupShieldForPureRender()
	{
		ShieldObj.GetComponent<LendBridgePlainRender>().SetUpdateTimerUsageSource(true);
	}

}

using UnityEngine;
using System.Collections;

public class FirebatViewController : EffectsControllerBase
{
	private const string SPECIAL_IDLE_ANIMATION_NAME = "idle_3";

	public GameObject ParticleFlameObjR;
	public GameObject IdleEffectObj;
	
	private ParticleSystem m_flameParticleR;
	
	private bool m_isInited;
	private bool m_isParticleExist;
	
	
	private bool m_needSetFlameParticleLifetime = false;
	private Vector3 m_targetPosition;

	private Job m_lightingUpdateDifferedJob = null;
	
	/// <summary>
	/// Clearing the flags makes the child particle be looked up again on the next
	/// OnChildEffectInitImpl.
	/// </summary>
	void OnDisable()
	{
		m_isInited = false;
		m_isParticleExist = false;
		ClearUpdateJob();

		IdleEffectObj.SetActive(false);
	}
	
	public override void OnChildEffectInitImpl ()
	{
		if(m_isInited == false)
		{
			// Get child particle effects
			ParticleSystem[] flameParticles;
			flameParticles = ParticleFlameObjR.GetComponentsInChildren<ParticleSystem>(true);
			if(flameParticles.Length > 0)
			{
				m_flameParticleR = flameParticles[0];
			}

			m_isParticleExist = m_flameParticleR != null;
			m_isInited = true;
		}
		if(m_isParticleExist)
		{
			SetupFire();
		}
	}
	
	public override void StartAttackContinuousffectsImpl()
	{
		SetupFire();
	}
	
	public override void StopAttackContinuousffectsImpl ()
	{
		ClearUpdateJob();
	}
	
	private void SetupFire()
	{
		if(m_isParticleExist && m_needSetFlameParticleLifetime)
		{
			m_needSetFlameParticleLifetime = false;
			TryUpdateOnNextFrame ();
		}
	}
	
	/// <summary>
	/// If no particle has been found yet, the target is stored and the update is deferred through
	/// the flag until SetupFire.
	/// </summary>
	public override void OnTargetChangeImpl (Unit in_attacker)
	{
		if(in_attacker == null)
		{
			return;
		}
		if(in_attacker.Target == null)
		{
			return;
		}
		if(m_isParticleExist)
		{
			m_targetPosition = in_attacker.Target.GameObject.transform.position;
			// This will fix emission because attack target is changed right at current frame
			//  and it takes some frames for particle to emit again after it was stoped
			TryUpdateOnNextFrame();
		}
		else
		{			
			// This will fix emission because attack target is changed right at current frame
			//  and it takes some frames for particle to emit again after it was stoped
			m_targetPosition = in_attacker.Target.GameObject.transform.position;
			m_needSetFlameParticleLifetime = true;
		}
	}
	
	public override void OnAnimationChangeImpl (MapObject in_target, string animationName)
	{
		if(IdleEffectObj == null)
		{
			return;
		}
		if(SPECIAL_IDLE_ANIMATION_NAME == animationName)
		{
            //"Restart" effect - turn OFF and turn ON
			IdleEffectObj.SetActive (false);
			IdleEffectObj.SetActive (true);
		}
		else
		{
			IdleEffectObj.SetActive (false);
		}
	}

	/// <summary>
	/// Emission stops now. Only one job runs at a time, and it reads m_targetPosition when it
	/// fires, so a later target change within the 0.1 s is picked up.
	/// </summary>
	private void TryUpdateOnNextFrame()
	{
		// This will fix emission because attack target is changed right at current frame
		//  and it takes some frames for particle to emit again after it was stoped
		m_flameParticleR.enableEmission = false;
		if(m_lightingUpdateDifferedJob == null)
		{
			m_lightingUpdateDifferedJob = new Job(UpdateFlameParticleRoutine());
		}
	}
	
	private IEnumerator UpdateFlameParticleRoutine ()
	{
		// Wait for restart emmision 
		yield return new WaitForSeconds(0.1f);
		UpdateFlameParticle (m_targetPosition);
		m_lightingUpdateDifferedJob = null;
	}
	
	private void UpdateFlameParticle(Vector3 in_targetWorldPosition)
	{
		// 1. Calculate distance
		Vector3 sourcePosition = m_flameParticleR.transform.position;
		// Y-axes not matter, align both to the 0
		sourcePosition.y = in_targetWorldPosition.y = 0.0f;
		float distance = Vector3.Distance(sourcePosition, in_targetWorldPosition);
		// 2. Update flame particle
		m_flameParticleR.enableEmission = true;
		// A target 10 m away gives a start size of 3.
		m_flameParticleR.startSize = 0.3f * distance;
	}

	private void ClearUpdateJob()
	{
		if(m_lightingUpdateDifferedJob != null)
		{
			m_lightingUpdateDifferedJob.kill();
			m_lightingUpdateDifferedJob = null;
		}		
	}
}

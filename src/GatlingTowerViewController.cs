/*
 * Animates a tower's guns. While continuous attack effects run, a coroutine job spins the gun
 * transforms. The trace particle systems are collected once, staggered by start delay, and given a
 * lifetime that matches the target distance. Stopping kills the job and resets every gun to
 * identity, and disabling also empties the particle list so it is rebuilt on the next start.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class GatlingTowerViewController : EffectsControllerBase
{
	private const float GUN_ROTATION_SPEED = 720.0f;
	private const float MAX_SPREAD_ANGLE = 15.0f;

	public Transform[] GunTransforms;
	public GameObject[] TraceParticleObjArray;
	
	private List<ParticleSystem> m_TraceParticleSystemsList = new List<ParticleSystem>();
	private float m_currentRotateValue;

	private Job m_rotationJob;
	private bool m_particleSystemIsInit;
	
	void OnDisable()
	{
		StopRotate();
		ClearParticleSystems();
	}
	
	private IEnumerator StartRotatingGunsAnimation()
	{
		int gunCount = GunTransforms.Length;
		while(true)
		{
			m_currentRotateValue += Time.deltaTime * GUN_ROTATION_SPEED;
			
			if (m_currentRotateValue > 360.0f) 
			{
				m_currentRotateValue -= 360.0f;
			}

			float currentAngle = m_currentRotateValue;
			for(int ring = 0; ring < gunCount; ++ring)
			{
				// Set rotation
				GunTransforms[ring].localRotation = Quaternion.AngleAxis(currentAngle, Vector3.forward);
				// Alternating the sign spins neighbouring guns in opposite directions: at 90
				// degrees gun 0 gets 90, gun 1 gets -90 and gun 2 gets 90.
				currentAngle = - currentAngle;
			}			
			yield return null;
		}
	}
	
	public override void StartAttackContinuousffectsImpl()
	{
		// Start rotation
		if(m_rotationJob == null)
		{
			// The job is created only when none exists, so repeated start calls do not stack
			// several spin loops.
			m_rotationJob = Job.make(StartRotatingGunsAnimation());
		}		
		// setup particle system
		if(m_particleSystemIsInit == false)
		{
			// Get all particle systems
			m_particleSystemIsInit = true;
			for(int i = 0 ; i < TraceParticleObjArray.Length ; ++ i)
			{
				ParticleSystem [] childParticles = TraceParticleObjArray[i].GetComponentsInChildren<ParticleSystem>(true);
				if(childParticles.Length > 0)
				{
					m_TraceParticleSystemsList.Add(childParticles[0]);
				}
			}
			
			// The stagger spreads emitters evenly over one emission interval of the first system:
			// three systems at rate 10 give delays of 0, about 0.033 and about 0.067 seconds.
			if(m_TraceParticleSystemsList.Count > 0)
			{
				// Calculate delay between emitters
				float delay = 1f / (m_TraceParticleSystemsList.Count * m_TraceParticleSystemsList[0].emissionRate);
				// Update particle system
				float currentDelay = 0;
				foreach(var particles in m_TraceParticleSystemsList)
				{
					// Set delay
					particles.startDelay = currentDelay;
					currentDelay += delay;
				}
			}
		}
	}
	
	public override void StopAttackContinuousffectsImpl()
	{
		// Rotation
		StopRotate();		
	}
	
	private void StopRotate()
	{
		if(m_rotationJob != null)
		{
			m_rotationJob.kill();
			m_rotationJob = null;
		}
		for(int i = 0; i < GunTransforms.Length; ++i)
		{
			// Rest >> All from begining
			GunTransforms[i].localRotation = Quaternion.identity;
		}
	}
	
	public void SetupTraceEffect(Vector3 in_position)
	{		
		if(m_TraceParticleSystemsList.Count == 0)
		{
			return;
		}
//		Дистанция = Время жизни частиц * стартовая скорость частиц (вектор Y)
//		Время жизни частиц = Дистанция / стартовая скорость частиц
		float distance = Vector3.Distance(m_TraceParticleSystemsList[0].transform.position, in_position);
		// For a point 12 units away and a start speed of 24, each trace lives 0.5 seconds, so
		// particles travel just as far as the target.
		float time = distance / m_TraceParticleSystemsList[0].startSpeed;
		foreach(var particles in m_TraceParticleSystemsList)
		{
			particles.startLifetime = time;
		}
	}
	
	private void ClearParticleSystems()
	{
		m_particleSystemIsInit = false;
		m_TraceParticleSystemsList.Clear();
	}
}

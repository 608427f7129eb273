/*
 * Plays a projectile effect from this object toward a world point. After a delay that a Job
 * handles, it emits one trail particle whose lifetime and speed cover the distance, fires the
 * start burst, and delays both damage systems until arrival plus DamageTimeOffset. Update then
 * turns the object toward the target and moves and scales ArrowTransform along local Z by
 * progress. On arrival it triggers the explosion ring once. A new ShotTo call cancels a pending
 * delayed start, and disabling the object clears everything.
 */
using System.Collections;
using UnityEngine;

public class SeeresShotViewController : MonoBehaviour
{
	public float ShotLagFromStart;
	/// <summary>
	/// Seconds of flight per unit of distance. Example: distance 4 × 0.25 gives 1 second.
	/// </summary>
	public float ShotTimeLenghtPerCell;
	public float DamageTimeOffset;

	public AnimationCurve ArrowOpacityCurve;

	public ParticleSystem StartShotPS;
	public ParticleSystem TrailPS;
	public ParticleSystem DamagePS1;
	public ParticleSystem DamagePS2;
	public ParticleSystem ExplosionRingPS;

	public ParticleRingExplosion ExplosionRingScript;

	public Transform DamageTransform;
	public Transform ArrowTransform;


	
	private float m_currentShotTime;
	private float m_shotSpeed;
	private float m_shotDistance;
	private Job m_differedStartShotJob;
	/// <summary>
	/// While true, Update does nothing. StartShotTo clears it.
	/// </summary>
	private bool m_shotComplite = true;
	private float m_correctedShotTimeLenght = 1;

	private Vector3 m_targetPosition = Vector3.zero;

	private void OnDisable()
	{
		ResetEffect();
	}

	public void ShotTo(Vector3 in_targetPosition)
	{
		KillShotJob();
		// The pending delayed start is killed first, so only the latest target fires.
		m_differedStartShotJob = Job.make(StartShotToDiffered(in_targetPosition));
	}

	private IEnumerator StartShotToDiffered(Vector3 in_targetPosition)
	{
		yield return new WaitForSeconds(ShotLagFromStart);
		StartShotTo(in_targetPosition);
	}
	
	private void StartShotTo(Vector3 in_targetPosition)
	{
		Transform thisTransform = transform;
		m_targetPosition = in_targetPosition;
		m_shotDistance = (in_targetPosition - thisTransform.position).magnitude;

		// Example: distance 6 × 0.2 gives 1.2 s of flight, and the damage delay becomes 1.2 +
		// DamageTimeOffset.
		m_correctedShotTimeLenght = m_shotDistance * ShotTimeLenghtPerCell;
		float damageStartDelay = m_correctedShotTimeLenght + DamageTimeOffset;

		// A zero flight time, from zero distance or a per-cell time of 0, would divide by zero. In
		// that case the trail and start burst are skipped and damage starts at once.
		if (m_correctedShotTimeLenght > float.Epsilon)
		{
			// Example: 6 / 1.2 gives a speed of 5, which always equals 1 / ShotTimeLenghtPerCell.
			m_shotSpeed = m_shotDistance / m_correctedShotTimeLenght;
			// Sits at the target distance along local Z, which the LookAt call in Update points at
			// the target.
			DamageTransform.localPosition = new Vector3(0, 0, m_shotDistance);

			ClearShotPS();
			ParticleSystem.Particle shotParticle = new ParticleSystem.Particle();
			// Lifetime equals flight time and velocity is along Z, so the particle dies as it
			// reaches the target distance.
			shotParticle.startLifetime = m_correctedShotTimeLenght;
			shotParticle.lifetime = m_correctedShotTimeLenght;
			shotParticle.velocity = new Vector3(0, 0, m_shotSpeed);
			TrailPS.Emit(shotParticle);
			TrailPS.Play(true);
			StartShotPS.Emit(1);
			StartShotPS.Play();
		}
		else
		{
			damageStartDelay = 0;
		}

		// The delay is set before Play, so the damage effects appear on arrival.
		DamagePS1.startDelay = damageStartDelay;
		DamagePS1.Play();

		DamagePS2.startDelay = damageStartDelay;
		DamagePS2.Play();

		m_currentShotTime = 0;
		m_shotComplite = false;
	}

	private void Update()
	{
		if (!m_shotComplite)
		{
			transform.LookAt(m_targetPosition);
			m_currentShotTime += Time.deltaTime;
			float timePercents;

			if (m_correctedShotTimeLenght > float.Epsilon)
			{
				// Example: 0.6 s into a 1.2 s flight gives 0.5, which puts the arrow at half the
				// distance.
				timePercents = m_currentShotTime / m_correctedShotTimeLenght;
			}
			else
			{
				timePercents = 1;
			}

			float shotCurrentDist = m_shotDistance * timePercents;

			ArrowTransform.localPosition = new Vector3(0, 0, shotCurrentDist);
			
			float currentUVOffset = ArrowOpacityCurve.Evaluate(timePercents);
			// The curve's value becomes the arrow's uniform scale.
			ArrowTransform.localScale = new Vector3(currentUVOffset, currentUVOffset, currentUVOffset);

			// On arrival the shot is marked complete, so the ring explosion fires only once per
			// shot.
			if (m_currentShotTime >= m_correctedShotTimeLenght)
			{
				m_currentShotTime = 0;
				m_shotComplite = true;
				ExplosionRingScript.StartParticleExplosion();
			}
		}
	}

	private void ClearDamagePS()
	{
		DamagePS1.Stop();
		DamagePS1.Clear();
		// The time is reset after Stop and Clear, so the next Play starts from the beginning.
		DamagePS1.time = 0;
		DamagePS2.Stop();
		DamagePS2.Clear();
		DamagePS2.time = 0;
		ExplosionRingPS.Stop(true);
		ExplosionRingPS.Clear(true);
		ExplosionRingPS.time = 0;
	}

	private void ClearShotPS()
	{
		StartShotPS.Stop(true);
		StartShotPS.Clear();
		StartShotPS.time = 0;

		TrailPS.Stop(true);
		TrailPS.Clear(true);
		TrailPS.time = 0;
	}

	private void KillShotJob()
	{
		JobHelper.kill_job(m_differedStartShotJob);
		m_differedStartShotJob = null;
    }

	/// <summary>
	/// Cancels a pending shot and empties every particle system so a disabled object shows nothing
	/// left over.
	/// </summary>
	private void ResetEffect()
	{
		KillShotJob();
		ClearDamagePS();
		ClearShotPS();
	}
}

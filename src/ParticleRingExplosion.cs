/*
 * Produces a ring burst in the XY plane. It emits one particle to sample the system's configured
 * speed and size. It then replaces all particles with ParticleCount copies spread evenly around a
 * circle, with random jitter in angle, speed and size.
 */
using System;
using UnityEngine;

public class ParticleRingExplosion : MonoBehaviour
{
	public int ParticleCount = 20;

	public float RandomAngleInDegrees = 10f;

	public float RandomVelocityK = 0.1f;

	public float RandomSizeK = 0.1f;

	private bool m_isInit;

	private ParticleSystem m_particle;

	private void TryInit()
	{
		if (!m_isInit)
		{
			m_isInit = true;
			m_particle = base.gameObject.GetComponent<ParticleSystem>();
		}
	}

	public void StartParticleExplosion()
	{
		TryInit();
		if (m_particle == null)
		{
			return;
		}
		// Clearing first makes the sampled template the only live particle in buffer[0].
		m_particle.Clear();
		m_particle.time = 0f;
		m_particle.Emit(1);
		ParticleSystem.Particle[] buffer = new ParticleSystem.Particle[1];
		m_particle.GetParticles(buffer);
		ParticleSystem.Particle original = buffer[0];
		float angle = 0f;
		// The step is in radians. For example, a ParticleCount of 20 gives 18 degrees, about 0.314
		// rad, between neighbours.
		float angleStep = 360f / ParticleCount * ((float)Math.PI / 180f);
		float magnitude = original.velocity.magnitude;
		float size = original.size;
		ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ParticleCount];
		ParticleSystem.Particle item = original;
		for (int i = 0; i < ParticleCount; i++)
		{
			float angleJitter = UnityEngine.Random.Range(0f - RandomAngleInDegrees, RandomAngleInDegrees) * ((float)Math.PI / 180f);
			// The jitter is added to the running angle, not to a fixed slot, so offsets accumulate
			// from one particle to the next.
			angle += angleJitter;
			Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
			// Speed varies by a fraction of the sampled magnitude: a magnitude of 5 with K 0.1
			// gives 4.5 to 5.5.
			item.velocity = direction * (magnitude + magnitude * UnityEngine.Random.Range(0f - RandomVelocityK, RandomVelocityK));
			item.axisOfRotation = Vector3.forward;
			// Converts radians to degrees so each particle's rotation matches its direction of
			// travel.
			item.rotation = angle * 57.29578f;
			item.size = size + size * UnityEngine.Random.Range(0f - RandomSizeK, RandomSizeK);
			particles[i] = item;
			angle += angleStep;
		}
		m_particle.SetParticles(particles, ParticleCount);
	}
}

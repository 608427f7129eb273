/*
 * Advances child particle systems with unscaled delta time while the time scale is zero, and
 * restarts them from time zero when disabled.
 */
using UnityEngine;

/// <summary>
/// Update particle system independent of game timepause
/// </summary>
public class UnscaledTimeParticleController : MonoBehaviour
{
	private ParticleSystem[] particles;

	private void Start()
	{
		particles = this.GetComponentsInChildren<ParticleSystem>(true);
	}

	private void OnDisable()
	{
		ResetParticles();
	}

	private void Update()
	{
		if (Time.timeScale != 0.0)
		{
			return;
		}
		foreach (ParticleSystem particleSystem in particles)
		{
			particleSystem.Simulate(Time.unscaledDeltaTime, false, false);
		}
	}

	public void ResetParticles()
	{
		if (particles == null)
		{
			// OnDisable can run before Start has filled the array, leaving nothing to reset.
			return;
		}
		foreach (ParticleSystem particleSystem in particles)
		{
			particleSystem.Stop();
			particleSystem.Clear();
			particleSystem.time = 0f;
			particleSystem.Play();
		}
	}
}

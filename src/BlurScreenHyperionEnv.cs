/*
 * Collects every child ParticleSystem, inactive ones included, into an array when the component
 * starts.
 */
using UnityEngine;

public class BlurScreenHyperionEnv : MonoBehaviour
{
	private ParticleSystem[] m_particleSystems;

	private void Start()
	{
		StartParticle();
	}

	private void Update()
	{
	}

	public void StartParticle()
	{
		m_particleSystems = base.transform.GetComponentsInChildren<ParticleSystem>(true);
	}
}

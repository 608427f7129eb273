/*
 * Each time the object is enabled, its ParticleSystem, fetched once, is cleared and its time reset
 * to zero.
 */
using UnityEngine;

public class ForceClearParticleOnEnable : MonoBehaviour 
{
	private bool m_isInit;
	private ParticleSystem m_particle;
	
	void OnEnable()
	{
		if(m_isInit == false)
		{
			m_isInit = true;
			m_particle = gameObject.GetComponent<ParticleSystem>();
		}
		
		m_particle.Clear();
		m_particle.time = 0.0f;
	}
}

/*
 * Keeps a TrailRenderer from showing stale segments across a disable and re-enable. Disabling sets
 * the trail time to zero. After re-enabling, the second Update restores the original time, which
 * is captured on the first enable.
 */
using UnityEngine;

public class ForceClearTrailOnEnable : MonoBehaviour 
{
	private bool m_isInit;
	private TrailRenderer m_trailRenderer;
	private bool m_needResetTrailTime;
	private bool m_skipFrameToResetTrail;
	private float m_setupTime;
	
	void OnEnable()
	{
		TryInit();
	}
	
	void OnDisable()
	{
		m_trailRenderer.time = 0.0f;
		m_needResetTrailTime = true;
		m_skipFrameToResetTrail = true;
	}

	private void Update()
	{
		// Because active and then deactivate at the same time
		//  cause the TrailRendered to show distortion effect
		if(m_needResetTrailTime)
		{
			if(m_skipFrameToResetTrail)
			{
				m_skipFrameToResetTrail = false;
			}
			else
			{
				m_needResetTrailTime = false;
				m_trailRenderer.time = m_setupTime;		
			}
		}	
	}
	
	private void TryInit()
	{
		if(m_isInit == false)
		{
			m_isInit = true;
			m_trailRenderer = gameObject.GetComponent<TrailRenderer>();
			m_setupTime = m_trailRenderer.time;
		}
	}
}

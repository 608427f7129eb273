/*
 * Scrolls a noise-map offset on this object's own material copy every frame, wrapping it into the
 * 0 to 1 range and writing it to the shader.
 */
using UnityEngine;

public class LendBridgePlainRender : MonoBehaviour 
{
		// controll from outside	
		public float NoiseMapAnimationOffsetSpeed = 0.1f;
		
		Material m_bridgePlaneMat;
		
		float m_currentNoiseMapAnimationOffsetValue;
		
        bool m_pureGUIDeltaTimeSource = false;

		bool m_isInited = false;

	void InitStartValues()
	{
		m_isInited = true;
			
		// Reading .material creates an instance for this renderer, so the offset affects only this
		// object.
		m_bridgePlaneMat = base.gameObject.GetComponent<MeshRenderer>().material;
	}

		// Use this for initialization
		void Awake () 
		{
				if(!m_isInited)
				{
						InitStartValues();
				}				
		
				m_currentNoiseMapAnimationOffsetValue = 0.0f;
		}
		
		// Update is called once per frame
		void Update () 
		{
				if(m_bridgePlaneMat != null)
				{			
						// Speed 0.1 at 60 frames per second adds about 0.0017 per frame, so one
						// cycle takes about 10 seconds.
						m_currentNoiseMapAnimationOffsetValue += (m_pureGUIDeltaTimeSource ? PureGUI.PureTimer.DeltaTime : Time.smoothDeltaTime) * NoiseMapAnimationOffsetSpeed;		
						if(m_currentNoiseMapAnimationOffsetValue >1.0f)
						{
								// Subtracting 1 keeps the overshoot, so 1.02 becomes 0.02.
								m_currentNoiseMapAnimationOffsetValue --;						
						}
			
						m_bridgePlaneMat.SetFloat(ShaderPropertyIDHolder.NoiseMapAnimationOffset, m_currentNoiseMapAnimationOffsetValue);
				}
		}
        
        public void SetUpdateTimerUsageSource(bool in_usePureGuiTimer)
        {
            m_pureGUIDeltaTimeSource = in_usePureGuiTimer;
        }
}

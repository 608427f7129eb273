/*
 * Shows a looping coloured pulse on a hero place for one of three states, or none. The first
 * SetupEffectType call instantiates EffectGroup under EffectParentTransform and caches its holder,
 * plate material and curve length. SetupEffectType picks the state's colour, enables only that
 * state's particle object, and tints the circle particles and the plate. Update then rewrites the
 * plate's alpha every frame from the pulse curve.
 */
using UnityEngine;

public class HeroplaceEffectViewController : MonoBehaviour
{
	public GameObject EffectGroup;
	public Transform EffectParentTransform;
	
	private GameObject m_effectObject;
	private HeroplaceEffectTransformHolder m_effectTransformHolder;
	private Material m_pulsePlateMat;
	private float m_pulseCurveAnimationTimeLenght;
	
	private bool m_isInit;

	public enum HeroplaceEffectStateEnum
	{
		DISABLE = 0,
		HEAL,
		UPGRADE,
		SLEEP
	}
	
	private HeroplaceEffectStateEnum m_currentEffectState;
	
	void Update()
	{
		if (m_currentEffectState != HeroplaceEffectStateEnum.DISABLE)
		{
			Color newColor = m_mainColor;
			float dt = Time.deltaTime;
			m_currentTime += dt;
			// Wraps the time into one period of the curve. For example, with a 2 s curve, 2.1 s
			// becomes 0.1 s.
			if (m_currentTime >= m_pulseCurveAnimationTimeLenght)
			{
				m_currentTime -= m_pulseCurveAnimationTimeLenght;
			}
			
			newColor.a = m_effectTransformHolder.PulseOpacityCurve.Evaluate(m_currentTime);
			
			m_pulsePlateMat.color = newColor;
		}
	}
	
	private Color m_mainColor;
	/// <summary>
	/// Not reset when the state changes, so the pulse keeps its phase across states.
	/// </summary>
	private float m_currentTime;
	
	public void SetupEffectType(HeroplaceEffectStateEnum in_effectState)
	{
		TryInit();
		if (m_effectObject == null)
		{
			return;
		}
		
		m_currentEffectState = in_effectState;
		

		// DISABLE only deactivates the whole effect object. Colours and particle toggles keep
		// their last values, and Update stops pulsing.
		bool effectIsActive = m_currentEffectState != HeroplaceEffectStateEnum.DISABLE;
		
		m_effectObject.SetActive(effectIsActive);
		
		if (effectIsActive)
		{
			switch(m_currentEffectState)
			{
				case HeroplaceEffectStateEnum.HEAL:
				{
					m_mainColor = m_effectTransformHolder.HealColor;
				} break;
				
				case HeroplaceEffectStateEnum.UPGRADE:
				{
					m_mainColor = m_effectTransformHolder.UpgradeColor;
				} break;
				
				case HeroplaceEffectStateEnum.SLEEP:
				{
					m_mainColor = m_effectTransformHolder.SleepColor;
				} break;
			}
			
			m_effectTransformHolder.HealParticleObj.SetActive(m_currentEffectState == HeroplaceEffectStateEnum.HEAL);
			m_effectTransformHolder.UpgradeParticleObj.SetActive(m_currentEffectState == HeroplaceEffectStateEnum.UPGRADE);
			m_effectTransformHolder.SleepParticleObj.SetActive(m_currentEffectState == HeroplaceEffectStateEnum.SLEEP);
			
			m_effectTransformHolder.PlateCircleParticle.startColor = m_mainColor;
			m_effectTransformHolder.UpCircleParticle.startColor = m_mainColor;
			
			m_pulsePlateMat.color = m_mainColor;
		}
	}
	
	private void TryInit()
	{
		if (m_isInit)
		{
			return;
		}
		m_isInit = true;
		
		GameObject newEffectPrefab = Instantiate(EffectGroup) as GameObject;
		newEffectPrefab.transform.parent = EffectParentTransform;
		newEffectPrefab.transform.localRotation = Quaternion.identity;
		newEffectPrefab.transform.localScale = Vector3.one;
		newEffectPrefab.transform.localPosition = Vector3.zero;
			
		m_effectObject = newEffectPrefab;
		m_effectTransformHolder = newEffectPrefab.GetComponent<HeroplaceEffectTransformHolder>();
		
		// The loop period is the time of the curve's last key; keys at 0 and 1.5 give a 1.5 s
		// pulse. The curve needs at least one key.
		m_pulseCurveAnimationTimeLenght = m_effectTransformHolder.PulseOpacityCurve.keys[m_effectTransformHolder.PulseOpacityCurve.length-1].time;
		
		// Reading .material gives this renderer its own copy, so tinting one hero place leaves
		// other instances unchanged.
		m_pulsePlateMat = m_effectTransformHolder.PulsePlateRenderer.material;
	}
}

/*
 * Passes this object's enable state to a DefenceBuildingEffectControllerBase found on a separately
 * assigned object. Enabling calls AttackTransformStrobe with the configured strobe type and false,
 * and disabling calls it with true. TryInit fetches that component once, on whichever event comes
 * first.
 */
using UnityEngine;

public class DefenceBuildingEffectAttackStrobe : MonoBehaviour {

	public GameObject m_DefenceBuildingEffectControllerBaseObj;
	public DefenceBuildingEffectControllerBase.STROBE_TYPE_ENUM StrobeTypeAttack;

	private DefenceBuildingEffectControllerBase m_DefenceBuildingEffectControllerBase;
	private bool m_isInit;
	
	void OnEnable()
	{
		TryInit();
		m_DefenceBuildingEffectControllerBase.AttackTransformStrobe (StrobeTypeAttack, false);
	}

	void OnDisable()
	{
		TryInit();
		m_DefenceBuildingEffectControllerBase.AttackTransformStrobe (StrobeTypeAttack, true);
	}

	private void TryInit()
	{
		if(m_isInit)
		{
			return;
		}
		m_isInit = true;
		
		m_DefenceBuildingEffectControllerBase = m_DefenceBuildingEffectControllerBaseObj.GetComponent<DefenceBuildingEffectControllerBase>();
	}
}

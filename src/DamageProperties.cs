/*
 * Shows damage by switching on the first N objects in DamageEffects and switching off the rest. N
 * comes from a value and is stored, so a call that gives the same N makes no SetActive calls.
 */
using UnityEngine;

public class DamageProperties : MonoBehaviour {
	public Transform[] DamageEffects;
	
	private int m_currentDamageLevel;

	public void TurnOffAllEffectTransforms () {
		m_currentDamageLevel = 0;
		if (DamageEffects != null) {
			foreach(var effect in DamageEffects) {
				effect.gameObject.SetActive (false);
			}
		}
	}

	public void TurnOnEffectsByValue (float in_value) {
		if (DamageEffects != null) {
			if (in_value < 0) {
				in_value = 0;
			}
			int inSystem = DamageEffects.Length + 1;
			// With 3 effects the value is scaled by 4: 0.5 gives 2 active, 0.9 gives 3, and 1.0
			// gives 4, which is capped to 3.
			int damageLevel = Mathf.Min ((int)Mathf.Floor (in_value *inSystem), DamageEffects.Length);
			if (damageLevel != m_currentDamageLevel)
			{
				m_currentDamageLevel = damageLevel;
				for (int i = 0; i < damageLevel; ++i) {
					DamageEffects[i].gameObject.SetActive (true);
				}
				for (int i = damageLevel; i < DamageEffects.Length; ++i) {
					DamageEffects[i].gameObject.SetActive (false);
				}
			}
		}
	}
}

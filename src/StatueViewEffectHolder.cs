/*
 * Holds two inspector references used by StatueViewController: a prefab carrying
 * TechLabViewPropHolder and the glow object.
 */
using UnityEngine;

public class StatueViewEffectHolder : MonoBehaviour 
{
	public GameObject TechLabViewPropHolderPref;
	public GameObject Glow;
}

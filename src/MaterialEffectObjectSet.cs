/*
 * Groups arrays of game objects under four names for material effects.
 */
using UnityEngine;

public class MaterialEffectObjectSet : MonoBehaviour
{
	public GameObject[] m_boost;

	public GameObject[] m_higlight;

	public GameObject[] m_damaged;

	public GameObject[] m_freeze;
}

/*
 * References to the parts of one laser shot effect, used to billboard and recolour it.
 */
using UnityEngine;

public class LaserShotEffectTransformHolder : MonoBehaviour
{
	public Transform GlowGroupTransform;

	public GameObject ShotGlow;

	public GameObject ShotBlink;

	public GameObject Ray;

	public GameObject DamageParticle;
}

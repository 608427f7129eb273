/*
 * Holds the settings for a laser shot effect: the visual prefab, opacity curves, cycle timing,
 * sound name and targeting speed factor.
 */
using UnityEngine;

public class LaserShotEffectPropHolder : MonoBehaviour
{
	public GameObject LaserShotEffectTransformHolderObj;

	public AnimationCurve GlowOpacityCurve;

	public AnimationCurve RayAndBlinkOpacityCurve;

	/// <summary>
	/// Length in seconds of one attack cycle. The effect timer wraps at this value.
	/// </summary>
	public float AttackTimeInterval;

	/// <summary>
	/// Seconds from the start of a cycle until the curves reach time 0.
	/// </summary>
	public float EffectAnimationDelayFromStartAttack;

	public string ShotSoundName;

	public float AnimationSpeedMulOnTargeting;
}

/*
 * Holds inspector-set highlight curves and timing values for a boost animation.
 */
using UnityEngine;

public class BoostAnimationProperties : MonoBehaviour
{
	public AnimationCurve BoostAnimationHighlightCurve;

	public AnimationCurve BoostAnimationRimHighlightCurve;

	public float attackEffectTimeLong = 1f;

	public float pulseHoldTimeLong = 1f;
}

/*
 * Inspector-set tuning read by MaverickViewController: jet flame curves and scales, the idle_2
 * pulse curve, fly curves, Vector2 ranges read as x minimum and y maximum, and explosion effect
 * names.
 */
using UnityEngine;

public class MaverickViewControllerPropHolder : MonoBehaviour
{
    //to calculate jet material
    public AnimationCurve NoiseScaleJetCurve;
    /// <summary>
    /// One start scale per jet flame, matched by index to JetFlameTransform.
    /// </summary>
    public Vector3[] JetFlameStartScale;

    public float SwitchJetAnimationTimeLenght   = 0.416f; //jet down or up
    public float NoiseScaleAnimationSpeed       = 1f;     //jet animation imitation

    public AnimationCurve SpecialIdleAnimationAmpCurve;

    /// <summary>
    /// Seconds the flight progress takes to go from 0 to 1.
    /// </summary>
    public float FlyAnimationReferenceTime;

    public AnimationCurve HeightVelocityCurve    = null;
    public Vector2 HeightMulRange                = Vector2.zero;
    public AnimationCurve SplineAngleCurve       = null;
    public Vector2 SideMulRange                  = Vector2.zero;

    public AnimationCurve SpiralMoveAmplitudeCurve = null;
    public Vector2 SpiralOffsetAmplitudeRange      = Vector2.zero;
    public Vector2 SpiralTurnCountRange            = Vector2.zero;

    public AnimationCurve MoveRotationAngleCurve = null;

    public string ExplosionOnGroundEffectName = "maverick_ground_destroy";
    public string ExplosionOnAirEffectName = "maverick_air_destroy";
}

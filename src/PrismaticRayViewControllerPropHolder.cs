/*
 * Inspector-set tuning read by PrismaticRayViewController: the prefabs it instantiates, colour
 * curves, power scales, scroll and rotation speeds, and the multi-target layout.
 */
using UnityEngine;

public class PrismaticRayViewControllerPropHolder : MonoBehaviour {
    public GameObject PrismaticRayViewCoreHolderObj;

    /// <summary>
    /// The RGB curves are sampled at twice the power, over 0..2. OreolTranspPowerCurve is sampled
    /// over 0..1.
    /// </summary>
    public AnimationCurve RedPowerCurve;
    public AnimationCurve GreenPowerCurve;
    public AnimationCurve BluePowerCurve;
    public AnimationCurve OreolTranspPowerCurve;

    public Color MainColor;

    /// <summary>
    /// These scales are reached at power 1 and eased from 1 at power 0.
    /// </summary>
    public float LaserStartRayMaxScale = 2;
    public float LaserRayGroupWideScale = 2;
    public float LaserRayOreolWideScale = 2;

    public float CoreOffsetSpeed = 0.2f;
    public float RayOffsetSpeed = 0.2f;
    public float RotatorMaxSpeed = 0.2f;
    public float PetalMaxOffset = 0.2f;
    public float OreolMinRotationSpeed = 0.5f;
    public float OreolMaxRotationSpeed = 0.5f;

    public GameObject PrismaticRayViewMultitargetRayHolderObj;
    /// <summary>
    /// The number of multi rays placed on a circle of radius MultiCoreRadius, and so the most
    /// targets that can be drawn at once.
    /// </summary>
    public int MultiCoreCount;
    public float MultiCoreRadius;
}

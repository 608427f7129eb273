/*
 * Shared tuning data for cannon views: motion and muzzle-scale curves, the fire delay, base muzzle
 * dimensions and the shot animation length, the last two in seconds.
 */
using UnityEngine;

public class CannonViewControllerPropHolder : MonoBehaviour {
    public AnimationCurve TurretMoveCurve = null;
    public AnimationCurve GunMoveCurve = null;
    public AnimationCurve ShellMoveCurve = null;

    public float ShotDelay = 0f;
    public Vector2 ShotMuzzleCenterDimension = Vector2.zero;
    public Vector2 ShotMuzzleSideDimension = Vector2.zero;
    public AnimationCurve ShotMuzzleCenterScaleCurve = null;
    public AnimationCurve ShotMuzzleSideScaleCurve = null;
    public float ShotAnimationTimeLenght = 0.8f;
}

/*
 * Per-object inspector configuration, kept in edit mode too. It covers bullet and damage-effect
 * settings, turret rotation, bubble and resource-count curves, LOD pool sizes, animation name
 * lists, transforms for attacks, lasers and states, and shadow settings.
 * AttackInfoPropContainer.CreateClone reads its bullet fields and, by target kind, either the air
 * or the ground damage effect pair.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ObjectPropertiesCommon : MonoBehaviour
{
    public Transform SelectionBorderTransform;
    public Transform NoMoveGridTransform;

    /// <summary>
    /// Defaults of -1 and version 1 match AttackInfoPropContainer's own.
    /// </summary>
    public int BulletCode               = -1;
    public int BulletCodeVersion        = 1;

    public bool IsParticleBullet;
    public int NumberOfBullets;
    public int BulletDelayMS;
    public float BulletDestroyDelay     = 0f;
    public float BulletSpeedCoeff;                              //for optimize change speeds without editing FX
    public bool DoNotCutoffBulletLifetime = false;

    public float DestroyLiftingDownTime = 0.2f;
    public bool DamageEffectOnEnterAttack = false;

    public bool GroundEffectOnActivation = false;
    public bool SetDamagePointAsParent   = false;
    public bool EffectOnGround           = false;

    public int MarkerOnGroundEffectCode        = -1;
    public int MarkerOnGroundEffectVersion     = 1;
    public float DamageEffectTimeToLive        = 1f;

    public bool RandomizeBulletsCoords;
    public float BulletsInterval;

    public bool RotateToTargetDamagePoint;
    public bool TurretRotationAroundOnIdle      = false;
    public float TurretRotationAroundUpAngle    = -15f;
    public float TurretAngleSpeed               = 30.0f;

    public PureGUI.PureSprite BubbleIcon;
    public Transform BubbleIconGroupTransform;
    /// <summary>
    /// Defaults to two units up the y axis.
    /// </summary>
    public Vector3 BubbleOffset = new Vector3(0.0f, 2.0f, 0.0f);
    public AnimationCurve BubbleDisappearCurve;
    public AnimationCurve ResourceCountDisappearCurve;
    public AnimationCurve ResourceCountAlphaDisappearCurve;
    public AnimationCurve AttackMarkerScaleCurve;
	
	public bool SkinAnimationLods = false;                               //if a unit has baked animations, then we can simple replace animations for lods

    /// <summary>
    /// Defaults to three entries: 20, 10, 5.
    /// </summary>
    public int[] LODPoolLimit = new int[3] {20,10,5};
    public bool StoreInPool = true;

    public float AnimationsPerCell = 1f;                        // in seconds
    public float FlyingRollAmpCoeff = 1f;

    public float ParabolicBulletMaxHeight = 3f;

    public string ModelMovementAlgorithmName = string.Empty;
    public string BulletMovementAlgorithmName = string.Empty;

    public Transform BasicTransform;
    public Transform RotationTransform;
    public Transform VerticalBasicRotationTransform;

    public Transform[] AttackTransformsContinuous;
    public Transform[] AttackTransformsEveryAttack;
    /// <summary>
    /// Copied as is by CreateClone from this object, whereas cloning from another container always
    /// sets it to true.
    /// </summary>
    public bool ActivateAttackTransformsSeparated;

    public Transform[] WorkingTransforms;
    public Transform[] DisabledOnFreezeTransforms;
    public Transform[] DisabledOnSelectTransforms;
	
	public Transform ObjectTransform;
    public Transform[] ShotPoints;
	
	public Transform DamagePoint;
	
    public string[] IdleAnimationsList;
	public string[] WorkingAnimationsList;
	public string[] DieAnimationsList;
	public string[] FlyingTargetAttackAnimationsList;
	public string[] MovementAnimationsList;
	public string[] AttackAnimationsList;
	public string[] SelfDestroyAnimationsList;
	public string[] ActivationAnimationsList;
	
	//GUN effects
	public Transform[] LasersEveryAttack;
    public Transform[] LasersContinuousAttack;
    public bool LasersRotateToTarget;

    public float Rotation180Time = 1000.0f;

    public Vector3 BuildsiteOffset = Vector3.zero;

    /// <summary>
    /// Hidden from the default inspector but still serialized; CreateClone uses this pair when the
    /// target is flying.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public int DamageEffectCode = -1;
    [HideInInspector]
    [SerializeField]
    public int DamageEffectCodeVersion = 1;

    /// <summary>
    /// The pair CreateClone uses when the target is not flying.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public int GroundDamageEffectCode = -1;
    [HideInInspector]
    [SerializeField]
    public int GroundDamageEffectCodeVersion = 1;
    
    /// <summary>
    /// The shadow fields are likewise serialized but hidden, with a 1 by 1 size and zero offset by
    /// default.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    public bool ShadowPlaneEnable = false;

    [HideInInspector]
    [SerializeField]
    public int ShadowType = 0;

    [HideInInspector]
    [SerializeField]
    public Vector2 ShadowSize = new Vector2(1f, 1f);

    [HideInInspector]
    [SerializeField]
    public Vector2 ShadowOffset = new Vector2(0f, 0f);
}

/*
 * Attack settings in three shapes. AttackInfoPropContainer is the serializable set of bullet and
 * damage-effect values. AttackInfoContainer pairs one such set with its shot points and attack
 * transforms. ObjectPropertiesAttackInfo holds a ground set and an air set on a component. Sets
 * are built either from another set or from an ObjectPropertiesCommon, where the damage effect
 * comes from the ground or the air fields depending on the target.
 */
using UnityEngine;

[System.Serializable]
public class AttackInfoPropContainer
{
    public int BulletCode           = -1;
    public int BulletCodeVersion    = 1;

    public bool IsParticleBullet;                                   //is unity particle system used
    public int NumberOfBullets;                                     //Number of bullets for missiles to fire (from art table) (for anti air defence, SAM, AA sniper)
    public string BulletMovementAlgorithmName = string.Empty;
    public int BulletDelayMS;                                       //Shooting delay in ms (from art table)
    public bool DoNotCutoffBulletLifetime;                          //not to cutoff bullets lifetime after destroy
    public bool ActivateAttackTransformsSeparated = false;
    public float BulletsInterval = 0f;

    public int DamageEffectCode         = -1;
    public int DamageEffectCodeVersion  = 1;
    public bool RandomizeBulletsCoords  = false;
    public bool DamageEffectOnEnterAttack = false;

    /// <summary>
    /// Copies every field from the source except ActivateAttackTransformsSeparated, which is set to
    /// true whatever the source holds. A null source throws NullReferenceException.
    /// </summary>
    public static AttackInfoPropContainer CreateClone(AttackInfoPropContainer in_sourceInfo)
    {
        return new AttackInfoPropContainer()
        {
            IsParticleBullet    = in_sourceInfo.IsParticleBullet,
            NumberOfBullets     = in_sourceInfo.NumberOfBullets,
            BulletCode          = in_sourceInfo.BulletCode,
            BulletCodeVersion   = in_sourceInfo.BulletCodeVersion,
            BulletMovementAlgorithmName = in_sourceInfo.BulletMovementAlgorithmName,
            BulletDelayMS       = in_sourceInfo.BulletDelayMS,
            DoNotCutoffBulletLifetime = in_sourceInfo.DoNotCutoffBulletLifetime,
            RandomizeBulletsCoords    = in_sourceInfo.RandomizeBulletsCoords,
            ActivateAttackTransformsSeparated = true,
            BulletsInterval           = in_sourceInfo.BulletsInterval,

            DamageEffectOnEnterAttack = in_sourceInfo.DamageEffectOnEnterAttack,
            DamageEffectCode          = in_sourceInfo.DamageEffectCode,
            DamageEffectCodeVersion   = in_sourceInfo.DamageEffectCodeVersion
        };
    }

    /// <summary>
    /// A null in_objectProp gives a set with the field defaults (codes -1, versions 1, empty
    /// algorithm name). For a flying target the damage effect code and version come from the
    /// DamageEffectCode pair, otherwise from the GroundDamageEffectCode pair; all other values are
    /// copied the same way in both cases.
    /// </summary>
    public static AttackInfoPropContainer CreateClone(ObjectPropertiesCommon in_objectProp, bool isFlyingTarget)
    {
        var state = new AttackInfoPropContainer();
        if (in_objectProp != null)
        {
            state.IsParticleBullet = in_objectProp.IsParticleBullet;
            state.NumberOfBullets = in_objectProp.NumberOfBullets;
            state.BulletCode = in_objectProp.BulletCode;
            state.BulletCodeVersion = in_objectProp.BulletCodeVersion;
            state.BulletMovementAlgorithmName = in_objectProp.BulletMovementAlgorithmName;
            state.BulletDelayMS = in_objectProp.BulletDelayMS;
            state.DoNotCutoffBulletLifetime = in_objectProp.DoNotCutoffBulletLifetime;

            state.RandomizeBulletsCoords = in_objectProp.RandomizeBulletsCoords;
            state.ActivateAttackTransformsSeparated = in_objectProp.ActivateAttackTransformsSeparated;
            state.BulletsInterval = in_objectProp.BulletsInterval;

            state.DamageEffectOnEnterAttack = in_objectProp.DamageEffectOnEnterAttack;
            if (isFlyingTarget)
            {
                state.DamageEffectCode = in_objectProp.DamageEffectCode;
                state.DamageEffectCodeVersion = in_objectProp.DamageEffectCodeVersion;
            }
            else
            {
                state.DamageEffectCode = in_objectProp.GroundDamageEffectCode;
                state.DamageEffectCodeVersion = in_objectProp.GroundDamageEffectCodeVersion;
            }
        }

        return state;
    }
}

public class AttackInfoContainer
{
    public AttackInfoPropContainer Prop;

    /// <summary>
    /// Transforms sit outside Prop, so neither CreateClone overload copies them.
    /// </summary>
    public Transform[] ShotPoints;
    public Transform[] AttackTransformsContinuous;
    public Transform[] AttackTransformsEveryAttack;
}

[ExecuteInEditMode]
public class ObjectPropertiesAttackInfo : MonoBehaviour
{
    [SerializeField]
    public AttackInfoPropContainer GroundInfo;

    [SerializeField]
    public AttackInfoPropContainer AirInfo;
}

/*
 * Gatling tower attack that lands each shot on one grid cell scattered randomly around the splash
 * coordinate, then places the tracer and damage effect there. FillSplashCoords rebuilds
 * _splashCoords with that single cell. It seeds a fresh MersenneTwister from the time since battle
 * start, so the same action time always yields the same offset. InstantiateDamageEffectAnyway then
 * reads that cell back. The view controller is looked up lazily on first use, and AfterInstantiate
 * re-arms the lookup.
 */
using System.Collections.Generic;
using UnityEngine;

public class Gatling : AttackerBattleMapObject
{
    private bool m_viewControllerInited;
    private global::GatlingTowerViewController m_viewController;

    /// <summary>
    /// Holds splashRadius % 2 and is recomputed only while it is still 0; once an odd radius makes
    /// it 1, it stays 1.
    /// </summary>
    private int _radiusRemainder;

    private void TryInitIonCannonViewController()
    {
        if (m_viewControllerInited)
        {
            return;
        }

        // Marked before the lookup, so a missing GameObject or component is not searched for again
        // until AfterInstantiate resets the flag.
        m_viewControllerInited = true;

        if (GameObject != null)
        {
            m_viewController = GameObject.GetComponent<global::GatlingTowerViewController>();
        }
    }

	protected override void AfterInstantiate()
    {
        base.AfterInstantiate();

        // A new GameObject may carry a different view controller, so the cached lookup is
        // invalidated.
        m_viewControllerInited = false;
    }

    protected override void ScaleAndRotateLaserToTarget(Transform in_laserTransform)
    {
        if (Target.DamagePoint != null)
        {
            TryInitIonCannonViewController();

            if (m_viewController != null)
            {
                m_viewController.SetupTraceEffect(Target.DamagePoint.position);
            }
        }
    }

    protected override void FillSplashCoords(int reductionCoeff, int splashRadius = -1, int damage = -1)
    {
        if(splashRadius == -1)
        {
            splashRadius = SplashRadius;
        }

        if(damage == -1)
        {
            damage = Damage;
        }

        _splashCoords.Clear();
        
        // Elapsed time of this action since battle start, truncated to uint.
        uint seed = (uint)(LastActionAt -  BattleLogBuilder.Instance().BattleStartedTime);
        if(seed == 0)
        {
            // A zero seed is replaced with a fixed nonzero value.
            seed = 5489u;
        }
        MersenneTwister rnd = new MersenneTwister(seed);

        if(_radiusRemainder == 0)
        {
            _radiusRemainder = splashRadius % 2;
        }

        // The first output is drawn and discarded before the two offsets are taken.
        rnd.Next();
        // Example: splashRadius 3 gives _radiusRemainder 1 and bounds (-3, 4); splashRadius 2
        // gives (-2, 2).
        int xOffset = rnd.Next(-splashRadius, splashRadius + _radiusRemainder);
        int yOffset = rnd.Next(-splashRadius, splashRadius + _radiusRemainder);

        // Stores the damage argument, which falls back to Damage when none is passed, in the
        // splash entry.
        _splashCoords.Add(new Int2(splashCoord.x + xOffset, splashCoord.y + yOffset), damage);
    }

    public override void InstantiateDamageEffectAnyway(bool useInPos = false, Vector3 inPos = default(Vector3), Transform targetTransform = null)
    {
        Vector3 position = splashCoord.ToVector3_XZ();

        // Only the first entry is used, since FillSplashCoords stores exactly one; splashCoord is
        // the fallback when the dictionary is empty.
        foreach (KeyValuePair<Int2, int> splash in _splashCoords)
        {
            position = splash.Key.ToVector3_XZ();
            break;
        }

        float targetWidth = 1f;
        // Without a target, the effect is tagged with this tower's own id offset by
        // ID_ADD_FOR_MILITARY_BUILDINGS.
        int targetCode = ObjectId + ID_ADD_FOR_MILITARY_BUILDINGS;

        if(Target != null)
        {
            targetCode = Target.GetObjectType() == MapObjectType.Unit ? ((Unit) Target).UnitIndex : Target.ObjectId;
            targetWidth = Target.Width;

            // For flying targets, the effect is raised from ground level to the height of the
            // target's damage point.
            if(Target.IsFlying)
            {
                if(Target.DamagePoint != null)
                {
                    position.y = Target.DamagePoint.position.y;
                }
            }
        }

        InstantiateDamageEffect(position, targetWidth, targetCode, targetTransform);
    }
}

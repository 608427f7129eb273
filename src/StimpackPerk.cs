/*
 * Buffs friendly units inside the perk's splash area. Each attack recomputes the splash area and
 * the target list, then raises every affected unit's damage and move speed by configured
 * percentages until a deadline. DamageIncrease and MoveSpeedIncrease are read from config and
 * kept. A PerkStimpackViewController found after instantiation is started with the perk's total
 * lifetime in seconds.
 */
using UnityEngine;

/// <summary>
/// Stimpack perk - boosts damage for player units while attacking.
/// </summary>
public class StimpackPerk : FriendlySplashPerk
{
    private const int _attackDurationAddition = 100;

    private int _damageIncrease;
    private int _moveSpeedIncrease;

    bool m_viewControllerInited = false;
    PerkStimpackViewController m_viewController = null;

    protected override void PerformAttack(long time)
    {
        FillSplashCoords(GetSplashCoeff());
        ClearSplashData(); // clean up previous splash data 
        FillTargetsForUnitsSplash(); // collect all units on map        
        MapObjectType fav = GetFavouriteTarget();

        DealSplashDamage(time, fav);
    }

    /// <summary>
    /// Check BattleMapObject to be Perk
    /// </summary>
    protected override bool UnitCanNOTBeTarget(Unit unit)
    {
        //Hero pausing counted as hero OFF
        return !unit.IsDeployed || unit is Perk || unit.IsDestroyed || (unit is Hero && (unit as Hero).HeroPerkActive);
    }

    public int DamageIncrease
    {
        get
        {
            // A value of 0 marks the field as not loaded, so a configured 0 is read from config
            // again on every access.
            if (_damageIncrease != 0)
            {
                return _damageIncrease;
            }
            _damageIncrease = Config.GetBuffedValueForItem(ClassId, "DamageIncrease", Properties, !IsDefender());            
            return _damageIncrease;
        }
    }

    public int MoveSpeedIncrease
    {
        get
        {
            if (_moveSpeedIncrease != 0)
            {
                return _moveSpeedIncrease;
            }
            _moveSpeedIncrease = Config.GetBuffedValueForItem(ClassId, "MoveSpeedIncrease", Properties, !IsDefender());
            
            return _moveSpeedIncrease;
        }
    }

    protected override void DealSplashDamage(long time, MapObjectType favouriteTarget)
    {
        // The buff deadline is the current time plus the attack interval plus 100.
        long until = time + AttackSpeed + 100L;
        foreach (var coord in _targetsCoords.Keys) // targets
        {
            if (_splashCoords.ContainsKey(coord)) // match
            {
                for (int j = 0; j < _targetsCoords[coord].Count; j++)
                {
                    Unit unit = _targetsCoords[coord][j] as Unit;
                    //Only units are affected.
                    if (unit == null)
                    {
                        continue;
                    }

                    int dmg = _splashCoords[coord];
                    if (favouriteTarget == unit.GetObjectType())
                    {
                        dmg *= PreferedTargetDamageMod;
                    }

                    if (unit.DamagePoint != null)
                    {
                        // The damage effect identifies units by UnitIndex and any other object
                        // type by ObjectId.
                        int targetIndex = (unit.GetObjectType() == MapObjectType.Unit) ? unit.UnitIndex : unit.ObjectId;

                        Target = unit;
                        InstantiateDamageEffect(unit.DamagePoint.position, unit.Width, targetIndex, unit.DamagePoint);
                    }

                    // Damage and speed are reset before each is set to the buffed value computed
                    // from the unit's Damage and MoveSpeed.
                    unit.ResetDamage();
                    unit.SetDamage(GetBuffedDamage(unit.Damage));

                    unit.ResetMoveSpeed();
                    unit.SetMoveSpeed(GetBuffedSpeed(unit.MoveSpeed));
                    unit.SetStimpackDuration(until);
                }
            }
        }
    }

    private int GetBuffedSpeed(int speed)
    {
        // Integer percentage: speed 57 with a 30 increase gives 57 + 1710/100 = 57 + 17 = 74, and
        // the fraction is dropped.
        return speed + ((speed * MoveSpeedIncrease) / _attackDurationAddition);
    }

    private int GetBuffedDamage(int dmg)
    {
        return dmg + ((dmg * DamageIncrease) / _attackDurationAddition);
    }

    void TryInitViewController()
    {
        if(m_viewControllerInited) return;
        m_viewControllerInited = true;
        if (GameObject != null)
        {
            m_viewController = GameObject.GetComponent<PerkStimpackViewController>();
        }
        // The flag stays false when no controller is found, so a later call tries again.
        m_viewControllerInited = m_viewController != null;
    }

    protected override void AfterInstantiate()
    {
        base.AfterInstantiate();
        m_viewControllerInited = false;
        TryInitViewController();
        if(m_viewController != null)
        {
            // Lifetime is attacks times interval plus activation time, divided by 1000 with
            // integer division. Example: 1000*5 + 500 = 5500, which gives 5.
            long len = (AttackSpeed * AttacksBeforeDie + ActivationTime);
            m_viewController.StartPerk(len / 1000);
        }
    }

    protected override void ResetViewController()
    {
        m_viewControllerInited = false;
        m_viewController = null;
    }
}

/*
 * Deals area damage to units in the perk's splash cells. It gathers deployed, attackable units
 * from the unit, squad and hero lists, grouped by cell, and passes them to the shared damage step.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendlySplashPerk : Perk
{
	/// <summary>
	/// Radius multiplier for the splash cells; subclasses may override the default of 1.
	/// </summary>
	protected virtual int GetSplashCoeff()
    {
        return 1;
    }

    protected override void PerformAttack(long time)
    {
        // Order matters: splash cells are computed first, old splash data is cleared next, and
        // targets are gathered against those cells before damage is dealt.
        FillSplashCoords(GetSplashCoeff());
        ClearSplashData();
        FillTargetsForUnitsSplash();
        MapObjectType favTarget = GetFavouriteTarget();        
        DealSplashDamage(time, favTarget);        
    }

    protected override void FillTargetsForUnitsSplash()
    {
        FillTargetsForUnitsSplashForUnits(UnitsTargets);
        FillTargetsForUnitsSplashForUnits(SquadUnitsTargets);
        FillTargetsForUnitsSplashForUnitsLIST(AttackerHeroes);
    }

    void FillTargetsForUnitsSplashForUnits(SortedDictionary<int, List<MapObject>> units)
    {
        if (units == null)
        {
            return;
        }
        // Each keyed group is scanned in key order through the list helper.
        foreach (int key in units.Keys)
        {
            FillTargetsForUnitsSplashForUnitsLIST(units[key]);
        }
    }

    void FillTargetsForUnitsSplashForUnitsLIST(List<MapObject> units)
    {
        if (units == null)
        {
            return;
        }
        for (int i = 0; i < units.Count; i++)
        {
            Unit u = units[i] as Unit;
            if (UnitCanNOTBeTarget(u))
            {
                continue;
            }
            // A unit found in more than one list is collected only once.
            if (_addedObjects.Contains(u))
            {
                continue;
            }
            bool canTarget = CanAttackTargetflyingOrGround(u);
            if (!canTarget)
            {
                continue;
            }
            // Units outside the splash cells are ignored; the rest are grouped under a copy of
            // their cell.
            if (!_splashCoords.ContainsKey(u.Position))
            {
                continue;
            }
            Int2 pos = new Int2(u.Position);
            if (!_targetsCoords.ContainsKey(u.Position))
            {
                _targetsCoords.Add(pos, new List<MapObject>());
            }
            _targetsCoords[pos].Add(u);
            _addedObjects.Add(u);
        }
    }

    /// <summary>
    /// The default excludes undeployed units; subclasses may widen or narrow this.
    /// </summary>
    protected virtual bool UnitCanNOTBeTarget(Unit unit)
    {
        return !unit.IsDeployed;
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Squad MapObject on battle field whish deploys defence units.
/// </summary>
public class SquadBattleMapObject : AttackerBattleMapObject
{
    protected Int2 _deployPosition;
    List<UnitTargeted> _defenders = new List<UnitTargeted>();

    /// <summary>
    /// Sets the units in the future squad
    /// </summary>
    /// <param name="defenders">Defenders.</param>
    internal override void SetDefenders(SortedDictionary<int, List<MapObject>> defenders)
    {
        // An empty input leaves any defenders already stored in place.
        if (defenders.Count == 0)
        {
            return;
        }

        //Convert to List<UnitTargeted>
        foreach (var defenderList in defenders)
        {
            for (int i = 0; i < defenderList.Value.Count; ++i)
            {
                UnitTargeted unitTargeted = defenderList.Value[i] as UnitTargeted;
                if (unitTargeted == null)
                {
                    continue;
                }
                _defenders.Add(unitTargeted);
            }
        }
        
        //Sort by unit code
        _defenders.Sort((l, r) => l.Code.CompareTo(r.Code));

        //Save the unit index
        for (int i = 0; i < _defenders.Count; ++i)
        {
            _defenders[i].UnitIndex = i;
        }
    }

    /// <summary>
    /// Gets the defender unit for attack.
    /// </summary>
    /// <returns>The defender.</returns>
    public UnitTargeted GetDefender()
    {
        if (!HasDefenders())
        {
            return null;
        }

        //We are certainly attacking a unit
        Unit unit = Target as Unit;
        UnitTargeted defender = null;

        // With no unit as the target, only a defender of class 800 may be sent out. If there is
        // none, null is returned and nothing is removed.
        if (unit == null)
        {
            //Try to search for a wall breaker
            int idx = _defenders.FindIndex((h) => h.ClassId == 800);
            if (idx == -1)
            {
                return null;
            }

            defender = _defenders[idx];
            _defenders.RemoveAt(idx);

            return defender;
        }

        //Check for air targets
        if (unit.IsFlying)
        {
            // Against a flying unit, the first defender that can hit air is taken. If there is
            // none, the list is left untouched and null is returned.
            for (int i = 0; i < _defenders.Count; ++i)
            {
                if (_defenders[i].CanAttackAirTargets)
                {
                    defender = _defenders[i];
                    _defenders.RemoveAt(i);
                    break;
                }
            }

            //No defence unit can attack air targets.
            if (defender == null)
            {
                return null;
            }
        }
        else
        {
            // Against ground units, defenders leave in sorted order, lowest code first.
            defender = _defenders[0];
            _defenders.RemoveAt(0);
        }

        return defender;
    }


	/// <summary>
	/// Determines whether this instance has defenders.
	/// </summary>
	/// <returns><c>true</c> if this instance has defenders; otherwise, <c>false</c>.</returns>
	bool HasDefenders()
	{
		return _defenders.Count > 0;
	}

    /// <summary>
    /// Search for a target for splash unit
    /// </summary>
    /// <param name="time"></param>
    public override void Attack(long time)
    {
        // This runs before any early return, so every attack attempt delays the next one, even
        // when no defender is deployed.
        DelayAttackBegin();

        if (Target == null || !Target.CanBeTarget())
        {
            ResetTargetAndCoord();
            return;
        }

        if(!HasDefenders())
        {
            // When the squad is empty, the building freezes instead of searching again.
            SetState(new FreezeState(this));
            return;
        }

        //Ok, we have defender to deploy
        UnitTargeted defender = GetDefender();
        if(defender == null)
        {
            // No defender can handle this target, so it is dropped from Targets and the squad does
            // not pick it again.
            Targets.Remove(Target);
            ResetTargetAndCoord();
            return;
        }

        ResetTargetAndCoord();

        // The deploy position is worked out once and then reused for every defender.
        if(_deployPosition == null)
        {
            UpdateDeployPosition();
        }

        defender.SetState(new DeployWaitingState(defender, time, _deployPosition));
    }

    /// <summary>
    /// Updates the deploy position for this squad.
    /// This is virtual and should be overridden in child's
    /// to keep the base logic clean.
    /// </summary>
    protected virtual void UpdateDeployPosition()
    {
        _deployPosition = new Int2(Position);
        // This gives the row just inside the footprint on the y axis. For example, a height of 3
        // gives y + 1 + 1 - 1 = y + 1, and a height of 4 gives y + 2 + 0 - 1 = y + 1.
        _deployPosition.y += Height / 2 + (Height % 2) - 1;
    }

    /// <summary>
    /// Checks the distance and set target for healer.
    /// Used for squad units.
    /// </summary>
    /// <param name="obj">Squad object.</param>
    /// <param name="time">Current time.</param>
    public void CheckDistanceAndSetTargetForHealer(MapObject obj, long time)
    {
        if(CheckDistanceToPosition(obj.Position.ToVector2()))
        {
            if(!Targets.Contains(obj))
            {
                Targets.Add(obj);
            }

            if(ObjState is SearchingForTargetState)
            {
                SetTargetAndActivationState(obj, time);
            }
        }
    }

    public override MapObjectType GetObjectType()
    {
        return MapObjectType.Squad;
    }

}

/*
 * A unit that targets the nearest attacking unit, squad unit or attacker hero, steps one grid cell
 * at a time toward it, and enters DefendState once the target is ready to be attacked. The next
 * step is cached in _nextPoint and consumed by MoveToNextPoint. GetNewPath does nothing, so the
 * NextPoint getter recomputes the step lazily whenever the cache is empty. Splash filling first
 * buckets all eligible targets by coordinate in _targetsByCoords. It then copies into
 * _targetsCoords those at splash coordinates that pass CheckUnit and have not been added yet.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UnitTargeted : Unit
{
	private Int2 _nextPoint;

	/// <summary>
	/// Rebuilt on every splash fill; it is cleared first so buckets from a previous attack do not
	/// carry over.
	/// </summary>
	private Dictionary<Int2, List<MapObject>> _targetsByCoords = new Dictionary<Int2, List<MapObject>>();

	public override void SetStateAfterDeployed()
	{
		base.SetState(new ActivationState(this), false);
	}

	/// <summary>
	/// While searching, any unfiltered target is accepted and the unit returns to activation.
	/// LastActionAt is taken as a maximum so it never moves backward. While moving, the target is
	/// swapped only for a strictly closer one that passes the filter. Every other state ignores the
	/// call.
	/// </summary>
	public virtual void SetTarget(MapObject target, long time)
	{
		if (this.ObjState is SearchingForTargetState)
		{
			if (!this.FilterTarget(target))
			{
				this.LastActionAt = Math.Max(this.LastActionAt, time);
				this.SetTargetAndSplashCoord(target);
				base.SetState(new ActivationState(this), false);
			}
		}
		else if (this.ObjState is MovingState && base.GetDistanceToPos(this.Target.Position) > base.GetDistanceToPos(target.Position) && !this.FilterTarget(target))
		{
			this.SetTargetAndSplashCoord(target);
		}
	}

	protected override void FillTargetsForUnitsSplash()
	{
		this._targetsByCoords.Clear();
		this.FillAllTargetsForSplash();
		foreach (Int2 current in this._splashCoords.Keys)
		{
			if (this._targetsByCoords.ContainsKey(current))
			{
				for (int i = 0; i < this._targetsByCoords[current].Count; i++)
				{
					MapObject mapObject = this._targetsByCoords[current][i];
					// _addedObjects keeps an object from being counted twice when it appears under
					// more than one coordinate.
					if (!this._addedObjects.Contains(mapObject))
					{
						if (this.CheckUnit(mapObject))
						{
							if (!this._targetsCoords.ContainsKey(current))
							{
								this._targetsCoords.Add(current, new List<MapObject>());
							}
							this._targetsCoords[current].Add(mapObject);
							this._addedObjects.Add(mapObject);
						}
					}
				}
			}
		}
	}

	protected virtual void FillAllTargetsForSplash()
	{
		// Buildings, defender units and defender heroes are not gathered here; subclasses can
		// widen this list.
		this.FillTargetsListForSplash(this.UnitsTargets);
		this.FillTargetsListForSplash(this.SquadUnitsTargets);
		this.FillTargetsListForSplashLIST(this.AttackerHeroes);
	}

	protected void FillTargetsListForSplashForBuildings(SortedDictionary<int, MapObject> targets)
	{
		if (targets == null)
		{
			return;
		}
		// Each key holds a single object, unlike the list-valued dictionary taken by
		// FillTargetsListForSplash.
		foreach (int current in targets.Keys)
		{
			MapObject mapObject = targets[current];
			if (!this.FilterTarget(mapObject))
			{
				if (this._splashCoords.ContainsKey(mapObject.Position))
				{
					this.AddToTargetsByCoords(mapObject);
				}
			}
		}
	}

	protected void FillTargetsListForSplash(SortedDictionary<int, List<MapObject>> targets)
	{
		if (targets == null)
		{
			return;
		}
		foreach (int current in targets.Keys)
		{
			this.FillTargetsListForSplashLIST(targets[current]);
		}
	}

	protected void FillTargetsListForSplashLIST(List<MapObject> targets)
	{
		if (targets == null)
		{
			return;
		}
		for (int i = 0; i < targets.Count; i++)
		{
			MapObject target = targets[i];
			if (!this.FilterTarget(target))
			{
				if (this._splashCoords.ContainsKey(target.Position))
				{
					this.AddToTargetsByCoords(target);
				}
			}
		}
	}

	private void AddToTargetsByCoords(MapObject target)
	{
		// A fresh Int2 is used as the key so the dictionary does not share the target's position
		// instance.
		Int2 coord = new Int2(target.Position);
		if (!this._targetsByCoords.ContainsKey(coord))
		{
			this._targetsByCoords.Add(coord, new List<MapObject>());
		}
		this._targetsByCoords[coord].Add(target);
	}

	public override void SearchForTarget()
	{
		base.ResetTargetAndCoord();
		// Leaves the target unset when every list is null. The check includes lists that
		// SetMinDistanceTargets does not scan.
		if (this.UnitsTargets == null && this.SquadUnitsTargets == null && this.BuildingsTargets == null && this.DefendersUnitsTargets == null && this.AttackerHeroes == null && this.DefenderHeroes == null)
		{
			return;
		}
		this.SetMinDistanceTargets();
		if (this.Target == null)
		{
			return;
		}
		// An existing splashCoord instance is reused and its fields are overwritten, rather than
		// being replaced.
		if (this.splashCoord == null)
		{
			this.splashCoord = new Int2(this.Target.Position);
		}
		else
		{
			this.splashCoord.x = this.Target.Position.x;
			this.splashCoord.y = this.Target.Position.y;
		}
	}

	protected virtual void SetMinDistanceTargets()
	{
		// Starts at int.MaxValue so the first candidate always wins. Each call returns the updated
		// minimum, which is passed on to the next list.
		int minDistance = 2147483647;
		minDistance = base.SetMinDistanceTarget(minDistance, this.UnitsTargets);
		minDistance = base.SetMinDistanceTarget(minDistance, this.SquadUnitsTargets);
		minDistance = base.SetMinDistanceTargetLIST(minDistance, this.AttackerHeroes);
	}

	public override bool CanMoveBattle()
	{
		// The unit moves only while it has a valid target that it cannot attack yet.
		return this.HasTarget() && !this.CanAttackTarget();
	}

	public override void Activate(long time)
	{
		// Goes to DefendState when the target is valid and needs no more movement; otherwise it
		// stays in activation.
		if (this.TargetIsOkAndReachable())
		{
			base.SetState(new DefendState(this), false);
		}
		else
		{
			base.SetState(new ActivationState(this), false);
		}
	}

	public bool TargetIsOkAndReachable()
	{
		return this.IsTargetOk() && !this.CanMoveBattle();
	}

	public bool HasTarget()
	{
		return this.Target != null && this.Target.CanBeTarget();
	}

	public virtual bool IsTargetOk()
	{
		return this.HasTarget();
	}

	public override bool CanMove()
	{
		// Movement is allowed until the end of the path is reached.
		return !base.IsEndOfPath();
	}

	public override Int2 NextPoint
	{
		get
		{
			// Builder and visit modes use the base movement.
			if (MonoSingleton<App>.Get.BuilderOrVisit())
			{
				return base.NextPoint;
			}
			// A cached step is returned unchanged, and with no target the cached value, possibly
			// null, is returned.
			if (this._nextPoint != null || this.Target == null)
			{
				return this._nextPoint;
			}
			// When a target unit stands on this unit's cell, the unit steps off to the first of
			// the 8 neighbours that is walkable or a wall. Neighbour coordinates are shifted by
			// MapOffset to index the path map.
			if (this.Target != null && this.Target is Unit && this.Target.Position == this.Position)
			{
				UnitPath pathMap = UnitPath.GetPathMap(100000);
				for (int i = 0; i < 8; i++)
				{
					int neighbourX = this.Position.x + PathFinderFixed.Directions[i, 0];
					int neighbourY = this.Position.y + PathFinderFixed.Directions[i, 1];
					int i2 = neighbourX - pathMap.MapOffset;
					int j = neighbourY - pathMap.MapOffset;
					// Neighbours outside the map are skipped; if none qualifies, the normal path
					// search below runs.
					if (!pathMap.OutBoundsForOriginalMap(i2, j))
					{
						MapObjectType mapObjectType = pathMap.OriginalMap[i2, j];
						if (UnitPath.WalkableType(mapObjectType) || mapObjectType == MapObjectType.Wall)
						{
							this._nextPoint = new Int2(neighbourX, neighbourY);
							return this._nextPoint;
						}
					}
				}
			}
			// A full path is computed but only its first step is kept; an empty path clears the
			// cache.
			List<Int2> list = new List<Int2>();
			this.GetPath(list);
			if (list.Count > 0)
			{
				if (this._nextPoint != list[0])
				{
					this._nextPoint = list[0];
				}
			}
			else
			{
				this._nextPoint = null;
			}
			return this._nextPoint;
		}
	}

	protected void GetPath(List<Int2> path)
	{
		// Flying units take a straight line; ground units use the path map search.
		if (this.IsFlying)
		{
			UnitPath.AddStraightPathToDestination(this.Position.x, this.Position.y, this.Target.Position.x, this.Target.Position.y, path, 1);
		}
		else
		{
			UnitPath.GetPathMap(100000).GetPathBetweenTwoPoints(this.Position, this.Target.Position, path, this.IsFlying, true, true, null, 1000.0, 0);
		}
	}

	public override void MoveToNextPoint(long time)
	{
		base.CheckAndResetStimpackBuff(time);
		// Consuming the step and clearing the cache makes NextPoint compute a new step on the next
		// move.
		this.Position = this._nextPoint;
		this._nextPoint = null;
		// Only attacker units that move in battle or replay while in MovingState are written to
		// the battle log.
		if (!this.IsDefender() && MonoSingleton<App>.Get.BattleOrReplay() && this.ObjState is MovingState)
		{
			BattleLogBuilder.Instance().AddEntryUnit(this.Code, this.UnitIndex, time, UnitLogAction.M, this.IsHero(), this.Position, false, null, 0, 0, 0, false, 0);
		}
		base.OnUnitMoved();
	}

	public override void GetNewPath()
	{
	}

	public void ResetNextPoint()
	{
		this._nextPoint = null;
	}
}

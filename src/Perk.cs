/*
 * Base class for deployable perks, which never move, search for targets or take damage. Deploy
 * records the offset from battle start, seeds a MersenneTwister with it once, picks a unit index,
 * writes log entries, instantiates the model, spawns the deploy effect and enters ActivationState.
 * Attack delays the next attack, raises AttacksCounter, runs the PerformAttack hook that
 * subclasses override, logs the attack and then checks self-destruction against the new count.
 * Protected helpers build the affected cell list around the perk and strike defender units and
 * heroes at a cell.
 */
using UnityEngine;

public class Perk : Unit
{
	/// <summary>
	/// FillAffectedPositions refills this list, and subclasses read it during PerformAttack.
	/// </summary>
	protected System.Collections.Generic.List<Int2> _affectedPositions = new System.Collections.Generic.List<Int2>();

	protected MersenneTwister Rnd;

	public CallbackMapObject PerkDeployed;

	/// <summary>
	/// -1 marks that RandomRadius has not yet been read from Properties.
	/// </summary>
	private int _randomRadius = -1;

	/// <summary>
	/// Stays -1 until Deploy sets it to the deploy time minus the battle start time; it also serves
	/// as the random seed.
	/// </summary>
	public int DeployOffsetTime = -1;

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Perk;
	}

	protected virtual void InstantiateAttackEffectPerk()
	{
		// The effect code is the perk Code plus a fixed offset, and the effect plays the sound key
		// "<ClassId>.activation".
		int effectCode = this.Code + GlobalConstants.PerkEffectCodeOffset;
		ObjectsPool.instance.request_effect_instantiation(effectCode.ToString(), "1", this.Position.ToVector3_XZ(), Quaternion.identity, this.UnitIndex, null, string.Format("{0}.{1}", this.ClassId, "activation"), 0f);
	}

	/// <summary>
	/// Adds the centre first and then every cell of the square from -SplashRadius to +SplashRadius,
	/// keeping only cells within the circle unless square is true. With a radius of 2 and a circle,
	/// 13 cells pass, so the list holds 14 entries including the extra centre.
	/// </summary>
	protected virtual void FillAffectedPositions(bool square)
	{
		this._affectedPositions.Clear();
		this._affectedPositions.Add(new Int2(this.Position));
		int radiusSquared = this.SplashRadius * this.SplashRadius;
		for (int i = -this.SplashRadius; i <= this.SplashRadius; i++)
		{
			for (int j = -this.SplashRadius; j <= this.SplashRadius; j++)
			{
				if (square || i * i + j * j <= radiusSquared)
				{
					this._affectedPositions.Add(new Int2(this.Position.x + i, this.Position.y + j));
				}
			}
		}
	}

	/// <summary>
	/// Damages whatever Target the caller has just set and plays a unit-size damage effect at pos.
	/// </summary>
	protected void AttackCurrentTarget(long time, int index, Int2 pos)
	{
		MapObjectType favouriteTarget = this.GetFavouriteTarget();
		this.DealDamage(time, favouriteTarget);
		this.InstantiateDamageEffect(pos.ToVector3_XZ(), 1f, index, null, 0f);
	}

	/// <summary>
	/// Points the splash at pos, then gathers defender units and heroes as splash targets before
	/// dealing splash damage.
	/// </summary>
	protected void DealSplashDamageForDefenders(long time, Int2 pos)
	{
		this.splashCoord = pos;
		this.FillSplashCoords(75, -1, -1);
		this.ClearSplashData();
		this.FillTargetsForBuildingsSplashForTargets(this.DefendersUnitsTargets);
		this.FillTargetsForBuildingsSplashForTargetsLIST(this.DefenderHeroes);
		MapObjectType favouriteTarget = this.GetFavouriteTarget();
		this.DealSplashDamage(time, favouriteTarget);
	}

	protected void AttackDefendersAtPosition(long time, Int2 pos)
	{
		// Matches are collected before any attack, and Target is reassigned for each hit, so it
		// ends up as the last match.
		System.Collections.Generic.List<MapObject> list = new System.Collections.Generic.List<MapObject>();
		foreach (System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<MapObject>> keyValuePair in this.DefendersUnitsTargets)
		{
			this.AddTargetsListAtPosition(keyValuePair.Value, pos, list);
		}
		this.AddTargetsListAtPosition(this.DefenderHeroes, pos, list);
		for (int i = 0; i < list.Count; i++)
		{
			this.Target = list[i];
			this.AttackCurrentTarget(time, this.UnitIndex, pos);
		}
	}

	/// <summary>
	/// Keeps only Unit entries that this perk can hit, judged by the flying flag against
	/// CanAttackAirTargets or CanAttackGroundTargets, and only those whose Position equals pos
	/// exactly.
	/// </summary>
	private void AddTargetsListAtPosition(System.Collections.Generic.List<MapObject> targets, Int2 pos, System.Collections.Generic.List<MapObject> result)
	{
		if (targets == null)
		{
			return;
		}
		for (int i = 0; i < targets.Count; i++)
		{
			MapObject mapObject = targets[i];
			Unit unit = mapObject as Unit;
			if (unit == null)
			{
				continue;
			}
			if ((unit.IsFlying && !this.CanAttackAirTargets) || (!unit.IsFlying && !this.CanAttackGroundTargets))
			{
				continue;
			}
			if (mapObject.Position == pos)
			{
				result.Add(targets[i]);
			}
		}
	}

	public int RandomRadius
	{
		get
		{
			if (this._randomRadius >= 0)
			{
				return this._randomRadius;
			}
			// The raw property is cast to int and then divided by 40 in integer division, so 120
			// gives 3 and 30 gives 0. The result is cached from then on.
			this._randomRadius = (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "RandomRadius", 0) / 40;
			return this._randomRadius;
		}
	}

	/// <summary>
	/// Perks stay at their deploy cell, and the empty overrides below also turn off target search,
	/// target assignment and incoming damage.
	/// </summary>
	public override bool CanMoveBattle()
	{
		return false;
	}

	public override void SearchForTarget()
	{
	}

	public override void SetTargetAndSplashCoord(MapObject enemy)
	{
	}

	public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker)
	{
	}

	public override void Attack(long time)
	{
		Perk perk = this;
		this.DelayAttackBegin();
		// The counter is raised before PerformAttack and CheckAttackSelfDestruction, so both see
		// the count that includes this attack.
		this.AttacksCounter++;
		this.PerformAttack(time);
		BattleLogBuilder.Instance().AddEntryUnit(this.Code, perk.UnitIndex, time, UnitLogAction.A, false, -1, false, null, 0, 0, 0, false, 0);
		this.CheckAttackSelfDestruction(time);
	}

	protected virtual void PerformAttack(long time)
	{
	}

	public override void Deploy(long time)
	{
		// Hero perks skip this helper call; every other perk passes its ClassId to it.
		if (!(this is HeroPerk))
		{
			PerksDeployHelper.deploy_perk(this.ClassId);
		}
		this.IsDeployed = true;
		this.LastActionAt = time;
		this.DeployOffsetTime = (int)(time - BattleLogBuilder.Instance().BattleStartedTime);
		// The generator is only created on the first deploy; a zero offset is replaced with a
		// fixed seed before use.
		if (this.Rnd == null)
		{
			if (this.DeployOffsetTime == 0)
			{
				this.DeployOffsetTime = 5489;
			}
			fxLog.Debug(this, string.Format("Perk deployed. Seed is {0}", this.DeployOffsetTime));
			this.Rnd = new MersenneTwister((uint)this.DeployOffsetTime);
		}
		// The config flag chooses the index source: the log's entry count when the flag is 0,
		// otherwise the deployed-unit counter.
		if (ConfigConstants.include_ai8_fixes == 0)
		{
			this.UnitIndex = BattleLogBuilder.Instance().UnitsLog.Count;
		}
		else
		{
			this.UnitIndex = BattleLogBuilder.Instance().UnitsDeployed;
		}
		this.AddDeployEntryToLog(time);
		this.UpdatePositionOffset(true);
		this.InstantiateUnit(null, false);
		this.SyncModelPositionWithPositionOnce();
		this.splashCoord = this.Position;
		string text = string.Format("{0}{1}", this.ClassId, ".deploy");
		ObjectsPool.instance.request_effect_instantiation(text, "1", this.Position.ToVector3_XZ(), Quaternion.identity, this.UnitIndex, null, null, 0f);
		this.SetState(new ActivationState(this), false);
		this.OnPerkDeployed();
		if (MonoSingleton<App>.get.BattleMapView != null && !this.IsHeroPerk())
		{
			MonoSingleton<App>.get.BattleMapView.AddToLostUnits(this);
		}
	}

	/// <summary>
	/// Writes two entries, D and De, with the same code, index, time and position.
	/// </summary>
	protected virtual void AddDeployEntryToLog(long time)
	{
		BattleLogBuilder.Instance().AddEntryUnit(this.Code, this.UnitIndex, time, UnitLogAction.D, false, this.Position, false, null, 0, 0, 0, false, 0);
		BattleLogBuilder.Instance().AddEntryUnit(this.Code, this.UnitIndex, time, UnitLogAction.De, false, this.Position, false, null, 0, 0, 0, false, 0);
	}

	protected virtual void OnPerkDeployed()
	{
		if (this.PerkDeployed != null)
		{
			this.PerkDeployed(this);
		}
	}

	/// <summary>
	/// Every branch returns an empty string, so a perk never picks an animation by state.
	/// </summary>
	public override string GetAnimationForCurrentState()
	{
		if (this.ObjState is AttackState)
		{
			return string.Empty;
		}
		if (this.ObjState is DeadState)
		{
			return string.Empty;
		}
		return string.Empty;
	}
}

/*
 * Tower with limited shots that runs in one of two modes, chosen per object by the multitarget
 * flag in the current world's map data. In single-target mode, damage rises as AttacksInOneState
 * reaches the overheat_1_count and overheat_2_count thresholds, and the view shows the matching
 * power level. In multitarget mode, each attack hits up to max_targets entries of Targets with
 * multitarget_dmg and drops those that cannot be hit. A lazily found view controller receives the
 * charge level, attack mode, active flag, ray aiming and the set of hit targets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrismaticRay : TowerWithLimitedShots
{
	/// <summary>
	/// int.MinValue marks that max_targets has not been read yet.
	/// </summary>
	private int _maxTargets = int.MinValue;

	private bool m_viewControllerInited;

	private PrismaticRayViewController m_viewController;

	/// <summary>
	/// Reused buffer for targets found invalid during one multitarget attack; it is emptied after
	/// each attack.
	/// </summary>
	private List<MapObject> _targetsToRemove = new List<MapObject>();

	private void TryInitPrismaticRayViewController()
	{
		// The flag is set before the lookup and then reset to whether a controller was found, so a
		// missing component is looked up again on the next call.
		if (this.m_viewControllerInited)
		{
			return;
		}
		this.m_viewControllerInited = true;
		if (this.GameObject != null)
		{
			this.m_viewController = this.GameObject.GetComponent<PrismaticRayViewController>();
		}
		this.m_viewControllerInited = (this.m_viewController != null);
	}

	public override float GetFillLevel()
	{
		// The charge shows as empty while the tower is being built or is deactivated.
		if (this.GetObjStateBasedOnState(true) is BuildingProcessState || this.ObjState is DeactivatedState)
		{
			return 0f;
		}
		return base.GetFillLevel();
	}

	public override void UpdateFillLevelImpl(float in_lvl, bool in_smooth)
	{
		this.TryInitPrismaticRayViewController();
		if (this.m_viewController != null)
		{
			this.m_viewController.SetChargeValue(in_lvl, in_smooth);
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		// Clearing the flag makes the next call look up the controller on the newly instantiated
		// GameObject.
		this.m_viewControllerInited = false;
		base.UpdateFillLevel(false);
		this.OnSwitchAttackType();
	}

	protected override void AfterAttackCheck()
	{
		// Overheat damage only applies in single-target mode; multitarget damage is set elsewhere.
		if (this.IsMultitargetingEnabled())
		{
			return;
		}
		this.SetHeatDamage();
	}

	public int AttacksToHeat1()
	{
		return (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "overheat_1_count", 0);
	}

	public int AttacksToHeat2()
	{
		return (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "overheat_2_count", 0);
	}

	public OverheatLevel GetOverheatLevel()
	{
		// The second threshold is checked first, so it wins when both are met. With counts of 3
		// and 6, the fourth attack gives overheat1 and the sixth gives overheat2. When both
		// properties are missing they default to 0, and overheat2 is returned from the start.
		if (this.IsMultitargetingEnabled())
		{
			return OverheatLevel.no_over_heat;
		}
		if (this.AttacksInOneState >= this.AttacksToHeat2())
		{
			return OverheatLevel.overheat2;
		}
		if (this.AttacksInOneState >= this.AttacksToHeat1())
		{
			return OverheatLevel.overheat1;
		}
		return OverheatLevel.no_over_heat;
	}

	public void SetHeatDamage()
	{
		// Multitarget mode sets its buffed damage and returns before the power-effect update
		// below, which only runs in single-target mode.
		if (this.IsMultitargetingEnabled())
		{
			this.SetDamage(Config.GetBuffedValueOfVal((int)this.Properties["multitarget_dmg"], this.ClassId, "Damage", this.IsOurWorldForProperty()));
			return;
		}
		else
		{
			OverheatLevel overheatLevel = this.GetOverheatLevel();
			if (overheatLevel == OverheatLevel.overheat1)
			{
				this.SetDamage(Config.GetBuffedValueOfVal((int)this.Properties["overheat_1_dmg"], this.ClassId, "Damage", this.IsOurWorldForProperty()));
			}
			else if (overheatLevel == OverheatLevel.overheat2)
			{
				this.SetDamage(Config.GetBuffedValueOfVal((int)this.Properties["overheat_2_dmg"], this.ClassId, "Damage", this.IsOurWorldForProperty()));
			}
			else
			{
				this.SetDamage(this.GetBuffedProperty("Damage", 0));
			}
		}
		this.TryInitPrismaticRayViewController();
		if (this.m_viewController != null)
		{
			this.m_viewController.SetVisualPowerEffectTargetValue(this.GetOverheatLevel());
		}
	}

	public override void ResetAttacksInOneState()
	{
		base.ResetAttacksInOneState();
		// Resetting the attack count drops the overheat level, so damage and the power effect are
		// worked out again straight away.
		this.SetHeatDamage();
	}

	protected override void ScaleAndRotateLaserToTarget(Transform in_laserTransform)
	{
		if (this.Target.DamagePoint != null && this.m_viewController != null)
		{
			this.m_viewController.RotateAndScaleRaysToTarget(this.Target.DamagePoint.position);
		}
	}

	public override void OnEnterAttackState()
	{
		this.TryInitPrismaticRayViewController();
		if (this.m_viewController != null)
		{
			this.m_viewController.SetActiveAttack(true);
		}
	}

	public override void OnLeaveAttackState()
	{
		this.TryInitPrismaticRayViewController();
		if (this.m_viewController != null)
		{
			this.m_viewController.SetActiveAttack(false);
		}
	}

	protected override void OnLiftUp()
	{
		base.OnLiftUp();
		this.UpdateFillLevelImpl(0f, true);
	}

	protected override void OnLiftDown()
	{
		base.OnLiftDown();
		base.UpdateFillLevel(true);
	}

	public override void OnStateChanged()
	{
		base.OnStateChanged();
		if (!MonoSingleton<App>.isInstantinated)
		{
			return;
		}
		AppState appState = MonoSingleton<App>.get.AppState;
		// Builder mode refreshes the fill without smoothing, battle and replay refresh it
		// smoothly, and any other state leaves it unchanged.
		if (appState != AppState.Builder)
		{
			if (appState != AppState.Battle)
			{
				if (appState == AppState.Replay)
				{
					base.UpdateFillLevel(true);
				}
			}
			else
			{
				base.UpdateFillLevel(true);
			}
		}
		else
		{
			base.UpdateFillLevel(false);
		}
	}

	public int MaxTargets
	{
		get
		{
			if (this._maxTargets != -2147483648)
			{
				return this._maxTargets;
			}
			// A missing property caches 0, and then a multitarget attack hits no one.
			this._maxTargets = (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "max_targets", 0);
			return this._maxTargets;
		}
	}

	public bool IsMultitargetingEnabled()
	{
		// Reads the flag from the visited world during a visit, from the opponent in battle or
		// replay, and from the player's own world otherwise. The value is not cached, so a mode
		// switch takes effect on the next call.
		Dictionary<string, object> world = ClassSingleton<LibModel>.get.our_world;
		if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			world = ClassSingleton<LibModel>.get.visit_world;
		}
		else if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleOrReplay())
		{
			world = ClassSingleton<LibModel>.get.opponent;
		}
		bool multitarget = false;
		ClassSingleton<LibModel>.get.ExecuteOnWorld(world, delegate
		{
			// ExecuteOnWorld runs this delegate against the chosen world, and the captured local
			// carries the result out.
			multitarget = (ClassSingleton<LibModel>.get.Get("map", this.ObjectId.ToString(), "multitarget") == 1);
		});
		return multitarget;
	}

	public void OnSwitchAttackType()
	{
		this.TryInitPrismaticRayViewController();
		if (this.m_viewController != null)
		{
			this.m_viewController.SetAttackMode(this.IsMultitargetingEnabled());
		}
	}

	protected override bool KeepLaserRotation()
	{
		// In multitarget mode the laser keeps its rotation only while in AttackState.
		return this.IsMultitargetingEnabled() ? this.ObjState is AttackState : base.KeepLaserRotation();
	}

	public override void Attack(long time)
	{
		this.DelayAttackBegin();
		if (this.IsMultitargetingEnabled())
		{
			this.AttacksCounter++;
			MapObjectType favouriteTarget = this.GetFavouriteTarget();
			// An unreachable primary target is dropped before the loop, so mapObject falls back to
			// the first target that gets hit.
			if (this.RemoveFromTargetsIfTargetIsNotReacheableOrNotOk(this.Target))
			{
				this.ResetTargetAndCoord();
			}
			MapObject mapObject = this.Target;
			// The limit covers invalid entries too: with a MaxTargets of 3 and targets A, B
			// (unreachable), C and D, only A and C are hit and B is removed.
			int targetCount = Math.Min(this.Targets.Count, this.MaxTargets);
			HashSet<MapObject> hashSet = new HashSet<MapObject>();
			for (int i = 0; i < targetCount; i++)
			{
				if (this.Targets.Count <= i)
				{
					break;
				}
				MapObject mapObject2 = this.Targets[i];
				if (mapObject2.CanBeTarget() && !this.IsNotTargetReacheable(mapObject2))
				{
					if (mapObject == null)
					{
						mapObject = mapObject2;
					}
					this.SetTargetAndSplashCoord(mapObject2);
					BattleLogBuilder.Instance().AddEntryBuilding(this.ObjectId, time, BuildingLogAction.A, (mapObject2 as Unit).UnitIndex);
					this.DamageEffectOnAttack();
					this.DealDamage(time, favouriteTarget);
					hashSet.Add(mapObject2);
				}
				else if (mapObject2 != null)
				{
					// Invalid targets are queued and removed only after the loop, so the indexed
					// walk over Targets is not disturbed.
					this._targetsToRemove.Add(mapObject2);
				}
			}
			for (int j = 0; j < this._targetsToRemove.Count; j++)
			{
				this.Targets.Remove(this._targetsToRemove[j]);
			}
			this._targetsToRemove.Clear();
			if (this.m_viewControllerInited)
			{
				this.m_viewController.RefreshMultiAttackTargets(hashSet);
			}
			// The primary target is restored after the loop, because SetTargetAndSplashCoord moved
			// Target to each hit.
			if (mapObject != null)
			{
				this.SetTargetAndSplashCoord(mapObject);
			}
			else
			{
				this.ResetTargetAndCoord();
			}
			this.CheckAttacks();
		}
		else
		{
			base.Attack(time);
		}
	}

	public override void UpdateFillLevelBySelectTool()
	{
		base.UpdateFillLevel(false);
	}

	internal override bool ShouldStayInAttackStateIfStillHasTarget()
	{
		// Multitarget mode always asks to stay in attack state while a target remains.
		return this.IsMultitargetingEnabled() || base.ShouldStayInAttackStateIfStillHasTarget();
	}
}

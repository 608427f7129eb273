/*
 * A tower with limited shots whose map record chooses between ground-only and ground-and-air
 * attack. CanAttackAll reads that flag from the world of the current app state. It drives air
 * targeting, attack range, idle turret rotation and the charge effect on the lazily found view
 * controller. Each state change refreshes the fill level, and a deactivated cannon reports zero
 * fill.
 */
using System;
using System.Collections.Generic;
using Object = System.Object;
using UnityEngine;

public class IonCannon : TowerWithLimitedShots
{
	private bool m_viewControllerInited = false;
	private IonCannonViewController m_viewController;
	
	public IonCannon() : base()
	{
		
	}

	private void TryInitIonCannonViewController()
	{
		if(m_viewControllerInited) return;

		m_viewControllerInited = true;

		if(GameObject != null)
		{
			m_viewController = GameObject.GetComponent<IonCannonViewController>();
		}
	}

	public override float GetFillLevel()
	{
		if(ObjState is DeactivatedState) return 0.0f;

		return base.GetFillLevel ();
	}

	public override void UpdateFillLevelImpl (float lvl, bool smooth)
	{
		TryInitIonCannonViewController();

		if(m_viewController != null)
		{
			// Any positive level shows the charge in the current attack mode, while zero or below
			// disables the effect.
			if(lvl > 0.0f)
			{
				m_viewController.SetChargeValue(CanAttackAll() ? IonCannonViewController.ATTACK_TYPE_ENUM.GROUND_AND_AIR 
				                                : IonCannonViewController.ATTACK_TYPE_ENUM.GROUND_ONLY, smooth);
			}
			else
			{
				m_viewController.SetChargeValue(IonCannonViewController.ATTACK_TYPE_ENUM.DISABLE, smooth);
			}
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		m_viewControllerInited = false;
		UpdateFillLevel(false);
	}

	int _attackRangeGround = -1;
	int _attackRangeAll = -1;
	public override int AttackRange
	{
		get
		{
			bool canAttackAll = CanAttackAll();
			if (canAttackAll)
			{
				// Each mode's range is computed on first use and cached, with -1 meaning not yet
				// computed. Example: a buffed AttackRange of 400 gives 400 / 40 = 10 by integer
				// division, and 39 gives 0.
				if (_attackRangeAll >= 0)
					return _attackRangeAll;
				else
				{
					_attackRangeAll = GetBuffedProperty("AttackRange", 0) / 40;
					return _attackRangeAll;
				}
			}
			else
			{
				if (_attackRangeGround >= 0)
					return _attackRangeGround;
				else
				{
					_attackRangeGround = GetBuffedProperty("AttackRangeGround", 0) / 40;
					return _attackRangeGround;
				}
			}
		}
	}

	public override bool CanAttackAirTargets
	{
		get
		{
			return CanAttackAll();
		}
	}

	public override float GetMaxDiameter()
	{
		return AttackRange*2;
	}

	public bool CanAttackAll() 
	{
		Dictionary<string, object> world = ClassSingleton<LibModel>.Get.our_world;
		// Visit mode reads the visited world, battle or replay reads the opponent's world, and any
		// other state reads the player's own. An attack_ground value of 0 means ground and air.
		if (MonoSingleton<App>.Get.AppState == AppState.Visit)
			world = ClassSingleton<LibModel>.Get.visit_world;
		else if(MonoSingleton<App>.Get.BattleOrReplay())
			world = ClassSingleton<LibModel>.Get.opponent;

		bool canAttackAll = true;

		ClassSingleton<LibModel>.Get.ExecuteOnWorld(world, () => canAttackAll = ClassSingleton<LibModel>.Get.Get("map", ObjectId.ToString(), "attack_ground") == 0);

		return canAttackAll;
	}
	
	public override bool TurretRotationAroundOnIdle
	{
		get
		{
			return CanAttackAll() && AttacksLeftInBattle() > 0;
		}
	}
	
	//to be called from ion cannon view (clicking on button)
	public void OnSwitchAttackType()
	{
		SetState(new TurretIdleState(this), false);
	}
	
	public override void OnStateChanged ()
	{
		base.OnStateChanged ();
		UpdateFillLevel(true);
	}
	
	public override void RotateTurret (long time)
	{
		// Once no attacks are left in the battle, the turret stops rotating.
		if (AttacksLeftInBattle() > 0)
		{
			base.RotateTurret(time);
		}
	}
	
	/// <summary>
	/// Empty override, so the base class stop is not run for this cannon.
	/// </summary>
	protected override void StopAnimation()
	{

	}
	
	protected override void ScaleAndRotateLaserToTarget(Transform laserTransform)
	{
		// Without a damage point or a view controller, the ray is left as it is.
		if(Target.DamagePoint != null)
		{
			TryInitIonCannonViewController();
			if(m_viewController != null)
			{
				m_viewController.ScaleRayToTarget(Target.DamagePoint.position);
			}
		}
	}

	public override void UpdateFillLevelBySelectTool ()
	{
		UpdateFillLevel(true);
	}
}

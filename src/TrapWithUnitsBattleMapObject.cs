/*
 * A bomb-style trap that, when it deals damage, spawns units at its own position. Its air or
 * ground mode comes from the stored attack_ground value in the world that matches the app state.
 * That mode decides which targets it can hit and which unit code it spawns. The view controller's
 * trap mode is synced after instantiation and whenever OnSwitchAttackType is called.
 */
using System.Collections.Generic;

public class TrapWithUnitsBattleMapObject : BombBattleMapObject
{
	public override bool CanAttackAirTargets
	{
		get
		{
			return this.CanAttackAir();
		}
	}

	public override bool CanAttackGroundTargets
	{
		get
		{
			// Ground targeting is always the opposite of air targeting, so the trap hits exactly
			// one kind.
			return !this.CanAttackAir();
		}
	}

	protected override void AfterInstantiate()
	{
		base.AfterInstantiate();
		this.SetActualMode();
	}

	public void OnSwitchAttackType()
	{
		this.SetActualMode();
	}

	public bool CanAttackAir()
	{
		// Own world by default; visit mode reads the visited world and battle or replay reads the
		// opponent's.
		Dictionary<string, object> dictionary = ClassSingleton<LibModel>.Get.our_world;
		if (MonoSingleton<App>.Get.AppState == AppState.Visit)
		{
			dictionary = ClassSingleton<LibModel>.Get.visit_world;
		}
		else if (MonoSingleton<App>.Get.BattleOrReplay())
		{
			dictionary = ClassSingleton<LibModel>.Get.opponent;
		}
		bool canAttackAll = true;
		// ExecuteOnWorld runs the delegate against the chosen world so the plain Get reads from
		// it. A stored attack_ground of 0 means air mode, and any other value means ground mode.
		ClassSingleton<LibModel>.Get.ExecuteOnWorld(dictionary, delegate
		{
			canAttackAll = (ClassSingleton<LibModel>.Get.Get("map", this.ObjectId.ToString(), "attack_ground") == 0);
		});
		return canAttackAll;
	}

	public int GetUnitsCode()
	{
		if (this.CanAttackAir())
		{
			// A missing unit-code property yields 0.
			return (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "air_units_code", 0);
		}
		return (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "ground_units_code", 0);
	}

	protected override void DealDamage(long time, MapObjectType favouriteTarget)
	{
		// The self-destruction check runs before the units are added.
		this.CheckAttackSelfDestruction(time);
		BattleMapView battleMapView = MonoSingleton<App>.Get.BattleMapView;
		Int2 position = new Int2(this.Position);
		// The trap's position is passed both as the spawn point and as the second position
		// argument, together with the trap's fixed position.
		battleMapView.AddUnitToBattle(this.GetUnitsCode(), time, position, position, true, true, false, true, false, true, MapObject.GetFixedPosition(this.Position, this.Width, this.Height));
	}

	private void SetActualMode()
	{
		if (this.GameObject != null)
		{
			TrapWithUnitsViewController componentInChildren = this.GameObject.GetComponentInChildren<TrapWithUnitsViewController>();
			if (componentInChildren != null)
			{
				componentInChildren.SetTrapMode((!this.CanAttackAir()) ? TrapWithUnitsViewController.TRAP_MODE_ENUM.GROUND_DEFENCE : TrapWithUnitsViewController.TRAP_MODE_ENUM.AIR_DEFENCE);
			}
		}
	}
}

/*
 * A perk tied to a hero map object. Deploying it runs the base deploy, then turns on the hero's
 * perk flag and enables the perk's effect on the hero. The attack self-destruction check turns the
 * flag off, and destruction cleanup disables the effect. PerkHero must hold a Hero for these casts
 * to succeed.
 */
using System;
using Object = System.Object;
using UnityEngine;

public class HeroPerk :Perk
{
	public MapObject PerkHero;

	public HeroPerk()
	{
	}

	public override bool IsHeroPerk()
	{
		return true;
	}

	public override void Deploy(long time)
	{
		base.Deploy(time);
		ActivatePerkEffect();
	}

	protected virtual void ActivatePerkEffect()
	{
		((Hero)PerkHero).HeroPerkActive = true;
		((Hero)PerkHero).EnablePerkEffect(this);
	}

	protected bool HeroIsDeployedAndAlive()
	{
		// Returns false when PerkHero is null, is not a Hero, or the hero is not deployed and
		// alive.
		Hero hero = PerkHero as Hero;
		if (hero == null || !hero.DeployedAndAlive())
		{
			return false;
		}
		return true;
	}

	protected override void CheckAttackSelfDestruction(long time)
	{
		((Hero)PerkHero).HeroPerkActive = false;
		base.CheckAttackSelfDestruction(time);
	}

	protected override void CleanOnDestroyed()
	{
		((Hero)PerkHero).DisablePerkEffect(this);
		base.CleanOnDestroyed();
	}

	protected override void AddDeployEntryToLog(long time)
	{
		// Writes two log entries with the same time, and only the first carries the hero's
		// ObjectId.
		BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.D, false, Position, false, null, 0, PerkHero.ObjectId, 0, false, 0);
		BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.De, false, Position, false, null, 0, 0, 0, false, 0);
	}
	
	public virtual void CastPerkOnHero(Unit hero, long time)
	{
	}

	public virtual void ResetPerkOnHero(Unit hero, long time)
	{
	}
}

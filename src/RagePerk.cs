/*
 * Hero perk that buffs its hero when deployed. If the hero is deployed and alive, it queues the
 * hero's casting action, restores HP up to HPMax, sets a new move speed and adds damage, then
 * refreshes the HP display. When AttacksCounter reaches a positive AttacksBeforeDie, it resets
 * speed and damage before the base self-destruction runs.
 */
using System;
using UnityEngine;

public class RagePerk : HeroPerk
{
	public override void Deploy(long time)
	{
		base.Deploy(time);
		if (!this.HeroIsDeployedAndAlive())
		{
			return;
		}
		this.PerkHero.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, (this.PerkHero as Hero).StartCasting, 0L, false, true, false, Vector3.zero));
		Hero hero = this.PerkHero as Hero;
		this.CastPerkOnHero(hero, time);
		hero.NotifyOnHPChange();
		hero.UpdateHitpointsBubble(false);
	}

	public override void CastPerkOnHero(Unit hero, long time)
	{
		if (hero == null || !hero.DeployedAndAlive())
		{
			return;
		}
		// HP is capped at HPMax: with HP 400, hp_restore 300 and HPMax 600, the result is 600.
		hero.HP = Math.Min(hero.HP + (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "hp_restore", 0), hero.HPMax);
		// Speed and damage are reset before being set, so the damage increase is added to the
		// value after the reset.
		hero.ResetMoveSpeed();
		hero.SetMoveSpeed((int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "new_speed", int.MaxValue));
		hero.ResetDamage();
		hero.SetDamage(hero.Damage + (int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "damage_increase", 0));
	}

	public override void ResetPerkOnHero(Unit hero, long time)
	{
		if (hero == null || !hero.DeployedAndAlive())
		{
			return;
		}
		hero.ResetMoveSpeed();
		hero.ResetDamage();
	}

	protected override void CheckAttackSelfDestruction(long time)
	{
		// The base self-destruction check is called only inside this branch, and the hero's buffs
		// are cleared before it runs.
		if (this.AttacksBeforeDie > 0 && this.AttacksCounter >= this.AttacksBeforeDie)
		{
			Hero hero = this.PerkHero as Hero;
			this.ResetPerkOnHero(hero, time);
			base.CheckAttackSelfDestruction(time);
		}
	}
}

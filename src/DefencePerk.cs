/*
 * A hero perk that, on deploy, queues the hero's casting and buffs the hero: HP is restored up to
 * HPMax, damage is raised by a Properties value, and a shield is set. When the attack limit is
 * reached, the shield and damage are reset before the base self-destruction runs.
 */
using System;
using UnityEngine;

public class DefencePerk : HeroPerk {

    public override void Deploy(long time) {
        base.Deploy(time);
        if (!HeroIsDeployedAndAlive()) {
            return;
        }
        PerkHero.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, (PerkHero as Hero).StartCasting));
        Hero hero = PerkHero as Hero;
        CastPerkOnHero(hero, time);
        // The bubble and HP listeners are refreshed after the HP change.
        hero.UpdateHitpointsBubble();
        hero.NotifyOnHPChange();
    }

    public override void CastPerkOnHero(Unit hero, long time) {
        if (hero == null || !hero.DeployedAndAlive()) {
            return;
        }
        // Capped at HPMax: with HP 80, a restore of 50 and a max of 100, the result is 100.
        hero.HP = Math.Min(hero.HP + (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "hp_restore", 0), hero.HPMax);
        hero.ResetDamage();
        hero.SetDamage(hero.Damage + (int) DictionaryUtils.GetValueOrDefault<string, object>(Properties, "damage_increase", 0));
        hero.SetShield(time);
    }
    
    public override void ResetPerkOnHero(Unit hero, long time) {
        // A missing or dead hero is left untouched.
        if (hero == null || !hero.DeployedAndAlive()) {
            return;
        }
        hero.ResetShield(time);
        hero.ResetDamage();
    }

    protected override void CheckAttackSelfDestruction(long time) {
        if (AttacksBeforeDie > 0 && AttacksCounter >= AttacksBeforeDie) {
            Hero hero = PerkHero as Hero;
            ResetPerkOnHero(hero, time);
            base.CheckAttackSelfDestruction(time);
        }
    }
}

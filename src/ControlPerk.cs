/*
 * A hero perk that, on deploy, gives the hero a stored target and queues an AI action to select
 * it. SetHeroAndTarget supplies the target and the PerkHero that Deploy and the deploy log read.
 */
using UnityEngine;

public class ControlPerk : HeroPerk {

    private MapObject _targetForHero;

    protected override void ActivatePerkEffect() {
    }

    public override void Deploy(long time) {
        base.Deploy(time);
        // Nothing is handed over when the hero is not deployed and alive.
        if (!HeroIsDeployedAndAlive()) {
            return;
        }
        Hero hero = PerkHero as Hero;
        hero.SaveHeroControlTarget(_targetForHero);
        hero.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, hero.SelectControlledTarget));
        hero.MapObjPlay3DSound(string.Format("{0}.{1}", "units", "control_hero"));
    }

    /// <summary>
    /// The target is dropped only when the attack limit is reached.
    /// </summary>
    protected override void CheckAttackSelfDestruction(long time) {
        if (AttacksBeforeDie > 0 && AttacksCounter >= AttacksBeforeDie) {
            base.CheckAttackSelfDestruction(time);
            _targetForHero = null;
        }
    }

    internal void SetHeroAndTarget(MapObject targetForHero, Hero hero) {
        _targetForHero = targetForHero;
        PerkHero = hero;
    }

    /// <summary>
    /// Logs a deploy entry carrying the hero's id and the target's ObjectId, which is 0 when there
    /// is no target, followed immediately by a destroy entry.
    /// </summary>
    protected override void AddDeployEntryToLog(long time) {
        int heroId = _targetForHero == null ? 0 : _targetForHero.ObjectId;
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.D, false, Position, false, null, 0, PerkHero.ObjectId, heroId, false, 0);
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.De, false, Position, false, null, 0, 0, 0, false, 0);
    }
}

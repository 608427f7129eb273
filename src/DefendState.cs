/*
 * Attack loop for targeted defender units. While the target is valid and reachable, it fires
 * Attack with a period of AttackSpeed plus AttackDelay and spawns bullets; a pending delayed
 * attack first schedules DelayAttackEnd. Losing the target sends the unit back to ActivationState,
 * and leaving restores its stacking offset.
 */
using UnityEngine;

public class DefendState : DefendHealingBaseState
{
    /// <summary>
    /// Facing reused by delay actions, which keep the value from the last attack.
    /// </summary>
    private Vector3 _lastRotateTo = Vector3.zero;

    public DefendState(MapObject obj) : base(obj) {}

    protected override void ApplyEffectsAndSound()
    {
        var defender = _obj as AttackerBattleMapObject;
        // A tick that only starts a delay skips sound, effects and animation.
        if (defender.AttackDelay > 0 && defender.DelayAttack) return;
        base.ApplyEffectsAndSound();
        return;
    }

    public override void UpdateAction()
    {
        var defender = _obj as UnitTargeted;
        if (defender.IsDestroyed)
        {
            defender.NextAction = null;
            return;
        }

        if (defender.AttackDelay > 0 && defender.DelayAttack)
        {
            PlanNextAttackOrDelay
                (defender,
                 defender.AttackDelay,
                 defender.DelayAttackEnd,
                 defender.AttackDelay,
                 false);
            
            return;
        }

        if (defender.TargetIsOkAndReachable())
        {     

            if (defender.DamageEffectOnEnterAttack)
            {
                defender.InstantiateDamageEffectAnyway();
            }

            var actionPeriod = defender.AttackSpeed + defender.AttackDelay;
            // Attack is due AttackSpeed after the last action, e.g. speed 900 and delay 100 give a
            // period of 1000.
            PlanNextAttackOrDelay(defender, defender.AttackSpeed, defender.Attack, actionPeriod, true);
            
            defender.CreateBullets();
        }
        else
        {
            // ActivationState's Enter re-validates the target or searches for a new one.
            defender.SetState(new ActivationState(defender), false);
        }
    }

    void PlanNextAttackOrDelay(UnitTargeted unit,long actionLength, CallbackL action, long actionPeriod, bool updateRotateTo)
    {
        // The destination is always the unit's current offset position; only the facing depends on
        // having a target.
        var destination = unit.GetPositionWithOffset();
        if (unit.Target != null)
        {
            unit.UnitCheckMovementRotation();
            if (updateRotateTo)
            {
                _lastRotateTo = unit.GetRotateTo();
            }
        }
        
        // Timed from LastActionAt, which Update advances to each action's scheduled time, so the
        // cadence stays fixed.
        _obj.NextAction = new AIAction(
            _obj.LastActionAt + actionLength, destination,
            action, actionPeriod, false, false, true, _lastRotateTo
            );
    }

    public override void Leave()
    {
        (_obj as Unit).AddStackingOffsetToPosition();
        base.Leave();
    }

    public override string SoundPostfixOnEnter
    {
        get
        {
            return "shot";
        }
    }
}

/*
 * Healing loop for targeted units. While the target is valid and reachable, it schedules Attack
 * every AttackSpeed after the last action, facing the target and spawning bullets; otherwise it
 * returns to ActivationState. It plays the repair sound on entry.
 */
using UnityEngine;

public class HealingState : DefendHealingBaseState
{
    public HealingState(MapObject obj) : base(obj) {}

    public override void UpdateAction()
    {
        var unitTargeted = _obj as UnitTargeted;
        if (unitTargeted.IsDestroyed)
        {
            unitTargeted.NextAction = null;
            return;
        }

        if (unitTargeted.TargetIsOkAndReachable())
        {
            if (unitTargeted.DamageEffectOnEnterAttack)
            {
                unitTargeted.InstantiateDamageEffectAnyway();
            }

            // No delay is added, unlike DefendState, so the period equals AttackSpeed.
            var actionPeriod = unitTargeted.AttackSpeed;

            var destination = unitTargeted.GetPositionWithOffset();
            // Vector3.one is the facing used when there is no target.
            var rotateTo = Vector3.one;
            if (unitTargeted.Target != null)
            {
                unitTargeted.UnitCheckMovementRotation();
                rotateTo = unitTargeted.GetRotateTo(); 
            }
            
            _obj.NextAction = new AIAction(_obj.LastActionAt + actionPeriod, destination, unitTargeted.Attack, actionPeriod, false, false,
                true, rotateTo);

            unitTargeted.CreateBullets();
        }
        else
        {
            unitTargeted.SetState(new ActivationState(unitTargeted), false);
        }
    }

    public override string SoundPostfixOnEnter
    {
        get
        {
            return "repair";
        }
    }
}

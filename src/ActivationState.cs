/*
 * Wind-up state an attacker passes through before firing. On entry it turns military turrets and
 * re-aims units. For targeted units it validates or replaces the target, and it may divert to
 * searching or moving instead. UpdateAction schedules Activate once ActivationTime has passed
 * since the last action, at the unit's offset position or the building's tile position. Leaving
 * stops any turret rotation begun on entry.
 */
using System;
using UnityEngine;

public class ActivationState : GameObjectState
{
    public ActivationState(MapObject obj) : base(obj) {}

    public override void Enter()
    {
        if (_obj.GetObjectType() == MapObjectType.Military)
        {
            var military = _obj as AttackerBattleMapObject;
            // The turret rotation is timed to end exactly when activation completes, at
            // LastActionAt plus ActivationTime.
            military.RotateTurretForTime(military.LastActionAt + military.ActivationTime);
        }

        if (_obj is Unit)
        {
            (_obj as Unit).UnitCheckMovementRotation();
        }

        if (_obj is UnitTargeted)
        {
            var defender = _obj as UnitTargeted;

            if (defender.TargetIsOkAndReachable())
            {
                // Activation starts no earlier than the target's own last action, e.g. own 1000
                // and target 1200 gives 1200.
                defender.LastActionAt = Math.Max(defender.Target.LastActionAt, defender.LastActionAt);
                base.Enter();
                return;
            }

            // The first check failed, so a fresh search runs and the same test is repeated before
            // the fallbacks below.
            defender.SearchForTarget();

            if (defender.TargetIsOkAndReachable())
            {
                defender.LastActionAt = Math.Max(defender.Target.LastActionAt, defender.LastActionAt);
                base.Enter();
                return;
            }
            // Fallbacks in order: no target leads to searching, a target the unit can move toward
            // leads to moving, and an invalid target is dropped and searched for again. A valid
            // target that cannot be reached or moved to falls through to a normal entry.
            if (!defender.HasTarget())
            {
                // Returning here skips base.Enter, so this state's enter sound, action planning
                // and animation never run.
                _obj.SetState(new SearchingForTargetState(_obj), false);
                return;
            }
            if (defender.CanMoveBattle())
            {
                _obj.SetState(new MovingState(_obj), false);
                return;
            }
            if (!defender.IsTargetOk())
            {
                defender.ResetTargetAndCoord();
                _obj.SetState(new SearchingForTargetState(_obj), false);
                return;
            }
        }
        base.Enter();
    }

    public override void Leave()
    {
        if (_obj.GetObjectType() == MapObjectType.Military)
        {
            (_obj as AttackerBattleMapObject).StopRotating();
        }
        base.Leave();
    }

    public override void UpdateAction()
    {
        var attacker = _obj as AttackerBattleMapObject;
        if (attacker != null)
        {
            var rotateTo = Vector3.zero;
            Vector3 destination;

            var unit = attacker as Unit;
            if (unit != null)
            {
                unit.UnitCheckMovementRotation();

                destination = unit.GetPositionWithOffset();
                rotateTo = unit.GetRotateTo();
            }
            else
            {
                destination = attacker.Position.ToVector3_XZ();
            }

            // Activate is due at LastActionAt plus ActivationTime, e.g. 5000 + 800 = 5800, with
            // ActivationTime as the period. rotateTo stays zero for non-units.
            _obj.NextAction = new AIAction(attacker.LastActionAt + attacker.ActivationTime, destination, attacker.Activate, attacker.ActivationTime, false, false, true, rotateTo);

            // The ground effect is created here only when it is configured for activation;
            // otherwise AttackState creates it on each attack.
            if (attacker.GroundEffectOnActivation)
            {
                attacker.CreateGroundEffect();
            }
        }
    }

    public override string SoundPostfixOnEnter
    {
        get { return "activation"; }
    }
}

/*
 * Battle movement for units, stepping along the path one point per action timed from the last
 * action. Targeted units move while they can and otherwise go to activation. Other units first try
 * attacking nearby defenders, then move; once they cannot move, they search and switch to attack
 * or activation, or else idle by advancing LastActionAt.
 */
using UnityEngine;

public class MovingState : GameObjectState
{
    public MovingState(MapObject obj) : base(obj) {}

    protected override void CheckPathOnEnterIfNeeded()
    {
        // Refreshes the path on entry, before the first move is planned.
        CheckPaths();
    }

    public override void UpdateAction()
    {
        var attacker = _obj as Unit;

        if (_obj is UnitTargeted)
        {
            if (attacker.CanMoveBattle() == false)
            {
                _obj.SetState(new ActivationState(_obj), false);
            }
            else
                PlanMoveAction();
        }
        else
        {
            bool startedAttack = attacker.CheckDefendersAndAttackIfPossible();
            if (startedAttack)
            {
                return;
            }
        
            if (attacker != null && attacker.CanMoveBattle())
            {
                PlanMoveAction();
            }
            else
            {
                attacker.SearchForTarget();
                if (attacker.Target != null)
                {
                    if (attacker.ActivationTime == 0)
                        _obj.SetState(new AttackState(_obj), false);
                    else
                        _obj.SetState(new ActivationState(_obj), false);
                 }
                 else
                 {
                    // With no target and no move, LastActionAt is set to now, so a later move is
                    // timed from now instead of from the stale last action.
                    _obj.LastActionAt = MonoSingleton<SyncQueue>.get.serverTime;
                 }
            }
        }
    }

    void PlanMoveAction()
    {
        var attacker = _obj as Unit;
        attacker.UnitCheckMovementRotation();

        attacker.UpdatePositionOffset(false);

        // Only defenders mark the position they leave and the one they move to.
        if (attacker.IsDefender())
        {
            attacker.OnLeavingPosition(attacker.Position);
            attacker.OnMovingToPosition(attacker.NextPoint);
        }

        var movingPeriod = attacker.GetMovePeriod();
        _obj.NextAction = new AIAction(_obj.LastActionAt + movingPeriod, attacker.GetNextPositionWithOffset(),
            attacker.MoveToNextPoint, movingPeriod);
    }

    public override void Leave()
    {
        // The next point is cleared on leave, so a later state does not start from a stale step.
        if (_obj is UnitTargeted)
            ((UnitTargeted)_obj).ResetNextPoint();

        base.Leave();
    }
}

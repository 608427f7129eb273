/*
 * Moves a unit toward a rally point at double speed, one path point per action timed from server
 * time, and restores its speed on leave. When it can no longer move, in builder or visit mode it
 * stops if it is a bot drone and otherwise starts working. In battle or replay it dies, and
 * elsewhere it freezes.
 */
using UnityEngine;

public class HurryUpState : GameObjectState
{
    Int2 _rallyPoint;

    public HurryUpState(MapObject obj, Int2 rallyPoint) : base(obj)
    {
        _rallyPoint = rallyPoint;
    }

    public override void Enter()
    {
        var unit = _obj as Unit;

        // Speed is doubled even when there is no rally point and the unit switches away at once.
        unit.SetMoveSpeed(unit.MoveSpeed * 2);

        if (_rallyPoint == null)
        {
            unit.SetState(new BuilderSceneStoppedState(unit), false);
            // Returns without base.Enter, so this state plans no action.
            return;
        }
        else
        {
            unit.BuildPath(_rallyPoint);    
        }
        

        base.Enter();
    }

    public override void Leave()
    {
        base.Leave();

        var unit = _obj as Unit;
        unit.ResetMoveSpeed();
    }

    public override void UpdateAction()
    {
        var unit = _obj as Unit;

        //if can move, move
        if (unit != null && unit.CanMove())
        {
            unit.UnitCheckMovementRotation();

            unit.UpdatePositionOffset(false);

            unit.OnLeavingPosition(unit.Position);
            unit.OnMovingToPosition(unit.NextPoint);

            var movingPeriod = unit.GetMovePeriod();
            // Due at server time plus the move period, e.g. 4000 + 250 arrives at 4250.
            _obj.NextAction = new AIAction(MonoSingleton<SyncQueue>.get.serverTime + movingPeriod, unit.GetNextPositionWithOffset(),
            unit.MoveToNextPointBuilder, movingPeriod);
        }
        else if (MonoSingleton<App>.get.BuilderOrVisit())
        {
            var drone = unit as Drone;
            if (drone != null && drone.Bot)
            {
                unit.SetState(new BuilderSceneStoppedState(unit), false);
            }
            else
            {
                unit.SetState(new DroneIsInWorkingState(unit), false);    
            }
        }
        else if (MonoSingleton<App>.get.BattleOrReplay())
        {
            unit.SetState(new DeadState(unit), false);
        }
        else
        {
            unit.SetState(new FreezeState(unit), false);
        }
        
    }
}

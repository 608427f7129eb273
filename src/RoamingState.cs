/*
 * Moves a unit outside battle one path point per action, timed from server time. When it cannot
 * move, it calls SetStoppedState.
 */
using UnityEngine;

public class RoamingState : GameObjectState
{
    public RoamingState(MapObject obj) : base(obj) {}

    public override void UpdateAction()
    {
        var unit = _obj as Unit;

        //if can move, move, if not, end up roaming state
        if (unit != null && unit.CanMove())
        {
            unit.UnitCheckMovementRotation();

            unit.UpdatePositionOffset(false);

            unit.OnLeavingPosition(unit.Position);
            unit.OnMovingToPosition(unit.NextPoint);

            var movingPeriod = unit.GetMovePeriod();
            _obj.NextAction = new AIAction(MonoSingleton<SyncQueue>.get.serverTime + movingPeriod, unit.GetNextPositionWithOffset(),
                unit.MoveToNextPointBuilder, movingPeriod);
        }
        else
        {
            _obj.SetStoppedState();
        }
    }

    public override void Leave()
    {
        // Only units call AddToMilitaryBase when leaving.
        if (_obj.GetObjectType() == MapObjectType.Unit)
        {
            var unit = _obj as Unit;
            unit.AddToMilitaryBase();
        }
        base.Leave();
    }
}

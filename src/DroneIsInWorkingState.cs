/*
 * On entry, turns a drone toward the fixed position of the object it works with, then stays inert
 * and plans no actions.
 */
using UnityEngine;

public class DroneIsInWorkingState : GameObjectState
{
    public DroneIsInWorkingState(MapObject obj) : base(obj) {}

    public override void Enter()
    {
        var drone = _obj as Drone;
        if (drone != null && drone.WorkingWithObject != null)
        {
            drone.RotateModel(MapObject.GetFixedPosition(drone.WorkingWithObject.Position, drone.WorkingWithObject.Width, drone.WorkingWithObject.Height));
        }

        base.Enter();
    }

    public override void Update() {return;}
    public override void UpdateAction() {return;}
}

/*
 * Idle behaviour for units outside battle. It plays a random run of idle animations, one per
 * planned action, then calls ReadyToRoam. Drones working with an object face that object, and bot
 * drones with consuming objects play a single animation at half length.
 */
using UnityEngine;

public class BuilderSceneStoppedState : GameObjectState
{
    /// <summary>
    /// Random.Range with int arguments excludes the maximum, so a run has 2 to 6 animations.
    /// </summary>
    const int MIN_ANIMATIONS = 2;
    const int MAX_ANIMATIONS = 7;

    /// <summary>
    /// Starts at 1 so the first test passes; it is replaced by the random count on the first call.
    /// </summary>
    int _actionsToPlan = 1;
    int _actionsPlanned;
    bool _atLeastOneActionPlanned = false;

    public BuilderSceneStoppedState(MapObject obj) : base(obj) {}

    /// <summary>
    /// Sets the DoNotCallInBattle flag on every action this state enqueues.
    /// </summary>
    protected override bool DoNotCallInBattle()
    {
        return true;
    }

    public override void UpdateAction()
    {
        var unit = _obj as Unit;

        if (unit != null)
        {
            if (_atLeastOneActionPlanned == false || _actionsPlanned < _actionsToPlan)
            {
                if (_atLeastOneActionPlanned == false)
                {
                    _actionsToPlan = Random.Range(MIN_ANIMATIONS, MAX_ANIMATIONS);
                    _atLeastOneActionPlanned = true;
                }

                _actionsPlanned++;
                // The period is the length returned for the forced animation, so the next action
                // fires when that animation ends.
                int period = unit.SetForcedAnimation(unit.IdleAnimationsList);

                var rotateTo = Vector3.zero;
                bool useRotateTo = false;

                var drone = _obj as Drone;
                if (drone != null && drone.WorkingWithObject != null)
                {
                    rotateTo = drone.WorkingWithObject.Position.ToVector3_XZ();
                    useRotateTo = true;
                    drone.UnitCheckMovementRotation();

                    if (drone.Bot && drone.HasConsumingObjects())
                    {
                        _actionsToPlan = 1;
                        // Integer halving, e.g. 1500 becomes 750, and the run ends after this one
                        // animation.
                        period /= 2;
                    }
                }

                // The last animation of the run hands over to ReadyToRoam; earlier ones queue
                // another ForcedAnimationAction.
                if (_actionsPlanned >= _actionsToPlan)
                {
                    // Timed from current server time rather than from LastActionAt.
                    _obj.NextAction = new AIAction(MonoSingleton<SyncQueue>.get.serverTime + period, unit.GetPositionWithOffset(), unit.ReadyToRoam, 0, true, true, useRotateTo, rotateTo);
                }
                else
                {
                    _obj.NextAction = new AIAction(MonoSingleton<SyncQueue>.get.serverTime + period, unit.GetPositionWithOffset(), unit.ForcedAnimationAction, 0, true, true, useRotateTo, rotateTo);
                }
                return;
            }
        }
        _obj.NextAction = null;
    }
}

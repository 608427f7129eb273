/*
 * Holds an undeployed squad unit at its deploy tile and schedules DeployFromSquadWithChecks at the
 * given time, at the tile's height-adjusted position. Deployed units and non-units get no next
 * action.
 */
using UnityEngine;

public class SquadDeployWaitingState : GameObjectState
{
    private long _deployTime;
    private Int2 _deployPosition;

    public SquadDeployWaitingState(MapObject obj, long deployTime, Int2 deployPosition) : base(obj)
    {
        _deployTime = deployTime;
        _deployPosition = deployPosition;
    }

    public override void UpdateAction()
    {
        var unit = _obj as Unit;
        if (unit != null && unit.IsDeployed == false)
        {
            // Position and deploy index are set again on every planning pass while the unit waits.
            unit.Position = _deployPosition;
            unit.SetDeployIndex(_deployPosition);
            _obj.NextAction = new AIAction(_deployTime, 
                unit.UpdateDestinationWithPointHeight(_deployPosition.ToVector3_XZ(),_deployPosition),
                unit.DeployFromSquadWithChecks);
        }
        else
        {
            _obj.NextAction = null;
        }
    }
}

/// <summary>
/// Holds an undeployed unit at its deploy tile and schedules Deploy at the given time, at that
/// tile's height-adjusted position. A deployed unit, or an object that is not a unit, gets no next
/// action.
/// </summary>
public class DeployWaitingState : GameObjectState
{
    private long _deployTime;
    private Int2 _deployPosition;

    public DeployWaitingState(MapObject obj, long deployTime, Int2 deployPosition) : base(obj)
    {
        _deployTime = deployTime;
        _deployPosition = deployPosition;
    }

    public override void UpdateAction()
    {
        var unit = _obj as Unit;
        if (unit != null && unit.IsDeployed == false)
        {
            unit.Position = _deployPosition;
            unit.SetDeployIndex(_deployPosition);
            _obj.NextAction = new AIAction(_deployTime,
                unit.UpdateDestinationWithPointHeight(_deployPosition.ToVector3_XZ(), _deployPosition),
                unit.Deploy);
        }
        else
        {
            _obj.NextAction = null;
        }
    }
}

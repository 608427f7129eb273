/*
 * Plans a single Retreat action at a fixed time for units and clears external actions on entry.
 * The destination is the scene object's position when one exists, otherwise the tile position. A
 * flag stops it from planning twice.
 */
using UnityEngine;

public class ReadyToRetreatState : GameObjectState
{
    long _retreatTime;
    bool _actionPlanned = false;

    public ReadyToRetreatState(MapObject obj, long retreatTime) : base(obj)
    {
        _retreatTime = retreatTime;
    }

    public override bool ClearExternalActions()
    {
        return true;
    }

    public override void UpdateAction()
    {
        if (!_actionPlanned && _obj is Unit)
        {
            (_obj as Unit).SetRetreatTime(_retreatTime);

            var destination = _obj.GameObject != null ? _obj.GameObject.transform.position : _obj.Position.ToVector3_XZ();
            _obj.NextAction = new AIAction(_retreatTime, destination, (_obj as Unit).Retreat, 0, true, true);
            _actionPlanned = true;
        }
    }
}

/*
 * Inert state that clears queued external actions on entry and plans nothing.
 */
using UnityEngine;

public class FreezeState : GameObjectState
{
    public FreezeState(MapObject obj) : base(obj) {}

    public override bool ClearExternalActions()
    {
        return true;
    }

    public override void Update() {return;}
    public override void UpdateAction() {return;}
}

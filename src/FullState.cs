/*
 * Inert state whose update and action planning do nothing.
 */
using UnityEngine;

public class FullState : GameObjectState
{
    public FullState(MapObject obj) : base(obj) {}

    public override void Update() {return;}
    public override void UpdateAction() {return;}
}

/*
 * Inert default state whose update and action planning do nothing.
 */
using UnityEngine;

public class NormalState : GameObjectState
{
    public NormalState(MapObject obj) : base(obj) {}

    public override void Update() {return;}
    public override void UpdateAction() {return;}
}

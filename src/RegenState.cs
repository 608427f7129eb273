/*
 * Inert state whose update and action planning do nothing.
 */
using UnityEngine;

public class RegenState : GameObjectState
{
    public RegenState(MapObject obj) : base(obj) { }

    public override void Update() { return; }
    public override void UpdateAction() { return; }
}

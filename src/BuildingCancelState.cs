/*
 * Inert state whose Update and UpdateAction do nothing, so no actions are planned.
 */
using UnityEngine;

public class BuildingCancelState : GameObjectState
{
    public BuildingCancelState(MapObject obj) : base(obj) {}

    public override void Update() {return;}
    public override void UpdateAction() {return;}
}

/*
 * Idle state for a defending hero that plans no actions of its own.
 */
using UnityEngine;

public class DefenderHeroWaitingState : GameObjectState
{
    public DefenderHeroWaitingState(MapObject obj) : base(obj) {}

    public override void UpdateAction() {return;}
}

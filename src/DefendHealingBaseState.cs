/*
 * Shared base for defending and healing. On entry it resets a targeted unit's next point and may
 * spawn the damage effect. FinishLastAction is true, and its own UpdateAction plans nothing.
 */
using UnityEngine;

public class DefendHealingBaseState : GameObjectState
{
    public DefendHealingBaseState(MapObject obj) : base(obj) { }

    public override bool FinishLastAction { get { return true; } }

    public override void Enter()
    {

        var defender = _obj as AttackerBattleMapObject;
        if (_obj is UnitTargeted)
        {
            (_obj as UnitTargeted).ResetNextPoint();
        }

        if (defender.DamageEffectOnEnterAttack)
        {
            defender.InstantiateDamageEffectAnyway();
        }
        base.Enter();
    }

    public override void UpdateAction() {return;}
}

/*
 * Defender counterpart built on UnitTargeted, using the same shared dragonfly helpers for
 * animation, lift-down destroy and rotation.
 */
using UnityEngine;

public class DragonflyDefender : UnitTargeted {

    protected override bool SpecialAnimationCase() {
        return DragonflySpecialAnimationCase();
    }

    protected override bool CanLiftDownDestroy() {
        return DragonflyCanLiftDownDestroy();
    }

    public override Vector3 GetRotateTo() {
        return DragonflyGetRotateTo();
    }
}

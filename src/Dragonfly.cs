/*
 * Attacking unit that delegates special animation, lift-down destroy and rotation target to the
 * shared dragonfly helpers.
 */
using UnityEngine;

public class Dragonfly : Unit {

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

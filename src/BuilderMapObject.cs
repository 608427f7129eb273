/*
 * A builder-mode object whose visuals follow its state. In WorkingProcessState it plays the
 * working animation and enables the working transforms, and in NormalState it plays the idle
 * animation. Freeze transforms are enabled on every effect refresh and disabled outside the
 * working state.
 */
using UnityEngine;

public class BuilderMapObject : MapObject {

    public override string GetAnimationForCurrentState() {
        string energized = string.Empty;
        if (ObjState is WorkingProcessState) {
            energized = SelectRandomAnimation(WorkingAnimationsList);
        } else if (ObjState is NormalState) {
            energized = SelectRandomAnimation(IdleAnimationsList);
        }

        if (AnimationItem == null && BasicAnimationItem == null) {
            return string.Empty;
        }
        return energized;
    }

    public override void EnableCurrentStateEffects() {
        EnableFreezeTransformsIfNeeded();
        if (ObjState is WorkingProcessState) {
            EnableWorkingTransforms();
        } else {
            DisableFreezeTransformsIfNeeded();
        }
    }

    public override void DisableCurrentStateEffects() {
        // Only the working state enabled transforms that need undoing.
        if (ObjState is WorkingProcessState) {
            DisableWorkingTransforms();
        }
    }

    public override MapObjectType GetObjectType() {
        return MapObjectType.OtherBuilding;
    }

}

/*
 * Final state. It clears queued external actions, stops its actions being enqueued with the AI,
 * and plays an explosion sound for objects that are neither units nor walls. If the object is set
 * to finish its last action, that action is re-planned once, and finishing is switched off once
 * nothing is scheduled.
 */
using UnityEngine;

public class DeadState : GameObjectState
{
    public DeadState(MapObject obj) : base(obj) {}

    /// <summary>
    /// No repeatable effects, animation or update sound play after actions in this state.
    /// </summary>
    protected override void ApplyEffectsAndSound() { return; }

    public override bool ClearExternalActions()
    {
        return true;
    }

    public override void Enter()
    {
        // Set before base.Enter so SetAction never enqueues this state's action with the AI.
        _obj.IgnoreAIInStateMachine = true;
        base.Enter();
    }

    public override void Update()
    {
        base.Update();

        if (_obj.NextAction == null)
        {
            // Once no action is left, the finish flag is cleared so the last action is not
            // replayed.
            _obj.FinishLastAction = false;
        }
    }

    public override void UpdateAction()
    {
        var damageable = _obj as AttackerBattleMapObject;
        if (damageable != null && damageable.FinishLastAction && damageable.LastAction != null)
        {
            var lastaction = damageable.LastAction;
            // Copy of the last action with its own time and settings, with only the fifth argument
            // forced to true.
            damageable.NextAction =
                new AIAction(lastaction.At, lastaction.Destination, lastaction.Action,
                    lastaction.Period, true, lastaction.CheckAnimations,
                    lastaction.UseRotateTo, lastaction.RotateTo);
            // NextAction was just assigned, so this is true. LastAction is cleared so the copy is
            // made only once.
            damageable.FinishLastAction = damageable.NextAction != null;
            damageable.LastAction = null;
        }
    }

    protected override string GetSoundNameOnEnter()
    {
        if (_obj.GetObjectType() != MapObjectType.Unit && _obj.GetObjectType() != MapObjectType.Wall)
        {
            return string.Format("{0}.{1}", "buildings", "explosion");
        }
        return base.GetSoundNameOnEnter();
    }

    public override string SoundPostfixOnEnter
    {
        get
        {
            return "death";
        }
    }
}

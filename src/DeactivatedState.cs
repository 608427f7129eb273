/*
 * Freeze state that rewinds the first attack animation and registers a freeze on entry, then
 * unregisters it on leave. When built with a time, it schedules one action at that time. That
 * action triggers a sentry cannon that was in TriggeredState before, or activates any other
 * attacker.
 */
using UnityEngine;

public class DeactivatedState : GameObjectState
{
    /// <summary>
    /// Captured at construction, so it holds whatever state was current then.
    /// </summary>
    GameObjectState _previousState;

    /// <summary>
    /// long.MinValue, the default, means no action is ever planned.
    /// </summary>
    long _at;
    long _period;

    public DeactivatedState(MapObject obj, long at = long.MinValue, long period = long.MinValue) : base (obj)
    {        
        _at = at;
        _period = period;

        _previousState = _obj.ObjState;
    }

    public override void Enter()
    {
        base.Enter();
        _obj.RewindAnimationOnKeyByName(false, (_obj.AttackAnimationsList != null && _obj.AttackAnimationsList.Length > 0)? _obj.AttackAnimationsList[0] : string.Empty);

        _obj.RegisterFreeze(true);
    }

    public override void Leave()
    {
        base.Leave();
        _obj.UnregisterFreeze(true);
    }

    public override void UpdateAction()
    {
        if (_at == long.MinValue)
        {
            return;
        }

        var attacker = _obj as AttackerBattleMapObject;
        if (attacker != null)
        {
            // A sentry cannon resumes through Trigger only if it was deactivated from
            // TriggeredState.
            if (attacker is SentryCannon == true && _previousState is TriggeredState)
            {
                _obj.NextAction = new AIAction(
                _at,
                attacker.Position.ToVector3_XZ(),
                attacker.Trigger,
                _period
                );
            }
            else
            {
                _obj.NextAction = new AIAction(
                _at,
                attacker.Position.ToVector3_XZ(),
                attacker.Activate,
                _period
                );
            }
        }
    }
}

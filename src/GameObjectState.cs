/*
 * Base of the per-object state machine. Enter plays the enter sound, may clear external actions,
 * plans the first action, and starts state animation and effects. Update runs the planned action
 * once server time reaches it, advances LastActionAt, and plans the next action through SetAction.
 * SetAction asks the subclass's UpdateAction and enqueues the result with the AI unless the state
 * changed meanwhile. Leave plays the leave sound, stops effects and drops any pending action.
 */
using UnityEngine;

public abstract class GameObjectState
{

    /// <summary>
    /// Object this state drives, shared with every subclass.
    /// </summary>
    protected MapObject _obj;
    protected PlaySoundResult PlayingSound;

    public GameObjectState(MapObject obj)
    {
        _obj = obj;
    }

    public virtual bool FinishLastAction { get { return false; } }

    protected virtual bool DoNotCallInBattle()
    {
        return false;
    }

    public abstract void UpdateAction();

    public virtual string SoundPostfixOnEnter { get { return string.Empty; } }

    public virtual string SoundPostfixOnLeave { get { return string.Empty; } }

    protected virtual string GetSoundNameOnEnter()
    {
        // Sound names are the class id and the postfix joined by a dot.
        return string.Format("{0}.{1}", _obj.ClassId, SoundPostfixOnEnter);
    }

    protected virtual string GetSoundNameOnLeave()
    {
        return string.Format("{0}.{1}", _obj.ClassId, SoundPostfixOnLeave);
    }

    /// <summary>
    /// Replays the enter sound after each action, without the empty-postfix check used on enter.
    /// </summary>
    public virtual void PlaySoundOnUpdate()
    {
        if (_obj.GameObject != null)
        {
            PlaySound(GetSoundNameOnEnter());
        }
    }

    protected virtual void PlaySoundOnEnter()
    {
        if (!string.IsNullOrEmpty(SoundPostfixOnEnter))
        {
            if (_obj.GameObject != null)
            {
                PlaySound(GetSoundNameOnEnter());
            }
            else
            {
                // Without a scene object, the sound plays in 2D rather than at a transform.
                MapView.PlaySound2D(GetSoundNameOnEnter());
            }
        }
    }

    protected virtual void PlaySoundOnLeave()
    {
        if (!string.IsNullOrEmpty(SoundPostfixOnLeave))
        {
            if (_obj.GameObject != null)
            {
                PlaySound(GetSoundNameOnLeave());
            }
        }
    }

    protected virtual void PlaySound(string name)
    {
        // When sounds are disabled globally, nothing plays.
        if (!MasterAudioConstants.SoundsEnabled())
        {
            return;
        }
        MasterAudio.PlaySound3DAtTransformAndForget(name, _obj.GameObject.transform);
    }

    public virtual bool ClearExternalActions()
    {
        return false;
    }

    public virtual void Enter()
    {
        PlaySoundOnEnter();
        if (ClearExternalActions())
        {
            _obj.ClearQueueExternalActions();
        }
        // The path check runs before planning, so a state that overrides it plans from a current
        // path.
        CheckPathOnEnterIfNeeded();
        SetAction();
        _obj.StartAnimationAndStateBasedEffects();
    }

    protected virtual void CheckPathOnEnterIfNeeded()
    {
        //do not exec.
    }

    public virtual void Leave()
    {
        PlaySoundOnLeave();
        _obj.StopAnimationAndStateBasedEffects();
        ResetAction();
    }

    public virtual void Update()
    {
        // With no action planned, paths are checked and planning is retried on each update.
        if (_obj.NextAction == null)
        {
            CheckPaths();
            SetAction();
        }

       
        if (_obj.NextAction != null && _obj.NextAction.At <= MonoSingleton<SyncQueue>.get.serverTime)
        {
            // LastActionAt moves to the scheduled time rather than the current time, so subclasses
            // that add a period to it keep a steady cadence.
            _obj.LastActionAt = _obj.NextAction.At;
            _obj.NextAction.Action( _obj.NextAction.At );
            _obj.CheckAndExecuteQueuedExternalAction();

            CheckPaths();

            // The action or a queued external action may have switched state. If so, planning and
            // effects belong to the new state.
            if (_obj.ObjState == this)
            {
                SetAction();
                // Checked again because UpdateAction can itself change state.
                if (_obj.ObjState == this)
                {
                    ApplyEffectsAndSound();
                }
            }
        }
        else if (_obj.NextAction == null)
        {
            CheckPaths();
        }
    }

    protected virtual void ApplyEffectsAndSound()
    {
        PlaySoundOnUpdate();
        _obj.ApplyAllRepeatableEffects();
        _obj.PlayAnimationForCurrentState();
    }

    protected void CheckPaths()
    {
        // Runs only in battle or replay and only for plain units; targeted units skip path
        // rebuilding.
        if (_obj.GetObjectType() == MapObjectType.Unit && MonoSingleton<App>.get.BattleOrReplay() && _obj is UnitTargeted == false)
        {
            var unit = _obj as Unit;
            if (unit == null)
                return;

            unit.BuildPath();
            if (unit.NeedNewPath)
            {
                unit.GetNewPath();
            }
        }
    }

    private void SetAction()
    {
        // Cleared first, so a subclass that plans nothing leaves no stale action.
        _obj.NextAction = null;
        UpdateAction();

        // If UpdateAction switched state, the action is not enqueued here.
        if (_obj.NextAction != null && _obj.ObjState == this)
        {

            _obj.ObjTimePair.At = _obj.NextAction.At;
            _obj.ObjTimePair.Id = _obj.GetAISortId();
            _obj.ObjTimePair.DoNotCallInBattle = DoNotCallInBattle();

            // IgnoreAIInStateMachine keeps the action set but stops it being enqueued.
            if (!_obj.IgnoreAIInStateMachine)
            {
                AI.GetInstance().EnqueueAction(_obj.ObjTimePair);
            }
        }
    }

    private void ResetAction()
    {
        if (_obj.NextAction != null)
        {
            // A pending action's time becomes LastActionAt, so the next state continues from it.
            _obj.LastActionAt = _obj.NextAction.At;
            _obj.NextAction = null;
        }
    }

    public virtual void Message(Msg msg)
    {
        // By default, switches to the message's state; SelfDestroyState overrides this to ignore
        // messages.
        _obj.SetState(msg.NewState, false);
    }
}

/// <summary>
/// Carries the state that a Message call switches to.
/// </summary>
public class Msg
{

    public Msg() {}

    public GameObjectState NewState { get; set; }
}

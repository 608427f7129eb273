/*
 * Repeating attack state. Each planned action fires Attack after AttackSpeed, or fires
 * DelayAttackEnd after AttackDelay while a delayed attack is pending, and it spawns bullets and
 * ground effects. When the target fails, military and squad objects search again and switch to
 * activation or searching. Other objects try defenders, repath, and then go to activation, a fresh
 * attack state or, for units, moving. The target held at entry is remembered, so re-finding that
 * same target does not restart the cycle.
 */
using UnityEngine;

public class AttackState : GameObjectState
{
    /// <summary>
    /// Object type cached on Enter and reused by UpdateAction and Leave.
    /// </summary>
    MapObjectType _type;
    /// <summary>
    /// Target at entry. If a search finds this same target again, a unit moves instead of
    /// re-entering attack.
    /// </summary>
    MapObject _previousTarget;
    /// <summary>
    /// Last facing passed to planned actions. Delay actions keep this value instead of reading a
    /// new one.
    /// </summary>
    private Vector3 _lastRotateTo = Vector3.zero;

    public AttackState(MapObject obj) : base(obj) {}

    public override bool FinishLastAction { get { return true; }}

    public override void Enter()
    {
        _type = _obj.GetObjectType();

        var attacker = _obj as AttackerBattleMapObject;
        attacker.OnEnterAttackState();
        // Reset on both Enter and Leave, so nothing carries over between stays in this state.
        attacker.ResetAttacksInOneState();

        if (_type == MapObjectType.Military)
        {
            attacker.StartRotatingToTarget();
        }

        _previousTarget = (_obj as AttackerBattleMapObject).Target;

        base.Enter();
    }
    protected override void ApplyEffectsAndSound()
    {
        var attacker = _obj as AttackerBattleMapObject;
        // A tick that only starts a pending delay plays no sound, repeatable effects or animation.
        if (attacker.AttackDelay > 0 && attacker.DelayAttack) return;
        base.ApplyEffectsAndSound();
        return;
    }

    public override void UpdateAction()
    {
        var attacker = _obj as AttackerBattleMapObject;

        if (attacker.IsDestroyed)
        {
            attacker.NextAction = null;
            return;
        }

        // A delay tick schedules DelayAttackEnd AttackDelay after the last action, with
        // AttackDelay as its period, and keeps the old facing.
        if (attacker.AttackDelay > 0 && attacker.DelayAttack)
        {
            PlanNextAttackOrDelay(attacker, attacker.AttackDelay, attacker.DelayAttackEnd, attacker.AttackDelay, false);
            return;
        }

        if (_type == MapObjectType.Military || _obj is SquadBattleMapObject)
        {
            // Only military and squad objects check the target here; other types go straight to
            // the branch below.
            if (!attacker.CheckTarget())
            {
                attacker.SearchForTarget();
                if (attacker.Target != null)
                {
                    // Staying means this method runs again with the newly found target, so its
                    // attack is planned at once.
                    if (attacker.ShouldStayInAttackStateIfStillHasTarget())
                    {
                        UpdateAction();
                        return;
                    }
                    _obj.SetState(new ActivationState(_obj), false);
                }
                else
                {
                    _obj.SetState(new SearchingForTargetState(_obj), false);
                }
                return;
            }
        }
        // && binds before ||, so this is true for a targetable target, for any non-null target of
        // a bomb, or for a perk even with no target.
        if (attacker.Target != null && (attacker.Target.CanBeTarget() || _type == MapObjectType.Bomb) || _type == MapObjectType.Perk)
        {
            attacker.SetTargetAndSplashCoord(attacker.Target);

            if (attacker.DamageEffectOnEnterAttack)
            {
                attacker.InstantiateDamageEffectAnyway();
            }

            // The period covers both attack and delay, e.g. AttackSpeed 1000 plus AttackDelay 300
            // gives 1300, while the attack itself is due 1000 after the last action.
            var actionPeriod = attacker.AttackSpeed + attacker.AttackDelay;
            PlanNextAttackOrDelay(attacker, attacker.AttackSpeed, attacker.Attack, actionPeriod, true);

            attacker.CreateBullets();

            if (!attacker.GroundEffectOnActivation)
            {
                attacker.CreateGroundEffect();
            }
        }
        else
        {
            var unit = _obj as Unit;
            if (unit != null)
            {
                bool startedAttack = unit.CheckDefendersAndAttackIfPossible();
                if (startedAttack)
                {
                    return;
                }
            }

            // Paths are refreshed before the new search. CheckPaths does nothing outside battle,
            // for non-units, or for targeted units.
            CheckPaths();

            attacker.SearchForTarget();
            if (attacker.Target != null && attacker.Target != _previousTarget)
            {
                // Zero activation time skips ActivationState and restarts attack directly.
                if (_obj is Unit && (_obj as Unit).ActivationTime == 0)
                {
                    _obj.SetState(new AttackState(_obj), false);    
                }
                else
                {
                    _obj.SetState(new ActivationState(_obj), false);    
                }
            }
            else if (_obj is Unit)
            {
                _obj.SetState(new MovingState(_obj), false);
            }
        }
    }

    void PlanNextAttackOrDelay(AttackerBattleMapObject attacker, long actionlength, CallbackL action, long actionPeriod, bool updateRotateTo)
    {
        Vector3 destination;

        var unit = attacker as Unit;
        if (unit != null)
        {
            unit.UnitCheckMovementRotation();
            destination = unit.GetPositionWithOffset();
            if (updateRotateTo)
            {
                _lastRotateTo = unit.GetRotateTo();    
            }
        }
        else
        {
            destination = attacker.Position.ToVector3_XZ();    
        }
        
        // Timed from the object's last action rather than server time, so attacks keep the planned
        // cadence even when Update runs late.
        _obj.NextAction = new AIAction(_obj.LastActionAt + actionlength, destination, action, actionPeriod, false, false, true, _lastRotateTo);
    }

    public override void Leave()
    {
        var attacker = _obj as AttackerBattleMapObject;
        attacker.OnLeaveAttackState();
        attacker.ResetAttacksInOneState();
        if (_type == MapObjectType.Military)
        {
            attacker.StopRotating();
        }

        // Only units get the stacking offset added back when leaving.
        if (_type == MapObjectType.Unit)
        {
            (_obj as Unit).AddStackingOffsetToPosition();    
        }

        base.Leave();
    }

    public override string SoundPostfixOnEnter
    {
        get
        {
            return "shot";
        }
    }

}

/*
 * Tracks battle-time health for map objects. ReceiveDamage scales splash hits, keeps HP within
 * 0..HPMax, and then either destroys the object at zero HP or reports the hit and refreshes a
 * pooled hitpoints bubble. The bubble shows the HP left as a fraction of an initial HP that
 * SetupInitialHP captures once. A job returns the bubble to the pool after HITPOINTS_BUBBLE_TIME
 * of server time passes with no refresh. A separate debug bubble showing HP and damage exists only
 * while both the stage flag and the debug flag are on, and Clear releases both bubbles before the
 * base cleanup.
 */
using UnityEngine;

public class BattleMapObject : MapObject {

    /// <summary>
    /// Measured in SyncQueue.get.serverTime units; the hitpoints bubble stays up this long after
    /// its latest refresh.
    /// </summary>
    private const long HITPOINTS_BUBBLE_TIME = 3000;
    /// <summary>
    /// Cached splash multiplier, where 0 means it has not been read yet.
    /// </summary>
    private int _receiveSplashAmp = 0;

    private GameObject _dmgHpBubble;

    /// <summary>
    /// A value of -1 means unset. SetupInitialHP fills it once, ResetInitialHPForBubble clears it,
    /// and GetLeftHpPart divides by it.
    /// </summary>
    private int _initialHP = -1;

    /// <summary>
    /// Two specific class ids take their scale from the static helpers of builder-side classes;
    /// every other class uses the base scale.
    /// </summary>
    protected override Vector3 GetBSLocalScale() {
        if (ClassId == 50100) {
            return FactoryBuilderMapObject.GetBSLocalScaleStatic();
        }
        if (ClassId == 50200) {
            return UnitsLabBuilderMapObject.GetBSLocalScaleStatic();
        }
        return base.GetBSLocalScale();
    }

    protected bool IsItAttacker() {
        return true;
    }

    /// <summary>
    /// Read lazily from the buffed property with a default of 1. It is cached only when positive,
    /// so a result of 0 or below is read again on every access.
    /// </summary>
    public int ReceiveSplashAmp {
        get {
            if (_receiveSplashAmp > 0) {
                return _receiveSplashAmp;
            }
            _receiveSplashAmp = GetBuffedProperty("ReceiveSplashAmp", 1);
            return _receiveSplashAmp;
        }
    }

    private void ReleaseDmgHPBubble() {
        // Guarded by the same stage flag under which UpdateHPDmgBubble creates the debug bubble.
        if (Feature.IsItStage() && _dmgHpBubble != null) {
            BattleVisualDebugHelper.ReleaseDefaultBubble(_dmgHpBubble);
        }
    }

    /// <summary>
    /// Negative damage acts as healing. Calls on an object that is already destroyed are ignored.
    /// </summary>
    public virtual void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker) {
        if (IsDestroyed) {
            return;
        }
        if (splash) {
            // For example, 20 damage with an amp of 2 becomes 40.
            damage *= ReceiveSplashAmp;
        }
        // Captures the full HP before the first hit lands, so the bubble fraction is measured
        // against the value before any damage.
        SetupInitialHP();
        HP -= damage;
        // Overkill: damage is cut down to the HP actually removed. With HP 30 and damage 50, HP
        // goes to -20, damage becomes -20 + 50 = 30, and HP is set to 0.
        if (HP < 0) {
            damage = HP + damage;
            HP = 0;
        } else if (damage < 0 && HP > HPMax) {
            damage = HP - HPMax + damage;
            HP = HPMax;
        }
        UpdateHPDmgBubble(damage);
        // At zero HP the hitpoints bubble is pooled before Destroy runs. Otherwise OnAttacked is
        // always called, and the bubble is refreshed only when HP actually changed.
        if (HP == 0) {
            ReturnBubbleToPool();
            Destroy(time);
        } else {
            OnAttacked(damage, time);
            if (damage != 0) {
                UpdateHitpointsBubble();
            }
        }
    }

    protected void UpdateHPDmgBubble(int damage) {
        if (BattleVisualDebugHelper.DamageAndHP && Feature.IsItStage()) {
            if (_dmgHpBubble == null) {
                // Created once on first use and attached to the object's transform at its XZ
                // position.
                _dmgHpBubble = BattleVisualDebugHelper.RequestDefaultBubbleAndSetup(Position.ToVector3_XZ(), ObjectTransform);
            }
            // HP here is already the value after damage and clamping.
            BattleVisualDebugHelper.UpdateHint(_dmgHpBubble, string.Format("#GHP:{0}## #RDMG:{1}##)", HP, damage));
        }
    }

    protected void ResetInitialHPForBubble() {
        _initialHP = -1;
    }

    /// <summary>
    /// Uses the larger of HP and HPMax, so an object first measured while already damaged is still
    /// compared against HPMax.
    /// </summary>
    protected void SetupInitialHP() {
        if (_initialHP < 0) {
            _initialHP = Mathf.Max(HP, HPMax);
        }
    }

    /// <summary>
    /// Kills the timeout job first so it cannot pool the bubble a second time. The badge is removed
    /// before pooling, and the field is cleared even when no bubble was held.
    /// </summary>
    public void ReturnBubbleToPool() {
        StopDisableHistpointsBubbleJob();
        if (_hitpointsBubble != null) {
            HitpointsBubble hpBubble = _hitpointsBubble.GetComponent<HitpointsBubble>();
            hpBubble.RemoveBadgeSubwidget();
            ObjectsPool.instance.disable_obj(_hitpointsBubble, "800000", "1", ObjectPrefabType.Bubble, false);
        }
        _hitpointsBubble = null;
    }

    /// <summary>
    /// Coroutine job that pools the bubble after the timeout; it is reused while it is still
    /// running.
    /// </summary>
    private Job _hitpointsBubbleJob;

    protected GameObject _hitpointsBubble;

    /// <summary>
    /// Server time of the latest bubble refresh, which DisableHitpointsBubbleRoutine measures
    /// against.
    /// </summary>
    private long _disableHitpointsTimer;

    private void StopDisableHistpointsBubbleJob() {
        JobHelper.kill_job(_hitpointsBubbleJob);
    }

    /// <summary>
    /// With HP 45 and an initial HP of 60 this gives 0.75. While _initialHP is still -1, the ratio
    /// is zero or negative and clamps to 0.
    /// </summary>
    public float GetLeftHpPart() {
        return Mathf.Clamp01(HP / (float) _initialHP);
    }

    /// <summary>
    /// Skipped in builder or visit mode unless forced. With no transform there is nothing to attach
    /// to, so any bubble is pooled instead.
    /// </summary>
    public void UpdateHitpointsBubble(bool force = false) {
        if (!force && App.isInstantinated && App.get.BuilderOrVisit()) {
            return;
        }
        if (ObjectTransform == null) {
            ReturnBubbleToPool();
            return;
        }
        Unit unit = this as Unit;
        HitpointsBubble hpBubble = null;
        // On first use, takes a bubble from the pool, captures the initial HP, and adds the unit's
        // vertical offset. Squad units also get a badge: the attacker badge for SquadUnit,
        // otherwise the defender badge.
        if (_hitpointsBubble == null) {
            _hitpointsBubble = ObjectsPool.instance.request_obj_instance("800000", "1", GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
            SetupInitialHP();
            Vector3 additionalOffset = Vector3.zero;
            if (unit != null) {
                additionalOffset.y = unit.PositionOffset.y;
                if (unit.DefenderSquadUnit || unit.SquadUnit) {
                    hpBubble = _hitpointsBubble.GetComponent<HitpointsBubble>();
                    hpBubble.AddBadgeSubwidget(unit.SquadUnit ? LibModel.get.GetAttakerSquadBadge() : LibModel.get.GetDefenderSquadBadge());
                }
            }
            SetBubbleRotationScript(_hitpointsBubble, BubbleOffset + additionalOffset, true, null);
        }
        // The pool request can return null.
        if (_hitpointsBubble == null) {
            return;
        }
        if (hpBubble == null) {
            hpBubble = _hitpointsBubble.GetComponent<HitpointsBubble>();
        }
        // The hero level is shown in builder or visit mode, or for an attacking hero.
        bool heroLevelActive = App.get.BuilderOrVisit() || unit != null && unit.AttackerHero;
        // The second argument is true only for units that are neither defender units nor defender
        // squad units.
        hpBubble.UpdateProgress(GetLeftHpPart(), unit != null && !unit.DefenderSquadUnit && !unit.DefenderUnit, GetHeroLevel(), heroLevelActive, GetForceColor());
        // Each refresh pushes the deadline back. A new job starts only when none is running, so
        // repeated hits extend a single countdown.
        if (CanAutoremoveHitpointBubbleOnTimeout()) {
            ResetHitpointsBubbleTimer();
            if (_hitpointsBubbleJob == null || !_hitpointsBubbleJob.running) {
                _hitpointsBubbleJob = new Job(DisableHitpointsBubbleRoutine());
            }
        }
    }

    virtual protected Color? GetForceColor() {
        return null;
    }

    virtual protected bool CanAutoremoveHitpointBubbleOnTimeout() {
        return true;
    }

    /// <summary>
    /// Polls once per frame. Because the timer is reset on each refresh, a refresh during the wait
    /// restarts the count.
    /// </summary>
    private System.Collections.IEnumerator DisableHitpointsBubbleRoutine() {
        while (SyncQueue.get.serverTime - _disableHitpointsTimer < HITPOINTS_BUBBLE_TIME) {
            yield return null;
        }
        ReturnBubbleToPool();
    }

    private void ResetHitpointsBubbleTimer() {
        _disableHitpointsTimer = SyncQueue.get.serverTime;
    }

    private void Destroy(long time) {
        if (IsDestroyed) {
            return;
        }
        IsDestroyed = true;
        ReleaseDmgHPBubble();
        // A unit logs its death only if ShouldLog is true and it is not a hero. Every non-unit
        // object logs a building destroy entry.
        if (GetObjectType() == MapObjectType.Unit) {
            if ((this as Unit).ShouldLog() && !(this as Unit).IsHero()) {
                BattleLogBuilder.Instance().AddEntryUnit(Code, (this as Unit).UnitIndex, time, UnitLogAction.De, (this as Unit).IsHero(), Position, false, null, 0, 0, 0, false, 0);
            }
        } else {
            BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.De);
        }
        AttackerBattleMapObject attackerMObject = this as AttackerBattleMapObject;
        if (attackerMObject != null) {
            // For attackers that fire bullets, when the state asks to finish the last action, a
            // queued action later than the last one is stored as LastAction.
            if (attackerMObject.BulletCode > 0 || GlobalConstants.ClassesWithBullets.Contains(ClassId)) {
                if (ObjState.FinishLastAction && NextAction != null && NextAction.At > LastActionAt) {
                    attackerMObject.FinishLastAction = true;
                    attackerMObject.LastAction = NextAction;
                }
            }
        }
        Unit unit = this as Unit;
        // A moving defender frees the cell it was heading to; otherwise it frees its current
        // position.
        if (unit != null && unit.IsDefender()) {
            Int2 lastPoint = Position;
            if (ObjState is MovingState) {
                lastPoint = unit.NextPoint;
            }
            unit.OnLeavingPosition(lastPoint);
        }
        // The state switches only after logging and position release, and OnDestroyed runs last.
        SetState(new DeadState(this));
        OnDestroyed(time);
    }

    /// <summary>
    /// Picks a random die animation when dead, an idle animation when normal, and an empty string
    /// in other states or when no animation item exists.
    /// </summary>
    public override string GetAnimationForCurrentState() {
        string energized = string.Empty;
        if (ObjState is DeadState) {
            energized = SelectRandomAnimation(DieAnimationsList);
        } else if (ObjState is NormalState) {
            energized = SelectRandomAnimation(IdleAnimationsList);
        }
        if (AnimationItem == null && BasicAnimationItem == null) {
            return string.Empty;
        }
        return energized;
    }

    /// <summary>
    /// All components are disabled only if the destroy or self-destroy effect was actually created.
    /// Every other state drops the freeze transforms.
    /// </summary>
    public override void EnableCurrentStateEffects() {
        EnableFreezeTransformsIfNeeded();
        if (ObjState is DeadState) {
            ApplyDestroyEffect();
            if (_destroyEffect != null) {
                DisableAllComponents();
            }
        } else if (ObjState is SelfDestroyState) {
            ApplySelfDestroyEffect();
            if (_selfDestroyEffect != null) {
                DisableAllComponents();
            }
        } else {
            DisableFreezeTransformsIfNeeded();
        }
    }

    public override MapObjectType GetObjectType() {
        return MapObjectType.OtherBuilding;
    }

    public override void Clear() {
        ReleaseDmgHPBubble();
        ReturnBubbleToPool();
        base.Clear();
    }
}

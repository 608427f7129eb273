/*
 * A mine-like building that hits either one target or a splash area. Damage can be capped at
 * MaxTargets and filtered by ignore-class lists read from Properties. A splash attack logs, fills
 * per-cell damage with the bomb reduction coefficient, gathers targets, hits each cell's targets
 * in deploy-time order, and then checks self-destruction against AttacksBeforeDie. In idle states
 * the model is revealed in builder mode and hidden otherwise, and it is revealed on activation.
 * Reveal and non-immediate release move the model vertically through a lift job driven by
 * DestinationY. BrokenState swaps in a "broken" prefab and shows a rearm hint in builder mode.
 */
using UnityEngine;

public class BombBattleMapObject : AttackerBattleMapObject {

    /// <summary>
    /// Appended to the class id to form the prefab code in BrokenState.
    /// </summary>
    private const string BROKEN_SUFFIX = "broken";

    /// <summary>
    /// int.MinValue marks the value as not yet read. The default of 0 means no cap, because
    /// DealSplashDamage only checks when MaxTargets &gt; 0.
    /// </summary>
    public int MaxTargets {
        get {
            if (_maxTargets != int.MinValue) {
                return _maxTargets;
            }
            _maxTargets = ((int) DictionaryUtils.GetValueOrDefault<string, object>(Properties, "max_targets", 0));
            return _maxTargets;
        }
    }

    /// <summary>
    /// Class ids are compared as strings. Targets in this list take no damage, but they still count
    /// toward MaxTargets.
    /// </summary>
    public string[] IgnoreClasses {
        get { return DictionaryUtils.GetValueOrDefault<string, object>(Properties, "ignore_classes", null) as string[]; }
    }

    /// <summary>
    /// A separate list that is checked only by the public TargetNotIgnored(Unit) overload.
    /// </summary>
    public string[] TriggerIgnoreClasses {
        get { return DictionaryUtils.GetValueOrDefault<string, object>(Properties, "trigger_ignore", null) as string[]; }
    }

    private int _maxTargets = int.MinValue;

    /// <summary>
    /// Running count of splash targets, including ignored ones, compared against MaxTargets.
    /// </summary>
    private int _totalTargets;
    /// <summary>
    /// A null value means unknown, so both Reveal and Hide act on it.
    /// </summary>
    private bool? _objectEnabled = true;

    private Job _liftBombJob;

    public override MapObjectType GetObjectType() {
        return MapObjectType.Bomb;
    }

    protected override void DefaultSelectedSound() {
        if (Selected) {
            MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_mine"));
        }
    }

    public override void Attack(long time) {
        DelayAttackBegin();
        AttacksCounter++;
        MapObjectType favouriteTarget = GetFavouriteTarget();
        // With no bullets and no damage effect on entering the attack, the damage effect is
        // spawned here instead.
        if (NumberOfBullets == 0 && !DamageEffectOnEnterAttack) {
            InstantiateDamageEffectAnyway(false);
        }
        // Splash attacks log -1 as the target. Single-target attacks log -1 when Target is not a Unit.
        if (SplashRadius > 0) {
            BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.A, -1);
            // Optionally centres the splash on the target's position.
            if (SplashCoordToTarget && Target != null) {
                splashCoord = Target.Position;
            }
            FillSplashCoords(ConfigConstants.bombs_damage_reduction_coeff, -1, -1);
            ClearSplashData();
            FillTargetsForBuildingsSplash();
            DealSplashDamage(time, favouriteTarget);
            // The splash path checks self-destruction here, while the single-target path checks it
            // inside DealDamage.
            CheckAttackSelfDestruction(time);
        } else {
            Unit targetUnit = Target as Unit;
            BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.A, targetUnit != null ? targetUnit.UnitIndex : -1);
            DealDamage(time, favouriteTarget);
        }
    }

    protected override bool CheckIfSplashDoesntReachCoord(int x, int y) {
        return _squareRadius != null && _squareRadius < x * x + y * y;
    }

    /// <summary>
    /// The hint shows only when the bomb is not selected, is broken, is in builder mode and has a
    /// transform. Otherwise any existing hint goes back to the pool.
    /// </summary>
    public override void UpdateHintBubble() {
        if (!Selected && ObjState is BrokenState && App.get.AppState == AppState.Builder &&
            ObjectTransform != null) {
            if (_hintBubble == null) {
                _hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1",
                    GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
            }
            if (_hintBubble == null) {
                return;
            }
            SetBubbleRotationScript(_hintBubble, BubbleOffset, true, null);
			HintBubble bubble = _hintBubble.GetComponent<HintBubble>();
			bubble.UpdateHint(GlobalConstants.BubblesStrings.Rearm, string.Empty);
        } else if (_hintBubble != null) {
            ReturnHintBubbleToPool();
        }
    }

    /// <summary>
    /// Triggers once the attack count reaches the limit, and a limit of 0 or below means unlimited.
    /// It logs a building destroy and switches to SelfDestroyState rather than DeadState.
    /// </summary>
    protected override void CheckAttackSelfDestruction(long time) {
        if (AttacksBeforeDie > 0 && AttacksCounter >= AttacksBeforeDie) {
            ReturnBubbleToPool();
            IsDestroyed = true;
            BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.De);
            SetState(new SelfDestroyState(this));
            OnDestroyed(time);
        }
    }

    /// <summary>
    /// When the target type matches the favourite, damage is multiplied: 50 with a mod of 3 gives
    /// 150. An ignored class takes no damage, but the attack still counts toward self-destruction.
    /// </summary>
    protected override void DealDamage(long time, MapObjectType favouriteTarget) {
        if (Target == null) {
            fxLog.Warn(this, "WARN: Trying to deal damage without having a target");
            return;
        }
        int damage = Damage;
        if (favouriteTarget == Target.GetObjectType()) {
            damage *= PreferedTargetDamageMod;
        }
        if (TargetNotIgnored(Target.ClassId.ToString())) {
            (Target as BattleMapObject).ReceiveDamage(damage, time, false, Code, IsItAttacker());
        }
        CheckAttackSelfDestruction(time);
    }

    protected override void DealSplashDamage(long time, MapObjectType favouriteTarget) {
        // Only cells that hold both targets and splash damage are hit. Targets are sorted by
        // deploy time, so the earliest deployed are hit first when the cap cuts in. With
        // MaxTargets 2, the method returns at the third target.
        foreach (Int2 point in _targetsCoords.Keys) {
            if (_splashCoords.ContainsKey(point)) {
                _targetsCoords[point].Sort(MapObject.CompareUnitsByDeployTime);
                for (int i = 0; i < _targetsCoords[point].Count; i++) {
                    MapObject singleTarget = _targetsCoords[point][i];
                    if (MaxTargets > 0 && _totalTargets >= MaxTargets) {
                        return;
                    }
                    if (TargetNotIgnored(singleTarget.ClassId.ToString())) {
                        int damage = _splashCoords[point];
                        if (favouriteTarget == singleTarget.GetObjectType()) {
                            damage *= PreferedTargetDamageMod;
                        }

                        (singleTarget as BattleMapObject).ReceiveDamage(damage, time, true, Code, IsItAttacker());
                    }
                    // Incremented even for ignored targets.
                    _totalTargets++;

                }
            }
        }
    }

    protected override void SetRadiusToGroundEffect(GameObject in_groundEfect) {
        base.SetRadiusToGroundEffect(in_groundEfect);
        if (in_groundEfect != null) {
            CircleAnimation ca = in_groundEfect.GetComponent<CircleAnimation>();
            if (ca !=  null) {
                // The ground circle is scaled by the splash radius.
                ca.ScaleMulForRadiusTransform = SplashRadius;
            }
        }
    }

    /// <summary>
    /// Enables the object, drops it to -BubbleOffset.y, and starts a fresh lift toward y 0, killing
    /// any previous lift.
    /// </summary>
    public override void Reveal() {
        if (_objectEnabled == null || !(bool) _objectEnabled) {
            _objectEnabled = EnableObject();
            if (ObjectTransform != null) {
                Vector3 pos = ObjectTransform.position;
                pos.y = -BubbleOffset.y;
                ObjectTransform.position = pos;
                pos.y = 0;
                DestinationY = pos;
                JobHelper.kill_job(_liftBombJob);
                _liftBombJob = new Job(LiftBombRoutine());
            }
        }
    }

    public override void Hide() {
        if (_objectEnabled == null || (bool) _objectEnabled) {
            // Stored as the inverse of DisableObject's result.
            _objectEnabled = !DisableObject();
        }
    }

    public override void EnableCurrentStateEffects() {
        base.EnableCurrentStateEffects();
        if (ObjState is NormalState || ObjState is WaitForNormalState || ObjState is SearchingForTargetState) {
            if (App.get.AppState == AppState.Builder) {
                Reveal();
            } else {
                Hide();
            }
        } else if (ObjState is ActivationState) {
            Reveal();
        }
    }

    public override string GetAnimationForCurrentState() {
        string energized = string.Empty;
        // The idle animation plays only in builder mode, so the bomb stays still while hidden in
        // battle.
        if (ObjState is NormalState || ObjState is WaitForNormalState || ObjState is SearchingForTargetState) {
            if (App.get.AppState == AppState.Builder) {
                energized = SelectRandomAnimation(IdleAnimationsList);
            }
        } else if (ObjState is ActivationState) {
            energized = SelectRandomAnimation(ActivationAnimationsList);
        } else if (ObjState is AttackState) {
            energized = SelectRandomAnimation(AttackAnimationsList);
        } else if (ObjState is SelfDestroyState) {
            energized = SelectRandomAnimation(SelfDestroyAnimationsList);
        }
        if (AnimationItem == null && BasicAnimationItem == null) {
            return string.Empty;
        }
        return energized;
    }

    /// <summary>
    /// Calls MoveY each frame while _destinationYUpdated stays set. When release is true, it then
    /// performs the actual immediate release.
    /// </summary>
    private System.Collections.IEnumerator LiftBombRoutine(bool release = false) {
        while (_destinationYUpdated) {
            MoveY();
            yield return null;
        }
        if (release) {
            ReleaseGameObject(true);
        }
    }

    /// <summary>
    /// Kills the lift, snaps the model to y 0 and rewinds the idle animation, so the object is left
    /// reset.
    /// </summary>
    public override void Clear() {
        JobHelper.kill_job(_liftBombJob);
        if (ObjectTransform != null) {
            Vector3 pos = ObjectTransform.position;
            pos.y = 0;
            ObjectTransform.position = pos;
            string animation = SelectRandomAnimation(IdleAnimationsList);
            if (!string.IsNullOrEmpty(animation)) {
                RewindAnimationOnKeyByName(false, animation);
            }
        }
        base.Clear();
    }

    /// <summary>
    /// A non-immediate release first sinks the model to -BubbleOffset.y, and LiftBombRoutine(true)
    /// then releases it immediately. Without a transform, a non-immediate release does nothing.
    /// </summary>
    public override void ReleaseGameObject(bool immediate) {
        JobHelper.kill_job(_liftBombJob);
        if (!immediate) {
            if (ObjectTransform != null) {
                Vector3 pos = ObjectTransform.position;
                pos.y = -BubbleOffset.y;
                DestinationY = pos;
                JobHelper.kill_job(_liftBombJob);
                _liftBombJob = new Job(LiftBombRoutine(true));
            }
        } else {
            base.ReleaseGameObject(immediate);
        }
    }


    /// <summary>
    /// Entering or leaving BrokenState rebuilds the object, because FindPrefabCode then picks a
    /// different prefab.
    /// </summary>
    public override void SetObjStateBasedOnState() {
        GameObjectState prevState = ObjState;
        base.SetObjStateBasedOnState();
        if (prevState is BrokenState || ObjState is BrokenState) {
            InstantiateMapObject();
        }
    }

    public override string FindPrefabCode(bool buildingProcessPrefab = false) {
        if (ObjState is BrokenState) {
            return string.Format("{0}.{1}", ClassId.ToString(), BROKEN_SUFFIX);
        }
        return base.FindPrefabCode(buildingProcessPrefab);
    }

    public bool TargetNotIgnored(Unit unit) {
        return TriggerIgnoreClasses == null || System.Array.IndexOf(TriggerIgnoreClasses, unit.ClassId.ToString()) == -1;
    }

    private bool TargetNotIgnored(string classId) {
        return IgnoreClasses == null || System.Array.IndexOf(IgnoreClasses, classId) == -1;
    }

}

/*
 * Models a battle unit on the cell grid: deployment, walking an Int2 path, picking targets by
 * squared distance, range and line-of-sight checks, and placing and turning its Unity model, plus
 * per-hero special logic kept as protected helpers for subclasses. Deploy assigns UnitIndex,
 * requests a path and enters MovingState. The state machine then calls CanMoveBattle,
 * MoveToNextPoint, GetNewPath, SearchForTarget and Attack, which all read and write the shared
 * Path, _pathIndex, Target and splashCoord. Many config values are read lazily from Properties and
 * cached behind sentinel values, so the reset methods must run before changed Properties or buffs
 * take effect. Outside listeners follow the unit through public callback delegates fired on move,
 * hide, deploy and retreat.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;


/// <summary>
/// Класс, описывающий юнитов
/// </summary>
public class Unit : AttackerBattleMapObject {

    /// <summary>
    /// Cache for SplashRadiusForDamageOnDeath. -1 means not yet computed, and any value of 0 or
    /// more is returned as it is.
    /// </summary>
    protected int _splashRadiusForDmgOnDeath = -1;
    /// <summary>
    /// Passed as the first argument of FillSplashCoords when HerculesDealDamageOnDestroy builds the
    /// death splash.
    /// </summary>
    private const int HERCULES_DAMAGE_REDUCTION_COEFF = 1;

    public bool HeroPerkUsed;
    /// <summary>
    /// Code of the unit that DeployUnits spawns. SetDeployedUnitCode fills it, and a value of 0
    /// makes DeployUnits do nothing.
    /// </summary>
    public int SummonedUnitsCode;
    /// <summary>
    /// Set on the first TryInitAtlasController call whether or not the component was found, so
    /// GetComponent runs only once until ResetAtlasController clears it.
    /// </summary>
    private bool m_atlasViewControllerInited;
    private AtlasHeroViewController m_atlasViewController;

    private bool m_kratosViewControllerInited;
    private KratosHeroViewController m_kratosViewController;
    /// <summary>
    /// Chosen in GetMaverickAnimationDeadState and handed to MakeExplosion once the death animation
    /// stops.
    /// </summary>
    private bool _maverickNeedAirExplosion;

    public Unit()
        : base() {
    }
    /// <summary>
    /// Leaves a running animation untouched. Only when neither animation component is playing does
    /// it start a random idle clip on both. It returns true on both paths.
    /// </summary>
    protected bool DragonflySpecialAnimationCase() {
        //special animation case for dragon flies
        if (AnimationItem != null && AnimationItem.isPlaying || BasicAnimationItem != null && BasicAnimationItem.isPlaying) {
            return true;
        }
        AnimationName = SelectRandomAnimation(IdleAnimationsList);
        if (!string.IsNullOrEmpty(AnimationName)) {
            if (AnimationItem != null ) {
                AnimationItem.Play(AnimationName);
            }
            if (BasicAnimationItem != null ) {

                BasicAnimationItem.Play(AnimationName);
            }
        }
        return true;
    }

    protected bool DragonflyCanLiftDownDestroy() {
        return false;
    }
     protected Vector3 DragonflyGetRotateTo() {
        Vector3 rotateTo = Vector3.zero;
        if (Target != null) {
            if (Target.DamagePoint != null) {
                rotateTo = Target.DamagePoint.position;
            } else {
                rotateTo = Target.Position.ToVector3_XZ();
            }
            //flying don't have different heights - force rotation to be continuous
            rotateTo.y = 0;
        }
        return rotateTo;
    }
    /// <summary>
    /// GetAISortIdOffset adds these to UnitIndex so each kind of unit gets its own id range. While
    /// UnitIndex stays below 10000 the ranges don't overlap; for example, defender hero 5 becomes
    /// 20005.
    /// </summary>
    private const int DEFENDERS_ID_ADD = 10000;
    private const int DEFENDER_HERO_ID_ADD = 20000;
    private const int ATTACKER_HERO_ID_ADD = 30000;
    private const int SUMMONED_UNIT_ID_ADD = 40000;
    private const int DEFENDER_UNIT_ID_ADD = 50000;
    /// <summary>
    /// Damage comes in two phases. Before the shield is released, a lethal hit is absorbed; between
    /// the release and the finished switch, all damage is dropped. Only after the switch, or for
    /// non-lethal hits, does the base handler apply the damage.
    /// </summary>
    protected void HerculesReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker) {
        if (IsDestroyed)
            return;

        if (_shieldReleased && !_switched)
            return;
 
        // Splash hits are scaled by ReceiveSplashAmp only for this lethality test; the unscaled
        // damage goes to the base call at the end.
        if (!_shieldReleased) {
            int damageOnSelf = damage;
            if (splash) {
                damageOnSelf = damage * ReceiveSplashAmp;
            }
            int hp = HP;
            hp -= damageOnSelf;
            if (hp <= 0) {

                // The release hides the unit. It also makes the second early return above reject
                // further damage until HerculesLeaveSwitchState sets _switched.
                _shieldReleased = true;
                IsHidden = true;

                //otherwise we have to wait until existed state will be finished
                if (NextAction != null) {
                    // Queued as an external AI action timed at time, so SwitchingState begins once
                    // the current action finishes instead of cutting it off.
                    this.EnqueueExternalAIAction(new AIAction(time, Vector3.zero, HerculesExternalPlanSwitch, 0, false, true));
                }
                else {
                    // With no pending action the switch starts at once, and LastActionAt is set
                    // first so the new state counts from this hit.
                    this.LastActionAt = time;
                    HerculesExternalPlanSwitch(time);
                }

                this.HP = hp;
                // The reported damage is capped at the HP that was left. With HP 50 and an
                // 80-point hit, hp becomes -30, damage becomes -30 + 80 = 50, and HP is then
                // clamped to 0.
                damage = this.HP + damage;
                this.HP = 0;
                this.UpdateHPDmgBubble(damage);
                // Reports the hit and returns without calling the base handler, so the lethal blow
                // never destroys the unit through the usual path.
                this.OnAttacked(damage, time);
                return;
            }
        }
        base.ReceiveDamage(damage, time, splash, attackerCode, attacker);
    }

    public void HerculesExternalPlanSwitch(long time) {
        this.SetState(new SwitchingState(this));
    }
    /// <summary>
    /// Deals the same splash as HerculesOnDestroyed, so starting the switch hurts nearby targets
    /// the way a death would.
    /// </summary>
    public void HerculesDelaySwitchBegin(long time) {
        
        HerculesDealDamageOnDestroy(time);
    }

    /// <summary>
    /// Completes the switch in order: it ends the delay, rebuilds stats from the special config
    /// through HerculesResetProperties, refreshes the bubble with the new HP, and returns through
    /// SetStateAfterDeployed.
    /// </summary>
    protected void HecrulesSwitch(long time) {
        
        DelaySwitchEnd(time);
        HerculesResetProperties();
        UpdateHitpointsBubble(false);
        SetStateAfterDeployed();
    }
    /// <summary>
    /// Clearing IsHidden and firing Moved lets position listeners see the unit again. Once
    /// _switched is true, later damage goes straight to the base handler.
    /// </summary>
    protected void HerculesLeaveSwitchState() {
        _switched = true;
        IsHidden = false;
        OnUnitMoved();
        ClearSwitchStateEffect();
    }
    

    /// <summary>
    /// Squad, defender and hero units keep their hitpoint bubble on screen; every other unit falls
    /// back to the base timeout rule.
    /// </summary>
    protected override bool CanAutoremoveHitpointBubbleOnTimeout() {
        if (DefenderSquadUnit || DefenderUnit || SquadUnit || DefenderHero || AttackerHero) {
            return false;
        }
        return base.CanAutoremoveHitpointBubbleOnTimeout();
    }
    /// <summary>
    /// The splash is dealt before the base destruction runs, while the unit still has its position
    /// and target data.
    /// </summary>
    protected void HerculesOnDestroyed(long time) {
        HerculesDealDamageOnDestroy(time);
        base.OnDestroyed(time);
    }

    /// <summary>
    /// Builds a splash from DamageOnDeath and SplashRadiusForDamageOnDeath around the current cell
    /// and deals it. It then clears Target and splashCoord so the temporary splash centre doesn't
    /// carry into later targeting. The favourite target type is read before the splash data is
    /// cleared.
    /// </summary>
    private void HerculesDealDamageOnDestroy(long time) {
        this.splashCoord = new Int2(Position);
        var favTarg = this.GetFavouriteTarget();

        // The splash is logged as action A only for units that ShouldLog allows.
        if( this.ShouldLog()){
            BattleLogBuilder.Instance().AddEntryUnit(this.Code, UnitIndex, time, UnitLogAction.A, this.IsHero(), -1);
        }
        this.FillSplashCoords(HERCULES_DAMAGE_REDUCTION_COEFF, SplashRadiusForDamageOnDeath, DamageOnDeath);

        this.ClearSplashData();
        this.FillTargetsForUnitsSplash();
        this.DamageEffectOnAttack();

        DealSplashDamage(time, favTarg);
        
        ResetTargetAndCoord();
        
    }

    /// <summary>
    /// Resets cached hitpoints, damage and move speed, then swaps Properties for the config found
    /// under the SpecialsCode key, if there is one. MoveSpeed is a lazy cache, so its next read
    /// comes from the new Properties. Initial HP for the bubble is set up after the swap so it
    /// reflects the new config.
    /// </summary>
    public void HerculesResetProperties() {
        this.ResetHitpoints();
        this.ResetDamage();
        this.ResetMoveSpeed();
        // A missing SpecialsCode gives -1, and a null lookup leaves Properties as they were.
        Dictionary<string, object> specialData = LibProcessor.GetConfigUnitSpecialByCode((int)DictionaryUtils.GetValueOrDefault<string, object>(this.Properties, "SpecialsCode", -1));
        if (specialData != null) {
            this.Properties = specialData;
        }
        this.ResetInitialHPForBubble();
        this.SetupInitialHP();
    }

    /// <summary>
    /// Live count of spheres this summoner has out. Each summon raises it, and
    /// CheckSeeresSphereDestroyed lowers it.
    /// </summary>
    private int _deployedSpheres;
    public void DecrementDeployedSpheres() {
        _deployedSpheres--;
    }
    /// <summary>
    /// Time of the last summon; SeeresCanSummon compares it against summon_interval.
    /// </summary>
    private long _lastSummonAt;
    /// <summary>
    /// Spawns up to units_count_once spheres per call while keeping no more than units_count_max
    /// alive at once. Each sphere is linked back through Summoner, so its destruction lowers the
    /// count.
    /// </summary>
    protected void SeeresSummonUnits(long time, bool defender) {
   
        if (!SeeresCanSummon(time)) {
            return;
        }
        _lastSummonAt = time;

        BattleMapView battleMapView = MonoSingleton<App>.@get.BattleMapView;
        var pos = new Int2(Position);

        // Example: units_count_max 5 with 3 spheres out and units_count_once 4 gives Clamp(2, 0,
        // 4) = 2. With 6 spheres out, the negative result clamps to 0.
        int count = Mathf.Clamp((int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "units_count_max", 0) - _deployedSpheres, 0, (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "units_count_once", 0));

        var directionsLenght = DeployOffsets.GetLength(0);
        var unitInterval = (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "units_interval", 0);
        for (int i = 0; i < count; ++i) {
            var unitPosition = new Int2(Position);
            var directionsIndex = i % directionsLenght;
            var offsetX = DeployOffsets[directionsIndex, 0];
            var offsetY = DeployOffsets[directionsIndex, 1];
            // Every sphere is added at this unit's own cell; only the start times differ, spaced
            // by units_interval per index. An interval of 300 gives time, time + 300 and time +
            // 600.
            var u = battleMapView.AddUnitToBattle((int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "SpecialsCode", -1), time + unitInterval * i, unitPosition, pos, true, defender, false, true);
            u.Summoner = this;
            _deployedSpheres++;

        }
    }

    /// <summary>
    /// Takes the destroyed unit; anything whose Summoner isn't a Unit is ignored.
    /// </summary>
    internal static void CheckSeeresSphereDestroyed(Unit unit) {
        var seeres = unit.Summoner as Unit;
        if (seeres == null) {
            return;
        }
        seeres.DecrementDeployedSpheres();
    }

    /// <summary>
    /// Refuses when the unit is destroyed, when summon_interval hasn't passed since _lastSummonAt,
    /// or when the live count has reached units_count_max. Because _lastSummonAt starts at 0, the
    /// first summon needs time to be at least summon_interval.
    /// </summary>
    bool SeeresCanSummon(long time) {
        if (IsDestroyed) {
            return false;
        }
        if (time < _lastSummonAt + (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "summon_interval", 0)) {
            return false;
        }
        if (_deployedSpheres >= (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "units_count_max", 0)){
            return false;
        }
        return true;
    }

    public MapObject Summoner;
    /// <summary>
    /// Four orthogonal one-cell offsets, stored as { x, y } rows.
    /// </summary>
    public static sbyte[,] DeployOffsets = new sbyte[,] {
            {0,-1},
            {1,0},
            {0,1},
            {-1,0} };

    /// <summary>
    /// Perk code from Properties, or 0 when absent. The wrath helpers compare it with HeroPerk.Code
    /// to decide whether a perk is this hero's own.
    /// </summary>
    public int GetHeroPerkCode() {
        return (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "perk_code", 0);
    }


    /// <summary>
    /// Spawns summoned_units_count units of SummonedUnitsCode around the hero, one per entry of
    /// PathFinderFixed.Directions, starting over once the directions run out. Start times are
    /// spaced by units_interval and begin one interval after the base time: with LastActionAt 1000
    /// and an interval of 500, three units start at 1500, 2000 and 2500.
    /// </summary>
    protected void DeployUnits(bool forceTime = false, long time = 0) {

        Dictionary<string, object> perk_data = LibProcessor.GetConfigHeroPerkByCode(GetHeroPerkCode());
        if (perk_data == null || SummonedUnitsCode == 0) {
            return;
        }

        BattleMapView battleMapView = MonoSingleton<App>.@get.BattleMapView;
        if (battleMapView == null) {
            return;
        }

        int unitsCount = (int)DictionaryUtils.GetValueOrDefault<string, object>(perk_data, "summoned_units_count", 0);
        int class_id = (int)DictionaryUtils.GetValueOrDefault<string, object>(perk_data, "summoned_units_class_id", 0);
        int interval = (int)DictionaryUtils.GetValueOrDefault<string, object>(perk_data, "units_interval", 0);


        long lastActionTime = LastActionAt;
        // forceTime lets a caller push the schedule later, but never earlier than LastActionAt.
        if (forceTime) {
            lastActionTime = Math.Max(time, LastActionAt);
        }

        var directionsLenght = PathFinderFixed.Directions.GetLength(0);
        for (int i = 0; i < unitsCount; i++) {
            lastActionTime += interval;

            var pos = new Int2(Position);
            var directionsIndex = i % directionsLenght;
            var offsetX = PathFinderFixed.Directions[directionsIndex, 0];
            var offsetY = PathFinderFixed.Directions[directionsIndex, 1];
            Int2 unitPosition = new Int2(pos.x + offsetX, pos.y + offsetY);
            // Each unit's second position is the hero's own cell, and its side follows IsDefender.
            battleMapView.AddUnitToBattle(SummonedUnitsCode, lastActionTime, unitPosition, pos, true, IsDefender());
        }
    }


    /// <summary>
    /// Turns the perk's summoned class into a concrete unit code for this side. It runs only in
    /// battle or replay, and leaves SummonedUnitsCode untouched when there is no perk or the class
    /// is 0.
    /// </summary>
    public void SetDeployedUnitCode() {
        if (!MonoSingleton<App>.isInstantinated || !MonoSingleton<App>.@get.BattleOrReplay()) {
            return;
        }
        Dictionary<string, object> perk_data = LibProcessor.GetConfigHeroPerkByCode(GetHeroPerkCode());
        if (perk_data == null) {
            return;
        }
        var unit_class = (int)DictionaryUtils.GetValueOrDefault<string, object>(perk_data, "summoned_units_class_id", 0);
        if (unit_class == 0) {
            return;
        }

        SummonedUnitsCode = ClassSingleton<LibModel>.@get.GetUnitCodeByClassFromWorld(unit_class, IsDefender());
    }

    /// <summary>
    /// Hiding and unhiding also notify UnitHide or UnitUnhide listeners with the time.
    /// </summary>
    public void SetShield(long time) {
        IsHidden = true;
        OnUnitHide(time);
    }
    public void ResetShield(long time) {
        IsHidden = false;
        OnUnitUnhide(time);
    }

    protected void CastPerkAtlas(bool forceTime = false, long time = 0) {
        DeployUnits(forceTime, time);
    }

    /// <summary>
    /// Turns the wrath visual on only for this hero's own perk code; other perks are ignored. The
    /// Disable variants follow the same rule.
    /// </summary>
    protected void EnableAtlasPerkEffect(HeroPerk perk) {
        TryInitAtlasController();
        if (m_atlasViewController != null && perk.Code == GetHeroPerkCode()) {
            m_atlasViewController.SetWrathState(true);
        }
    }

    protected void DisableAtlasPerkEffect(HeroPerk perk) {
        TryInitAtlasController();
        if (m_atlasViewController != null && perk.Code == GetHeroPerkCode()) {
            m_atlasViewController.SetWrathState(false);
        }
    }

    /// <summary>
    /// Looks up the view component once. If GameObject is null at that moment, the controller stays
    /// null until ResetAtlasController allows another lookup.
    /// </summary>
    protected void TryInitAtlasController() {
        if (m_atlasViewControllerInited) {
            return;
        }

        m_atlasViewControllerInited = true;
        if (GameObject != null) {
            m_atlasViewController = GameObject.GetComponent<AtlasHeroViewController>();
        }
    }

    protected void ResetAtlasController() {
        m_atlasViewControllerInited = false;
        m_atlasViewController = null;
    }

    /// <summary>
    /// Plays the ability sound keyed by class id at the model's transform, then summons. Without a
    /// GameObject only the summon happens.
    /// </summary>
    protected void CastPerkKratos(bool forceTime = false, long time = 0) {
        if (GameObject != null) {
            MasterAudio.PlaySound3DAtTransformAndForget(ClassId.ToString()+ "." + "use_special_ability", GameObject.transform);
        }
        DeployUnits(forceTime, time);
    }

    protected void EnableKratosPerkEffect(HeroPerk perk) {
        TryInitKratosController();
        if (m_kratosViewController != null && perk.Code == GetHeroPerkCode()){
            m_kratosViewController.SetWrathState(true);
        }
    }

    protected void DisableKratosPerkEffect(HeroPerk perk) {
        TryInitKratosController();
        if (m_kratosViewController != null && perk.Code == GetHeroPerkCode()) {
            m_kratosViewController.SetWrathState(false);
        }
    }

    /// <summary>
    /// Same one-time lookup as TryInitAtlasController, reset by ResetKratosController.
    /// </summary>
    protected void TryInitKratosController() {
        if (m_kratosViewControllerInited) {
            return;
        }

        m_kratosViewControllerInited = true;
        if (GameObject != null) {
            m_kratosViewController = GameObject.GetComponent<KratosHeroViewController>();
        }
    }

    protected void ResetKratosController() {
        m_kratosViewControllerInited = false;
        m_kratosViewController = null;
    }

    protected void SetMaverickNeedAirExplosion(bool active) {
        this._maverickNeedAirExplosion = active;
    }

    /// <summary>
    /// In DeadState it picks at random between no special clip and the fly-off death clip.
    /// NextDouble lies in [0, 1), so the clip is chosen about 70% of the time. The choice is stored
    /// for MaverickDeadIsAnimationPlaying; in any other state the name passes through unchanged.
    /// </summary>
    protected string GetMaverickAnimationDeadState(string animationName) {
        if (ObjState is DeadState) {
            // and now we will check, should the skill be cast or no
            System.Random rng = new System.Random();
            bool cast_skill = rng.NextDouble() > 0.3;

            if (!cast_skill) {
                animationName = null;
                SetMaverickNeedAirExplosion(false);
             } else {
                animationName = "die_fly_from_ground";
                if (EffectsController != null) {
                    EffectsController.OnStartSpecialMoveEffectImpl(null);
                    
                    var mntrEffCtr = EffectsController as MaverickViewController;
                    mntrEffCtr.StartFlyRandom();
                }

                SetMaverickNeedAirExplosion(true);
             }
        }

        return animationName;
    }

    /// <summary>
    /// Returns true while the basic animation plays. A check made after it stops triggers the
    /// explosion, airborne or not per the stored flag, and returns false.
    /// </summary>
    protected bool MaverickDeadIsAnimationPlaying() {
        if (BasicAnimationItem.isPlaying) {
            return true;
        }

        if (EffectsController != null) {
            var res = EffectsController as MaverickViewController;
            if (res != null) {
                res.MakeExplosion(GetAISortId(), this._maverickNeedAirExplosion);
            }
        }

        return false;
    }


    /// <summary>
    /// Stops special-move effects and drops the summoner link before the base cleanup runs.
    /// </summary>
    public override void Clear() {
        EffectsControllerBaseHelper.OnStopSpecialMoveEffect(EffectsController, this);
        this.Summoner = null;
        base.Clear();
    }



    /// <summary>
    /// Role flags. IsDefender, IsHero, GetAISortIdOffset and the bubble and logging rules all
    /// derive from them.
    /// </summary>
    public bool SquadUnit;
    public bool DefenderSquadUnit;
    public bool DefenderUnit;
    public bool DefenderHero;
    public bool AttackerHero;

    public bool IsHero() {
        return AttackerHero || DefenderHero;
    }

    public virtual bool IsHeroPerk() {
        return false;
    }

    /// <summary>
    /// Base DmgOnDeath from Properties, buffed for this class's Damage stat on the side given by
    /// IsOurWorldForProperty. It is recomputed on every read.
    /// </summary>
    public int DamageOnDeath {
        get {
            return Config.GetBuffedValueOfVal(
                (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "DmgOnDeath", 0),
                ClassId,
                "Damage",
                IsOurWorldForProperty());
        }
    }

    /// <summary>
    /// SplashRadiusDmgOnDeath is divided by 40 with integer division and cached: 120 gives 3, and
    /// 30 gives 0.
    /// </summary>
    public int SplashRadiusForDamageOnDeath {
        get {

            if (_splashRadiusForDmgOnDeath >= 0)
                return _splashRadiusForDmgOnDeath;

            this._splashRadiusForDmgOnDeath = GetBuffedProperty("SplashRadiusDmgOnDeath", 0) / 40;
            return _splashRadiusForDmgOnDeath;
        }
    }


 



    /// <summary>
    /// _shieldReleased and _switched drive the two-phase damage in HerculesReceiveDamage.
    /// </summary>
    protected bool _shieldReleased = false;
    protected bool _switched = false;
    /// <summary>
    /// Delegates invoked by the On* methods below. Each is checked for null first, so with no
    /// listener nothing is called.
    /// </summary>
    public delegate void CallbackMapObjectInt2(Unit unit, Int2 value2);
    public CallbackMapObjectInt2 LeavingCurrentPosition;
    public CallbackMapObjectInt2 MovingToPosition;
    public delegate void CallbackMapObjectLong(Unit unit, long value2);
    public CallbackMapObjectLong UnitUnhide;
    public CallbackMapObjectLong UnitHide;
    public delegate void CallbackMapObject(Unit unit);
    public CallbackMapObject Moved;
    public CallbackMapObject Deployed;
    protected virtual void ClearSwitchStateEffect() { }

    /// <summary>
    /// Battle log entries are written only for attacker units that are neither deploy-ignored nor
    /// excluded from the AI state machine.
    /// </summary>
    public bool ShouldLog() {
        return IsDefender() == false && DeployIgnore == false && IgnoreAIInStateMachine == false;
    }

    /// <summary>
    /// True for attackers; DamageOnDeath passes it to the buff lookup.
    /// </summary>
    protected override bool IsOurWorldForProperty() {
        return !IsDefender();
    }

    /// <summary>
    /// A unit is on the defending side if any of the three defender flags is set; SquadUnit and
    /// AttackerHero alone count as attackers.
    /// </summary>
    public bool IsDefender() {
        return DefenderUnit || DefenderSquadUnit || DefenderHero;
    }
    public void OnLeavingPosition(Int2 pos) {
        if (LeavingCurrentPosition != null) {
            LeavingCurrentPosition(this, pos);
        }
    }
    public void OnMovingToPosition(Int2 pos) {
        if (MovingToPosition != null) {
            MovingToPosition(this, pos);
        }
    }
    public void OnUnitUnhide(long time) {
        if (UnitUnhide != null) {
            UnitUnhide(this, time);
        }
    }
    public void OnUnitHide(long time) {
        if (UnitHide != null){
            UnitHide(this, time);
        }
    }
    public void OnUnitMoved() {
        if (Moved != null){
            Moved(this);
        }
    }

    /// <summary>
    /// 0 means UnitSize hasn't been read yet.
    /// </summary>
    protected int _unitSize = 0;
    private Vector3 _positionOffset = Vector3.zero;
    public Vector3 PositionOffset {
        get {
            return _positionOffset;
        }
        set {
            _positionOffset = value;
        }
    }

    /// <summary>
    /// The next path cell as a world point, raised for a hero place or a walkable wall, plus this
    /// unit's in-cell offset. NextPoint must not be null here.
    /// </summary>
    public Vector3 GetNextPositionWithOffset() {
        Vector3 nextPointPosition = NextPoint.ToVector3_XZ();

        //Issue 12261
        nextPointPosition = UpdateDestinationWithPointHeight(nextPointPosition, NextPoint);
        return nextPointPosition + PositionOffset;
    }

    /// <summary>
    /// Ground units get a fixed height on special cells: 0.3 on a hero place, and 1.5 on a wall
    /// when walls are walkable. Other cells, and all flying units, keep the given y. In builder or
    /// visit mode the path map is looked up under a shared key instead of this unit's code.
    /// </summary>
    public Vector3 UpdateDestinationWithPointHeight(Vector3 destination, Int2 point){
        if (!IsFlying) {
            var battleCode = Code;
            if (MonoSingleton<App>.@get.BuilderOrVisit()) {
                battleCode = 100000;
            }

            var unitPath = UnitPath.GetPathMap(battleCode);
            if (unitPath != null) {
                var pointType = unitPath.GetPointType(point);

                if (pointType == MapObjectType.Heroplace) {
                    destination.y = 0.3f;
                } else if (pointType == MapObjectType.Wall && WallsAreWalkable) {
                   destination.y = 1.5f;
                }
            }
      
        }

        return destination;
    }

    public Vector3 GetPositionWithOffset() {
        Vector3 fixedPosOnTerrain = Position.ToVector3_XZ();
        fixedPosOnTerrain = UpdateDestinationWithPointHeight(fixedPosOnTerrain, Position);
        return fixedPosOnTerrain + PositionOffset;
    }
    /// <summary>
    /// Read from unit_size on first use, with a default of 1. A configured 0 would be re-read on
    /// every access, since 0 is the not-yet-read marker.
    /// </summary>
    public int UnitSize {
        get {
            if (_unitSize == 0){
                _unitSize = (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "unit_size", 1);
            }
            return _unitSize;
        }
    }

    /// <summary>
    /// Runs the base attack, then lets an attacker that was just hit by a defender turn on the
    /// nearest defender. The defender scan overwrites Target and splashCoord, so both are saved
    /// first and restored when the unit keeps its current target.
    /// </summary>
    public override void Attack(long time) {
        CheckAndResetStimpackBuff(time);
        base.Attack(time);
        if (IsDestroyed) {
            return;
        }

        MapObject target = Target;
        Int2 splashCoord = this.splashCoord;
        // True when the unit is already fighting a defending unit that can still be targeted; such
        // a unit isn't pulled away by the scan.
        var isDefendersUnitAndCanBeTarget = Target != null && Target is Unit && (Target as Unit).IsDefender() && Target.CanBeTarget();
        // Short-circuiting matters here: the attacked flag is read and cleared only when the unit
        // isn't already on a defender and is itself an attacker. Returning here leaves the
        // ActivationState set by the scan in charge.
        if (!isDefendersUnitAndCanBeTarget && (!IsDefender() && GetAttackedByDefenderAndReset() && CheckDefendersAndAttackIfPossible())) {
            return;
        }

        Target = target;
        this.splashCoord = splashCoord;

        // A defender target that is now out of range is dropped, so the next search picks a new
        // one.
        if (isDefendersUnitAndCanBeTarget && !CanAttackTarget()) {
            ResetTargetAndCoord();
        }

        // Marks a unit target so that its own next Attack can respond through
        // GetAttackedByDefenderAndReset.
        if (IsDefender() && Target != null && !Target.IsDestroyed && Target is Unit)
        {
            (Target as Unit).AttackedByDefender = true;
        }
    }

    /// <summary>
    /// Raises a range of exactly 1 to 2; any other range is left alone.
    /// </summary>
    public void IncreaseUnitVersusUnitRange() {
        if (AttackRange == 1) {
            this.SetRange(AttackRange + 1);
        }
    }

    /// <summary>
    /// Picks where inside its cell the model stands. Heroes and perks keep their offset. Drones use
    /// their own table, and bot drones keep theirs. Other units take an entry chosen by UnitIndex
    /// modulo the table length, plus a height entry when flying, so neighbouring indexes spread
    /// apart. With deploy false it then searches nearby cells for a map object that isn't a defence
    /// tower. On the first hit, it points the offset from the transform to that cell, raised by
    /// 0.2.
    /// </summary>
    public void UpdatePositionOffset(bool deploy = true) {
        if (this is Perk || this.IsHero())
            return;

        var drone = this as Drone;
        if (drone!= null){
            if (drone.Bot == false)
                _positionOffset = GlobalConstants.PositionsWithinCellDrones[UnitIndex % GlobalConstants.PositionsWithinCellDrones.Length];
            return;
        }

        // If the table had 8 entries, UnitIndex 11 would use entry 3.
        _positionOffset = GlobalConstants.PositionsWithinCell[UnitIndex % GlobalConstants.PositionsWithinCell.Length];

        //Issue 12261
        if (IsFlying) {
            Vector3 heightVec = Vector3.zero;
            heightVec = GlobalConstants.PositionsWithinCellHeight[UnitIndex % GlobalConstants.PositionsWithinCellHeight.Length];
            _positionOffset += heightVec;
        }

        if (deploy)
            return;

        Vector3 up = Vector3.up;
        var unitPath = UnitPath.GetPathMap(Code);
        if (unitPath != null) {
                //size 5 format: unit width offset height width offset, horizontal three lines vertical two lines, whole right(only)
            int unitCellWithOffset = UnitSize + 2;
            // Units are laid out in rows of unitCellWithOffset: the remainder of UnitIndex picks
            // the column and the quotient picks the row.
            int wholeUnitCellWidthOffset = unitCellWithOffset * (UnitIndex % unitCellWithOffset);
            int unitCellHeightOffset = (UnitSize + 1 + UnitSize / 2);//height of the 1 2 unit (first two lines) plus 1 2(3 4) of the following lines
            int wholeUnitHeightLinesOffset = (UnitIndex / unitCellWithOffset) * unitCellHeightOffset;
            for (int wl = 0; wl < 2; ++wl) {
                // The search window spans UnitSize / 2 cells on each side. With UnitSize 1 that is
                // 0, so both ranges are empty and the offset stays as set above.
                for (int i = unitCellHeightOffset - UnitSize / 2; i < unitCellHeightOffset + UnitSize / 2; ++i) {
                    for (int j = unitCellWithOffset - UnitSize / 2; j < unitCellWithOffset + UnitSize / 2; ++j) {
                        int searchZ = Position.y - UnitSize / 2 - wholeUnitHeightLinesOffset - wl * unitCellHeightOffset + i;
                        int searchX = Position.x - UnitSize / 2 - wholeUnitCellWidthOffset + j;
                        
                        // Grid coordinates are shifted by MapView.MapOffset for the lookup, and by
                        // the path map's own offset for the world point.
                        MapObject obj = unitPath.GetTargetForPosition(new Int2(searchX - MapView.MapOffset, searchZ - MapView.MapOffset));
                        if (obj != null && obj is DefenceTower == false) {
                            _positionOffset = (new Vector3(searchX - MapView.MapOffset + unitPath.MapOffset, 0.0f, searchZ - MapView.MapOffset + unitPath.MapOffset) - new Vector3(ObjectTransform.position.x, 0f, ObjectTransform.position.z)) + up * 0.2f;
                            return;
                        }
                    }
                }
            }
        }
    }


    public override string FindPrefabCode(bool buildingProcessPrefab = false) {
        return Code.ToString();
    }

    /// <summary>
    /// Setting the base refreshes _militaryBaseCoords, which GetRallyPosition and
    /// BuildPath(destination) read.
    /// </summary>
    private MapObject _unitMilitaryBase = null;
    public MapObject UnitMilitaryBase {
        get {
            return _unitMilitaryBase;
        }
        set {
            _unitMilitaryBase = value;
            UpdateMilitaryBaseCoords();
        }
    }

    protected List<Int2 > _militaryBaseCoords = new List<Int2>();
    /// <summary>
    /// Clearing first leaves an empty list when the base is null.
    /// </summary>
    public void UpdateMilitaryBaseCoords() {
        _militaryBaseCoords.Clear();
        if (_unitMilitaryBase == null) {
            return;
        }
        _militaryBaseCoords = _unitMilitaryBase.GetMilitaryBaseCoords();
    }

    /// <summary>
    /// Picks a random cell of the military base using UnityEngine.Random, or returns null when
    /// there is none. With null, BuildPath(destination) does nothing.
    /// </summary>
    public virtual Int2 GetRallyPosition() {
        if (_militaryBaseCoords.Count > 0) {
            return new Int2(_militaryBaseCoords[UnityEngine.Random.Range(0, _militaryBaseCoords.Count)]);
        }
        return null;
    }
     private bool _isDeployed = false;
    /// <summary>
    /// Setting true fires Deployed and asks for a new path; setting false only clears the flag.
    /// </summary>
    public bool IsDeployed {
        get {
            return _isDeployed;
        }
        set {
            _isDeployed = value;
            if (_isDeployed) {
                OnDeployed();
                UpdatePath();
            }
        }
    }

    public bool DeployedAndAlive() {
        return IsDeployed && !IsDestroyed;
    }

    /// <summary>
    /// need_path from Properties, false when absent, read on every access.
    /// </summary>
    public bool NeedPath {
        get {
            return (bool)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "need_path", false);
        }
    }
    /// <summary>
    /// Per-side deploy number set in Deploy or SetDeployIndex. It seeds the in-cell offset, the
    /// staggered attack distance and the AI sort id.
    /// </summary>
    public int UnitIndex {
        get;
        set;
    }
    /// <summary>
    /// _path holds the cells to walk, and _pathIndex points at the one to enter next. NextPoint and
    /// FinalPoint return null when the path is empty, and NextPoint also when the index is past the
    /// end.
    /// </summary>
    protected int _pathIndex = 0;
    protected List<Int2> _path = new List<Int2>();
    public List<Int2> Path {
        get {
            return _path;
        }
    }
    public virtual Int2 NextPoint {
        get {

            if (Path.Count > 0 && Path.Count > _pathIndex) {
                return Path[_pathIndex];
            }
            return null;
        }
    }
    public Int2 FinalPoint {
        get {
            if (Path.Count > 0) {
                return Path[Path.Count - 1];
            }
            return null;
        }
    }

    /// <summary>
    /// Time to cross one cell at MoveSpeed: 100 distance units straight and 141 diagonally, which
    /// is about 100 times the square root of 2. With MoveSpeed 200 that gives 500 straight and 705
    /// diagonally.
    /// </summary>
    public long GetMovePeriod() {
        int Distance = GetLogicalDistance();
        return 1000L * Distance / MoveSpeed;
    }

    /// <summary>
    /// A step is diagonal only when both x and y change toward NextPoint; a null NextPoint counts
    /// as straight.
    /// </summary>
    public int GetLogicalDistance() {
        int Distance = 100;
        if (NextPoint != null && Math.Abs(Position.x - NextPoint.x) > 0 && Math.Abs(Position.y - NextPoint.y) > 0) {
            Distance = 141;
        }
        return Distance;
    }

    /// <summary>
    /// int.MaxValue marks the buffed MoveSpeed as not yet read. ResetMoveSpeed restores it so the
    /// next read re-applies buffs, while SetMoveSpeed fixes a value.
    /// </summary>
    private int _moveSpeed = int.MaxValue;
    public int MoveSpeed {
        get {
            if (_moveSpeed != int.MaxValue) {
                return _moveSpeed;
            }

            _moveSpeed = GetBuffedProperty("MoveSpeed", 0);
            return _moveSpeed;
        }
    }

    public void ResetMoveSpeed() {
        this._moveSpeed = int.MaxValue;
    }

    public void SetMoveSpeed(int speed) {
        this._moveSpeed = speed;
    }

    public override void ResetGameObjectItems() {
        base.ResetGameObjectItems();
        InitUnitMovementAlgoritm();
    }

    /// <summary>
    /// Flying units get roll on turns, scaled by FlyingRollAmpCoeff. Every unit using this
    /// algorithm takes its 180-degree turn time from GOPropertiesCommon when that exists. Other
    /// movement algorithms are left alone.
    /// </summary>
    public void InitUnitMovementAlgoritm() {
        if (Function != null && Function is LinearRotationMovementAlgorithm) {
            LinearRotationMovementAlgorithm linearRotationMovementAlgorithm = (LinearRotationMovementAlgorithm)Function;
            if (IsFlying) {
                linearRotationMovementAlgorithm.UseRollRotation = true;
                if (GOPropertiesCommon != null) {
                    linearRotationMovementAlgorithm.RollAmplitudeCoeff = GOPropertiesCommon.FlyingRollAmpCoeff;
                }
            }
            if (GOPropertiesCommon != null) {
                linearRotationMovementAlgorithm.Rotation180Time = GOPropertiesCommon.Rotation180Time;
            }
        }
    }

    /// <summary>
    /// Decides whether the unit may step onto NextPoint in battle. Without a path map it can't. At
    /// the end of the path, or with the final target already in attack range, it stops; otherwise a
    /// flying unit always goes on. A ground unit goes on only if the original map type of the next
    /// cell passes SpecialCanMove, which also applies that cell's entry effect. Otherwise it stops,
    /// and SearchForTarget then targets what stands in the way.
    /// </summary>
    public virtual bool CanMoveBattle() {
        UnitPath unitPath = UnitPath.GetPathMap(Code);
        if (unitPath == null) {
            return false;
        }
     
        MapObjectType[,] originalMap = unitPath.OriginalMap;
        bool isEndOfPath = IsEndOfPathAndCheckAttack();

        if (!isEndOfPath && IsFlying) {
            return true;
        }

        if (isEndOfPath) {
            return false;
        }
   
        // Path cells are in world grid coordinates; subtracting MapOffset turns them into array
        // indexes.
        var nextPointType = originalMap[NextPoint.x - unitPath.MapOffset, NextPoint.y - unitPath.MapOffset];
        if (SpecialCanMove(nextPointType)) {
            ApplyMovingToTypeEffect(nextPointType);
            return true;
        }
        if (_pathIndex < Path.Count - 1) {
            MapObject finalTarget = unitPath.GetTargetForPosition(new Int2(FinalPoint.x - unitPath.MapOffset, FinalPoint.y - unitPath.MapOffset));
            Int2 followingPoint = Path[_pathIndex + 1];
            MapObject objFollowingPoint = unitPath.OriginalMapObjectsByPosition[followingPoint.x - unitPath.MapOffset, followingPoint.y - unitPath.MapOffset];

            if (finalTarget != null && objFollowingPoint != null && objFollowingPoint != finalTarget && unitPath.OriginalMapObjectsByPosition[NextPoint.x - unitPath.MapOffset, NextPoint.y - unitPath.MapOffset] == objFollowingPoint) {
                return false;
            }
        }
        return false;
    }

    protected virtual void ApplyMovingToTypeEffect(MapObjectType originalType) {  }

    private bool? _wallsAreWalkable;
    /// <summary>
    /// Read once from WallsAreWalkable in Properties, with a default of false. The nullable field
    /// tells an unread value apart from false.
    /// </summary>
    public virtual bool WallsAreWalkable {
        get {
            if (!_wallsAreWalkable.HasValue){
                _wallsAreWalkable = (bool)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "WallsAreWalkable", false);
            }
            return _wallsAreWalkable.Value;
        }
    }


    /// <summary>
    /// Walkable map types always pass; walls pass only for units that may walk on them.
    /// </summary>
    protected virtual bool SpecialCanMove(MapObjectType nextPointType) {
        return UnitPath.WalkableType(nextPointType) || (WallsAreWalkable && nextPointType == MapObjectType.Wall);
    }

    public virtual bool CanMove() {
        return !IsEndOfPath();
    }

    /// <summary>
    /// True once Position equals NextPoint, or when the path has no cell at _pathIndex.
    /// </summary>
    public virtual bool IsEndOfPath() {
       return Position == NextPoint || Path == null || !(Path.Count > _pathIndex);
    }
    /// <summary>
    /// True when _pathIndex is on the last cell or beyond it.
    /// </summary>
    public bool IsEndOfPathNextPoint(){
        return Path.Count <= _pathIndex + 1;
    }

    /// <summary>
    /// -1 marks AttackDistance as unread; the config value, default 0, is cached on first use.
    /// </summary>
    private int _attackDistance = -1;
    public int AttackDistance {
        get {
            if (_attackDistance < 0) {
                _attackDistance = (int)DictionaryUtils.GetValueOrDefault<string, object>(Properties, "AttackDistance", 0);
            }
            return _attackDistance;
        }
    }

    /// <summary>
    /// The path counts as done early when the remaining steps fit within AttackDistance and the
    /// final target can be hit from here. This lets ranged units stop short and fire.
    /// </summary>
    public virtual bool IsEndOfPathAndCheckAttack() {
        bool fireFromDistance = CanAttackFromPathIndex() && CanAttackFinalTargetForPosition(Position);
        return fireFromDistance || IsEndOfPath();
    }

    /// <summary>
    /// Example: a 10-cell path at index 7 has 10 - 1 - 7 = 2 steps left, which is within an
    /// AttackDistance of 3.
    /// </summary>
    protected virtual bool CanAttackFromPathIndex() {
        return Path.Count - 1 - _pathIndex < AttackDistance;
    }
    protected int _attackDistancePow2 = -1;
    /// <summary>
    /// Squared AttackDistance plus 1, cached. The plus 1 lets a cell one step sideways at the edge
    /// count: a distance of 2 gives 5, so an offset of (1, 2) is in range.
    /// </summary>
    protected virtual int GetAttackDistancePow2() {
        if (_attackDistancePow2 < 0) {
            _attackDistancePow2 = (AttackDistance * AttackDistance) + 1;
        }
        return _attackDistancePow2;
    }

    protected int _attackDistanceByIndexPow2 = -1;
    /// <summary>
    /// Non-hero units use UnitIndex modulo AttackDistance as their radius, so a group stops at
    /// staggered distances. With AttackDistance 3, indexes 6, 7 and 8 get radii 0, 1 and 2, which
    /// give 1, 2 and 5 after squaring and adding 1.
    /// </summary>
    protected virtual int GetAttackDistanceByIndexPow2() {
        if (_attackDistanceByIndexPow2 < 0) {
            int attackDistanceByIndex = this.AttackDistance > 0 && !IsHero() ? UnitIndex % this.AttackDistance : this.AttackDistance;
            _attackDistanceByIndexPow2 = attackDistanceByIndex * attackDistanceByIndex + 1;
        }
        return _attackDistanceByIndexPow2;
    }
    /// <summary>
    /// Checks whether the object at the final path cell can be hit from position. The target must
    /// be within the staggered range and, for ground units, no other non-walkable building may lie
    /// on the line between them.
    /// </summary>
    public bool CanAttackFinalTargetForPosition(Int2 position) {
        if (FinalPoint == null || position == null) {
            return false;
        }
        Int2 finalPoint = FinalPoint;
        MapObject objectForPosition = GetObjectForPosition(FinalPoint.x, FinalPoint.y);
        if (objectForPosition == null) {
            return false;
        }

        // If the next step already lies inside the same object, the distance is measured to that
        // nearer cell instead.
        if (NextPoint != FinalPoint && objectForPosition.CoordIsInsideObject(NextPoint, true)) {
            finalPoint = NextPoint;
        }
        int maxDistanceInAttackRangePow2 = 0;
        maxDistanceInAttackRangePow2 = GetAttackDistanceByIndexPow2();
        if (maxDistanceInAttackRangePow2 == 0) {
            return false;
        }

        int dist = GetDistanceToPos(finalPoint);

        if (dist > maxDistanceInAttackRangePow2) {
            return false;
        }

        // The line is traced from the target cell to the unit, and the target object itself never
        // counts as blocking.
        return IsFlying || !BresenhamLineContainsObjects(finalPoint.x, finalPoint.y, position.x, position.y, objectForPosition);
    }

    /// <summary>
    /// Walks the cells on a Bresenham line from start to end and reports whether any is
    /// non-walkable and holds a building other than exceptObj. The start cell isn't checked, but
    /// the end cell is. If either end lies off the map, it reports no obstacle.
    /// </summary>
    private bool BresenhamLineContainsObjects(int xStart, int yStart, int xEnd, int yEnd, MapObject exceptObj) {
        UnitPath unitPath = UnitPath.GetPathMap(Code);
        if (!unitPath.IsCoordWithinMap(xStart) || !unitPath.IsCoordWithinMap(yStart) || !unitPath.IsCoordWithinMap(xEnd) || !unitPath.IsCoordWithinMap(yEnd)) {
            return false;
        }

        int dx = xEnd - xStart;
        int dy = yEnd - yStart;
        int fx = dx == 0 ? 0 : Math.Sign(dx);
        int fy = dy == 0 ? 0 : Math.Sign(dy);
        if (fx < 0) {
            dx *= -1;
        }
        if (fy < 0) {
            dy *= -1;
        }
        int forwardSumPoints = 0;
        int forwardSumFraction = 0;
        int backwardSumPoints = 0;
        int backwardSumFraction = 0;
        // The axis with the larger delta steps on every iteration, and the other advances only
        // when the error term goes negative. A tie goes to the else branch, where every step is
        // diagonal.
        if (dx > dy) {
            forwardSumPoints = fx;
            forwardSumFraction = 0;
            backwardSumPoints = dy;
            backwardSumFraction = dx;
        } else {
            forwardSumPoints = 0;
            forwardSumFraction = fy;
            backwardSumPoints = dx;
            backwardSumFraction = dy;
        }
        int xPoint = xStart;
        int yPoint = yStart;
        int err = backwardSumFraction / 2;
        // Example from (0,0) to (4,2): err starts at 2, and the steps give (1,0), (2,1), (3,1),
        // (4,2), alternating straight and diagonal.
        for (int wl = 0; wl < backwardSumFraction; ++wl) {
            err -= backwardSumPoints;
            if (err < 0) {
                err += backwardSumFraction;
                xPoint += fx;
                yPoint += fy;
            } else {
                xPoint += forwardSumPoints;
                yPoint += forwardSumFraction;
            }
            if (unitPath.IsCoordWithinMap(xPoint) && unitPath.IsCoordWithinMap(yPoint)) {
                bool isWalkableObj = false;
                int xIndex = xPoint - unitPath.MapOffset;
                int yIndex = yPoint - unitPath.MapOffset;
                isWalkableObj = UnitPath.WalkableType(unitPath.OriginalMap[xIndex, yIndex]);
                MapObject originalBuilding = unitPath.OriginalMapObjectsByPosition[xIndex, yIndex];
                if (!isWalkableObj && originalBuilding != null && originalBuilding != exceptObj) {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Resets the movement algorithm so its rotation starts fresh.
    /// </summary>
    public void UnitCheckMovementRotation() {
        if (Function != null) {
            Function.Reset();
        }
    }
    /// <summary>
    /// Steps onto NextPoint, advances the index and notifies Moved. The move is logged as M only in
    /// battle or replay and only while in MovingState. Entering the last wave from outside it, on a
    /// wall or walkable cell, flags a new path for the next GetNewPath.
    /// </summary>
    public virtual void MoveToNextPoint(long time) {
        CheckAndResetStimpackBuff(time);
        Position = NextPoint;
        _pathIndex++;
        if (this.ShouldLog() && MonoSingleton<App>.@get.BattleOrReplay() && this.ObjState is MovingState) {
            BattleLogBuilder.Instance().AddEntryUnit(this.Code, UnitIndex, time, UnitLogAction.M, this.IsHero(), Position);
        }

        OnUnitMoved();
        if (_previousPosition != null) {
            UnitPath unitPath = UnitPath.GetPathMap(Code);
            if (unitPath.IsWallOrWalkable(Position) && !unitPath.IsPositionWithinTheLastWave(_previousPosition) && unitPath.IsPositionWithinTheLastWave(Position)) {
                UpdatePath();
            }
        }
    }

    /// <summary>
    /// Each cell is followed by a comma and a space, including the last one; null gives an empty
    /// string.
    /// </summary>
    public string PathToString(List<Int2> path) {
        if (path == null) {
            return string.Empty;
        }
        StringBuilder builder = new StringBuilder();
        for (int wl = 0; wl < path.Count; ++wl) {
            builder.Append(path[wl]);
            builder.Append(", ");
        }
        return builder.ToString();
    }

    /// <summary>
    /// Builder-mode step: there is no stimpack check, no logging and no re-pathing.
    /// </summary>
    public virtual void MoveToNextPointBuilder(long time) {
        Position = NextPoint;
        _pathIndex++;
        OnUnitMoved();
    }
    private void OnDeployed() {
        if (Deployed != null) {
            Deployed(this);
        }
    }
    protected long _deployTime = 0;
    public long DeployTime {
        get {
            return _deployTime;
        }
    }
    /// <summary>
    /// Acts only in a battle that has begun. When the squad can't deploy yet, the unit waits in
    /// SquadDeployWaitingState until SquadDeployInterval has passed; otherwise it deploys at once.
    /// </summary>
    public virtual void DeployFromSquadWithChecks(long time) {
        if (MonoSingleton<App>.isInstantinated) {
            if (MonoSingleton<App>.@get.AppState == AppState.Battle && MonoSingleton<App>.@get.BattleMapView != null && MonoSingleton<App>.@get.BattleMapView.BattleBegan) {
                if (!MonoSingleton<App>.@get.BattleMapView.SquadDeploy(this)) {
                    SetState(new SquadDeployWaitingState(this, time + MonoSingleton<App>.@get.BattleMapView.SquadDeployInterval, this.Position));
                    return;
                } else {
                    Deploy(time);
                }
            }
        }
    }

    public bool DeployScheduled=false;
    public Vector3? VectorDeployPosition=null;
    public bool DeployIgnore = false;
    public bool SummonedUnit;

    /// <summary>
    /// Order matters here. IsDeployed fires Deployed and flags a path. UnitIndex must be set before
    /// logging and before UpdatePositionOffset uses it. The model must exist before it is placed,
    /// rotated and given effects.
    /// </summary>
    public virtual void Deploy(long time) {
        IsDeployed = true;
        LastActionAt = time;
        _deployTime = time;


        OnUnitMoved();

        if (!IsDefender()) {
            // Ignored units are counted on a separate counter and aren't logged. The others take
            // the next log index, read from UnitsLog.Count or UnitsDeployed depending on
            // include_ai8_fixes, and log the deploy.
            if (DeployIgnore) {
                BattleLogBuilder.Instance().IgnoreDeployUnitsDeployed++;
                UnitIndex = BattleLogBuilder.Instance().IgnoreDeployUnitsDeployed;
            } else {
                if (ConfigConstants.include_ai8_fixes == 0 ) {
                    UnitIndex = BattleLogBuilder.Instance().UnitsLog.Count;
                }else{
                    UnitIndex = BattleLogBuilder.Instance().UnitsDeployed;
                }
                LogDeployAction(time);
            }
            // Attackers need the path map built and a first path before SetStateAfterDeployed
            // enters MovingState.
            this.BuildPath();
            GetNewPath();
        } else {
            // Defenders take the shared defender counter after incrementing it.
            BattleLogBuilder.Instance().DefendersDeployed++;
            UnitIndex = BattleLogBuilder.Instance().DefendersDeployed;
        }

        // we should couple position offset with random numbers for drilling
        UpdatePositionOffset(true);
        InstantiateUnit(null, false);

        SyncModelPositionWithPositionOnce();
        OnMovingToPosition(Position);

        SetStateAfterDeployed();
        // The model first faces the first path cell, or the target if one is already set.
        Vector3 rotateTo = Vector3.zero;
        if (NextPoint != null) {
            rotateTo = NextPoint.ToVector3_XZ();
        }
        RotateModel(rotateTo);
        PlayDeploySound();
        ObjectsPool.instance.request_effect_instantiation("4000000", "1", GetDeployPositionVec(), Quaternion.identity, UnitIndex, null, null, 0);
        // These kinds of unit show their hitpoint bubble from deployment on.
        if (DefenderSquadUnit || SquadUnit || DefenderHero || AttackerHero || DefenderUnit) {
            UpdateHitpointsBubble(false);
        }
    }

    protected virtual void PlayDeploySound() {
        //demolition handling
        if (ClassId == 1450) {
            MapObjPlay3DSound(string.Format("{0}.{1}", ClassId, "deploy"));
        } else {
            MapView.PlaySound2D(string.Format("{0}.{1}", "units", "placed"));
        }
    }


    /// <summary>
    /// Rebuilds every path in this unit's path map, when one exists.
    /// </summary>
    public void BuildPath() {
        UnitPath unitPath = UnitPath.GetPathMap(Code);
        if (unitPath != null) {
            unitPath.BuildPaths();
        }
    }

    protected virtual void LogDeployAction(long time) {
        BattleLogBuilder.Instance().AddEntryUnit(Code, UnitIndex, time, UnitLogAction.D, IsHero(), Position, SquadUnit, null, 0, 0, 0, DeployIgnore);
    }            

    /// <summary>
    /// Subclasses override this to choose another post-deploy state; HecrulesSwitch also returns
    /// through it.
    /// </summary>
    public virtual void SetStateAfterDeployed() {
        SetState(new MovingState(this));
    }
    /// <summary>
    /// Places the root at the cell centre plus the horizontal offset. It then sets the model's
    /// local y to the offset height plus the special height of the cell.
    /// </summary>
    public void SyncModelPositionWithPositionOnce() {
        if (Position != null && ObjectTransform != null) {
            Vector3 posVect = PositionOffset;
            posVect.y = 0f;
            Vector3 vect = Position.ToVector3_XZ();
            GameObject.transform.position = vect + posVect;
              _yVector.x = ObjectTransform.localPosition.x;
              _yVector.z = ObjectTransform.localPosition.z;
              // posVect has a y of 0, so fixedPosOnTerrain.y is only the cell's special height, or
              // 0.
              Vector3 fixedPosOnTerrain = UpdateDestinationWithPointHeight(posVect, Position);
              _yVector.y = PositionOffset.y + fixedPosOnTerrain.y;
            ObjectTransform.localPosition = _yVector;

        }
    }

    /// <summary>
    /// Uses the explicit deploy point when one is given, otherwise the cell centre.
    /// </summary>
    private Vector3 GetDeployPositionVec() {

         Vector3 depPosition = VectorDeployPosition.HasValue ? VectorDeployPosition.Value : Position.ToVector3_XZ();
         return depPosition;
    }
    /// <summary>
    /// Empty override, so the base sync doesn't run for units; placement at deploy goes through
    /// SyncModelPositionWithPositionOnce.
    /// </summary>
    public override void SyncModelPositionWithPosition() {
    }

    /// <summary>
    /// Clears the target, and leaves it clear if the unit can still move on. Otherwise it targets
    /// the object at the final cell when that is in range or the path has ended, or else the object
    /// at the next cell, which is what blocks the way. Bubble ownership then passes from the old
    /// target to the new one.
    /// </summary>
    public override void SearchForTarget() {
        MapObject favouriteTarget = Target;
        ResetTargetAndCoord();

        if (CanMoveBattle()){
            return;
        }
        bool attackFinalTarget = CanAttackFinalTargetForPosition(Position);
        if (FinalPoint != null && (attackFinalTarget || IsEndOfPath())) {
            Target = GetObjectForPosition(FinalPoint.x, FinalPoint.y);
        } else if (NextPoint != null) {
            Target = GetObjectForPosition(NextPoint.x, NextPoint.y);
        }
        if (SplashRadius > 0 && Target != null) {
            SetSplashCoord();
        }

        if (Target != null && favouriteTarget != Target) {
            TargetUpdateBubble(Target);
        }
        // The old target's bubble is returned only if this unit owns it.
        if (favouriteTarget != null && favouriteTarget.TargetBubbleAttackerId == this.GetAISortId()) {
            favouriteTarget.ReturnTargetBubbleToPool();
        }
    }


    protected virtual void TargetUpdateBubble(MapObject target) {
        target.UpdateTargetBubble(GetAISortId());
    }

    /// <summary>
    /// Healers, defenders and units whose path map has a favourite target never switch. Others scan
    /// defender heroes, then defender units, for the nearest valid one and write it into Target; if
    /// none passes, Target keeps its previous value. ActivationState starts only if that target can
    /// be hit from here.
    /// </summary>
    public bool CheckDefendersAndAttackIfPossible() {
        if (IsDefender() || (this is Healer) || IgnoreDefenders()) {
            return false;
        }

        int minDistance = int.MaxValue;
        minDistance = SetMinDistanceTargetLIST(minDistance, DefenderHeroes);
        minDistance = SetMinDistanceTarget(minDistance, DefendersUnitsTargets);

        if (Target != null && Target.CanBeTarget() && CanAttackTarget()) {
            SetState(new ActivationState(this));
            return true;
        }
        return false;
    }

    protected virtual bool IgnoreDefenders() {
        UnitPath unitPath = UnitPath.GetPathMap(Code);
        return unitPath != null && unitPath.HasFavouriteTarget;
    }

    /// <summary>
    /// The splash is centred on the target or on the unit itself, depending on SplashCoordToTarget.
    /// </summary>
    private void SetSplashCoord() {
        if (SplashCoordToTarget) {
            splashCoord = new Int2(Target.Position);
        } else {
            splashCoord = new Int2(Position);
        }
    }

    /// <summary>
    /// Compares a squared distance with a squared range, and a unit on the very same cell can't be
    /// hit. A defender fighting a unit with a shorter AttackRange uses that shorter range, so it
    /// can't outrange it. Two melee heroes compare by AttackDistance instead, and a defender hero
    /// with the longer distance is held to its target's.
    /// </summary>
    public bool CanAttackTarget() {
        if (Target is Unit && Target.Position == Position) {
            return false;
        }
        int dist = GetDistanceToPos(Target.Position);
        int maxDistanceInAttackRangePow2 = GetAttackRangePow2();

        if (Target is Unit) {
            if (IsDefender()) {
                int targetAttackRange = (Target as Unit).AttackRange;
                if (targetAttackRange < AttackRange) {
                    maxDistanceInAttackRangePow2 = targetAttackRange * targetAttackRange;
                }
            }
            if (IsHero() && RealAttackRange == 1 && (Target as Unit).IsHero() && (Target as Unit).RealAttackRange == 1) {
                if (DefenderHero && AttackDistance > (Target as Unit).AttackDistance) {
                    maxDistanceInAttackRangePow2 = (Target as Unit).GetAttackDistancePow2();
                } else {
                    maxDistanceInAttackRangePow2 = GetAttackDistancePow2();
                }
            }
        }

        return maxDistanceInAttackRangePow2 >= dist;
    }

    /// <summary>
    /// Nearest-target scan over buildings, skipping those that FilterTarget rejects.
    /// </summary>
    public int SetMinDistanceTargetForBuildings(int minDistance, SortedDictionary<int, MapObject> targets) {
        if (targets != null) {
            foreach (int key in targets.Keys) {
                MapObject value = targets[key];
                if (FilterTarget(value)) {
                    continue;
                }
                minDistance = CheckAndSaveMinDistanceTarget(minDistance, value);
            }
        }
        return minDistance;
    }

    public virtual int SetMinDistanceTarget(int minDistance, SortedDictionary<int, List<MapObject>> targets) {
        if (targets != null) {
            foreach (int key in targets.Keys) {
                minDistance = SetMinDistanceTargetLIST(minDistance, targets[key]);
            }
        }
        return minDistance;
    }

    protected virtual int SetMinDistanceTargetLIST(int minDistance, List<MapObject> targets) {
        if (targets != null) {
            for (int wl = 0; wl < targets.Count; ++wl) {
                MapObject value = targets[wl];

                if (FilterTarget(value)) {
                    continue;
                }
                minDistance = CheckAndSaveMinDistanceTarget(minDistance, value);
            }
        }
        return minDistance;
    }

    /// <summary>
    /// Takes target when it is strictly closer. With include_ai8_fixes on, a tie goes to the higher
    /// AI sort id, so the result doesn't depend on list order. Target and splashCoord are written
    /// as a side effect.
    /// </summary>
    protected int CheckAndSaveMinDistanceTarget(int minDistance, MapObject target) {
        int dist = GetDistanceToPos(target.Position);
        if (dist < minDistance || (ConfigConstants.include_ai8_fixes > 0 && Target != null && dist == minDistance && Target.GetAISortId() < target.GetAISortId())) {
            minDistance = dist;
            Target = target;
            SetSplashCoord();
        }
        return minDistance;
    }

    /// <summary>
    /// True means skip. Perks never target and are never targeted. A unit target must be another
    /// deployed, targetable unit of a kind this unit can reach; a building must be intact and pass
    /// CheckBuilding.
    /// </summary>
    public bool FilterTarget(MapObject target) {
        if (GetObjectType() == MapObjectType.Perk || target.GetObjectType() == MapObjectType.Perk) {
            return true;
        }
        Unit unitTarget = target as Unit;
        if (unitTarget != null) {
            return unitTarget == this || 
                !unitTarget.CanBeTarget() || !unitTarget.IsDeployed || 
                !CanAttackTargetflyingOrGround(unitTarget) || !CheckUnit(unitTarget);
        } else {
            return target == this || target.IsDestroyed || !CheckBuilding(target);
        }
    }

    protected virtual bool CheckBuilding(MapObject target) {
        return true;
    }

    protected virtual bool CheckUnit(MapObject obj) {
        return true;
    }

    /// <summary>
    /// Squared Euclidean distance without a square root: (0,0) to (3,4) gives 25, which is then
    /// compared against squared ranges.
    /// </summary>
    public int GetDistanceToPos(Int2 pos) {
        int dx = Position.x - pos.x;
        int dy = Position.y - pos.y;
        int dist = dx * dx + dy * dy;
        return dist;
    }

    /// <summary>
    /// Turns world grid coordinates into map indexes; returns null when there is no path map.
    /// </summary>
    public MapObject GetObjectForPosition(int x, int y) {
        MapObject result = null;
        UnitPath unitPath = UnitPath.GetPathMap(Code);
        if (unitPath != null) {
            result = unitPath.GetTargetForPosition(new Int2(x - unitPath.MapOffset, y - unitPath.MapOffset));
        }
        return result;
    }

    public virtual void PathChangedHandler() {
        UpdatePath();
    }

    /// <summary>
    /// NeedNewPath forces GetNewPath to rebuild, and _checkPathEveryMove, returned by the path map,
    /// forces a rebuild on every call.
    /// </summary>
    public bool NeedNewPath = true;
    protected bool _checkPathEveryMove;

    public void UpdatePath() {
        NeedNewPath = true;
    }

    private MapObject _previousFinalTarget = null;

    /// <summary>
    /// For a deployed unit, it rebuilds the path when forced, when off the last wave, or at the end
    /// of the path. It then re-targets if the target is gone, can't be targeted, or is a wall the
    /// unit doesn't favour. With no target it still marks the final cell's object with its bubble,
    /// and releases the previous final object's bubble if it owned it. NeedNewPath is cleared in
    /// every case.
    /// </summary>
    public virtual void GetNewPath() {
        if (IsDeployed) {
            UnitPath unitPath = UnitPath.GetPathMap(Code);
            if (_checkPathEveryMove || !unitPath.IsPositionWithinTheLastWave(Position) || NeedNewPath || IsEndOfPath()) {
                _pathIndex = 0;
                _path.Clear();
                _checkPathEveryMove = unitPath.GetPath(Position, _path);
            }
            MapObjectType favouriteType = GetFavouriteTarget();
            bool changeTarget = Target == null || !Target.CanBeTarget() || (Target.GetObjectType() == MapObjectType.Wall && favouriteType != MapObjectType.Wall);
            if (changeTarget) {
                SearchForTarget();
                EffectsControllerBaseHelper.OnTargetChange(EffectsController, this);
            }
            if (FinalPoint != null && Target == null) {
                MapObject actTarget = GetObjectForPosition(FinalPoint.x, FinalPoint.y);

                if (actTarget != null) {
                    TargetUpdateBubble(actTarget);
                }
                if (_previousFinalTarget != null && _previousFinalTarget != actTarget && _previousFinalTarget.TargetBubbleAttackerId == UnitIndex) {
                    _previousFinalTarget.ReturnTargetBubbleToPool();
                }
                _previousFinalTarget = actTarget;
            }
        }
        NeedNewPath = false;
    }

    /// <summary>
    /// Installs a ready-made path. The list itself is kept, not copied, and the every-move check is
    /// turned off.
    /// </summary>
    public void UpdatePathTwoPoints(List<Int2> path) {
        NeedNewPath = true;
        _pathIndex = 0;
        _checkPathEveryMove = false;
        _path = path;
        if (Path == null) {
            return;
        }
    }

    /// <summary>
    /// Uses the shared path map and does nothing for a null destination. A straight line is used
    /// when the unit stands on its military base or either end lies outside the borders. Otherwise
    /// it runs a pathfinding search that honours flying and walkable walls.
    /// </summary>
    public void BuildPath(Int2 destination) {
        if (destination == null) {
            return;
        }
        UnitPath unitPath = UnitPath.GetPathMap(100000);
        if (unitPath != null) {
            List<Int2>  path = new List<Int2>();
            bool outsideMap = Position.x < unitPath.LowBorder || Position.x >= unitPath.HighBorder || !(Position.y >= unitPath.LowBorder)
                || !(Position.y < unitPath.HighBorder) || destination.x < unitPath.LowBorder || destination.x >= unitPath.HighBorder || destination.y < unitPath.LowBorder || !(destination.y < unitPath.HighBorder);
            if (_militaryBaseCoords.Contains(Position) || outsideMap) {
                UnitPath.AddStraightPathToDestination(Position.x, Position.y, destination.x, destination.y, path, int.MaxValue);
            } else {
                unitPath.GetPathBetweenTwoPoints(Position, destination, path, IsFlying, WallsAreWalkable, true);
            }
            UpdatePathTwoPoints(path);
        }
    }
    /// <summary>
    /// Turns the model to face the target, or instantPos when there is none; a flying unit aims at
    /// the target's damage point. A zero direction leaves the rotation as it is, because Normalize
    /// leaves a too-short vector at zero.
    /// </summary>
    public void RotateModel(Vector3 instantPos) {
        if (RotationTransformBasic == null) {
            return;
        }

        Vector3 rotateTo = instantPos;
        if (Target != null) {
            if (IsFlying && Target.DamagePoint != null) {
                rotateTo = Target.DamagePoint.position;
            } else {
                rotateTo = Target.Position.ToVector3_XZ();
            }
        }
        Vector3 forwardVector = rotateTo - GetPositionWithOffset();
        forwardVector.Normalize();
        if (forwardVector == Vector3.zero) {
            return;
        }

        Quaternion rotation = Quaternion.LookRotation(forwardVector);
        if (RotationTransform != null) {
            RotationTransform.rotation = rotation;
        }
        if (RotationTransformBasic != null) {
            RotationTransformBasic.rotation = rotation;
        }
    }
    /// <summary>
    /// Picks a clip list by state and falls back to idle when attack or activation has none. Flying
    /// targets use their own list when it exists. With no animation component it returns an empty
    /// string.
    /// </summary>
    public override string GetAnimationForCurrentState() {
        string animationName = string.Empty;

        if (IsGeneralMovingState()) {
            animationName = SelectRandomAnimation(MovementAnimationsList);
        } else if (IsGeneralAttackState()) {
            //flying units don't have same animations to attack flying and ground units
            if (Target != null && Target.IsFlying && FlyingTargetAttackAnimationsList != null && FlyingTargetAttackAnimationsList.Length > 0) {
                animationName = SelectRandomAnimation(FlyingTargetAttackAnimationsList);
            } else {
                animationName = SelectRandomAnimation(AttackAnimationsList);
            }
            if (string.IsNullOrEmpty(animationName)) {
                animationName = SelectRandomAnimation(IdleAnimationsList);
            }
        } else if (ObjState is DeadState) {
            animationName = SelectRandomAnimation(DieAnimationsList);
        } else if (ObjState is SelfDestroyState) {
            animationName = SelectRandomAnimation(SelfDestroyAnimationsList);
        } else if (ObjState is ActivationState) {
            animationName = SelectRandomAnimation(ActivationAnimationsList);
            if (string.IsNullOrEmpty(animationName)) {
                animationName = SelectRandomAnimation(IdleAnimationsList);
            }
        } else if (ObjState is SwitchingState) {
            animationName = GetAnimationForSwitchingState();
        } else {
            animationName = SelectRandomAnimation(IdleAnimationsList);
        }
        return (AnimationItem == null && BasicAnimationItem == null) ? string.Empty : animationName;
    }

    public virtual string GetAnimationForSwitchingState() {
        return string.Empty;
    }

    /// <summary>
    /// The attack state starts continuous effects, enables their transforms and starts the laser.
    /// Death and self-destroy apply their effect and, if one was created, disable the unit's
    /// components.
    /// </summary>
    public override void EnableCurrentStateEffects() {
        if (IsGeneralAttackState()) {
            EffectsControllerBaseHelper.OnTargetChange(EffectsController, this);
            EffectsControllerBaseHelper.StartAttackContinuousffects(EffectsController);
            if (AttackTransformsContinuous != null) {
                for (int wl = 0; wl < AttackTransformsContinuous.Length; ++wl) {
                    EnableTransform(AttackTransformsContinuous[wl]);
                }
            }

            if (LaserContinuousAttackTransforms != null) {
                StartScalingContinuousLaserToTarget();
            }
        } else if (ObjState is DeadState) {
            ApplyDestroyEffect();
            if (_destroyEffect != null) {
                DisableAllComponents();
            }
        } else if (ObjState is SelfDestroyState) {
            ApplySelfDestroyEffect();
            if (_selfDestroyEffect != null) {
                DisableAllComponents();
            }
        }
    }

    public override void DisableCurrentStateEffects() {
        if (IsGeneralAttackState()) {
            DisableAttackContinuousEffects();
            if (LaserContinuousAttackTransforms != null) {
                StopScalingContinuousLaser();
            }
        }
    }

    public override MapObjectType GetObjectType() {
        return MapObjectType.Unit;
    }
    public override ObjectPrefabType GetPrefabType() {
        return ObjectPrefabType.Unit;
    }

    public virtual void ReadyToRoam(long time) {
        BuildPath(GetRallyPosition());
        SetState(new RoamingState(this));
    }

    /// <summary>
    /// Ground units aim level, while a flying unit facing a flying unit aims at that unit's height.
    /// </summary>
    public virtual Vector3 GetRotateTo() {
        Vector3 rotateTo = Vector3.zero;
        if (Target != null) {
            if (Target.DamagePoint != null) {
                rotateTo = Target.DamagePoint.position;
            } else {
                rotateTo = Target.Position.ToVector3_XZ();
            }
            if (!IsFlying) {
                rotateTo.y = 0;
            } else {
                var targetUnit = Target as Unit;
                if (targetUnit != null && targetUnit.IsFlying && Target.BasicTransform != null) {
                    rotateTo.y = targetUnit.BasicTransform.position.y;
                }
            }
        }
        return rotateTo;
    }

    /// <summary>
    /// Moves the grid position by the whole-cell part of the offset, truncated toward zero, and
    /// only when x or z is at least 1 in size. For example, (1.7, 0, -0.4) adds 1 to x and 0 to y.
    /// </summary>
    public void AddStackingOffsetToPosition() {
        if (Mathf.Abs(PositionOffset.x) >= 1 || Mathf.Abs(PositionOffset.z) >= 1) {
            Position.x += (int)PositionOffset.x;
            Position.y += (int)PositionOffset.z;
        }
    }

    public bool UpdateMilitaryBaseWhenArrived {
        get;
        set;
    }

    /// <summary>
    /// One-shot: on arrival the unit joins the base's unit list once, without duplicates, and the
    /// flag is then cleared.
    /// </summary>
    public void AddToMilitaryBase() {
        if (UpdateMilitaryBaseWhenArrived) {
            if (UnitMilitaryBase != null && !(UnitMilitaryBase as MilitaryBaseBuilderMapObject).Units.Contains(this)) {
                (UnitMilitaryBase as MilitaryBaseBuilderMapObject).Units.Add(this);
            }
            UpdateMilitaryBaseWhenArrived = false;
        }
    }

    public CallbackMapObject Retreated;
    private long _retreatTime;
    public void OnUnitRetreated() {
        if (Retreated != null) {
            Retreated(this);
        }
    }
    /// <summary>
    /// Marks the unit destroyed and freezes it before notifying listeners.
    /// </summary>
    public void Retreat(long time) {
        IsDestroyed = true;
        SetState(new FreezeState(this));
            OnUnitRetreated();
    }
    public void SetRetreatTime(long time) {
        _retreatTime = time;
    }
    /// <summary>
    /// Shows the retreat effect for the time left until _retreatTime by server time, divided by
    /// 1000. Nothing is shown if no time is set or it has already passed.
    /// </summary>
    protected override void InstatiateRetreatEffect() {
        if (_retreatTime == 0) {
            return;
        }
        long timeout = _retreatTime - MonoSingleton<SyncQueue>.@get.serverTime;
        if (timeout <= 0) {
            return;
        }
        Vector3 position = BasicTransform != null ? BasicTransform.position : Position.ToVector3_XZ();

        ObjectsPool.instance.request_effect_instantiation("4000001", "1", position, Quaternion.identity, UnitIndex, null, null, timeout / 1000f);
    }

    public bool AttackedByDefender;
    /// <summary>
    /// Returns the flag and clears it, so each defender hit is acted on once.
    /// </summary>
    public virtual bool GetAttackedByDefenderAndReset() {
        var result = AttackedByDefender;
        AttackedByDefender = false;
        return result;
    }

    /// <summary>
    /// Keeps only the vertical part of the offset as the local position, then faces a random point
    /// within 10 cells.
    /// </summary>
    public void RandomRotate() {
        var renderOffset = GetPositionWithOffset();
        renderOffset.x = 0;
        renderOffset.z = 0;

        if (ObjectTransform != null) {
            ObjectTransform.localPosition = renderOffset;
        }

        RotateModel(Int2.GetRandomPosOnRange(Position, 10).ToVector3_XZ() + renderOffset);
    }

    public override int GetHeroLevel() {
        if (IsHero()) {
            return (int)DictionaryUtils.GetValueOrDefault(Properties, "level", 0);
        } else {
            return base.GetHeroLevel();
        }
    }

    /// <summary>
    /// UnitIndex plus the role offset from GetAISortIdOffset.
    /// </summary>
    public override int GetAISortId() {
        int offset = UnitIndex + GetAISortIdOffset();

        return offset;
    }

    public int GetAISortIdOffset() {
        if (DefenderSquadUnit) {
            return DEFENDERS_ID_ADD;
        } else if (DefenderHero) {
            return DEFENDER_HERO_ID_ADD;
        } else if (AttackerHero) {
            return ATTACKER_HERO_ID_ADD;
        } else if (DefenderUnit) {
            return DEFENDER_UNIT_ID_ADD;
        } else if (SummonedUnit) {
            return SUMMONED_UNIT_ID_ADD;
        }

        return 0;
    }

    private long _stimPackBuffTill = 0;
    private bool _stimPackBuffWas = false;
    /// <summary>
    /// Stimpack end time; the flag makes CheckAndResetStimpackBuff run its reset only once.
    /// </summary>
    internal void SetStimpackDuration(long stimPackBuffTill) {
        _stimPackBuffTill = stimPackBuffTill;
        _stimPackBuffWas = true;

    }
    /// <summary>
    /// Once the end time has passed, clears the flag and drops the cached damage and move speed so
    /// they are recomputed without the buff. It runs on each attack and each step.
    /// </summary>
    public virtual void CheckAndResetStimpackBuff(long time) {
        if (!_stimPackBuffWas || _stimPackBuffTill > time ) {
            return;
        }
       
        _stimPackBuffWas = false;

        ResetDamage();
        ResetMoveSpeed();
    }

    /// <summary>
    /// Builds a negative index from the decimal digits of Code, x and y joined together: Code 12, x
    /// 3 and y 45 give 12345, so UnitIndex becomes -12345. If the joined text doesn't parse as an
    /// int, UnitIndex is left unchanged.
    /// </summary>
    internal void SetDeployIndex(Int2 deployPosition) {
        var id = 0;
        var x = deployPosition.x - MapView.MapOffset;
        var y = deployPosition.y - MapView.MapOffset;

        string result = string.Format("{0}{1}{2}", Code.ToString(), x.ToString(), y.ToString());
        if (int.TryParse(result, out id)) {
            UnitIndex = -id;
        }
    }
}

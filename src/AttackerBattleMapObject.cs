/*
 * Runs a battle object that picks targets, deals single-target or splash damage, launches bullets
 * and plays turret, laser and attack effects. Attack is the per-shot entry point. It counts the
 * shot and logs it. For splash it builds a per-cell damage map in _splashCoords, collects the
 * objects to hit into _targetsCoords against that map, and applies the damage. Every path then
 * checks self-destruction. Most config values are read lazily from Properties or GetBuffedProperty
 * and cached behind sentinel values. A cached value stays until it is reset, and only AttackSpeed
 * and Damage expose a reset. Visual settings come from one of two AttackInfoContainer sets, air or
 * ground, chosen by whether the target flies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AttackerBattleMapObject : BattleMapObject
{
	/// <summary>
	/// Percent of damage kept per ring of splash distance; Attack passes the same value, 75, as a
	/// literal to FillSplashCoords.
	/// </summary>
	protected const int DAMAGE_REDUCTION_COEFF = 75;

	/// <summary>
	/// Same value as the literal offset added to ObjectId to form effect ids in
	/// InstantiateDamageEffectAnyway and CreateGroundEffect when no target supplies an id.
	/// </summary>
	protected const int ID_ADD_FOR_MILITARY_BUILDINGS = 10000;

	/// <summary>
	/// Current target; assign it through Target so the air or ground attack info is switched to
	/// match.
	/// </summary>
	private MapObject _target;

	/// <summary>
	/// Set by Attack through DelayAttackBegin and cleared by DelayAttackEnd; read through
	/// DelayAttack.
	/// </summary>
	private bool _delayAttack;

	private bool _delaySwitch;

	/// <summary>
	/// Raised by the Triggered setter only on a change from false to true, with this object as the
	/// argument.
	/// </summary>
	public CallbackMapObject ObjectTriggered;

	private bool _triggered;

	/// <summary>
	/// Total attacks over the object's life; CheckAttackSelfDestruction compares it with
	/// AttacksBeforeDie.
	/// </summary>
	protected int AttacksCounter;

	private string[] _preferedTargetBuilding;

	/// <summary>
	/// Separate flag so that a missing PreferedTargetBuilding, which reads as null, is cached as
	/// well and not read again on each call.
	/// </summary>
	private bool _preferedTargetBuildingChecked;

	protected bool _canAttackAirTargets;

	/// <summary>
	/// The air flag below is only meaningful once this is set; the getter reads the AirTargets
	/// property a single time.
	/// </summary>
	protected bool _canAttackAirTargetsCached;

	protected bool _canAttackGroundTargets;

	protected bool _canAttackGroundTargetsCached;

	/// <summary>
	/// Candidate targets. CheckDistanceAndSetTargetForTurret adds and removes units,
	/// SearchForTarget takes the first entry, and RemoveFromTargetsIfTargetIsNotReacheableOrNotOk
	/// drops unreachable ones.
	/// </summary>
	public List<MapObject> Targets = new List<MapObject>();

	/// <summary>
	/// Groups of units scanned by the building splash path; each list is walked in key order, and a
	/// null dictionary is skipped.
	/// </summary>
	public SortedDictionary<int, List<MapObject>> UnitsTargets;

	public SortedDictionary<int, List<MapObject>> SquadUnitsTargets;

	/// <summary>
	/// Scanned together with DefenderHeroes at the end of the unit splash path.
	/// </summary>
	public SortedDictionary<int, List<MapObject>> DefendersUnitsTargets;

	public List<MapObject> AttackerHeroes;

	public List<MapObject> DefenderHeroes;

	public SortedDictionary<int, MapObject> BuildingsTargets;

	/// <summary>
	/// Centre cell of splash damage. SetTargetAndSplashCoord sets it from the target's or this
	/// object's own cell, and ResetTargetAndCoord nulls it.
	/// </summary>
	protected Int2 splashCoord;

	/// <summary>
	/// Null until GetFavouriteTarget parses it; after that it holds the parsed type or Unknown.
	/// </summary>
	private MapObjectType? _favouriteTarget;

	private bool _splashCoordToTarget;

	private bool _splashCoordToTargetCached;

	/// <summary>
	/// Cached value of SplashRadius squared plus one, which is the first excluded squared distance
	/// in CheckIfSplashDoesntReachCoord; it is computed once and never cleared.
	/// </summary>
	protected int? _squareRadius;

	/// <summary>
	/// Shared emitter for particle bullets, recreated when BulletCode changes;
	/// m_bulletLifeParticleCode holds the code it was made for.
	/// </summary>
	private BulletLifeParticle m_bulletLifeParticle;

	/// <summary>
	/// Duration, elapsed time and start height of the falling destroy effect in LiftDownDestroy; a
	/// zero value means not set yet.
	/// </summary>
	private float _destroyAnimationTime;

	private float _destroyDownTime;

	private float _destroyHeight;

	/// <summary>
	/// Debug cube marking the current target, created only on stage builds.
	/// </summary>
	private GameObject _targetCube;

	/// <summary>
	/// Current idle spin angle in degrees, kept in the range [0, 360).
	/// </summary>
	private float _angle;

	/// <summary>
	/// Coroutine jobs; each one is killed before a new one is stored, so at most one of each kind
	/// runs.
	/// </summary>
	private Job _rotateTurretJob;

	private Job _scalingContinuousLaserJob;

	private Job _scalingEveryAttackLaserJob;

	/// <summary>
	/// Index of the every-attack laser used when lasers are activated separately; it is advanced
	/// before each job starts.
	/// </summary>
	private int _laserIndex;

	/// <summary>
	/// Next attack transform for RestartAttackEffect to enable, cycling through
	/// AttackTransformsEveryAttack.
	/// </summary>
	private int _lastActivatedIndex;

	/// <summary>
	/// Attack info in use, pointing at m_GroundAttackInfo or m_AirAttackInfo; both are built lazily
	/// and then kept.
	/// </summary>
	protected AttackInfoContainer m_currentSetAttackInfo;

	protected AttackInfoContainer m_GroundAttackInfo;

	protected AttackInfoContainer m_AirAttackInfo;

	/// <summary>
	/// Attacks since the last ResetAttacksInOneState, exposed as AttacksInOneState.
	/// </summary>
	private int _attacksInOneStateCounter;

	/// <summary>
	/// Cached config values. -1 means not read yet, and the getters cache only non-negative
	/// results, so a negative config value is read again on every call.
	/// </summary>
	private int _attackSpeed = -1;

	private int _attackDelay = -1;

	private int _switchDelay = -1;

	protected int _attackRange = -1;

	private int _realAttackRange = -1;

	private int _activationTime = -1;

	private int _triggerTime = -1;

	private int _triggerRadius = -1;

	private int _minAttackRange = -1;

	/// <summary>
	/// int.MaxValue marks a value not read yet (ResetDamage); SetDamage overrides the config value.
	/// </summary>
	private int _damage = int.MaxValue;

	/// <summary>
	/// int.MinValue means not read yet; a value of 0 after reading means there is no attack limit.
	/// </summary>
	private int _attacksBeforeDie = int.MinValue;

	private int _preferedTargetDamageMod = -1;

	private int _splashRadius = -1;

	/// <summary>
	/// Splash cell each object was assigned to in FillTargetsForUnitsSplash, so that a later cell
	/// with more damage can take the object over.
	/// </summary>
	private Dictionary<MapObject, Int2> _addedObjectsForSplash = new Dictionary<MapObject, Int2>();

	/// <summary>
	/// Objects to damage, grouped by the cell they were collected under; DealSplashDamage only hits
	/// cells that also appear in _splashCoords.
	/// </summary>
	protected Dictionary<Int2, List<MapObject>> _targetsCoords = new Dictionary<Int2, List<MapObject>>();

	/// <summary>
	/// Objects already collected for this attack, which keeps any object from being damaged twice.
	/// </summary>
	protected List<MapObject> _addedObjects = new List<MapObject>();

	/// <summary>
	/// Damage per cell for the current attack, filled by FillSplashCoords.
	/// </summary>
	protected Dictionary<Int2, int> _splashCoords = new Dictionary<Int2, int>();

	/// <summary>
	/// -1 means no particle emitter exists.
	/// </summary>
	private int m_bulletLifeParticleCode = -1;

	/// <summary>
	/// Shot point used by the last bullet; it starts at -1 so the first bullet uses index 0.
	/// </summary>
	private int _lastShotPoint = -1;

	/// <summary>
	/// Squared ranges cached on first use, with int.MinValue meaning not computed. They are never
	/// reset, so calling SetRange after the first distance check leaves _attackRangePow2 unchanged.
	/// </summary>
	private int _attackRangePow2 = int.MinValue;

	private int _minAttackRangePow2 = int.MinValue;

	private int _attackDistancePow2 = int.MinValue;

	/// <summary>
	/// Tilt applied to the vertical transform; identity means the idle spin has not computed it
	/// yet.
	/// </summary>
	private Quaternion _upQuaternion = Quaternion.identity;

	public override bool ActiveInBattle()
	{
		return true;
	}

	/// <summary>
	/// Setting a non-null target switches the attack info to air or ground; setting null leaves the
	/// previous info selected.
	/// </summary>
	public MapObject Target
	{
		get
		{
			return _target;
		}
		set
		{
			_target = value;
			if (_target != null)
			{
				SetupCurrentAttackInfo(_target.IsFlying);
			}
		}
	}

	/// <summary>
	/// The buffed value is read once; ResetAttackSpeed forces it to be read again.
	/// </summary>
	public int AttackSpeed
	{
		get
		{
			if (_attackSpeed >= 0)
			{
				return _attackSpeed;
			}
			_attackSpeed = GetBuffedProperty("AttackSpeed");
			return _attackSpeed;
		}
	}

	public void ResetAttackSpeed()
	{
		_attackSpeed = -1;
	}

	public int AttackDelay
	{
		get
		{
			if (_attackDelay >= 0)
			{
				return _attackDelay;
			}
			_attackDelay = GetBuffedProperty("AttackDelay");
			return _attackDelay;
		}
	}

	public bool DelayAttack
	{
		get
		{
			return _delayAttack;
		}
	}

	/// <summary>
	/// The time argument is not used; only the flag is cleared.
	/// </summary>
	public void DelayAttackEnd(long time)
	{
		_delayAttack = false;
	}

	public void DelayAttackBegin()
	{
		_delayAttack = true;
	}

	public int SwitchDelay
	{
		get
		{
			if (_switchDelay >= 0)
			{
				return _switchDelay;
			}
			_switchDelay = GetBuffedProperty("SwitchDelay");
			return _switchDelay;
		}
	}

	public bool DelaySwitch
	{
		get
		{
			return _delaySwitch;
		}
	}

	public virtual void DelaySwitchEnd(long time)
	{
		_delaySwitch = false;
	}

	public virtual void DelaySwitchBegin(long time)
	{
		_delaySwitch = true;
	}

	/// <summary>
	/// Buffed AttackRange integer-divided by 40, so 130 gives 3. SetRange replaces the cached
	/// value, and RealAttackRange does not see that change.
	/// </summary>
	public virtual int AttackRange
	{
		get
		{
			if (_attackRange >= 0)
			{
				return _attackRange;
			}
			_attackRange = GetBuffedProperty("AttackRange") / 40;
			return _attackRange;
		}
	}

	/// <summary>
	/// The configured range in cells, which SetRange does not change.
	/// </summary>
	public int RealAttackRange
	{
		get
		{
			if (_realAttackRange >= 0)
			{
				return _realAttackRange;
			}
			_realAttackRange = GetBuffedProperty("AttackRange") / 40;
			return _realAttackRange;
		}
	}

	public void SetRange(int range)
	{
		_attackRange = range;
	}

	public int ActivationTime
	{
		get
		{
			if (_activationTime >= 0)
			{
				return _activationTime;
			}
			// Raw activate_time value, not divided; 0 when the property is absent.
			_activationTime = (int)DictionaryUtils.GetValueOrDefault(Properties, "activate_time", 0);
			return _activationTime;
		}
	}

	public int TriggerTime
	{
		get
		{
			if (_triggerTime >= 0)
			{
				return _triggerTime;
			}
			_triggerTime = (int)DictionaryUtils.GetValueOrDefault(Properties, "trigger_time", 0);
			return _triggerTime;
		}
	}

	public int TriggerRadius
	{
		get
		{
			if (_triggerRadius >= 0)
			{
				return _triggerRadius;
			}
			// Divided by 40 like the range, so a raw value of 100 gives 2.
			_triggerRadius = (int)DictionaryUtils.GetValueOrDefault(Properties, "trigger_radius", 0) / 40;
			return _triggerRadius;
		}
	}

	protected void OnTriggered()
	{
		if (ObjectTriggered != null)
		{
			ObjectTriggered(this);
		}
	}

	/// <summary>
	/// The setter fires ObjectTriggered only on a change from false to true; setting true again
	/// does nothing.
	/// </summary>
	public bool Triggered
	{
		get
		{
			return _triggered;
		}
		set
		{
			bool wasTriggered = _triggered;
			_triggered = value;
			if (_triggered && !wasTriggered)
			{
				OnTriggered();
			}
		}
	}

	/// <summary>
	/// Moves to ActivationState; Activate later moves to AttackState.
	/// </summary>
	public virtual void Trigger(long time)
	{
		SetState(new ActivationState(this));
	}

	public virtual void Activate(long time)
	{
		SetState(new AttackState(this));
	}

	/// <summary>
	/// Read through GetBuffedProperty on every call, unlike the cached values.
	/// </summary>
	public int SwitchPeriod
	{
		get
		{
			return GetBuffedProperty("SwitchPeriod");
		}
	}

	/// <summary>
	/// Ends the switch delay; subclasses may add more work.
	/// </summary>
	public virtual void Switch(long time)
	{
		DelaySwitchEnd(time);
	}

	public int MinAttackRange
	{
		get
		{
			if (_minAttackRange >= 0)
			{
				return _minAttackRange;
			}
			// Raw MinAttackRange divided by 40; 0 when absent, which lets CheckDistanceToPosition
			// accept any short distance.
			_minAttackRange = (int)DictionaryUtils.GetValueOrDefault(Properties, "MinAttackRange", 0) / 40;
			return _minAttackRange;
		}
	}

	public int Damage
	{
		get
		{
			if (_damage != int.MaxValue)
			{
				return _damage;
			}
			_damage = GetBuffedProperty("Damage");
			return _damage;
		}
	}

	public void SetDamage(int dmg)
	{
		_damage = dmg;
	}

	public void ResetDamage()
	{
		_damage = int.MaxValue;
	}

	public int AttacksCounterProp
	{
		get
		{
			return AttacksCounter;
		}
	}

	public int AttacksBeforeDie
	{
		get
		{
			if (_attacksBeforeDie != int.MinValue)
			{
				return _attacksBeforeDie;
			}
			_attacksBeforeDie = (int)DictionaryUtils.GetValueOrDefault(Properties, "AttacksBeforeDie", 0);
			return _attacksBeforeDie;
		}
	}

	/// <summary>
	/// Multiplies damage in DealDamage and DealSplashDamage when the target matches
	/// GetFavouriteTarget; the value is read once, and a missing value is cached as 0.
	/// </summary>
	public int PreferedTargetDamageMod
	{
		get
		{
			if (_preferedTargetDamageMod >= 0)
			{
				return _preferedTargetDamageMod;
			}
			_preferedTargetDamageMod = (int)DictionaryUtils.GetValueOrDefault(Properties, "PreferedTargetDamageMod", 0);
			return _preferedTargetDamageMod;
		}
	}

	/// <summary>
	/// GetFavouriteTarget uses only the first entry of this array.
	/// </summary>
	public string[] PreferedTargetBuilding
	{
		get
		{
			if (_preferedTargetBuildingChecked)
			{
				return _preferedTargetBuilding;
			}
			_preferedTargetBuilding = DictionaryUtils.GetValueOrDefault(Properties, "PreferedTargetBuilding", null) as string[];
			_preferedTargetBuildingChecked = true;
			return _preferedTargetBuilding;
		}
	}

	public bool EffectOnGround
	{
		get
		{
			// Without GOPropertiesCommon, this getter and the next three return false or -1.
			if (GOPropertiesCommon == null)
			{
				return false;
			}
			return GOPropertiesCommon.EffectOnGround;
		}
	}

	public int MarkerOnGroundEffectCode
	{
		get
		{
			if (GOPropertiesCommon == null)
			{
				return -1;
			}
			return GOPropertiesCommon.MarkerOnGroundEffectCode;
		}
	}

	public int MarkerOnGroundEffectVersion
	{
		get
		{
			if (GOPropertiesCommon == null)
			{
				return -1;
			}
			return GOPropertiesCommon.MarkerOnGroundEffectVersion;
		}
	}

	public bool GroundEffectOnActivation
	{
		get
		{
			if (GOPropertiesCommon == null)
			{
				return false;
			}
			return GOPropertiesCommon.GroundEffectOnActivation;
		}
	}

	public virtual bool CanAttackAirTargets
	{
		get
		{
			if (_canAttackAirTargetsCached)
			{
				return _canAttackAirTargets;
			}
			_canAttackAirTargets = (bool)DictionaryUtils.GetValueOrDefault(Properties, "AirTargets", false);
			_canAttackAirTargetsCached = true;
			return _canAttackAirTargets;
		}
	}

	public virtual bool CanAttackGroundTargets
	{
		get
		{
			if (_canAttackGroundTargetsCached)
			{
				return _canAttackGroundTargets;
			}
			_canAttackGroundTargets = (bool)DictionaryUtils.GetValueOrDefault(Properties, "GroundTargets", false);
			_canAttackGroundTargetsCached = true;
			return _canAttackGroundTargets;
		}
	}

	/// <summary>
	/// Buffed SplashRadius divided by 40; any positive value makes Attack take the splash path.
	/// </summary>
	public int SplashRadius
	{
		get
		{
			if (_splashRadius >= 0)
			{
				return _splashRadius;
			}
			_splashRadius = GetBuffedProperty("SplashRadius") / 40;
			return _splashRadius;
		}
	}

	/// <summary>
	/// Creates a new algorithm on each call; a parabolic one gets its peak height from
	/// GOPropertiesCommon.
	/// </summary>
	public ModelMovementAlgorithm GetBulletMovementAlgorithm()
	{
		ModelMovementAlgorithm movementAlgorithm = MovementAlgorithmsCreator.Create(BulletMovementAlgortihmName);
		if (movementAlgorithm is ParabolicMovementAlgorithm && GOPropertiesCommon != null)
		{
			(movementAlgorithm as ParabolicMovementAlgorithm).Height = GOPropertiesCommon.ParabolicBulletMaxHeight;
		}
		return movementAlgorithm;
	}

	/// <summary>
	/// Starts the attack delay and counts the attack before anything else, so the counters grow
	/// even when there is nothing to hit. On the splash path the order matters: the damage map is
	/// filled first, old collections are then cleared, objects are collected against that map, and
	/// damage is dealt last. Without a splash radius and with no target, only the delay and the
	/// counters change.
	/// </summary>
	public virtual void Attack(long time)
	{
		DelayAttackBegin();
		AttacksCounter++;
		_attacksInOneStateCounter++;
		MapObjectType favouriteTarget = GetFavouriteTarget();
		// Splash path; the log entry carries no victim id (-1).
		if (SplashRadius > 0)
		{
			if (GetObjectType() == MapObjectType.Unit)
			{
				if ((this as Unit).ShouldLog())
				{
					BattleLogBuilder.Instance().AddEntryUnit(Code, (this as Unit).UnitIndex, time, UnitLogAction.A, (this as Unit).IsHero(), -1);
				}
			}
			else
			{
				BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.A, -1);
			}
			// With no centre or no target, the effect still plays, the target is dropped and the
			// attack still counts toward self-destruction.
			if (splashCoord == null || Target == null)
			{
				DamageEffectOnAttack();
				ResetTargetAndCoord();
				CheckAttackSelfDestruction(time);
				return;
			}
			// Recentres on the target's current cell so a moving target is hit where it stands
			// now.
			if (SplashCoordToTarget)
			{
				splashCoord = new Int2(Target.Position);
			}
			FillSplashCoords(75);
			ClearSplashData();
			// A unit attacker hits map objects on the splash cells plus defender units; any other
			// attacker hits attacker-side units.
			if (GetObjectType() == MapObjectType.Unit)
			{
				FillTargetsForUnitsSplash();
			}
			else
			{
				FillTargetsForBuildingsSplash();
			}
			DamageEffectOnAttack();
			DealSplashDamage(time, favouriteTarget);
			CheckAttackSelfDestruction(time);
			// Checked after damage, so a target killed by this shot is dropped.
			if (!Target.CanBeTarget())
			{
				ResetTargetAndCoord();
			}
		}
		else if (Target != null)
		{
			if (GetObjectType() == MapObjectType.Unit)
			{
				if ((this as Unit).ShouldLog())
				{
					BattleLogBuilder.Instance().AddEntryUnit(Code, (this as Unit).UnitIndex, time, UnitLogAction.A, (this as Unit).IsHero(), Target.ObjectId);
				}
			}
			else
			{
				BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.A, (Target as Unit).UnitIndex);
			}
			// A target that can no longer be hit still gets the effect and the self-destruction
			// check, but no damage.
			if (!Target.CanBeTarget())
			{
				DamageEffectOnAttack();
				ResetTargetAndCoord();
				CheckAttackSelfDestruction(time);
				return;
			}
			DamageEffectOnAttack();
			DealDamage(time, favouriteTarget);
		}
	}

	/// <summary>
	/// Covers instant hits only: with bullets the effect is not played here, and it is skipped when
	/// DamageEffectOnEnterAttack is set.
	/// </summary>
	protected void DamageEffectOnAttack()
	{
		if (NumberOfBullets == 0 && !DamageEffectOnEnterAttack)
		{
			InstantiateDamageEffectAnyway(false, Vector3.zero);
		}
	}

	public void ResetTargetAndCoord()
	{
		Target = null;
		splashCoord = null;
	}

	/// <summary>
	/// Returns false when the current target is unreachable, removing it from Targets. It also
	/// returns false when the target is not of the favourite unit class but another candidate is.
	/// Example: favourite class 5, current target class 3, and a class-5 unit in Targets gives
	/// false.
	/// </summary>
	public virtual bool CheckTarget()
	{
		if (RemoveFromTargetsIfTargetIsNotReacheableOrNotOk(Target))
		{
			return false;
		}
		MapObjectType favouriteTarget = GetFavouriteTarget();
		if (!TargetIsUnitAndFavourite(Target, favouriteTarget))
		{
			for (int i = 0; i < Targets.Count; i++)
			{
				if (TargetIsUnitAndFavourite(Targets[i], favouriteTarget))
				{
					return false;
				}
			}
		}
		return true;
	}

	protected bool RemoveFromTargetsIfTargetIsNotReacheableOrNotOk(MapObject target)
	{
		bool notReacheable = IsNotTargetReacheable(target);
		if (notReacheable && target != null)
		{
			Targets.Remove(target);
		}
		return notReacheable;
	}

	/// <summary>
	/// Unreachable means null, not targetable, or a Unit outside the range ring; a non-unit target
	/// skips the distance check.
	/// </summary>
	protected bool IsNotTargetReacheable(MapObject target)
	{
		return target == null || !target.CanBeTarget() || (target is Unit && !CheckDistanceToPosition(GetTrueDistance(target as Unit)));
	}

	/// <summary>
	/// Parses the first PreferedTargetBuilding entry as a MapObjectType once; a missing or
	/// unparsable entry caches Unknown.
	/// </summary>
	protected MapObjectType GetFavouriteTarget()
	{
		if (_favouriteTarget.HasValue)
		{
			return _favouriteTarget.Value;
		}
		_favouriteTarget = MapObjectType.Unknown;
		MapObjectType parsedValue;
		if (PreferedTargetBuilding != null && PreferedTargetBuilding.Length > 0 && EnumUtils.TryParse<MapObjectType>(PreferedTargetBuilding[0], out parsedValue))
		{
			_favouriteTarget = parsedValue;
		}
		return _favouriteTarget.Value;
	}

	/// <summary>
	/// Multiplies damage by PreferedTargetDamageMod when the target's object type equals the
	/// favourite or its unit class id does; Damage 40 with modifier 3 gives 120. A target that is
	/// not a BattleMapObject is only logged, yet the self-destruction check and the target reset
	/// still run.
	/// </summary>
	protected virtual void DealDamage(long time, MapObjectType favouriteTarget)
	{
		if (Target == null)
		{
			fxLog.Warn(this, "WARN: Trying to deal damage without having a target");
			return;
		}
		int damage = Damage;
		if (favouriteTarget == Target.GetObjectType() || TargetIsUnitAndFavourite(Target, favouriteTarget))
		{
			damage *= PreferedTargetDamageMod;
		}
		if (!(Target is BattleMapObject))
		{
			fxLog.Warn(this, string.Format("Target is not BattleMapObject. Target is {0}. Attacker is {1}. Attacker ObjId {2}", Target, this, ObjectId));
		}
		else
		{
			(Target as BattleMapObject).ReceiveDamage(damage, time, false, Code, IsItAttacker());
		}
		CheckAttackSelfDestruction(time);
		if (!Target.CanBeTarget())
		{
			ResetTargetAndCoord();
		}
	}

	/// <summary>
	/// Compares the favourite enum's numeric value with the unit's ClassId; Any and Unknown never
	/// match.
	/// </summary>
	protected bool TargetIsUnitAndFavourite(MapObject target, MapObjectType favouriteTarget)
	{
		if (target == null || favouriteTarget == MapObjectType.Any || favouriteTarget == MapObjectType.Unknown)
		{
			return false;
		}
		return target is Unit && (int)favouriteTarget == target.ClassId;
	}

	/// <summary>
	/// Clears the collected objects but not _splashCoords, which FillSplashCoords clears and
	/// rebuilds itself.
	/// </summary>
	protected void ClearSplashData()
	{
		_targetsCoords.Clear();
		_addedObjects.Clear();
		_addedObjectsForSplash.Clear();
	}

	/// <summary>
	/// Each object takes the damage of the cell it was collected under. Objects whose cell is not
	/// in _splashCoords are skipped, which is how units beyond splash reach are left out. The
	/// favourite bonus here checks only the object type, not the unit class.
	/// </summary>
	protected virtual void DealSplashDamage(long time, MapObjectType favouriteTarget)
	{
		foreach (Int2 key in _targetsCoords.Keys)
		{
			if (!_splashCoords.ContainsKey(key))
			{
				continue;
			}
			for (int i = 0; i < _targetsCoords[key].Count; i++)
			{
				MapObject mapObject = _targetsCoords[key][i];
				BattleMapObject battleMapObject = mapObject as BattleMapObject;
				int damage = _splashCoords[key];
				if (favouriteTarget == mapObject.GetObjectType())
				{
					damage *= PreferedTargetDamageMod;
				}
				battleMapObject.ReceiveDamage(damage, time, true, Code, IsItAttacker());
			}
		}
	}

	/// <summary>
	/// Picks the effect position in priority order. It starts with the splash centre, or inPos when
	/// there is none, and inPos wins if useInPos is set. Then, when no transform is given and
	/// closest-coord is off, target-centred or non-splash attacks use the target's damage point,
	/// and non-splash ones also follow it; for a flying target only the damage point's height is
	/// taken. Ground effects on non-flying targets are flattened to y 0 and detached, and
	/// closest-coord effects are always detached.
	/// </summary>
	public virtual void InstantiateDamageEffectAnyway(bool useInPos = false, Vector3 inPos = default(Vector3), Transform targetTransform = null)
	{
		Vector3 targetPos = inPos;
		if (splashCoord != null)
		{
			targetPos = splashCoord.ToVector3_XZ();
		}
		float width = 1f;
		// The id is this object's ObjectId plus 10000 unless a target exists; then it is the
		// target's ObjectId, or its UnitIndex for units.
		int effectId = ObjectId + 10000;
		bool targetIsFlying = Target != null && Target.IsFlying;
		if (Target != null)
		{
			effectId = ((Target.GetObjectType() != MapObjectType.Unit) ? Target.ObjectId : (Target as Unit).UnitIndex);
			width = Target.Width;
		}
		if (useInPos)
		{
			targetPos = inPos;
		}
		bool closestCoord = ClosestSplashCoord();
		if (targetTransform == null && !closestCoord)
		{
			if ((SplashCoordToTarget || SplashRadius == 0) && Target != null && Target.DamagePoint != null)
			{
				targetPos = Target.DamagePoint.position;
				if (SplashRadius == 0)
				{
					targetTransform = Target.DamagePoint;
				}
			}
			else if (targetIsFlying && Target != null && Target.DamagePoint != null)
			{
				targetPos.y = Target.DamagePoint.position.y;
			}
		}
		if (EffectOnGround && !targetIsFlying)
		{
			targetPos.y = 0f;
			targetTransform = null;
		}
		if (closestCoord)
		{
			targetTransform = null;
		}
		InstantiateDamageEffect(targetPos, width, effectId, targetTransform);
	}

	/// <summary>
	/// Returns when neither code is set. It uses the ground code pair unless the target flies and
	/// has a GameObject.
	/// </summary>
	protected void InstantiateDamageEffect(Vector3 targetPos, float width, int id, Transform ownerTransform, float time_to_live_external = 0f)
	{
		if (DamageEffectCode == -1 && GroundDamageEffectCode == -1)
		{
			return;
		}
		string effectCode = GroundDamageEffectCode.ToString();
		string effectVersion = GroundDamageEffectCodeVersion.ToString();
		Vector3 direction = targetPos - Position.ToVector3_XZ();
		Quaternion damageEffectRotation = GetDamageEffectRotation(direction);
		if (Target != null && Target.GameObject != null && Target.IsFlying)
		{
			effectCode = DamageEffectCode.ToString();
			effectVersion = DamageEffectCodeVersion.ToString();
		}
		ObjectsPool.instance.request_effect_instantiation(effectCode, effectVersion, targetPos, damageEffectRotation, id, ownerTransform, effectCode + ".explosion", time_to_live_external);
	}

	/// <summary>
	/// A zero direction keeps identity, since LookRotation needs a non-zero vector.
	/// </summary>
	protected virtual Quaternion GetDamageEffectRotation(Vector3 direction)
	{
		Quaternion result = Quaternion.identity;
		if (direction != Vector3.zero)
		{
			result = Quaternion.LookRotation(direction);
		}
		return result;
	}

	/// <summary>
	/// Inside range the unit is added once and, while searching, becomes the target and starts
	/// activation; outside range it is removed.
	/// </summary>
	public virtual void CheckDistanceAndSetTargetForTurret(Unit unit, long time)
	{
		Vector2 trueDistance = GetTrueDistance(unit);
		if (CheckDistanceToPosition(trueDistance))
		{
			if (!Targets.Contains(unit))
			{
				Targets.Add(unit);
			}
			if (ObjState is SearchingForTargetState)
			{
				SetTargetAndActivationState(unit, time);
			}
		}
		else
		{
			Targets.Remove(unit);
		}
	}

	/// <summary>
	/// LastActionAt never moves backwards.
	/// </summary>
	public void SetTargetAndActivationState(MapObject target, long time)
	{
		SetTargetAndSplashCoord(target);
		LastActionAt = Math.Max(time, LastActionAt);
		SetState(new ActivationState(this));
	}

	/// <summary>
	/// Collects attacker-side units: regular, squad and heroes.
	/// </summary>
	protected virtual void FillTargetsForBuildingsSplash()
	{
		FillTargetsForBuildingsSplashForTargets(UnitsTargets);
		FillTargetsForBuildingsSplashForTargets(SquadUnitsTargets);
		FillTargetsForBuildingsSplashForTargetsLIST(AttackerHeroes);
	}

	protected void FillTargetsForBuildingsSplashForTargets(SortedDictionary<int, List<MapObject>> targets)
	{
		if (targets == null)
		{
			return;
		}
		foreach (int key in targets.Keys)
		{
			FillTargetsForBuildingsSplashForTargetsLIST(targets[key]);
		}
	}

	/// <summary>
	/// Skips non-units, undeployed units, Perks and anything already collected. Each unit is keyed
	/// by its own cell, so only units standing on a cell in _splashCoords are damaged later.
	/// </summary>
	protected void FillTargetsForBuildingsSplashForTargetsLIST(List<MapObject> targets)
	{
		if (targets == null)
		{
			return;
		}
		for (int i = 0; i < targets.Count; i++)
		{
			MapObject mapObject = targets[i];
			Unit unit = mapObject as Unit;
			if (unit == null || !unit.IsDeployed || unit is Perk || _addedObjects.Contains(mapObject))
			{
				continue;
			}
			bool canAttack = CanAttackTargetflyingOrGround(unit);
			if (canAttack)
			{
				Int2 key = new Int2(mapObject.Position);
				if (!_targetsCoords.ContainsKey(mapObject.Position))
				{
					_targetsCoords.Add(key, new List<MapObject>());
				}
				_targetsCoords[key].Add(mapObject);
				_addedObjects.Add(mapObject);
			}
		}
	}

	/// <summary>
	/// For each splash cell inside the path map, finds the original map object covering that cell.
	/// A multi-cell object can cover several splash cells, and it stays under the cell with the
	/// most damage: a building on cells worth 150 and 200 ends up under the 200 cell, and a tie
	/// keeps the first cell. Defender units and heroes are then added by their own cells.
	/// </summary>
	protected virtual void FillTargetsForUnitsSplash()
	{
		UnitPath pathMap = UnitPath.GetPathMap(Code);
		foreach (Int2 key in _splashCoords.Keys)
		{
			if (!pathMap.IsCoordWithinMap(key.x) || !pathMap.IsCoordWithinMap(key.y))
			{
				continue;
			}
			// The grid is indexed from MapOffset, so cell (x, y) is stored at [x - MapOffset, y -
			// MapOffset].
			if (pathMap.OriginalMapObjectsByPosition[key.x - pathMap.MapOffset, key.y - pathMap.MapOffset] == null)
			{
				continue;
			}
			MapObject mapObject = pathMap.OriginalMapObjectsByPosition[key.x - pathMap.MapOffset, key.y - pathMap.MapOffset];
			BattleMapObject battleMapObject = mapObject as BattleMapObject;
			if (battleMapObject == null)
			{
				continue;
			}
			if (_addedObjects.Contains(mapObject))
			{
				Int2 previousKey = _addedObjectsForSplash[mapObject];
				int previousDamage = _splashCoords[previousKey];
				int currentDamage = _splashCoords[key];
				if (previousDamage >= currentDamage)
				{
					continue;
				}
				_addedObjects.Remove(mapObject);
				_targetsCoords[previousKey].Remove(mapObject);
			}
			bool canAttack = CanAttackTargetflyingOrGround(mapObject);
			if (canAttack)
			{
				if (!_targetsCoords.ContainsKey(key))
				{
					_targetsCoords.Add(key, new List<MapObject>());
				}
				_targetsCoords[key].Add(mapObject);
				_addedObjectsForSplash[mapObject] = key;
				_addedObjects.Add(mapObject);
			}
		}
		FillTargetsForBuildingsSplashForTargets(DefendersUnitsTargets);
		FillTargetsForBuildingsSplashForTargetsLIST(DefenderHeroes);
	}

	/// <summary>
	/// Read once from splash_coord_to_target; when true, Attack recentres on the target and effects
	/// use its damage point.
	/// </summary>
	public bool SplashCoordToTarget
	{
		get
		{
			if (_splashCoordToTargetCached)
			{
				return _splashCoordToTarget;
			}
			_splashCoordToTarget = (bool)DictionaryUtils.GetValueOrDefault(Properties, "splash_coord_to_target", false);
			_splashCoordToTargetCached = true;
			return _splashCoordToTarget;
		}
	}

	/// <summary>
	/// Builds the per-cell damage map around GetSplashCoordFixed. A cell is kept when i*i + j*j is
	/// at most SplashRadius squared. Damage falls by reductionCoeff percent per ring, the ring
	/// being max(|i|, |j|), with integer division. Example with damage 200, coefficient 75 and
	/// radius 2: the centre gets 200, (1,0) and (1,1) get 150, (2,0) gets 200*5625/10000 = 112, and
	/// (2,1) is dropped because 5 reaches the cached limit 5.
	/// </summary>
	protected virtual void FillSplashCoords(int reductionCoeff, int splashRadius = -1, int damage = -1)
	{
		if (splashRadius == -1)
		{
			splashRadius = SplashRadius;
		}
		if (damage == -1)
		{
			damage = Damage;
		}
		_splashCoords.Clear();
		// The radius limit comes from SplashRadius, not from the splashRadius argument, and is
		// cached on the first call.
		if (!_squareRadius.HasValue)
		{
			_squareRadius = SplashRadius * SplashRadius + 1;
		}
		Int2 splashCoordFixed = GetSplashCoordFixed();
		for (int i = -splashRadius; i <= splashRadius; i++)
		{
			for (int j = -splashRadius; j <= splashRadius; j++)
			{
				int multiplier = 1;
				int divider = 1;
				if (CheckIfSplashDoesntReachCoord(i, j))
				{
					continue;
				}
				int coordDamage = damage;
				Int2 key = new Int2(splashCoordFixed.x + i, splashCoordFixed.y + j);
				// A coefficient of 1 means no falloff, so every kept cell gets full damage.
				if (key == splashCoordFixed || reductionCoeff == 1)
				{
					coordDamage = damage;
				}
				else
				{
					for (int k = Math.Max(Math.Abs(i), Math.Abs(j)); k > 0; k--)
					{
						multiplier *= reductionCoeff;
						divider *= 100;
					}
					coordDamage = coordDamage * multiplier / divider;
				}
				_splashCoords.Add(key, coordDamage);
			}
		}
	}

	/// <summary>
	/// The splash centre, moved onto the target cell nearest this object when closest_splash_coord
	/// applies.
	/// </summary>
	public Int2 GetSplashCoordFixed()
	{
		Int2 result = splashCoord;
		if (ClosestSplashCoord())
		{
			result = GetClosestCoordToSplashCoord();
		}
		return result;
	}

	/// <summary>
	/// True for cells at or beyond the cached radius limit; with no limit cached, every cell counts
	/// as reached.
	/// </summary>
	protected virtual bool CheckIfSplashDoesntReachCoord(int x, int y)
	{
		return _squareRadius.HasValue && _squareRadius.Value <= x * x + y * y;
	}

	protected Int2 GetClosestCoordToSplashCoord()
	{
		return GetClosestCoordFromTargetToPos(Target, splashCoord);
	}

	/// <summary>
	/// Returns a copy of defaultResult unless the target is multi-cell and defaultResult is one of
	/// its cells. In that case it scans the target's cells for the smallest squared distance to
	/// this object's Position, skipping any cell equal to Position, and ties keep the earlier pick.
	/// Example: own cell (0,0), target cells (3,3), (2,3), (3,2), (2,2) and default (3,3) give
	/// (2,2) at distance 8.
	/// </summary>
	public Int2 GetClosestCoordFromTargetToPos(MapObject target, Int2 defaultResult)
	{
		Int2 result = new Int2(defaultResult);
		if (target == null || (target.Width == 1 && target.Height == 1))
		{
			return result;
		}
		List<Int2> objectCoords = target.GetObjectCoords();
		if (!objectCoords.Contains(defaultResult))
		{
			return result;
		}
		int dx = defaultResult.x - Position.x;
		int dy = defaultResult.y - Position.y;
		int minDistance = dx * dx + dy * dy;
		for (int i = 0; i < objectCoords.Count; i++)
		{
			if (!(objectCoords[i] == Position))
			{
				dx = objectCoords[i].x - Position.x;
				dy = objectCoords[i].y - Position.y;
				int distance = dx * dx + dy * dy;
				if (distance < minDistance)
				{
					minDistance = distance;
					result.x = objectCoords[i].x;
					result.y = objectCoords[i].y;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Read from Properties on every call; false when the splash centre is this object's own cell.
	/// </summary>
	protected bool ClosestSplashCoord()
	{
		return (bool)DictionaryUtils.GetValueOrDefault(Properties, "closest_splash_coord", false) && Position != splashCoord;
	}

	/// <summary>
	/// An AttacksBeforeDie of 0 or less means unlimited attacks. Once AttacksCounter reaches the
	/// limit, the object is marked destroyed and logged, with Perks not logged. It then moves to
	/// SelfDestroyState and OnDestroyed runs. Example: a limit of 3 fires on the third attack.
	/// </summary>
	protected virtual void CheckAttackSelfDestruction(long time)
	{
		if (AttacksBeforeDie <= 0 || AttacksCounter < AttacksBeforeDie)
		{
			return;
		}
		ReturnBubbleToPool();
		IsDestroyed = true;
		MapObjectType objectType = GetObjectType();
		if (objectType == MapObjectType.Unit)
		{
			if ((this as Unit).ShouldLog())
			{
				BattleLogBuilder.Instance().AddEntryUnit(Code, (this as Unit).UnitIndex, time, UnitLogAction.De, (this as Unit).IsHero(), Position, false, null, 0);
			}
		}
		else if (objectType != MapObjectType.Perk)
		{
			BattleLogBuilder.Instance().AddEntryBuilding(ObjectId, time, BuildingLogAction.De, null);
		}
		SetState(new SelfDestroyState(this));
		OnDestroyed(time);
	}

	/// <summary>
	/// Spawns NumberOfBullets bullets timed against NextAction.At. It needs a positive BulletCode,
	/// a target with a GameObject, this object's own GameObject and a NextAction; otherwise nothing
	/// spawns.
	/// </summary>
	public void CreateBullets()
	{
		if (_target != null)
		{
			SetupCurrentAttackInfo(_target.IsFlying);
		}
		if (BulletCode <= 0 || Target == null || Target.GameObject == null || GameObject == null || NextAction == null)
		{
			return;
		}
		int shotPointIndex = _lastShotPoint;
		long intervalMs = (long)(BulletsInterval * 1000f);
		for (int i = 0; i < NumberOfBullets; i++)
		{
			Vector3 startPos;
			Vector3 targetPos;
			Transform startTransform = null;
			long at = NextAction.At;
			// Sets each bullet's arrival time. Normally the bullets are staggered so the last one
			// lands at At: three bullets 0.1 s apart land at At-200, At-100 and At ms. With
			// DoNotCutoffBulletLifetime they land at At, At+100 and At+200.
			at = ((!DoNotCutoffBulletLifetime) ? (at - intervalMs * (NumberOfBullets - i - 1)) : (at + intervalMs * i));
			if (ShotPoints != null && ShotPoints.Length > 0)
			{
				// Shot points rotate and carry on from the previous volley: with 4 points and
				// point 1 used last, three bullets use 2, 3 and 0.
				shotPointIndex = (_lastShotPoint + i + 1) % ShotPoints.Length;
				startPos = ShotPoints[shotPointIndex].position;
				startTransform = ShotPoints[shotPointIndex];
			}
			else
			{
				startPos = GameObject.transform.position;
			}
			Transform targetTransform = null;
			if (Target != null)
			{
				if (Target.DamagePoint != null)
				{
					targetPos = Target.DamagePoint.position;
				}
				else
				{
					targetPos = Target.Position.ToVector3_XZ();
				}
			}
			else
			{
				if (splashCoord == null)
				{
					return;
				}
				targetPos = splashCoord.ToVector3_XZ();
			}
			bool unitAgainstUnit = this is Unit && Target is Unit;
			// The bullet follows the target's damage point for non-splash, target-centred or
			// unit-versus-unit shots, except when ground effects apply to a non-flying target.
			if ((SplashRadius == 0 || SplashCoordToTarget || unitAgainstUnit) && Target != null && Target.DamagePoint != null && (!EffectOnGround || Target.IsFlying))
			{
				targetTransform = Target.DamagePoint;
			}
			// Aims at the nearest target cell, keeping the same height and following no transform.
			if (Target != null && ClosestSplashCoord() && !unitAgainstUnit)
			{
				Int2 closestCoord = GetClosestCoordToSplashCoord();
				float height = targetPos.y;
				targetPos = closestCoord.ToVector3_XZ();
				targetPos.y = height;
				targetTransform = null;
			}
			if (RandomizeBulletsCoords)
			{
				// The offset cycles through the global spread table by bullet index.
				targetPos += GlobalConstants.BulletsSpreadingOut[i % GlobalConstants.BulletsSpreadingOut.Length];
			}
			// Particle bullets share one emitter per bullet code; a change of code releases the
			// old emitter first.
			if (IsParticleBullet)
			{
				if (BulletCode != m_bulletLifeParticleCode)
				{
					ReleaseParticleBullet();
				}
				if (m_bulletLifeParticle == null)
				{
					GameObject particleObject = new GameObject("BulletLifeParticleObj");
					m_bulletLifeParticle = particleObject.AddComponent<BulletLifeParticle>();
					m_bulletLifeParticle.Initialize(BulletCode, this);
					m_bulletLifeParticleCode = BulletCode;
				}
				// The launch delay grows by one interval per bullet, plus BulletDelayMS.
				m_bulletLifeParticle.AddBullet(i * intervalMs + BulletDelayMS, at, startPos, startTransform, targetPos, targetTransform);
				continue;
			}
			GameObject bulletObject = new GameObject("BulletLifeObj");
			BulletLife bulletLife = bulletObject.AddComponent<BulletLife>();
			ModelMovementAlgorithm bulletMovementAlgorithm = GetBulletMovementAlgorithm();
			bulletLife.Initialize(i * intervalMs + BulletDelayMS, at, BulletCode, startPos, startTransform, targetPos, bulletMovementAlgorithm, targetTransform, this);
		}
		// Stores the last index used; it stays unchanged when there are no shot points.
		_lastShotPoint = shotPointIndex;
	}

	/// <summary>
	/// Runs the falling destroy effect after the base movement on each call.
	/// </summary>
	public override void MoveModel()
	{
		base.MoveModel();
		LiftDownDestroy();
	}

	/// <summary>
	/// Sinks the destroy or self-destroy effect of a destroyed flying object from its first-seen
	/// height to 0 over DestroyLiftingDownTime, or 0.2 s if that is unset, and then stops moving
	/// it. Example: height 4, duration 0.2 s and 0.1 s elapsed give y 2.
	/// </summary>
	private void LiftDownDestroy()
	{
		if (!CanLiftDownDestroy())
		{
			return;
		}
		GameObject effect = null;
		if (_destroyEffect != null)
		{
			effect = _destroyEffect;
		}
		else if (_selfDestroyEffect != null)
		{
			effect = _selfDestroyEffect;
		}
		// Stops once the elapsed time passes the duration; on the first frame both are 0, so it
		// proceeds.
		if (effect == null || !(_destroyDownTime <= _destroyAnimationTime))
		{
			return;
		}
		if (_destroyAnimationTime == 0f)
		{
			ObjectPropertiesCommon component = effect.GetComponent<ObjectPropertiesCommon>();
			if (component != null)
			{
				_destroyAnimationTime = component.DestroyLiftingDownTime;
			}
		}
		if (_destroyAnimationTime == 0f)
		{
			_destroyAnimationTime = 0.2f;
		}
		if (_destroyHeight == 0f)
		{
			_destroyHeight = effect.gameObject.transform.position.y;
		}
		Vector3 position = effect.gameObject.transform.position;
		position.y = _destroyHeight - _destroyDownTime / _destroyAnimationTime * _destroyHeight;
		effect.gameObject.transform.position = position;
		_destroyDownTime += Time.smoothDeltaTime;
	}

	protected virtual bool CanLiftDownDestroy()
	{
		return IsDestroyed && IsFlying;
	}

	/// <summary>
	/// Takes the first candidate without checking range or favourites; CheckTarget checks those.
	/// </summary>
	public virtual void SearchForTarget()
	{
		ResetTargetAndCoord();
		if (Targets.Count > 0)
		{
			SetTargetAndSplashCoord(Targets[0]);
		}
	}

	/// <summary>
	/// Returns the enemy's cell as a Vector2, which CheckDistanceToPosition measures against.
	/// </summary>
	public Vector2 GetTrueDistance(Unit enemy)
	{
		Vector2 result = enemy.Position.ToVector2();
		return result;
	}

	public virtual void SetTargetAndSplashCoord(MapObject enemy)
	{
		Target = enemy;
		splashCoord = new Int2(Target.Position);
		// A bomb without splash_coord_to_target splashes around its own cell.
		if (!SplashCoordToTarget && this is BombBattleMapObject)
		{
			splashCoord = new Int2(Position);
		}
		// The rest only places a debug cube, and only on stage builds for military objects.
		if (!BattleVisualDebugHelper.ShowTurretTarget || !Feature.IsItStage() || GetObjectType() != MapObjectType.Military)
		{
			return;
		}
		Vector3 targetPos;
		if (_targetCube == null)
		{
			targetPos = Target.Position.ToVector3_XZ();
			_targetCube = BattleVisualDebugHelper.RequestDefaultCube(targetPos);
		}
		if (_targetCube != null)
		{
			Transform transform = _targetCube.transform;
			targetPos = Target.Position.ToVector3_XZ();
			transform.position = targetPos;
		}
	}

	private void ReleaseTargetCube()
	{
		if (Feature.IsItStage() && _targetCube != null)
		{
			BattleVisualDebugHelper.ReleaseDefaultCube(_targetCube);
		}
	}

	private void ReleaseParticleBullet()
	{
		m_bulletLifeParticleCode = -1;
		if (m_bulletLifeParticle != null)
		{
			m_bulletLifeParticle.Clear();
			m_bulletLifeParticle = null;
		}
	}

	/// <summary>
	/// Squared range plus one, computed in long and clamped to int.MaxValue. Range 3 gives 10, so a
	/// unit at offset (3,1), with squared distance 10, is still in range.
	/// </summary>
	protected int GetAttackRangePow2()
	{
		if (_attackRangePow2 < 0)
		{
			_attackRangePow2 = (int)Math.Min((long)AttackRange * AttackRange + 1, int.MaxValue);
		}
		return _attackRangePow2;
	}

	/// <summary>
	/// A plain square without the plus one, so the minimum ring is inclusive at exactly
	/// MinAttackRange.
	/// </summary>
	protected int GetMinAttackRangePow2()
	{
		if (_minAttackRangePow2 < 0)
		{
			_minAttackRangePow2 = MinAttackRange * MinAttackRange;
		}
		return _minAttackRangePow2;
	}

	/// <summary>
	/// AttackDistance from Properties is squared as is, not divided by 40; a value of 0 falls back
	/// to the attack range value.
	/// </summary>
	protected int GetAttackDistancePow2()
	{
		if (_attackDistancePow2 < 0)
		{
			int attackDistance = (int)DictionaryUtils.GetValueOrDefault(Properties, "AttackDistance", 0);
			if (attackDistance == 0)
			{
				_attackDistancePow2 = GetAttackRangePow2();
			}
			else
			{
				_attackDistancePow2 = attackDistance * attackDistance;
			}
		}
		return _attackDistancePow2;
	}

	/// <summary>
	/// Compares the squared distance from this object's centre (x and z) to pos (x and y) against
	/// the minimum and maximum rings, both inclusive.
	/// </summary>
	public virtual bool CheckDistanceToPosition(Vector2 pos)
	{
		Vector3 fixedPosition = MapObject.GetFixedPosition(Position, Width, Height);
		float dx = fixedPosition.x - pos.x;
		float dy = fixedPosition.z - pos.y;
		float distancePow2 = dx * dx + dy * dy;
		return distancePow2 <= GetAttackRangePow2() && distancePow2 >= GetMinAttackRangePow2();
	}

	/// <summary>
	/// With idle spin on, this rotates forever at TurretAngleSpeed degrees per second and never
	/// reaches the aiming part, so the job has to be killed to stop it. Otherwise it turns toward
	/// position at that speed until the rotations match or the transform disappears.
	/// </summary>
	protected global::System.Collections.IEnumerator RotateTurretFixedSpeedRoutine(Vector3 position)
	{
		Transform rot = RotationTransformBasic ?? RotationTransform;
		if (rot == null)
		{
			yield break;
		}
		Quaternion targetDir = Quaternion.identity;
		if (TurretRotationAroundOnIdle)
		{
			_angle = rot.rotation.eulerAngles.y;
			while (true)
			{
				_angle = (_angle + TurretAngleSpeed * Time.deltaTime) % 360f;
				targetDir = Quaternion.AngleAxis(_angle, Vector3.up);
				if (_upQuaternion == Quaternion.identity)
				{
					_upQuaternion = Quaternion.AngleAxis(TurretRotationAroundUpAngle, Vector3.right);
				}
				RotateWithVerticalCheckTo(targetDir, _upQuaternion);
				yield return null;
			}
		}
		Vector3 look = position - rot.transform.position;
		if (!(look == Vector3.zero))
		{
			targetDir = Quaternion.LookRotation(look);
			if (!(targetDir == rot.rotation))
			{
				while (targetDir != rot.rotation)
				{
					RotateHorizontalTo(Quaternion.RotateTowards(rot.rotation, targetDir, TurretAngleSpeed * Time.smoothDeltaTime));
					yield return null;
					rot = RotationTransformBasic ?? RotationTransform;
					if (rot == null)
					{
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Snaps at once; the vertical tilt is recomputed only when idle spin is configured, and
	/// otherwise the last tilt is reused.
	/// </summary>
	public void RotateTurretTo(Vector3 position)
	{
		Transform rotationTransform = RotationTransformBasic ?? RotationTransform;
		if (rotationTransform != null)
		{
			Vector3 look = position - rotationTransform.transform.position;
			if (!(look == Vector3.zero))
			{
				Quaternion rotation = Quaternion.LookRotation(look);
				if (TurretRotationAroundOnIdle)
				{
					_upQuaternion = Quaternion.AngleAxis(TurretRotationAroundUpAngle, Vector3.right);
				}
				RotateWithVerticalCheckTo(rotation, _upQuaternion);
			}
		}
	}

	/// <summary>
	/// Without vertical transforms the full rotation goes to the horizontal transforms; with them
	/// it is split into yaw and pitch parts.
	/// </summary>
	private void RotateWithVerticalCheckTo(Quaternion targetDirHorizontal, Quaternion targetDirVertical)
	{
		if (VerticalRotationTransform == null && VerticalRotationTransformBasic == null)
		{
			if (RotationTransform != null)
			{
				RotationTransform.rotation = targetDirHorizontal;
			}
			if (RotationTransformBasic != null)
			{
				RotationTransformBasic.rotation = targetDirHorizontal;
			}
		}
		else
		{
			RotateHorizontalTo(targetDirHorizontal);
			RotateVerticalTo(targetDirVertical);
		}
	}

	/// <summary>
	/// Zeroes x and z and keeps y and w, which describe a turn about the vertical axis.
	/// </summary>
	private void RotateHorizontalTo(Quaternion targetDir)
	{
		targetDir.z = 0f;
		targetDir.x = 0f;
		if (RotationTransform != null)
		{
			RotationTransform.rotation = targetDir;
		}
		if (RotationTransformBasic != null)
		{
			RotationTransformBasic.rotation = targetDir;
		}
	}

	/// <summary>
	/// Keeps x and w for a pitch about the local x axis, applied as a local rotation.
	/// </summary>
	private void RotateVerticalTo(Quaternion targetDir)
	{
		targetDir.y = 0f;
		targetDir.z = 0f;
		if (VerticalRotationTransform != null)
		{
			VerticalRotationTransform.localRotation = targetDir;
		}
		if (VerticalRotationTransformBasic != null)
		{
			VerticalRotationTransformBasic.localRotation = targetDir;
		}
	}

	public void RotateTurretTo(Quaternion rotation, Quaternion previousVerticalRotation)
	{
		RotateWithVerticalCheckTo(rotation, previousVerticalRotation);
	}

	/// <summary>
	/// Restarts the fixed-speed rotation toward NextAction.Destination.
	/// </summary>
	public virtual void RotateTurret(long time)
	{
		if (NextAction != null)
		{
			JobHelper.kill_job(_rotateTurretJob);
			_rotateTurretJob = new Job(RotateTurretFixedSpeedRoutine(NextAction.Destination));
		}
	}

	/// <summary>
	/// The speed is the remaining angle spread over the time left, with times in milliseconds, so
	/// 90 degrees in 500 ms gives 180 degrees per second. If at has already passed, the loop does
	/// not run.
	/// </summary>
	public global::System.Collections.IEnumerator RotateTurretForTimeRoutine(long at, Quaternion targetRotation)
	{
		Transform rot = RotationTransformBasic ?? RotationTransform;
		if (rot == null)
		{
			yield break;
		}
		float angle = Quaternion.Angle(rot.rotation, targetRotation);
		float speed = angle * 1000f / (at - MonoSingleton<SyncQueue>.get.serverTime);
		while (MonoSingleton<SyncQueue>.get.serverTime < at)
		{
			Quaternion horizontalRot = Quaternion.RotateTowards(rot.rotation, targetRotation, speed * Time.smoothDeltaTime);
			Transform vertical = VerticalRotationTransformBasic ?? VerticalRotationTransform;
			Quaternion verticalRot;
			if (vertical != null)
			{
				verticalRot = Quaternion.RotateTowards(vertical.localRotation, targetRotation, speed * Time.smoothDeltaTime);
			}
			else
			{
				verticalRot = horizontalRot;
			}
			RotateWithVerticalCheckTo(horizontalRot, verticalRot);
			yield return null;
			rot = RotationTransformBasic ?? RotationTransform;
			if (rot == null)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Needs a target and a rotation transform; it replaces any running rotation job.
	/// </summary>
	public void RotateTurretForTime(long at)
	{
		Transform rotationTransform = RotationTransformBasic ?? RotationTransform;
		if (Target != null && rotationTransform != null)
		{
			JobHelper.kill_job(_rotateTurretJob);
			Quaternion targetRotation = GetTargetRotation(rotationTransform);
			_rotateTurretJob = new Job(RotateTurretForTimeRoutine(at, targetRotation));
		}
	}

	/// <summary>
	/// Aims at the target's damage point when that option is on and the attacker is a unit, the
	/// target flies, or the target's cell is not one of this object's cells. Otherwise it aims flat
	/// at the target's ground position, at the pivot's height.
	/// </summary>
	protected virtual Quaternion GetTargetRotation(Transform fromTransform)
	{
		Vector3 positionToRotateFrom = GetPositionToRotateFrom(fromTransform);
		Unit unit = Target as Unit;
		Vector3 targetPosition;
		if (RotateToTargetDamagePoint && Target.DamagePoint != null && (this is Unit || Target.IsFlying || !GetObjectCoords().Contains(Target.Position)))
		{
			targetPosition = Target.DamagePoint.position;
		}
		else
		{
			if (unit != null)
			{
				targetPosition = unit.GetPositionWithOffset();
			}
			else
			{
				targetPosition = MapObject.GetFixedPosition(Target.Position, Target.Width, Target.Height);
			}
			targetPosition.y = positionToRotateFrom.y;
		}
		Vector3 direction = targetPosition - positionToRotateFrom;
		return Quaternion.LookRotation(direction);
	}

	/// <summary>
	/// Uses fromTransform, else the rotation transform, else this object's centre, or a unit's
	/// offset position.
	/// </summary>
	protected virtual Vector3 GetPositionToRotateFrom(Transform fromTransform)
	{
		if (fromTransform == null)
		{
			Transform rotationTransform = RotationTransformBasic ?? RotationTransform;
			if (!(rotationTransform == null))
			{
				return rotationTransform.position;
			}
			return (!(this is Unit)) ? MapObject.GetFixedPosition(Position, Width, Height) : (this as Unit).GetPositionWithOffset();
		}
		return fromTransform.position;
	}

	/// <summary>
	/// Laser stretching and target tracking go on only while the target can be hit.
	/// </summary>
	protected virtual bool KeepLaserRotation()
	{
		return Target != null && Target.CanBeTarget();
	}

	/// <summary>
	/// Re-aims every frame while KeepLaserRotation holds. Without a vertical transform the
	/// horizontal transforms get the full rotation; otherwise yaw and pitch are applied separately.
	/// </summary>
	public global::System.Collections.IEnumerator RotateTurretToTargetRoutine()
	{
		if (RotationTransform == null && RotationTransformBasic == null)
		{
			yield break;
		}
		while (KeepLaserRotation())
		{
			Transform vertical = VerticalRotationTransformBasic ?? VerticalRotationTransform;
			if (vertical == null)
			{
				if (RotationTransform != null)
				{
					RotationTransform.rotation = GetTargetRotation(RotationTransform);
					if (RotationTransformBasic != null)
					{
						RotationTransformBasic.rotation = RotationTransform.rotation;
					}
				}
				else if (RotationTransformBasic != null)
				{
					RotationTransformBasic.rotation = GetTargetRotation(RotationTransformBasic);
				}
			}
			else
			{
				Quaternion targetRot = Quaternion.identity;
				if (RotationTransform != null)
				{
					targetRot = GetTargetRotation(RotationTransform);
				}
				else if (RotationTransformBasic != null)
				{
					targetRot = GetTargetRotation(RotationTransformBasic);
				}
				RotateHorizontalTo(targetRot);
				targetRot = GetTargetRotation(vertical);
				RotateVerticalTo(targetRot);
			}
			yield return null;
		}
	}

	/// <summary>
	/// Replaces any running continuous laser job.
	/// </summary>
	public void StartScalingContinuousLaserToTarget()
	{
		if (Target != null && LaserContinuousAttackTransforms != null)
		{
			JobHelper.kill_job(_scalingContinuousLaserJob);
			_scalingContinuousLaserJob = new Job(ScalingContinuousLaserJob());
		}
	}

	/// <summary>
	/// Advances the laser index before starting, so with 3 lasers the first attacks use 1, 2 and 0.
	/// </summary>
	public void StartScalingEveryAttackLaserToTarget()
	{
		if (Target != null && LaserEveryAttackTransforms != null)
		{
			JobHelper.kill_job(_scalingEveryAttackLaserJob);
			if (LaserEveryAttackTransforms != null && LaserEveryAttackTransforms.Length > 0)
			{
				_laserIndex = (_laserIndex + 1) % LaserEveryAttackTransforms.Length;
			}
			_scalingEveryAttackLaserJob = new Job(ScalingEveryAttackLaserJob());
		}
	}

	/// <summary>
	/// Stretches every continuous laser to the target on each frame.
	/// </summary>
	private global::System.Collections.IEnumerator ScalingContinuousLaserJob()
	{
		if (LaserContinuousAttackTransforms != null && Target.DamagePoint != null)
		{
			while (KeepLaserRotation())
			{
				for (int i = 0; i < LaserContinuousAttackTransforms.Length; i++)
				{
					ScaleAndRotateLaserToTarget(LaserContinuousAttackTransforms[i]);
				}
				yield return null;
			}
		}
	}

	/// <summary>
	/// With separated activation, only the laser chosen when the job starts is updated.
	/// </summary>
	private global::System.Collections.IEnumerator ScalingEveryAttackLaserJob()
	{
		if (Target.DamagePoint != null && LaserEveryAttackTransforms != null && LaserEveryAttackTransforms.Length > 0)
		{
			Transform activeLaser = null;
			if (ActivateAttackTransformsSeparated)
			{
				activeLaser = LaserEveryAttackTransforms[_laserIndex];
			}
			while (KeepLaserRotation())
			{
				if (ActivateAttackTransformsSeparated)
				{
					ScaleAndRotateLaserToTarget(activeLaser);
				}
				else
				{
					for (int i = 0; i < LaserEveryAttackTransforms.Length; i++)
					{
						ScaleAndRotateLaserToTarget(LaserEveryAttackTransforms[i]);
					}
				}
				yield return null;
			}
		}
	}

	protected virtual void ScaleAndRotateLaserToTarget(Transform in_laserTransform)
	{
		ScaleLaserToTarget(in_laserTransform);
		if (LasersRotateToTarget)
		{
			in_laserTransform.rotation = GetTargetRotation(in_laserTransform);
		}
	}

	/// <summary>
	/// Sets the laser's local z scale to the distance to the damage point minus 0.1.
	/// </summary>
	protected void ScaleLaserToTarget(Transform laser)
	{
		if (laser == null)
		{
			return;
		}
		if (Target.DamagePoint != null)
		{
			Vector3 localScale = laser.localScale;
			float distance = Vector3.Distance(Target.DamagePoint.position, laser.position);
			localScale.z = distance - 0.1f;
			laser.localScale = localScale;
		}
	}

	/// <summary>
	/// Replaces the rotation job with one that tracks the target.
	/// </summary>
	public void StartRotatingToTarget()
	{
		if (Target != null)
		{
			JobHelper.kill_job(_rotateTurretJob);
			_rotateTurretJob = new Job(RotateTurretToTargetRoutine());
		}
	}

	/// <summary>
	/// Releases the debug cube, stops all three jobs and the particle emitter, then runs the base
	/// cleanup.
	/// </summary>
	public override void Clear()
	{
		ReleaseTargetCube();
		StopScalingContinuousLaser();
		StopScalingEveryAttackLaser();
		StopRotating();
		ReleaseParticleBullet();
		base.Clear();
	}

	public void StopScalingEveryAttackLaser()
	{
		JobHelper.kill_job(_scalingEveryAttackLaserJob);
	}

	public void StopScalingContinuousLaser()
	{
		JobHelper.kill_job(_scalingContinuousLaserJob);
	}

	public void StopRotating()
	{
		JobHelper.kill_job(_rotateTurretJob);
	}

	public override MapObjectType GetObjectType()
	{
		return MapObjectType.Military;
	}

	/// <summary>
	/// Picks a random attack or die animation by state; the result is empty when the object has no
	/// animation items or is in another state.
	/// </summary>
	public override string GetAnimationForCurrentState()
	{
		string result = string.Empty;
		if (ObjState is AttackState)
		{
			result = SelectRandomAnimation(AttackAnimationsList);
		}
		else if (ObjState is DeadState)
		{
			result = SelectRandomAnimation(DieAnimationsList);
		}
		if (AnimationItem == null && BasicAnimationItem == null)
		{
			return string.Empty;
		}
		return result;
	}

	public override void ApplyRepeatableEffects()
	{
		ApplyAttackEveryAttackEffect();
	}

	/// <summary>
	/// Runs only in a general attack state. Without separated activation, every transform is
	/// restarted by disabling and then enabling it. With it, RestartAttackEffect runs once per
	/// bullet, provided _lastActivatedIndex lies inside the array.
	/// </summary>
	protected virtual void ApplyAttackEveryAttackEffect()
	{
		if (IsGeneralAttackState())
		{
			if (AttackTransformsEveryAttack != null)
			{
				EffectsControllerBaseHelper.StartAttackRepeatableEffects(EffectsController);
				if (!ActivateAttackTransformsSeparated)
				{
					for (int i = 0; i < AttackTransformsEveryAttack.Length; i++)
					{
						DisableTransform(AttackTransformsEveryAttack[i]);
						EnableTransform(AttackTransformsEveryAttack[i]);
					}
				}
				else
				{
					for (int j = 0; j < AttackTransformsEveryAttack.Length; j++)
					{
						if (j != _lastActivatedIndex)
						{
							continue;
						}
						for (int k = 0; k < NumberOfBullets; k++)
						{
							RestartAttackEffect();
						}
						break;
					}
				}
			}
			StartScalingEveryAttackLaserToTarget();
		}
	}

	/// <summary>
	/// Disables both the air and ground sets, since the active info may have switched during the
	/// attack.
	/// </summary>
	protected virtual void DisableAttackContinuousEffects()
	{
		EffectsControllerBaseHelper.StopAttackContinuousffects(EffectsController);
		if (m_AirAttackInfo != null)
		{
			DisableArrayOfTransforms(m_AirAttackInfo.AttackTransformsContinuous);
		}
		if (m_GroundAttackInfo != null)
		{
			DisableArrayOfTransforms(m_GroundAttackInfo.AttackTransformsContinuous);
		}
	}

	protected virtual void DisableAttackEveryAttackEffects()
	{
		EffectsControllerBaseHelper.StopAttackRepeatableEffects(EffectsController);
		if (m_AirAttackInfo != null)
		{
			DisableArrayOfTransforms(m_AirAttackInfo.AttackTransformsEveryAttack);
		}
		if (m_GroundAttackInfo != null)
		{
			DisableArrayOfTransforms(m_GroundAttackInfo.AttackTransformsEveryAttack);
		}
	}

	protected void DisableArrayOfTransforms(Transform[] transforms)
	{
		if (transforms == null)
		{
			return;
		}
		for (int i = 0; i < transforms.Length; i++)
		{
			DisableTransform(transforms[i]);
		}
	}

	/// <summary>
	/// Disables the transform enabled NumberOfBullets steps earlier and enables the next one.
	/// Example with 4 transforms, 2 bullets and index 0: disable 2 and enable 0, then disable 3 and
	/// enable 1, leaving the index at 2.
	/// </summary>
	private void RestartAttackEffect()
	{
		int previousIndex = (_lastActivatedIndex + AttackTransformsEveryAttack.Length - NumberOfBullets) % AttackTransformsEveryAttack.Length;
		DisableTransform(AttackTransformsEveryAttack[previousIndex]);
		EnableTransform(AttackTransformsEveryAttack[_lastActivatedIndex]);
		_lastActivatedIndex = (_lastActivatedIndex + 1) % AttackTransformsEveryAttack.Length;
	}

	/// <summary>
	/// Acts only in a general attack state.
	/// </summary>
	public override void DisableRepeatableEffects()
	{
		if (IsGeneralAttackState())
		{
			DisableAttackEveryAttackEffects();
			StopScalingEveryAttackLaser();
		}
	}

	/// <summary>
	/// Attack state turns on continuous transforms, lasers and effects. Dead and self-destroy
	/// states play their effect and disable components only if an effect was created. Activation
	/// state hides the working transforms.
	/// </summary>
	public override void EnableCurrentStateEffects()
	{
		EnableFreezeTransformsIfNeeded();
		if (ObjState is AttackState)
		{
			if (AttackTransformsContinuous != null)
			{
				for (int i = 0; i < AttackTransformsContinuous.Length; i++)
				{
					EnableTransform(AttackTransformsContinuous[i]);
				}
			}
			if (LaserContinuousAttackTransforms != null)
			{
				StartScalingContinuousLaserToTarget();
			}
			EffectsControllerBaseHelper.StartAttackContinuousffects(EffectsController);
		}
		else if (ObjState is DeadState)
		{
			ApplyDestroyEffect();
			if (_destroyEffect != null)
			{
				DisableAllComponents();
			}
		}
		else if (ObjState is SelfDestroyState)
		{
			ApplySelfDestroyEffect();
			if (_selfDestroyEffect != null)
			{
				DisableAllComponents();
			}
		}
		else if (ObjState is ActivationState && WorkingTransforms != null)
		{
			for (int j = 0; j < WorkingTransforms.Length; j++)
			{
				DisableTransform(WorkingTransforms[j]);
			}
		}
	}

	/// <summary>
	/// Undoes the attack and activation parts of EnableCurrentStateEffects.
	/// </summary>
	public override void DisableCurrentStateEffects()
	{
		if (ObjState is AttackState)
		{
			DisableAttackContinuousEffects();
			if (LaserContinuousAttackTransforms != null)
			{
				StopScalingContinuousLaser();
			}
		}
		else if (ObjState is ActivationState && WorkingTransforms != null)
		{
			for (int i = 0; i < WorkingTransforms.Length; i++)
			{
				EnableTransform(WorkingTransforms[i]);
			}
		}
	}

	/// <summary>
	/// Shows a ground marker at the splash centre; for a bomb splashing its own cell, the marker is
	/// placed at the object's centre.
	/// </summary>
	public void CreateGroundEffect()
	{
		if (MarkerOnGroundEffectCode != -1 && splashCoord != null)
		{
			Vector3 targetPos = splashCoord.ToVector3_XZ();
			if (GetObjectType() == MapObjectType.Bomb && splashCoord == Position)
			{
				targetPos = MapObject.GetFixedPosition(Position, Width, Height);
			}
			GameObject obj = ObjectsPool.instance.request_effect_instantiation(MarkerOnGroundEffectCode.ToString(), MarkerOnGroundEffectVersion.ToString(), targetPos, Quaternion.identity, ObjectId + 10000, null);
			SetRadiusToGroundEffect(obj);
		}
	}

	protected virtual void SetRadiusToGroundEffect(GameObject in_effect)
	{
	}

	/// <summary>
	/// Air targets need CanAttackAirTargets and ground targets need CanAttackGroundTargets.
	/// </summary>
	public bool CanAttackTargetflyingOrGround(MapObject target)
	{
		return (target.IsFlying && CanAttackAirTargets) || (!target.IsFlying && CanAttackGroundTargets);
	}

	/// <summary>
	/// The attack info getters from here on select an info set if none is chosen, and return
	/// defaults when none can be built.
	/// </summary>
	public bool IsParticleBullet
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return false;
			}
			return m_currentSetAttackInfo.Prop.IsParticleBullet;
		}
	}

	public int NumberOfBullets
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return 0;
			}
			return m_currentSetAttackInfo.Prop.NumberOfBullets;
		}
	}

	public int BulletCode
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return -1;
			}
			return m_currentSetAttackInfo.Prop.BulletCode;
		}
	}

	public int BulletCodeVersion
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return -1;
			}
			return m_currentSetAttackInfo.Prop.BulletCodeVersion;
		}
	}

	public string BulletMovementAlgortihmName
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return string.Empty;
			}
			return m_currentSetAttackInfo.Prop.BulletMovementAlgorithmName;
		}
	}

	public int BulletDelayMS
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return 0;
			}
			return m_currentSetAttackInfo.Prop.BulletDelayMS;
		}
	}

	public bool DoNotCutoffBulletLifetime
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return false;
			}
			return m_currentSetAttackInfo.Prop.DoNotCutoffBulletLifetime;
		}
	}

	public Transform[] AttackTransformsContinuous
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return null;
			}
			return m_currentSetAttackInfo.AttackTransformsContinuous;
		}
	}

	public Transform[] AttackTransformsEveryAttack
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return null;
			}
			return m_currentSetAttackInfo.AttackTransformsEveryAttack;
		}
	}

	public bool ActivateAttackTransformsSeparated
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return false;
			}
			return m_currentSetAttackInfo.Prop.ActivateAttackTransformsSeparated;
		}
	}

	public int DamageEffectCode
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return -1;
			}
			return m_currentSetAttackInfo.Prop.DamageEffectCode;
		}
	}

	public int DamageEffectCodeVersion
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return -1;
			}
			return m_currentSetAttackInfo.Prop.DamageEffectCodeVersion;
		}
	}

	public int GroundDamageEffectCode
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return -1;
			}
			return m_currentSetAttackInfo.Prop.DamageEffectCode;
		}
	}

	public int GroundDamageEffectCodeVersion
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return -1;
			}
			return m_currentSetAttackInfo.Prop.DamageEffectCodeVersion;
		}
	}

	public float BulletsInterval
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return 0f;
			}
			return m_currentSetAttackInfo.Prop.BulletsInterval;
		}
	}

	public bool RandomizeBulletsCoords
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return false;
			}
			return m_currentSetAttackInfo.Prop.RandomizeBulletsCoords;
		}
	}

	public bool DamageEffectOnEnterAttack
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return false;
			}
			return m_currentSetAttackInfo.Prop.DamageEffectOnEnterAttack;
		}
	}

	public Transform[] ShotPoints
	{
		get
		{
			TrySetupCurrentAttackInfo();
			if (m_currentSetAttackInfo == null)
			{
				return null;
			}
			return m_currentSetAttackInfo.ShotPoints;
		}
	}

	/// <summary>
	/// Chooses an info set only when none is selected, using the target's flying state, or ground
	/// when there is no target.
	/// </summary>
	private void TrySetupCurrentAttackInfo()
	{
		if (m_currentSetAttackInfo == null)
		{
			if (_target != null)
			{
				SetupCurrentAttackInfo(_target.IsFlying);
			}
			else
			{
				SetupCurrentAttackInfo(in_isForFlyingTarget: false);
			}
		}
	}

	/// <summary>
	/// Without a GameObject nothing is selected, so the getters return defaults. Each set is built
	/// once and reused.
	/// </summary>
	private void SetupCurrentAttackInfo(bool in_isForFlyingTarget)
	{
		if (GameObject == null)
		{
			return;
		}
		if (in_isForFlyingTarget)
		{
			if (m_AirAttackInfo == null)
			{
				m_AirAttackInfo = CreateAttackInfo(in_isForFlyingTarget);
			}
			m_currentSetAttackInfo = m_AirAttackInfo;
		}
		else
		{
			if (m_GroundAttackInfo == null)
			{
				m_GroundAttackInfo = CreateAttackInfo(in_isForFlyingTarget);
			}
			m_currentSetAttackInfo = m_GroundAttackInfo;
		}
	}

	/// <summary>
	/// Returns null without GOPropertiesCommon, leaving the set unbuilt so later calls try again.
	/// With an ObjectPropertiesAttackTransform component, shot points and transforms come from its
	/// air or ground arrays and Prop comes from the common info prefab; otherwise all of them come
	/// from GOPropertiesCommon. A missing Prop is cloned from GOPropertiesCommon.
	/// </summary>
	private AttackInfoContainer CreateAttackInfo(bool in_isForFlyingTarget)
	{
		if (GOPropertiesCommon == null)
		{
			return null;
		}
		AttackInfoContainer attackInfoContainer = new AttackInfoContainer();
		ObjectPropertiesAttackTransform component = GameObject.GetComponent<ObjectPropertiesAttackTransform>();
		if (component != null)
		{
			if (component.PrefubWithCommonAttackInfo != null)
			{
				ObjectPropertiesAttackInfo component2 = component.PrefubWithCommonAttackInfo.GetComponent<ObjectPropertiesAttackInfo>();
				if (component2 != null)
				{
					attackInfoContainer.Prop = (in_isForFlyingTarget ? component2.AirInfo : component2.GroundInfo);
				}
			}
			attackInfoContainer.ShotPoints = ((!in_isForFlyingTarget) ? component.GroundShotPoints : component.AirShotPoints);
			attackInfoContainer.AttackTransformsContinuous = (in_isForFlyingTarget ? component.AirAttackTransformsContinuous : component.GroundAttackTransformsContinuous);
			attackInfoContainer.AttackTransformsEveryAttack = (in_isForFlyingTarget ? component.AirAttackTransformsEveryAttack : component.GroundAttackTransformsEveryAttack);
		}
		else
		{
			attackInfoContainer.ShotPoints = GOPropertiesCommon.ShotPoints;
			attackInfoContainer.AttackTransformsContinuous = GOPropertiesCommon.AttackTransformsContinuous;
			attackInfoContainer.AttackTransformsEveryAttack = GOPropertiesCommon.AttackTransformsEveryAttack;
		}
		if (attackInfoContainer.Prop == null)
		{
			attackInfoContainer.Prop = AttackInfoPropContainer.CreateClone(GOPropertiesCommon, in_isForFlyingTarget);
		}
		return attackInfoContainer;
	}

	public int AttacksInOneState
	{
		get
		{
			return _attacksInOneStateCounter;
		}
	}

	public virtual void ResetAttacksInOneState()
	{
		_attacksInOneStateCounter = 0;
	}

	public virtual void OnEnterAttackState()
	{
	}

	public virtual void OnLeaveAttackState()
	{
	}

	public virtual bool TurretRotationAroundOnIdle
	{
		get
		{
			if (GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.TurretRotationAroundOnIdle;
			}
			return false;
		}
	}

	/// <summary>
	/// Returns false here; subclasses may override it.
	/// </summary>
	internal virtual bool ShouldStayInAttackStateIfStillHasTarget()
	{
		return false;
	}
}

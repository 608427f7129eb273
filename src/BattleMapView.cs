/*
 * Runs one battle or replay scene on top of MapView. Start builds the map, registers turrets,
 * bombs and healers, and counts the units available per code. Update is the per-frame loop: it
 * advances server time, runs the AI, begins the battle, schedules retreat and ends the battle.
 * Event handler overrides keep target lists, damage dictionaries and unit counters in step, and
 * set BattleInfoDirty so UpdateBattleResults recomputes loot, stars and fame. Behaviour that
 * differs between battle, replay and check replay goes to the ViewHelper chosen in Start.
 * Streaming replays pause when replay time runs out and resume when ReplayLength grows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleMapView : MapView
{
	/// <summary>
	/// Units available per unit code. Start fills it from Units, SquadUnits and the attacker
	/// heroes, and it grows when perks or extra units are added. DeployUnit and SquadDeploy deploy
	/// a code only while this count is above DeployedUnits for that code.
	/// </summary>
	public Dictionary<int, int> UnitsAtStart = new Dictionary<int, int>();
	/// <summary>
	/// Deploy count per unit code. GetLostUnitsInfo pairs it with LostUnits to build the per-code
	/// summary.
	/// </summary>
	public Dictionary<int, int> DeployedUnits = new Dictionary<int, int>();

	/// <summary>
	/// Destroyed defender squad units per code, counted in UnitDestroyedHandler. Like LostUnits
	/// below, it goes to the BattleAction built in UpdateBattleResults.
	/// </summary>
	public Dictionary<int, int> DefendersLost = new Dictionary<int, int>();
	/// <summary>
	/// Destroyed attacker units per code, excluding heroes and DeployIgnore units (see
	/// UnitDestroyedHandler).
	/// </summary>
	public Dictionary<int, int> LostUnits = new Dictionary<int, int>();

	/// <summary>
	/// Stays -1 until BeginBattle copies the user's fame.
	/// </summary>
	public int OriginalFame = -1;
	
	/// <summary>
	/// Replaced by the BattleAction result on the first UpdateBattleResults and forced to true for
	/// test battles. When false, BeginBattle sets no time limit, DoRetreat uses no retreat delay
	/// and no shield message is shown.
	/// </summary>
	public bool PVP = true;

	/// <summary>
	/// Keyed by building object id as a string; the value is HP lost. Destroyed buildings and
	/// triggered bombs store their full HPMax, and each update overwrites the value rather than
	/// adding to it.
	/// </summary>
	public Dictionary<string, int> DamageDone = new Dictionary<string, int>();

	/// <summary>
	/// Hero HP lost, keyed by hero object id. UpdateHeroesDamage fills this and the next
	/// dictionary.
	/// </summary>
	public Dictionary<int, int> AttackerHeroesDamage = new Dictionary<int, int>();
	public Dictionary<int, int> DefenderHeroesDamage = new Dictionary<int, int>();

	/// <summary>
	/// Upper bound on the ring of tutorial deploy-animation jobs in CheckDeployAnimation.
	/// </summary>
	private const int MAX_DEPLOY_JOBS = 3;
	private const int DEPLOY_RADIUS = 3;
	/// <summary>
	/// Transparency applied to the ghost unit shown by DeployAnimationRoutine.
	/// </summary>
	private const float DEPLOY_ALPHA = 0.25f;
	private const int DEPLOY_ZONE = 10;

	/// <summary>
	/// Passed to the tutorial music when a replay is started by hand before the tutorial is
	/// complete.
	/// </summary>
	private const float TUTORIAL_DELAY = 66f;
	
	private IntermediateBattleResults _intermediate_battle_results;

	/// <summary>
	/// Counts deployed attacker units; in a replay it also counts perks through
	/// PerkDeployedHandler. EndBattleCheck compares it with the total available at start.
	/// </summary>
	private int _deployedUnitsCounter;
	/// <summary>
	/// Sum of regular units, squad units and attacker heroes found in Start, plus units added later
	/// by AddUnitToBattle.
	/// </summary>
	private int _totalAvailableUnitsAtStart;
	/// <summary>
	/// Starts equal to the total available, drops on retreat or destruction, and rises for added
	/// units and for perks deployed in a live battle.
	/// </summary>
	private int _aliveUnits;

	private List<SentryCannon> _sentryCannons = new List<SentryCannon>();

	private readonly List<TowerWithLimitedShots> _towersWithLimitedShots = new List<TowerWithLimitedShots>();

	public int ReplaySpeed = 1;

	public bool BattleInfoDirty = true;

	/// <summary>
	/// Largest number of non-perk units allowed on the field at once; CheckOnlineUnitsLimit
	/// compares CurrentDeployedUnits with it.
	/// </summary>
	public int OnlineUnitsLimit;

	private int _currentDeployedUnits;
	public Callback CurrentDeployedUnitsChanged;

	public int TotalBuildingsCount;
	public int DestroyedBuildingsCount;

	public int MineralsAvailable;
	public int UraniumAvailable;
	public int GoldOreAvailable;

	public int MineralsEarned;
	public int UraniumEarned;
	public int GoldOreEarned;

	public int Stars;
	public int Fame;
	public int TotalDamage;

	public int ShieldSeconds;

	private bool _battleEnded;
	private bool _battleBegan;

	/// <summary>
	/// Both values are milliseconds of server time: 180000 gives a three-minute fight and 30000 a
	/// thirty-second countdown before it.
	/// </summary>
	public long TimeForBattle = 180*1000;
	public long TimeBeforeBattleBegins = 30*1000;

	private long _battleStartedTime;
	public Callback BattleEnd;

	private Job _clearModeJob;

	/// <summary>
	/// Set in OnBattleFinished so the Update that ran EndBattle skips SendActions for that frame
	/// only.
	/// </summary>
	private bool _skipSendActionsOneFrame;

	private Job _stopShipAndJoltsEffectsJob;
	
	public Callback BattleBegin;
	private int _battleTimer;
	public Callback BattleTimer;

	/// <summary>
	/// Set by a map touch that is not over GUI, and passed to StartCameraJobs when the battle
	/// begins.
	/// </summary>
	private bool _anyTouchHappend;

	public BattleViewHelperBase ViewHelper { get; private set; }

	/// <summary>
	/// Before the App singleton exists, the base helper is used. In a replay with CHECK_MODE set,
	/// the check helper is used once and the flag is cleared, so the next replay gets the normal
	/// replay helper. For any other AppState no helper is assigned here.
	/// </summary>
	private void CreateViewHelper()
	{
		if (!App.isInstantinated)
		{
			ViewHelper = new BattleViewHelperBase();
		}
		else
		{
			switch (App.get.AppState)
			{
				case AppState.Battle:
                    ViewHelper = new BattleViewHelper();
					break;
				case AppState.Replay:
					if (App.CHECK_MODE)
					{
						ViewHelper = new CheckReplayViewHelper();
						App.CHECK_MODE = false;
					}
					else
					{
						ViewHelper = new ReplayViewHelper();
					}
					break;
			}			
		}			
	}	
	
    private UnityEngine.Object dynamicSGC;
    
	private Job _initializeJob;

	private readonly List<AttackerBattleMapObject> _groundTurrets = new List<AttackerBattleMapObject>();
	private readonly List<AttackerBattleMapObject> _airTurrets = new List<AttackerBattleMapObject>();

	private readonly List<BombBattleMapObject> _bombs = new List<BombBattleMapObject>();

	private readonly List<UnitTargeted> _healers = new List<UnitTargeted>();

	private readonly List<UnitTargeted> _defenderHealers = new List<UnitTargeted>();
    
	public MapObject _attackerShip;

	private int _attackerShipCode = -1;

	public Callback ResourcesUpdate;

	private GameObject _crystalDropEffect;
	private bool _crystalChecked;
	private Job _crystalJob;
	private GameObject _crystalBubble;

	private Vector3 _lastBuildingDestroyedPos = Vector3.zero;
	
	public int AttackerSquadCode;
	public int SquadDeployInterval;

	private Job _baseInitializeJob;

	public CallbackMapObject HeroDestroyed;

	private bool _needDeploySquad;

	private SquadDeployData _squadDeployData = new SquadDeployData();

	/// <summary>
	/// Energy value at the last HasAttackPerks evaluation; the cached _hasPerks answer is reused
	/// until the user's energy changes.
	/// </summary>
	private int? _lastEnergyCheck;
	private bool _hasPerks;
	public List<string> AvailablePerks = new List<string>();

	/// <summary>
	/// _endBattleCalled keeps EndBattle to a single run per scene; _realStartCalled marks the first
	/// active Update frame.
	/// </summary>
	private bool _endBattleImmediatelyCalled;
	private bool _endBattleCalled;
	private bool _realStartCalled;

	/// <summary>
	/// Server time at which TimeLeft reaches zero. BeginBattle sets it, DoRetreat moves it to cover
	/// the retreat, and UpdateEndBattleTime sets it from ReplayLength. When PVP is false it is
	/// long.MaxValue.
	/// </summary>
	private long _endBattleTime;
	/// <summary>
	/// Request flag that Update consumes by calling EndBattle.
	/// </summary>
	private bool _endBattle;

	/// <summary>
	/// Deployed attacker units chosen to retreat. UnitDestroyedHandler removes units that die
	/// first, and OnBattleFinished reports what is left in the statistics.
	/// </summary>
	private List<Unit> _unitsForRetreat = new List<Unit>();

	/// <summary>
	/// ReplayLength seen at the last ProcessNewReplayData; a different current value means new
	/// streamed data has arrived.
	/// </summary>
	private int _lastReplayLength;

	public Callback StreamingReplayPaused;
	public Callback StreamingReplayUnpaused;
	private float _lastStreamingPauseAt;
	private bool _retreatingCalled;
	private bool _needCallRetreat;
	private bool _waitingForNextDeployLog;

	/// <summary>
	/// Next slot in the deploy-animation job ring, kept in 0..MAX_DEPLOY_JOBS-1 by the modulo in
	/// CheckDeployAnimation.
	/// </summary>
	private int _currentJob;
	private float _lastAdded;
	private bool _stopDeployAnimation;

	private readonly List<Job> _deployAnimationJobs = new List<Job>();
	private float _jobsInterval = 1;
	/// <summary>
	/// Cell offset from the command center where the tutorial ghost deploy is shown.
	/// </summary>
	private Int2 _deployCenterOffset = new Int2(-8, -8);
	/// <summary>
	/// Seconds one ghost deploy animation runs; _jobsInterval is the minimum real-time gap between
	/// starting two of them.
	/// </summary>
	private float _deployAnimationTime = 6;
	public AnimationCurve DeployCircle;
	public AnimationCurve DeployInnerCircle;
	public AnimationCurve DeployCircleAlpha;
	public AnimationCurve DeployInnerCircleAlpha;
	private Color _innerColorStart = Color.white;
	private Color _colorStart = Color.gray;
	
	private FormCursorMarker _formCursorMarker;

	private bool _replayPaused;
	private long _replayPausedTime;
	private float _timeScaleWas = 1;
	private bool _replayPausedByUser;
	/// <summary>
	/// Read from App.get.Speed when the component is created; UserReplayPause overwrites it before
	/// setting the speed to zero.
	/// </summary>
	private int _speedBeforePause = App.get.Speed;

	/// <summary>
	/// Server time at which the perk deploy cooldown ends; DeployUnit refuses regular perks before
	/// it.
	/// </summary>
	private long _cooldownAt;
	private bool _perkCooldownActive;
	public CallbackB PerkCooldownChanged;

    /// <summary>
    /// Keyed first by whether the side is the attacker, then by unit code. BeginBattle and
    /// OnDestroy clear both.
    /// </summary>
    public static Dictionary<bool, Dictionary<int, int>> DamageByCodes = new Dictionary<bool, Dictionary<int, int>>();
    public static Dictionary<bool, Dictionary<int, int>> DamageReceivedByCodes = new Dictionary<bool, Dictionary<int, int>>();

    public static long DelayBeforeFormWithResultsAppeared = 2500;
    public static bool CompareReplayInTheEnd = false;

    internal static void AddDamageDoneStats(int attackerCode, int damage, bool attacker)
    {
    }

    internal static void AddDamageReceivedStats(int code, int damage, bool attacker)
    {
    }

    private static void AddDamageStats(Dictionary<bool, Dictionary<int, int>> data, int code, int damage, bool attacker)
    {
    }

	public IntermediateBattleResults intermediate_battle_results
	{
		get { return _intermediate_battle_results; }
	}
	
	public int GetTotalDeployedUnits()
	{
		return _deployedUnitsCounter;
	}

	public int GettotalAvailableUnitsAtStart()
	{
		return _totalAvailableUnitsAtStart;
	}

	/// <summary>
	/// The setter raises CurrentDeployedUnitsChanged on every assignment, including one that leaves
	/// the value unchanged.
	/// </summary>
	public int CurrentDeployedUnits
	{
		get { return _currentDeployedUnits; }
		set
		{
			_currentDeployedUnits = value;
			OnCurrentDeployedUnitsChanged();
		}
	}

	private void OnCurrentDeployedUnitsChanged()
	{
		if (CurrentDeployedUnitsChanged != null)
		{
			CurrentDeployedUnitsChanged();
		}
	}

	public bool Victory
	{
		get { return Stars > 0; }
	}

	public bool BattleEnded
	{
		get { return _battleEnded; }
	}

	public bool BattleBegan
	{
		get { return _battleBegan; }
	}

	/// <summary>
	/// Countdown is measured from the scene's first active Update frame and clamped at zero.
	/// Example: 30000 ms allowed, scene loaded at 1,000,000 and server time now 1,012,000 gives
	/// 18000.
	/// </summary>
	public long TimeLeftBeforeBattleBegins
	{
		get 
        {
			long val = TimeBeforeBattleBegins - (SyncQueue.get.serverTime - _sceneLoadedTime);
			if (val < 0) val = 0;
			return val;
		}
	}

	public long BattleStartedTime
	{
		get { return _battleStartedTime; }
	}

	/// <summary>
	/// Reads zero once the battle has ended, and also before BeginBattle while _endBattleTime is
	/// still 0. When PVP is false the end time is long.MaxValue, so the value never reaches zero.
	/// </summary>
	public long TimeLeft
	{
		get
		{
			if (BattleEnded) return 0;
			long val = _endBattleTime - SyncQueue.get.serverTime;
			if (val < 0) val = 0;
			return val;
		}
	}

	/// <summary>
	/// Called from EndBattle. The end entry is logged here only if DoRetreat has not logged it
	/// already. The AI queue is then emptied and every object frozen before the helper finishes the
	/// battle.
	/// </summary>
	private void OnBattleFinished()
	{
		StopShipAndjoltEffects();
		fxLog.Debug(this, string.Format("Battle finished. AppState is {0}", App.get.AppState.ToString()));
		if (!_retreatingCalled)
		{
			LogEndBattle();
		}
		StatsAfterDoRetreat(_unitsForRetreat);
		AI.GetInstance().ClearQueue();
		FreezeAllObjects();
		ViewHelper.FinishBattle(this);
		_skipSendActionsOneFrame = true;
	}

	/// <summary>
	/// Resets screen timeout, the test-battle flag and the battle log before raising BattleEnd.
	/// </summary>
	public void OnBattleEnd()
	{
		ScreenTimeout.get.BattleEnded();
		LibModel.get.TestBattle = false;
		BattleLogBuilder.Instance().Clear();
		if (BattleEnd != null)
		{
			BattleEnd();
		}
	}

	/// <summary>
	/// Kills any pending run so only one is in flight. The routine waits one frame and then sends
	/// the ship away and clears jolts and ship effects.
	/// </summary>
	private void StopShipAndjoltEffects()
	{
		JobHelper.kill_job(_stopShipAndJoltsEffectsJob);
		_stopShipAndJoltsEffectsJob = new Job(StopShipAndJoltsRoutine());
	}

	private System.Collections.IEnumerator StopShipAndJoltsRoutine()
	{
		yield return null;
		MoveShipAway();
		StopShipAndJoltsEffectsImmediate();
	}

	private void StopShipAndJoltsEffectsImmediate()
	{
		if (GameCamera.isInstantinated)
		{
			GameCamera.get.viewControl.ClearAllJolts();
		}
		ResetShipEffects();
	}

	/// <summary>
	/// Started only when the configured delay is positive and the tutorial is not being skipped.
	/// </summary>
	public void BeginClearJob()
	{
		int seconds = LibModel.get.GetSendClearOnComplete();
		if (seconds > 0 && !LibModel.get.SkippingTutorial)
		{
			_clearModeJob = new Job(ClearModeRoutine(LibModel.get.GetSendClearOnComplete()));
		}		
	}

	/// <summary>
	/// Only the first attack whose id matches the revenge replay id is flagged; a null revenge or
	/// missing attack list leaves everything unchanged.
	/// </summary>
	public void MarkAttackAsRevenged(RevengeT revenge)
	{
		if (revenge == null || LibModel.get.Attacks == null) return;
		for (int i = 0; i < LibModel.get.Attacks.Length; i++)
		{
			var attack = LibModel.get.Attacks[i];
			if (attack.id == revenge.replay_id)
			{
				attack.can_revenge = false;
				break;
			}
		}
	}

	/// <summary>
	/// The wait uses scaled Time.time, so a time scale of zero stretches it. The skip flag is
	/// checked again after waiting. The first Execute call's returned string decides the path: a
	/// non-empty string restarts the app; otherwise the action runs again with its first argument
	/// false and a loading blur is shown.
	/// </summary>
	System.Collections.IEnumerator ClearModeRoutine(int delay)
	{
		float startedAt = Time.time;
		while (Time.time < delay + startedAt)
		{
			yield return null;
		}

		if (LibModel.get.SkippingTutorial)
		{
			yield break;
		}
		//если от начала бадлы уже прошло это время + небольшая страховка - сразу шлём clear
		ClearModeAciton action = new ClearModeAciton();
		string err = action.Execute(true, true, true, true);
		if (!String.IsNullOrEmpty(err))
		{
			App.get.RestartApp();
		}
		else
		{
			action.Execute(false, true, true, true);
			App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false, false);
			if (Feature.TutorialLessRequests())
			{
				App.get.CreateResponseWithOurWorld();
				App.get.ReReceiveLastResponse(true);
			}
		}
    }

	private void OnBattleBegin()
	{
		fxLog.Debug(this, "Battle began");
		if (BattleBegin != null)
		{
			BattleBegin();
		}
	}
	
	/// <summary>
	/// Update calls this at most once per second of server time. Before the battle begins it
	/// refreshes the mesh of unavailable cells, except in the replay tutorial. Afterwards it
	/// recomputes results when they are dirty.
	/// </summary>
	private void OnBattleTimer()
	{
		if (BattleBegan)
		{
			UpdateBattleResults(); 
		}
		else if (!InReplayTutorial())
		{
			UpdateMeshOfUnavailableCells();
		}
		if (BattleTimer != null)
		{
			BattleTimer();
		}
	}

	/// <summary>
	/// Demo battles and touches over GUI are ignored; any other touch stops the helper's camera
	/// jobs.
	/// </summary>
	public override void TouchHandler()
	{
		if (!LibModel.get.DemoBattle)
		{
			if (PureGUI.PureCamera.isInstantinated && !PureGUI.PureCamera.Instance.IsOverGUI)
			{
				ViewHelper.StopCameraJobsOnTouch();
				_anyTouchHappend = true;
			}
		}
	}
	
	public List<TowerWithLimitedShots> TowersWithLimitedShots
	{
		get { return _towersWithLimitedShots; }
	}
	
	/// <summary>
	/// Besides the base jobs, kills this class's two initialization jobs so an unfinished Start
	/// cannot keep building the map.
	/// </summary>
	public override void StopAllInitJobs()
	{
		base.StopAllInitJobs();
		JobHelper.kill_job(_baseInitializeJob);
		JobHelper.kill_job(_initializeJob);
	}

	/// <summary>
	/// Coroutine run once for the scene, spreading its work over several frames. The helper must
	/// exist before Initialize, the ship before InitPerks (perks come from the ship's properties),
	/// and the forced UpdateBattleResults before any building handler that uses the intermediate
	/// results.
	/// </summary>
	public System.Collections.IEnumerator Start()
	{
		CreateViewHelper();
		
		GlobalConstants.ResetTargetFrameTime();

		TotalBuildingsCount = 0;
		if (GameCamera.isInstantinated)
		{
			
			GameCamera.get.dragControl.DoubleClickEnabled = false; 
		}

		if (App.isInstantinated)
		{
			App.get.Paused += PausedHandler;
		}

		BattleLogBuilder.Instance().Clear();

		BattleInfoDirty = true;

		// Map objects come from the opponent's world and units from the player's own world.
		_initializeJob = new Job(Initialize(LibModel.get.opponent, LibModel.get.world));
		while (_initializeJob.running)
		{
			yield return null;
		}
		
		InstantiateShip();
		SetShipAttackState();

		InitPerks();

		UpdateBattleResults(true);

		yield return null;

		UpdateCollectorsPrefabs();
		yield return null;

		UpdateStoragesPrefabs();

		// Distinct ClassIds seen so far, so each building class gets a destroy-effect pool entry
		// only once.
		List<int> classIds = new List<int>();
		
		foreach (MapObject building in MapObjects.Values)
		{
			if (building.IgnoredInBattle())
			{
				continue;
			}
			
			MapObjectType type = building.GetObjectType();
			
			if (!classIds.Contains(building.ClassId))
			{
				classIds.Add(building.ClassId);
				ObjectsPool.instance.check_and_fill(building.ClassId.ToString(), "1", ObjectPrefabType.DestroyEffect, 1, false);
			}

			if (building == Squad)
			{
				building.SetState(new SearchingForTargetState(building));
				building.ResetActionAndLastTime();
			}
			
			// Military buildings are registered only while idle or in their real normal state.
			// Sentry cannons do not search for targets; they wait for ObjectTriggered.
			// Limited-shot towers with no attacks left are frozen. A turret goes into the ground
			// list, the air list or both, depending on what it can attack.
			if (type == MapObjectType.Military)
			{
				if (building.ObjState is TurretIdleState || building.RealStateIsNormal())
				{						
					AttackerBattleMapObject attacker = building as AttackerBattleMapObject;
					if (attacker is SentryCannon)
					{						
						attacker.ObjectTriggered += OnBuildingTriggered;
						_sentryCannons.Add(attacker as SentryCannon);
					}
					else
					{
						attacker.SetState(new SearchingForTargetState(attacker));
					}						
					attacker.ResetActionAndLastTime();

					if (attacker is TowerWithLimitedShots)
					{
						TowerWithLimitedShots tower = attacker as TowerWithLimitedShots;
						_towersWithLimitedShots.Add(tower);
						if (tower.AttacksLeft() <= 0)
						{
							tower.SetState(new FreezeState(tower));
						}
					}					
					if (attacker != null)
					{						
						if (attacker.CanAttackGroundTargets)
						{
							_groundTurrets.Add(attacker);
						}
						if (attacker.CanAttackAirTargets)
						{
							_airTurrets.Add(attacker);
						}
					}
				}
			}			
			
			// Walls and bombs are not counted and get no attack handler; TotalBuildingsCount
			// drives the all-destroyed end condition in EndBattleCheck.
			if (type != MapObjectType.Wall && type != MapObjectType.Bomb)
			{
				building.Attacked += OnBuildingAttackedHandler;
				TotalBuildingsCount++;
			}
			
			// Only bombs in their normal real state are armed and tracked; the others stay out of
			// _bombs.
			if (type == MapObjectType.Bomb)
			{
				if (building.RealStateIsNormal())
				{
					_bombs.Add(building as BombBattleMapObject);
					building.SetState(new SearchingForTargetState(building));
					building.ResetActionAndLastTime();	
				}
			}
		}
		yield return null;
		
		// Unit instances are pre-pooled only for replays watched before the tutorial is complete.
		bool addUnitsInstances = !LibModel.get.TutorialCompleted() && App.get.AppState == AppState.Replay;
		
		// For each code, UnitsAtStart is the list size, which is also added to the total. Every
		// unit is then registered as a healer or given its unit-versus-unit range increase.
		foreach (int unitCode in Units.Keys)
		{
            UnitsAtStart.Add(unitCode, Units[unitCode].Count);
            
			if (addUnitsInstances)
			{
				ObjectsPool.instance.check_and_fill(unitCode.ToString(), "1", ObjectPrefabType.Unit, Units[unitCode].Count, false);
			}
			_totalAvailableUnitsAtStart += Units[unitCode].Count;
			for (int i = 0; i < Units[unitCode].Count; i++)
			{
				MapObject unit = Units[unitCode][i];
				
				AddUnitAndSetup(unit);
			}
			yield return null;
		}
		
		// Squad units add to any existing count for the same code rather than replacing it.
		foreach (int unitCode in SquadUnits.Keys)
		{
            if (!UnitsAtStart.ContainsKey(unitCode)) UnitsAtStart.Add(unitCode, 0);
            UnitsAtStart[unitCode] += SquadUnits[unitCode].Count;

            if (addUnitsInstances)
			{
                // This pools by the count in SquadUnits.
                ObjectsPool.instance.check_and_fill(unitCode.ToString(), "1", ObjectPrefabType.Unit, SquadUnits[unitCode].Count, false);				
			}
			_totalAvailableUnitsAtStart += SquadUnits[unitCode].Count;

			for (int i = 0; i < SquadUnits[unitCode].Count; i++)
			{
				CheckHealerAndIncreaseRange(SquadUnits[unitCode][i], _healers);
			}
			yield return null;
		}
		// Each attacker hero adds one to the total, but a hero code already in UnitsAtStart keeps
		// its existing count.
		for (int i = 0; i < AttackerHeroes.Count; i++)
		{
			if (!UnitsAtStart.ContainsKey(AttackerHeroes[i].Code))
			{
				UnitsAtStart.Add(AttackerHeroes[i].Code, 1);
			}
		}
		_totalAvailableUnitsAtStart += AttackerHeroes.Count;

		// Set only after all three sources are summed. Example: 10 units, 4 squad units and 2
		// heroes make 16.
		_aliveUnits = _totalAvailableUnitsAtStart;
		
		foreach (int unitCode in DefendersSquadUnits.Keys)
		{
			for (int i = 0; i < DefendersSquadUnits[unitCode].Count; i++)
			{
				CheckHealerAndIncreaseRange(DefendersSquadUnits[unitCode][i], _defenderHealers);
			}
		}

		yield return null;

		SetHeroesRange();
		
		InitDefenderHeroesState();

		ViewHelper.SaveDataBeforeBattleAndStartMusic(this);
		
		ActiveTool = ViewHelper.GetTool(this);
		
		AI.GetInstance().SetTargets();

		ObjectsPool.instance.check_and_fill("800000", "1", ObjectPrefabType.Bubble, 30, false);
		ObjectsPool.instance.check_and_fill("800004", "1", ObjectPrefabType.Bubble, 5, false);
		
		OnCurrentDeployedUnitsChanged();

		App.get.SetProgressDone();
		
		yield return null;
		
		// DynamicSGC is loaded once per app run, guarded by MasterAudioInited; OnDestroy destroys
		// this instance.
		if (!App.get.MasterAudioInited)
		{
			App.get.MasterAudioInited = true;
			dynamicSGC = UnityEngine.Object.Instantiate(Resources.Load("DynamicSGC"));
		}

		OnViewInitialized();
		
		if (ConfigConstants.tutor_version != 1)
		{
			TouchControl.CheckLock();
		}
	}

	/// <summary>
	/// Objects that are not Unit are ignored. The healer list is chosen by the unit's side. In a
	/// replay, perks are subscribed so PerkDeployedHandler counts them once deployed.
	/// </summary>
	private void AddUnitAndSetup(MapObject unit)
	{
		Unit unit2 = unit as Unit;
		if (unit2 == null)
		{
			return;
		}

		CheckHealerAndIncreaseRange(unit, 
            unit2.IsDefender() ? _defenderHealers : _healers);
		
		if (App.get.AppState == AppState.Replay)
		{
			if (unit is Perk)
			{
				(unit as Perk).PerkDeployed += PerkDeployedHandler;
			}
		}
	}

	/// <summary>
	/// Silently skipped when the ship, its GameObject or its animation controller is missing.
	/// </summary>
	private void SetShipAttackState()
	{
		if (_attackerShip != null && _attackerShip.GameObject != null)
		{
			var controller = _attackerShip.GameObject.GetComponent<HyperionAnimationController>();
			if (controller == null)
				return;
			
			controller.SetHyperionToAttackState();
		}
	}

	/// <summary>
	/// The ship is built with object id -1 from the code the helper resolves. Any running move job
	/// is killed before the arrival move starts; MoveShipAway starts the departure move the same
	/// way.
	/// </summary>
	private void InstantiateShip()
	{
		int attackerShipCode = GetAttackerShipCode();
		
		Dictionary<string, object> mapObjectProperties = new Dictionary<string, object> {{"code", attackerShipCode}};

		_attackerShip = MapObject.CreateBuilding(mapObjectProperties, -1);
		
		JobHelper.kill_job(_shipMovingJob);
		
		_shipMovingJob = new Job(ShipMovingRoutine(_attackerShip, true, true));
	}

	private void ResetShipEffects()
	{
		if (_attackerShip == null || _attackerShip.GameObject == null)
			return;

		var controller = _attackerShip.GameObject.GetComponent<HyperionAnimationController>();
		if (controller != null)
			controller.ResetAllStates();
	}
	
	private void DestroyAttackerShip()
	{
		if (_attackerShip != null)
		{
			_attackerShip.ReleaseGameObject(true);
		}
	}

	public void InstantiateShipEffect(Perk perk)
	{
		if (_attackerShip == null || _attackerShip.GameObject == null)
			return;

		var controller = _attackerShip.GameObject.GetComponent<HyperionAnimationController>();
		if (controller != null)
			controller.AddPerkAnimation(perk);
	}
	
	private void MoveShipAway()
	{
		JobHelper.kill_job(_shipMovingJob);
		_shipMovingJob = new Job(ShipMovingRoutine(_attackerShip, false, false));
	}
	
	public void SetAttackerShipCode(int val)
	{
		_attackerShipCode = val;
	}
	
	/// <summary>
	/// The helper may replace the stored code; the result is kept, so the BattleAction built later
	/// uses the same code.
	/// </summary>
	public int GetAttackerShipCode()
	{
		_attackerShipCode = ViewHelper.GetAttackerShipCode(_attackerShipCode);
		return _attackerShipCode;
	}

	/// <summary>
	/// The config vectors switch on BattleEnded, so the same ShipMovingRoutine brings the ship in
	/// at the start and sends it away at the end.
	/// </summary>
	protected override Vector3 GetShipDestinationEulerToRotation()
	{
		if (BattleEnded)
		{
			return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_end_ship_dest_rot);
		}
		
		return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_ship_dest_rot);
	}
	
	/// <summary>
	/// Before the end the ship snaps to its arrival rotation; after the end it keeps its current
	/// rotation for the departure.
	/// </summary>
	protected override void SetShipInitialRotation(MapObject ship)
	{
		if (!BattleEnded)
		{
			ship.GameObject.transform.rotation = Quaternion.Euler(GetShipDestinationEulerToRotation());	
		}
	}
	
	/// <summary>
	/// After the end the ship departs from where it stands, or from the origin if it has no
	/// GameObject.
	/// </summary>
	protected override Vector3 GetShipStartPosition()
	{
		if (!BattleEnded)
		{
			return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_ship_start_coord);
		}
		
		if (_attackerShip != null && _attackerShip.GameObject != null)
		{
			return _attackerShip.GameObject.transform.position;
		}
		
		return Vector3.zero;
	}
	
	protected override Vector3 GetShipDestinationPosition()
	{
		if (BattleEnded)
		{
			return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_end_ship_dest_coord);	
		}
		
		return ConfigConstants.ConvertStringToVector(ConfigConstants.battle_ship_dest_coord);
	}

	/// <summary>
	/// Perk ids come from the ship's "CanBuildClasses" property; HasAttackPerks later searches this
	/// list.
	/// </summary>
	private void InitPerks()
	{
		if (_attackerShip != null)
		{
			string[] perkIds = DictionaryUtils.GetValueOrDefault(_attackerShip.Properties, "CanBuildClasses", null) as string[];
			if (perkIds != null)
			{
				foreach (string id in perkIds)
				{
					AvailablePerks.Add(id);
				}
			}
		}
	}

	/// <summary>
	/// Healers are collected for targeting; every other unit gets the range increase instead.
	/// </summary>
	private void CheckHealerAndIncreaseRange(MapObject unit, List<UnitTargeted> healers)
	{
		if (unit is Healer)
		{
			healers.Add(unit as Healer);
		}
		else
		{
            (unit as Unit).IncreaseUnitVersusUnitRange();
		}
	}	
	
	/// <summary>
	/// Sound and effect play only for plain units, at the model position or, without a model, at
	/// the grid position. CurrentDeployedUnits drops only for non-perk units not marked
	/// DeployIgnore, mirroring how deploys raise it. The unit is then removed from the turret list
	/// matching its flight layer and from every bomb.
	/// </summary>
	protected override void UnitRetreatedHandler(MapObject unit)
	{
		MapObjectType type = unit.GetObjectType();
		
		if (type == MapObjectType.Unit)
		{
			PlaySound2D("units.placed");
            Vector3 effectPos = unit.GameObject != null ? 
                unit.GameObject.transform.position : unit.Position.ToVector3_XZ();
			
			ObjectsPool.instance.request_effect_instantiation("4000000", "1", effectPos, Quaternion.identity, (unit as Unit).UnitIndex);
		}
		
		if (unit is Healer)
		{
			_healers.Remove(unit as Healer);
		}
		
		_aliveUnits--;

		if (type != MapObjectType.Perk && !(unit as Unit).DeployIgnore)
		{
			CurrentDeployedUnits--;
		}

		base.UnitRetreatedHandler(unit);

		List<AttackerBattleMapObject> turrets;
		if ((unit as Unit).IsFlying)
		{
			turrets = _airTurrets;
		}
		else
		{
			turrets = _groundTurrets;
		}

		foreach (AttackerBattleMapObject turret in turrets)
		{
			turret.Targets.Remove(unit as Unit);
		}

		foreach (BombBattleMapObject b in _bombs)
		{
			b.Targets.Remove(unit as Unit);
		}
	}

	/// <summary>
	/// Unhide and move offer the unit as a target again; hide drops it from every target list
	/// except bombs'.
	/// </summary>
	protected override void UnitUnhideHandler(MapObject obj, long time)
	{
		MapObjectType type = obj.GetObjectType();

		//If perk doesn't have attack component then it is Healer and shall not be attacked.
		if (type == MapObjectType.Perk)
			return;
		
		CheckTargetForTurrets(obj, time);
	}

	protected override void UnitHideHandler(MapObject obj, long time)
	{
		MapObjectType type = obj.GetObjectType();

		//If perk doesn't have attack component then it is Healer and shall not be attacked.
		if (type == MapObjectType.Perk)
			return;
		
		RemoveFromAllTargetsExceptBombs(obj);
	}

	protected override void UnitMovedHandler(MapObject obj)
	{
		MapObjectType type = obj.GetObjectType();

		//If perk doesn't have attack component then it is Healer and shall not be attacked.
		if (type == MapObjectType.Perk)
			return;
		
		CheckTargetForTurrets(obj, obj.LastActionAt);
	}

	/// <summary>
	/// A defender unit only alerts defender healers. An attacker unit is offered to attacker
	/// healers, turrets of its flight layer, the squad building, bombs, defender squad units and
	/// deployed defender heroes.
	/// </summary>
	private void CheckTargetForTurrets(MapObject obj, long time)
	{
		Unit unit = obj as Unit;

        if (unit.IsDefender())
        {
            //Heroes target are set in CheckTargetForDefenderHeroes()
            SetHealersTarget(_defenderHealers, unit, time);
        }
        else
        {
            SetHealersTarget(_healers, unit, time);

            List<AttackerBattleMapObject> turrets;

            if (unit.IsFlying)
            {
                turrets = _airTurrets;
            }
            else
            {
                turrets = _groundTurrets;
            }

            CheckTargetForTurrets(unit, turrets, time);
            CheckTargetForSquad(unit, time);

            CheckTargetForBombs(unit, time);
            
            CheckTargetForSquadDefenders(unit, time);
            CheckTargetForDefenderHeroes(unit, time);
        }
	}

	private void CheckTargetForDefenderHeroes(Unit unit, long time)
	{
		for (int i = 0; i < DefenderHeroes.Count; i++)
		{
			HeroDefender hero = DefenderHeroes[i] as HeroDefender;
			if (hero == null || !hero.IsDeployed)
			{
				continue;
			}
			hero.SetTarget(unit, time);
		}
	}

	private void CheckTargetForSquadDefenders(Unit unit, long time)
	{
		foreach (int unitCode in DefendersSquadUnits.Keys)
		{
			for (int i = 0; i < DefendersSquadUnits[unitCode].Count; i++)
			{
				UnitTargeted unitTargeted = DefendersSquadUnits[unitCode][i] as UnitTargeted;
				if (unitTargeted == null || !unitTargeted.IsDeployed || unitTargeted is HealerDefender)
				{
					continue;
				}
				unitTargeted.SetTarget(unit, time);
			}
		}
	}

	/// <summary>
	/// A bomb triggers only while searching, in range, able to hit the unit's layer and not
	/// ignoring it. BombActivated records its full HPMax as damage before the state switch, so it
	/// counts as destroyed from the moment it fires.
	/// </summary>
	private void CheckTargetForBombs(Unit unit, long time)
	{
		Vector2 unitPosition = unit.Position.ToVector2();
		for (int i = 0; i < _bombs.Count; i++)
		{
			BombBattleMapObject bomb = _bombs[i];
			
			if (!(bomb.ObjState is SearchingForTargetState))
				continue;
			
			if (!bomb.CheckDistanceToPosition(unitPosition))
				continue;
			
			if (!bomb.CanAttackTargetflyingOrGround(unit))
				continue;
			
			if (!bomb.TargetNotIgnored(unit))
				continue;

			BombActivated(bomb);
			bomb.SetTargetAndActivationState(unit, time);
		}
	}

	private void CheckTargetForSquad(Unit unit, long time)
	{
		SquadBattleMapObject squad = Squad as SquadBattleMapObject;
		if (squad != null)
		{
			squad.CheckDistanceAndSetTargetForTurret(unit, time);
		}
	}

	private static void CheckTargetForTurrets(Unit unit, List<AttackerBattleMapObject> turrets, long time)
	{
		for (int i = 0; i < turrets.Count; i++)
		{
			AttackerBattleMapObject turret = turrets[i];
			turret.CheckDistanceAndSetTargetForTurret(unit, time);
		}
	}

	/// <summary>
	/// Does nothing once the battle has begun or ended.
	/// </summary>
	public override void StartReplayManually()
	{
		if (BattleBegan || BattleEnded)
		{
			return;
		}
		if (!LibModel.get.TutorialCompleted())
		{
			TutorialMusicManager.get.StartPirateAttackMusic(TUTORIAL_DELAY);
		}
		BeginBattle();
	}
	
	private void BombActivated(BombBattleMapObject bomb)
	{
		if (!DamageDone.ContainsKey(bomb.ObjectId.ToString()))
		{
			DamageDone.Add(bomb.ObjectId.ToString(), bomb.HPMax);
		}
		else
		{
			DamageDone[bomb.ObjectId.ToString()] = bomb.HPMax;
		}
	}
	
	private void OnResourcesUpdate()
	{
		if (ResourcesUpdate != null)
		{
			ResourcesUpdate();
		}	
	}

	/// <summary>
	/// Any earlier crystal effect goes back to the pool first. The routine waits one frame, spawns
	/// the drop at the last destroyed building's position and sets its animation for the current
	/// Crystal type.
	/// </summary>
	private void BeginCrystalJob()
	{
		ReturnCrystalToPool();
		JobHelper.kill_job(_crystalJob);
		_crystalJob = new Job(CrystalRoutine());
	}

	private void ReturnCrystalToPool()
	{
		if (_crystalDropEffect != null)
		{
			var effectScript = _crystalDropEffect.GetComponent<CrystalDropEffectViewController>();
			effectScript.Release();
			ObjectsPool.instance.disable_obj(_crystalDropEffect, Crystal.ToString(), "1", ObjectPrefabType.Effect);
			_crystalDropEffect = null;
		}
		ReturnCrystalBubbleToPool();
	}

	private void ReturnCrystalBubbleToPool()
	{
		if (_crystalBubble != null)
		{
			ObjectsPool.instance.disable_obj(_crystalBubble, "800005", "1", ObjectPrefabType.Bubble);
		}
	}

	private System.Collections.IEnumerator CrystalRoutine()
	{
		yield return null;
		
		_crystalDropEffect = ObjectsPool.instance.request_obj_instance("crystal_drop", "1", _lastBuildingDestroyedPos, Quaternion.identity, ObjectPrefabType.Effect);		
		if (_crystalDropEffect != null)
		{
			var effectScript = _crystalDropEffect.GetComponent<CrystalDropEffectViewController>();
			effectScript.SetupAnimationByCrystalType(Crystal);
		}
		
		ReturnCrystalBubbleToPool();
	}

	/// <summary>
	/// The message appears only when the value changes. Hours use integer division: 43200 seconds
	/// shows 12 and 5000 shows 1.
	/// </summary>
	private void UpdateAndNotifyShield(int shield_seconds)
	{
		int oldShield = ShieldSeconds;
		ShieldSeconds = shield_seconds;
		if (oldShield != ShieldSeconds)
		{
			ActiveTool.ShowMessage(
				string.Format(GlobalConstants.BattleString.OpponentShiledActivatedForHours, ShieldSeconds / 3600),
				MessageDetailsType.Normal
			);
		}
	}

	public int At
	{
		get { return ViewHelper.At; }
	}
	
	/// <summary>
	/// Builds the intermediate results once, from a BattleAction over the current damage and loss
	/// dictionaries, and afterwards reads values from them. A supplied battleAction overrides
	/// available amounts, earned amounts, stars and damage. Without forceUpdate, nothing runs
	/// unless BattleInfoDirty is set.
	/// </summary>
	public void UpdateBattleResults(bool forceUpdate = false, BattleAction battleAction = null)
	{
		if (!BattleInfoDirty && !forceUpdate)
		{
			return;
		}
		BattleInfoDirty = false;

		if (_intermediate_battle_results == null)
		{
			RevengeT revenge = null;
			
			if (LibModel.get.RevengeId != 0)
			{
				revenge = new RevengeT{replay_day = LibModel.get.RevengeDay, replay_id = LibModel.get.RevengeId};
			}
			
			List<TowerWithLimitedShots> shotsLeft = _towersWithLimitedShots;
			
			BattleAction ba = new BattleAction(LibModel.get.OpponentUid, LibModel.get.OpponentWorldId, LibModel.get.OpponentWorldCreatedAt,
                DamageDone, DefendersLost, LostUnits, AttackerHeroesDamage, DefenderHeroesDamage,
				null, null, _attackerShipCode, null, true,
				ViewHelper.TimeForCollect, revenge, null, true, 0, false, 
				shotsLeft, false, 0, true, 0);
			
			string ret = ba.Execute(true, true, true, true);
			// In a replay the result is kept even when Execute reports an error.
			if (String.IsNullOrEmpty(ret) || App.get.AppState == AppState.Replay)
			{
				PVP = ba.PVP;
				ViewHelper.At = ba.At;
				Crystal = ba.Crystal;
				LootBuff = ba.BuffLoot;
				DropChance = ba.DropChance;
                HasCrystalBuff = ba.CrystalBuff;
                MineralsBuff = ba.MineralsBuff;
                UraniumBuff = ba.UraniumBuff;
                GoldOreBuff = ba.GoldOreBuff;
				_intermediate_battle_results = new IntermediateBattleResults(ba.Parameters, 
                    UserInfo.get.minerals, UserInfo.get.uranium, UserInfo.get.gold_ore);
				_intermediate_battle_results.intermediate_bt_run_parameters = ba.Parameters;
			}
			else
			{
				fxLog.Error(this, "Error while executing BattleAction for update" + ret);
			}
		}
		// If the first execution failed outside a replay the results stay null, and every later
		// call stops here with the old values.
		if (_intermediate_battle_results == null)
		{
			return;
		}
        
		if (LibModel.get.TestBattle)
		{
			PVP = true;
		}
		
		MineralsAvailable = battleAction == null ? _intermediate_battle_results.minerals_available : battleAction.MineralsAvailable;
		UraniumAvailable = battleAction == null ? _intermediate_battle_results.uranium_available : battleAction.UraniumAvailable;
		GoldOreAvailable = battleAction == null ? _intermediate_battle_results.gold_ore_available : battleAction.GoldOreAvailable;
		// The user's resource totals are replaced by the attacker totals held in the intermediate
		// results.
		UserInfo.get.minerals = _intermediate_battle_results.attacker_minerals;
		UserInfo.get.uranium = _intermediate_battle_results.attacker_uranium;
		UserInfo.get.gold_ore = _intermediate_battle_results.attacker_gold_ore;
		// Earned amounts are capped by storage limits before the start amount is subtracted.
		// Example: minerals 9000, limit 8000, start 5000 gives 3000 earned.
		int mineralsEarned = Mathf.Min(UserInfo.get.minerals, UserInfo.get.mineralsLimit);
		MineralsEarned = battleAction == null ? mineralsEarned - _intermediate_battle_results.attacker_minerals_on_start : battleAction.MineralsEarned;
		int uraniumEarned = Mathf.Min(UserInfo.get.uranium, UserInfo.get.uraniumLimit);
		UraniumEarned = battleAction == null ? uraniumEarned - _intermediate_battle_results.attacker_uranium_on_start : battleAction.UraniumEarned;
		int goldOreEarned = Mathf.Min(UserInfo.get.gold_ore, UserInfo.get.goldOreLimit);
		GoldOreEarned = battleAction == null ? goldOreEarned - _intermediate_battle_results.attacker_gold_ore_on_start : battleAction.GoldOreEarned;

		Stars = battleAction == null ? _intermediate_battle_results.stars : battleAction.Stars;

		// The crystal drop starts at most once per battle, the first time a star is earned and a
		// crystal type is set.
		if (Stars > 0 && !_crystalChecked && Crystal != CrystalType.none)
		{
			_crystalChecked = true;
			BeginCrystalJob();
		}
		
		// Stars pick the key "win_1", "win_2" and so on; zero stars gives the negative of the loss
		// value.
		if (LibModel.get.battle_trophies != null)
		{
			if (Stars == 0)
			{
				Fame = -LibModel.get.battle_trophies["on_lose_attacker_lose"];
			}
			else
			{
				Fame = LibModel.get.battle_trophies["win_" + Stars];
			}
		}
		
		TotalDamage = battleAction == null ? _intermediate_battle_results.damage_percent : battleAction.DamagePercent;

		if (PVP)
		{
			UpdateAndNotifyShield(_intermediate_battle_results.shield_seconds);
		}

		OnResourcesUpdate();
	}

	/// <summary>
	/// A triggered sentry cannon is added to the typed and Any object lists, the map rebuild and
	/// every unit path map, so units start treating it as present.
	/// </summary>
	private void OnBuildingTriggered(MapObject obj)
	{
		AddToMapOjectsByType(obj, obj.GetObjectType());
		AddToMapOjectsByType(obj, MapObjectType.Any);
		RebuildMapObjectAdded(obj);
		foreach (KeyValuePair<int, UnitPath> kvp in UnitPath.PathMaps)
		{
			kvp.Value.AddMapObject(obj);
		}
	}

	/// <summary>
	/// Every attacked building alerts defender healers and the squad's healer. Damage bookkeeping
	/// happens only after the tutorial, only for resource buildings and the command center, and
	/// only below full HP. Example: HPMax 1000 and HP 600 stores 400, overwriting the previous
	/// value, then pushes the recomputed lost resources onto the building.
	/// </summary>
	private void OnBuildingAttackedHandler(object building, int dmg, long time)
	{
		MapObject target = building as MapObject;
		SetHealersTarget(_defenderHealers, target, time);

		SquadBattleMapObject squad = Squad as SquadBattleMapObject;
		if (squad != null)
		{
			squad.CheckDistanceAndSetTargetForHealer(target, time);
		}

		MapObjectType type = target.GetObjectType();
		if (!LibModel.get.TutorialCompleted() || (type != MapObjectType.Resource && type != MapObjectType.CommandCenter))
		{
			return;
		}

		if (target.HP >= target.HPMax)
		{
			return;
		}

		if (!DamageDone.ContainsKey(target.ObjectId.ToString()))
		{
			DamageDone.Add(target.ObjectId.ToString(), target.HPMax - target.HP);
		}
		else
		{
			DamageDone[target.ObjectId.ToString()] = target.HPMax - target.HP;
		}

		int[] resLost = _intermediate_battle_results.UpdateResourcesForBuildingForDamage(target.ObjectId, target.HP);
		target.UpdateResLost(resLost);
		BattleInfoDirty = true;
	}

	/// <summary>
	/// The version 1 replay tutorial plays the fly-by instead of handing control to the helper.
	/// </summary>
	protected override void AfterViewInited()
	{
		if (InReplayTutorial() && ConfigConstants.tutor_version == 1)
		{
			FlyBy.get.Play();
			return;
		}
		ViewHelper.AfterViewInited(this);
	}

	/// <summary>
	/// Start time is recorded before helper unit setup, and PVP must already hold its final value
	/// because it picks the end time. Example: start 1,000,000 gives end 1,180,000. Objects not
	/// active in battle are frozen, then the began flag is set before the log entry and the
	/// callbacks.
	/// </summary>
	public void BeginBattle()
	{
		DamageByCodes.Clear();
		DamageReceivedByCodes.Clear();
		_battleStartedTime = SyncQueue.get.serverTime;
		AskForReviewSupport.ResetJustFromBattleAndWonFlag();
		OriginalFame = UserInfo.get.fame;
		KillDeployAnimation();
		StopWatcher();
		ViewHelper.BeginBattleInitUnits(this);
		_endBattleTime = PVP ? _battleStartedTime + TimeForBattle : long.MaxValue;

		for (int i = 0; i < Freezables.Count; i++)
		{
			MapObject obj = Freezables[i];
			if (obj.ActiveInBattle())
			{
				continue;
			}
			if (!(obj.ObjState is FreezeState))
			{
				obj.SetState(new FreezeState(obj));
			}
		}

		_battleBegan = true;
		_battleTimer = SyncQueue.get.serverTimeSec;
		BattleLogBuilder.Instance().AddBattleEntry(_battleStartedTime, BattleLogAction.S);
		OnBattleBegin();
		MusicManager.get.StartBattleMusic();
		ViewHelper.StartCameraJobs(this, _anyTouchHappend);
		ViewHelper.BeginBattleSaveJob(this);
		ViewHelper.AfterBattleBegan(this);
	}

	private void SetHeroesRange()
	{
		SetHeroesRangeForList(AttackerHeroes);
		SetHeroesRangeForList(DefenderHeroes);
	}

	private void SetHeroesRangeForList(List<MapObject> heroes)
	{
		for (int i = 0; i < heroes.Count; i++)
		{
			(heroes[i] as Unit).IncreaseUnitVersusUnitRange();
		}
	}

	/// <summary>
	/// Each defender hero waits to deploy at the entrance point of its hero place; the cast expects
	/// every entry to be a HeroDefender.
	/// </summary>
	private void InitDefenderHeroesState()
	{
		for (int i = 0; i < DefenderHeroes.Count; i++)
		{
			DefenderHeroes[i].SetState(new DeployWaitingState(DefenderHeroes[i], _battleStartedTime,
				(DefenderHeroes[i] as HeroDefender).Heroplace.GetEntrancePoint()));
		}
	}

	/// <summary>
	/// The AI singleton is reset and rebuilt over this view's collections first. In a replay the
	/// units world is replaced with an empty dictionary. Buffs are initialized between the helper's
	/// pre-init step and the base initialization job.
	/// </summary>
	protected System.Collections.IEnumerator Initialize(Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
		SquadDeployed = false;
		AI.Reset();
		ai = AI.GetInstance(Units, MapObjects, SquadUnits, DefendersSquadUnits, AttackerHeroes, DefenderHeroes);

		if (App.get.AppState == AppState.Replay)
		{
			unitsWorld = new Dictionary<string, object>();
		}

		ViewHelper.InitForBattleBeforeViewInitBase(this, mapObjectsWorld, unitsWorld);
		yield return null;

		Config.InitBuffs(unitsWorld, mapObjectsWorld);

		_baseInitializeJob = new Job(InitializeBase(mapObjectsWorld, unitsWorld));
		while (_baseInitializeJob.running)
		{
			yield return null;
		}

		ViewHelper.InitForBattleAfterViewInitBase(this, mapObjectsWorld, unitsWorld);
	}

	/// <summary>
	/// Runs against the given units world. The squad code and its AttackSpeed (default 0) are set
	/// only when that building value equals 1; DeployUnit spaces squad deploys by
	/// SquadDeployInterval.
	/// </summary>
	public void SetAttackerSquadCode(Dictionary<string, object> unitsWorld)
	{
		LibModel.get.ExecuteOnWorld(unitsWorld, () =>
		{
			bool hasSquadBuilding = LibModel.get.Get("user", "buildings", 45200.ToString()) == 1;
			if (hasSquadBuilding)
			{
				AttackerSquadCode = LibModel.get.Get("user", "upgrades", 45200.ToString());
				Dictionary<string, object> cfgSquad = LibProcessor.GetConfigItemByCode(AttackerSquadCode);
				if (cfgSquad != null)
				{
					SquadDeployInterval = (int)DictionaryUtils.GetValueOrDefault(cfgSquad, "AttackSpeed", 0);
				}
			}
		});
	}

	/// <summary>
	/// Units with no next action are ignored. Attacker heroes are recorded for damage saving, and
	/// same-side healers are alerted.
	/// </summary>
	protected override void UnitAttackedHandler(object obj, int val, long time)
	{
		Unit unit = obj as Unit;
		if (unit.NextAction == null)
		{
			return;
		}

		AddToAttackedHeroes(unit);

		if (unit.IsDefender())
		{
			SetHealersTarget(_defenderHealers, unit, time);
		}
		else
		{
			SetHealersTarget(_healers, unit, time);
		}
	}

	/// <summary>
	/// Adds each attacker hero at most once.
	/// </summary>
	private void AddToAttackedHeroes(Unit unit)
	{
		if (unit.AttackerHero && !_destroyedAndRetreatedAttackerHeroes.Contains(unit))
		{
			_destroyedAndRetreatedAttackerHeroes.Add(unit);
		}
	}

	protected override void DefenderAttackedHandler(object obj, int dmg, long time)
	{
		Unit unit = obj as Unit;
		if (unit.IsDestroyed)
		{
			return;
		}
		SetHealersTarget(_defenderHealers, unit, time);
	}

	/// <summary>
	/// Healers not yet deployed are skipped.
	/// </summary>
	private void SetHealersTarget(List<UnitTargeted> healers, MapObject target, long time)
	{
		for (int i = 0; i < healers.Count; i++)
		{
			UnitTargeted healer = healers[i];
			if (!healer.IsDeployed)
			{
				continue;
			}
			healer.SetTarget(target, time);
		}
	}

	/// <summary>
	/// Turrets and bombs leave their lists before the base handler runs. When a hero place falls,
	/// the defender hero standing at the same position resyncs its model once. The full HPMax is
	/// stored as damage, and for counted buildings the results are recomputed at once.
	/// </summary>
	protected override void MapObjectDestroyedHandler(MapObject obj, long time)
	{
		if (obj is BombBattleMapObject)
		{
			_bombs.Remove(obj as BombBattleMapObject);
		}
		else if (obj is AttackerBattleMapObject)
		{
			AttackerBattleMapObject turret = obj as AttackerBattleMapObject;
			turret.ObjectTriggered -= OnBuildingTriggered;
			_airTurrets.Remove(turret);
			_groundTurrets.Remove(turret);
			if (obj is SentryCannon)
			{
				_sentryCannons.Remove(obj as SentryCannon);
			}
		}

		base.MapObjectDestroyedHandler(obj, time);

		if (obj is HeroplaceBattleMapObject)
		{
			for (int i = 0; i < DefenderHeroes.Count; i++)
			{
				if (DefenderHeroes[i].Position == obj.Position)
				{
					(DefenderHeroes[i] as Unit).SyncModelPositionWithPositionOnce();
					break;
				}
			}
		}

		MapObjectType type = obj.GetObjectType();
		obj.Attacked -= OnBuildingAttackedHandler;

		if (!DamageDone.ContainsKey(obj.ObjectId.ToString()))
		{
			DamageDone.Add(obj.ObjectId.ToString(), obj.HPMax);
		}
		else
		{
			DamageDone[obj.ObjectId.ToString()] = obj.HPMax;
		}

		if (type != MapObjectType.Wall && type != MapObjectType.Bomb)
		{
			int[] resLost = _intermediate_battle_results.UpdateResourcesForBuildingForDamage(obj.ObjectId, obj.HP);
			if (type == MapObjectType.CommandCenter || type == MapObjectType.Resource)
			{
				obj.UpdateResLost(resLost);
			}
			BattleInfoDirty = true;

			if (!_crystalChecked)
			{
				// The crystal spawn position stops updating once the crystal check has started.
				_lastBuildingDestroyedPos = MapObject.GetFixedPosition(obj.Position, obj.Width, obj.Height);
			}

			UpdateBattleResults();
			DestroyedBuildingsCount++;

			// TotalDamage comes from the freshly updated results. Above 50, every sentry cannon
			// not yet triggered is triggered at this time.
			if (TotalDamage > 50)
			{
				for (int i = 0; i < _sentryCannons.Count; i++)
				{
					if (_sentryCannons[i].Triggered)
					{
						continue;
					}
					_sentryCannons[i].SetTriggered(time);
				}
			}
		}
	}

	/// <summary>
	/// On the attacker side, hero perks do not reduce _aliveUnits, perks leave CurrentDeployedUnits
	/// alone, and heroes and DeployIgnore units are not counted as lost. The unit then leaves the
	/// retreat list and every target list, and a fallen attacker hero raises HeroDestroyed. On the
	/// defender side, only squad units are counted in DefendersLost.
	/// </summary>
	protected override void UnitDestroyedHandler(MapObject obj, long time)
	{
		Unit unit = obj as Unit;
		Unit.CheckSeeresSphereDestroyed(unit);

		base.UnitDestroyedHandler(obj, time);

		if (!unit.IsDefender())
		{
			AddToAttackedHeroes(unit);

			if (!unit.IsHeroPerk())
			{
				_aliveUnits--;
			}

			MapObjectType type = obj.GetObjectType();
			if (type != MapObjectType.Perk)
			{
				if (!unit.DeployIgnore)
				{
					CurrentDeployedUnits--;
				}
				if (!unit.AttackerHero && !unit.DeployIgnore)
				{
					AddToLostUnits(obj);
				}
			}

			_unitsForRetreat.Remove(unit);

			if (obj is Healer)
			{
				_healers.Remove(obj as Healer);
			}

			RemoveFromAllTargetsExceptBombs(obj);
			RemoveFromBombsTargets(obj);

			if (unit.AttackerHero && HeroDestroyed != null)
			{
				HeroDestroyed(unit);
			}
		}
		else
		{
			if (obj is HealerDefender)
			{
				_defenderHealers.Remove(obj as HealerDefender);
			}

			if (unit.DefenderSquadUnit)
			{
				if (!DefendersLost.ContainsKey(unit.Code))
				{
					DefendersLost[unit.Code] = 1;
				}
				else
				{
					DefendersLost[unit.Code]++;
				}
			}
		}
	}

	private void RemoveFromBombsTargets(MapObject target)
	{
		foreach (BombBattleMapObject bomb in _bombs)
		{
			bomb.Targets.Remove(target);
		}
	}

	private void RemoveFromAllTargetsExceptBombs(MapObject target)
	{
		List<AttackerBattleMapObject> turrets;
		if (target.IsFlying)
		{
			turrets = _airTurrets;
		}
		else
		{
			turrets = _groundTurrets;
		}

		foreach (AttackerBattleMapObject turret in turrets)
		{
			turret.Targets.Remove(target);
		}

		foreach (MapObject hero in DefenderHeroes)
		{
			UnitTargeted heroTargeted = hero as UnitTargeted;
			if (heroTargeted != null)
			{
				heroTargeted.Targets.Remove(target);
			}
		}

		foreach (KeyValuePair<int, List<MapObject>> kvp in DefendersSquadUnits)
		{
			for (int i = 0; i < kvp.Value.Count; i++)
			{
				UnitTargeted unitTargeted = kvp.Value[i] as UnitTargeted;
				if (unitTargeted == null)
				{
					continue;
				}
				unitTargeted.Targets.Remove(target);
			}
		}

		SquadBattleMapObject squad = Squad as SquadBattleMapObject;
		if (squad != null)
		{
			squad.Targets.Remove(target);
		}
	}

	/// <summary>
	/// Creates the entry at zero before incrementing, so the first loss of a code stores 1.
	/// </summary>
	public void AddToLostUnits(MapObject obj)
	{
		int code = obj.Code;
		if (!LostUnits.ContainsKey(code))
		{
			LostUnits.Add(code, 0);
		}
		LostUnits[code]++;
	}

	/// <summary>
	/// Unsubscribes first so each perk is counted once: into the deploy counter in a replay, into
	/// alive units in a battle.
	/// </summary>
	protected override void PerkDeployedHandler(MapObject obj)
	{
		Perk perk = obj as Perk;
		if (perk == null)
		{
			return;
		}

		perk.PerkDeployed -= PerkDeployedHandler;

		if (App.get.AppState == AppState.Replay)
		{
			_deployedUnitsCounter++;
		}
		else if (App.get.AppState == AppState.Battle)
		{
			_aliveUnits++;
		}

		InstantiateShipEffect(perk);
	}
	
	public void UpdateHeroesDamage()
	{		
		SaveHeroesDamage(_destroyedAndRetreatedAttackerHeroes, AttackerHeroesDamage, false);
		
		SaveHeroesDamage(_destroyedDefenderHeroes, DefenderHeroesDamage, true);
	}

	/// <summary>
	/// Stores HP lost under the hero's object id and skips heroes with no loss. When onlyFullHPLost
	/// is set, heroes with HP above zero are skipped too. Example: HPMax 500 and HP 120 stores 380
	/// for an attacker hero but nothing for a defender hero.
	/// </summary>
	private void SaveHeroesDamage(List<MapObject> heroes, Dictionary<int, int> heroesDamage, bool onlyFullHPLost)
	{
		for (int i = 0; i < heroes.Count; i++)
		{
			MapObject hero = heroes[i];
			int lostHP = hero.HPMax - hero.HP;
			if (lostHP <= 0)
			{
				//Hero didn't survive so much damage
				continue;
			}

			if (onlyFullHPLost && hero.HP > 0)
			{
				//Defender hero must have 0 hp for battle to lose this hero
				continue;
			}
			
			heroesDamage[hero.ObjectId] = lostHP;
		}
	}	
	
	/// <summary>
	/// Checks run in order and return the first failure. The tapped cell is clamped to buildable
	/// borders, and walls or ignored objects mean no target. The hero must be deployed with no
	/// queued external actions and must have control uses left. Retargeting the same object is
	/// rejected. The control perk code comes from "control_perk_code", default 0.
	/// </summary>
	internal DeployHeroControlResult DeployHeroControlByClass(Vector3 hit, int heroClass)
	{
		Int2 position = new Int2(hit.x, hit.z);
		SetPositionWithinBuildableBorders(position);

		MapObject mapObject = null;
		if (ActiveTool != null)
		{
			mapObject = ActiveTool.FindObjectForPosition(position);
		}
		else
		{
			mapObject = FindObjectForPosition(position);
		}

		if (mapObject == null 
		    || mapObject.IgnoredInBattle() 
		    || mapObject.GetObjectType() == MapObjectType.Wall)
		{
			return DeployHeroControlResult.NoObjectsAtPosition;
		}

		Hero hero = AttackerHeroes.Find(h => h.ClassId == heroClass) as Hero;
		if (hero == null || hero.HasQueuedExternalActions() || !hero.IsDeployed)
		{
			return DeployHeroControlResult.HeroIsBusy;
		}

		if (!hero.CanPerformUserControl())
		{
			return DeployHeroControlResult.NoMoreControls;	
		}

		if (hero.HeroControlTarget == mapObject)
		{
			return DeployHeroControlResult.HeroAlreadyAttackingThisTarget;
		}

		int perkCode = (int)DictionaryUtils.GetValueOrDefault(hero.Properties, "control_perk_code", 0);

		DeployHeroControlByIds(mapObject.ObjectId, hero.ObjectId, perkCode, SyncQueue.get.serverTime);
		
		return DeployHeroControlResult.Success;
	}

	/// <summary>
	/// If AddUnit does not yield a ControlPerk, nothing else happens. The hero and target are set
	/// before the perk waits to deploy at the given time.
	/// </summary>
	internal void DeployHeroControlByIds(int targetId, int heroId, int perkCode, long time)
	{
		ControlPerk control = AddUnit(perkCode, false, true, null, true, false, false, null, true) as ControlPerk;
		if (control == null)
		{
			return;
		}

		SetHeroControlPerkTarget(control, targetId, heroId);

		control.SetState(new DeployWaitingState(control, time, new Int2(0, 0)));
	}
	
	/// <summary>
	/// The hero's control-use count goes up only when both the hero and the target are found.
	/// </summary>
	internal void SetHeroControlPerkTarget(ControlPerk heroControlPerk, int targetId, int heroId)
	{
		if (heroControlPerk == null)
		{
			return;
		}
		
		Hero hero = AttackerHeroes.Find(h => h.ObjectId == heroId) as Hero;
		MapObject target = DictionaryUtils.GetValueOrDefault(MapObjects, targetId, null);
		if (hero == null || target == null)
		{
			fxLog.Error(this, string.Format("Hero and/or target were not found. Hero id {0}, Target id {1}", heroId, targetId));
			return;
		}
		hero.IncrementControlUsed();
		heroControlPerk.SetHeroAndTarget(target, hero);
	}

	/// <summary>
	/// Works only in a live battle that has not ended. Heroes are deployed by class; once a hero is
	/// on the field, a second deploy of its class deploys its hero perk instead. The squad class
	/// takes its own branch. Perks check energy and cooldown, and regular units need a remaining
	/// instance, room under the online limit and a free position. The first successful deploy
	/// begins the battle.
	/// </summary>
	public bool DeployUnit(int unitClass, Int2 position, 
		bool ignoreOnlineLimit = false, int deployOffset = -1)
	{
		if (BattleEnded || App.get.AppState != AppState.Battle)
			return false;
			
		long time = SyncQueue.get.serverTime;
		
		bool hero = GlobalConstants.HeroesClassIds.IdsList.Contains(unitClass);
		int unitCode = LibModel.get.GetUnitCodeByClass(unitClass);
		Hero heroObj = null;
		bool heroPerk = false;
		
		if (hero)
		{
			heroObj = 
				(AttackerHeroes.Find(h => h.ClassId == unitClass) as Hero);
			if (heroObj == null || (heroObj.IsDeployed && heroObj.HeroPerkUsed))
			{
				return false;
			}
			
			unitCode = heroObj.Code;
			if (heroObj.IsDeployed)
			{
				heroObj.HeroPerkUsed = true;
				
				unitCode = heroObj.GetHeroPerkCode();
				if (unitCode == 0)
				{
					return false;
				}
				
				heroPerk = true;				
			}
		}
		
		if (unitClass == 45200)
		{
			//Handling squad deploy
			if (!CanDeploySquad() || !CheckPositionDeployAvailability(position, BattleBegan))
			{
				return false;
			}
			SquadDeployed = true;
			if (!BattleBegan) BeginBattle();
			
			// Walks squad codes in ascending order so the deploy schedule is the same on every
			// run.
			SortedDictionary<int, List<MapObject>> squadUnits = new SortedDictionary<int, List<MapObject>>();
			
			foreach (KeyValuePair<int, List<MapObject>> kvp in SquadUnits)
			{
				squadUnits.Add(kvp.Key, kvp.Value);
			}

			// Example with interval 500 and time t: code A with 2 units deploys at t+500 and
			// t+1000, then the offset becomes 1000. Code B with 3 units deploys at t+1500, t+2000
			// and t+2500, leaving a period of 2500 for the effect.
			int deployOffsetDiff = 0;

			foreach (KeyValuePair<int, List<MapObject>> kvp in squadUnits)
			{
				for (int i = 0; i < squadUnits[kvp.Key].Count; i++)
				{
					MapObject unit = squadUnits[kvp.Key][i];
					(unit as Unit).SetState(
						new SquadDeployWaitingState(unit, time + deployOffsetDiff + SquadDeployInterval * (i + 1), new Int2(position.x, position.y)));
				}
				deployOffsetDiff = deployOffsetDiff + SquadUnits[kvp.Key].Count * SquadDeployInterval;
			}

			SyncData.Badge badge = null;
			if (LibModel.get.squadId != 0)
			{
				if (LibModel.get.OurSquadBasicInfo != null)
				{
					badge = LibModel.get.OurSquadBasicInfo.badge;
				}
			}

			Int2 deployPos = new Int2(position.x, position.y);
			// The effect is stored relative to battle start; PerformDeploySquad plays it from
			// Update once that moment passes.
			InstantiateSquadDeployEffect(time - _battleStartedTime, badge, deployOffsetDiff, deployPos);
			return true;
		}
		
		// A code counts as a perk when it is in the config's "perks" class list. Perk units are
		// created here and UnitsAtStart is raised, so the count check below lets them through.
		bool isPerk = MonoSingleton<Config>.get.classToCode["perks"].Contains(unitCode.ToString());
		MapObject unitObj = null;
		
		if (isPerk || heroPerk)
		{
			if (!heroPerk)
			{
				if (UserInfo.get.energy < PerksDeployHelper.get_energy_for_deploy_perk(unitClass) || time < _cooldownAt)
				{
					return false;
				}	
			}			
			
			unitObj = AddUnit(unitCode, false, heroPerk, null, true, false, false, null, true);
			if (heroPerk)
			{
				(unitObj as HeroPerk).PerkHero = heroObj;
			}
			
			AI.GetInstance().SetTargetForOneUnit(unitObj);

			if (!UnitsAtStart.ContainsKey(unitCode)) UnitsAtStart[unitCode] = 0;
			UnitsAtStart[unitCode]++;
		}

		if (!Units.ContainsKey(unitCode) || Units[unitCode].Count == 0)
		{
			if (!hero)
			{
				return false;
			}
		}

		// Checked against the first instance of the code. Heroes, hero perks and ignoreOnlineLimit
		// calls bypass the limit.
		if (!ignoreOnlineLimit && !hero && !heroPerk)
		{
			if (!CheckOnlineUnitsLimit(Units[unitCode][0]))
				return false;
		}
		
		if (!this.DeployedUnits.ContainsKey(unitCode))
		{
			this.DeployedUnits.Add(unitCode, 0);
		}
		
		// Example: with 5 available and 5 already deployed for a code, the method falls through
		// and returns false.
		if (UnitsAtStart[unitCode] > this.DeployedUnits[unitCode])
		{
			Unit unit = null;
			if (heroPerk)
			{
				unit = unitObj as Unit;
			}
			else if (hero)
			{
				unit = heroObj;
			}
			else
			{
				// Picks the first instance of the code that is not yet deployed.
				unit = Units[unitCode].Find(u => !(u as Unit).IsDeployed) as Unit;
			}
			
			if (unit != null)
			{
				if (!heroPerk && !CheckPositionDeployAvailability(position, BattleBegan) && unit.GetObjectType() == MapObjectType.Unit)
				{
					return false;
				}

				if (!BattleBegan) BeginBattle();

				this.DeployedUnits[unitCode] += 1;

				unit.SetState(new DeployWaitingState(unit, time, new Int2(position.x, position.y)));

                if (isPerk)
			    {
					(unit as Perk).PerkDeployed += PerkDeployedHandler;
					SetPerkCooldown(time + ConfigConstants.perks_deploy_cooldown);
				}
			
				// Deploys that bypass the online limit are not added to CurrentDeployedUnits or
				// the deploy counter.
				if (unit.GetObjectType() != MapObjectType.Perk && !ignoreOnlineLimit)
				{
					CurrentDeployedUnits += 1;
					_deployedUnitsCounter += 1;
				}

				return true;							
			}
		}	
		return false;	
	}
	
	public void AddDeployedUnit(int unitCode)
	{
		if (!this.DeployedUnits.ContainsKey(unitCode))
		{
			this.DeployedUnits.Add(unitCode, 0);
		}
		this.DeployedUnits[unitCode] += 1;
	}
	
	/// <summary>
	/// An unwalkable position falls back to defaultPos. For attacker units, UnitsAtStart, the
	/// total, alive units and the deploy counter all rise together. DeployIgnore defaults to true,
	/// so such units leave CurrentDeployedUnits unchanged when they die or retreat.
	/// </summary>
	public Unit AddUnitToBattle(int unitCode, long deployTime, Int2 pos, Int2 defaultPos, bool summonedUnit, bool defenderUnit, 
		bool squadArmy = false, bool setState = true, bool heroPerk = false, bool deployIgnore = true, Nullable<Vector3> vectorDeployPosition = null)
	{
		Int2 positon = pos;
		if (!IsPositionWalkable(pos))
		{
			positon = defaultPos;
		}
		MapObject unit = AddUnit(unitCode, false, heroPerk, null, setState, squadArmy, defenderUnit, null, false);
		
		AI.GetInstance().SetTargetForOneUnit(unit);
		
		if (!defenderUnit)
		{
			if (!UnitsAtStart.ContainsKey(unitCode)) UnitsAtStart[unitCode] = 0;
			UnitsAtStart[unitCode]++;
			_totalAvailableUnitsAtStart++;

			_aliveUnits++;
			_deployedUnitsCounter++;
		}

		AddUnitAndSetup(unit);
		
		(unit as Unit).DeployIgnore = deployIgnore;
		(unit as Unit).SummonedUnit = summonedUnit;

		if (vectorDeployPosition != null)
		{
			(unit as Unit).VectorDeployPosition = vectorDeployPosition;
		}
		
		if (setState)
		{
			(unit as Unit).SetState(new DeployWaitingState(unit, deployTime, positon));
		}
		
		return (unit as Unit);
	}

	/// <summary>
	/// Waits until server time passes battle start plus the stored offset. The flag is cleared
	/// first, so the log entry and effect happen once per request. A null badge is replaced by the
	/// default badge before the badge widget is attached to the effect's animation.
	/// </summary>
	private void PerformDeploySquad()
	{
		if (!BattleBegan || !_needDeploySquad || SyncQueue.get.serverTime <= _battleStartedTime + _squadDeployData.At)
		{
			return;
		}
		_needDeploySquad = false;

		BattleLogBuilder.Instance().
			AddEntrySquadDeploy(AttackerSquadCode, -1, _battleStartedTime + _squadDeployData.At, UnitLogAction.Sq, 
				_squadDeployData.Position, _squadDeployData.Badge, _squadDeployData.Period);

		string effectPrefabKey = string.Format("{0}{1}", 45200, ".deploy");
		GameObject effectObj = ObjectsPool.instance.request_effect_instantiation(effectPrefabKey, "1", _squadDeployData.Position.ToVector3_XZ(), Quaternion.identity, -1, null, 45200 + ".placed", _squadDeployData.Period);
        if (effectObj)
        {
            PerkTapUsageAnimation sAnim = effectObj.GetComponentInChildren<PerkTapUsageAnimation>();
            BadgeWidget badgeWidget = new GameObject("_squadBadge").AddComponent<BadgeWidget>();
            
            if (_squadDeployData.Badge == null) _squadDeployData.Badge = SyncData.Badge.GetDefaultBage();
            badgeWidget.InitWithBadge(_squadDeployData.Badge);
            badgeWidget.SetScale(ConfigConstants.badge_dbl_deploy_perk_scale, ConfigConstants.badge_single_deploy_perk_scale);
            
            sAnim.SetupBadgeWidget(badgeWidget, _squadDeployData.Period);
        }
	}

	public void InstantiateSquadDeployEffect(long at, SyncData.Badge badge, int period, Int2 position)
	{
		_needDeploySquad = true;
		_squadDeployData.Badge = badge;
		_squadDeployData.At = at;
		_squadDeployData.Badge = badge;
		_squadDeployData.Period = period;
		_squadDeployData.Position = position;
	}
	
	/// <summary>
	/// Order matters: online limit, then the per-code count, then position for plain units. A
	/// successful call adds to the per-code and total counters, and non-perks also raise
	/// CurrentDeployedUnits.
	/// </summary>
	public bool SquadDeploy(MapObject unit)
	{
		if (!CheckOnlineUnitsLimit(unit))
			return false;
		
		if (!this.DeployedUnits.ContainsKey(unit.Code))
		{
			this.DeployedUnits.Add(unit.Code, 0);
		}
		
		if (UnitsAtStart[unit.Code] > this.DeployedUnits[unit.Code] && unit != null)
		{
			if (unit.GetObjectType() == MapObjectType.Unit && !CheckPositionDeployAvailability(unit.Position, BattleBegan))
			{
				return false;
			}

			this.DeployedUnits[unit.Code] += 1;		
			if (unit.GetObjectType() != MapObjectType.Perk)
			{
				CurrentDeployedUnits += 1;
			}
			
			_deployedUnitsCounter += 1;
			
			return true;
		}					
		return false;
	}

	/// <summary>
	/// Codes with zero deploys and hero perk codes are skipped. Heroes are inserted at the front in
	/// the order met and other units appended. Example: A, H1, B, H2 yields H1, H2, A, B.
	/// </summary>
	public List<DeployedUnits> GetLostUnitsInfo()
	{
		List<DeployedUnits> knownUnits = new List<DeployedUnits>();
		int heroesInsertPosition = 0;
		foreach (KeyValuePair<int, int> kvp in this.DeployedUnits)
		{
			if (kvp.Value == 0)
			{
				continue;
			}
			Dictionary<string, object> cfgUnit = null;
			string unitCode = kvp.Key.ToString();

			if (MonoSingleton<Config>.get.classToCode.ContainsKey("hero_perks"))
			{
				//Don't count deploy hero perk as a unit
				if (MonoSingleton<Config>.get.classToCode["hero_perks"].Contains(unitCode))
				{
					continue;
				}	
			}
			
			bool isHero = LibProcessor.IsHeroByCode(unitCode);
	
			cfgUnit = LibProcessor.GetConfigAllUnitsByCode(kvp.Key);
			int unitLevel = (int)DictionaryUtils.GetValueOrDefault(cfgUnit, "level", 0);
			int unitClassId = (int)DictionaryUtils.GetValueOrDefault(cfgUnit, "class_id", 0);
			int deployed = kvp.Value;
			int lost = DictionaryUtils.GetValueOrDefault(LostUnits, kvp.Key, 0);
			if (!isHero)
			{
				knownUnits.Add(new DeployedUnits(unitClassId, deployed, lost, unitLevel, "PureGUI_Clipping", true, false, isHero));	
			}
			else
			{
				knownUnits.Insert(heroesInsertPosition, new DeployedUnits(unitClassId, deployed, lost, unitLevel, "PureGUI_Clipping", true, false, isHero));	
				heroesInsertPosition += 1;
			}
		}
		return knownUnits;
	}

	/// <summary>
	/// Perks are never limited. Example: limit 20 with 20 units on the field returns false.
	/// </summary>
	private bool CheckOnlineUnitsLimit(MapObject unit)
	{
		if (unit.GetObjectType() != MapObjectType.Perk && CurrentDeployedUnits >= OnlineUnitsLimit)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// An expired PVP timer ends the battle at once, in a live battle or a replay with a full log.
	/// Otherwise the flag is assumed set, and CheckUnits clears it if any unit list still holds a
	/// unit other than an area healing perk. It is then kept only if no attack perk can still be
	/// deployed and every attacker hero is destroyed. Failing that, destroying every counted
	/// building, or having none, ends the battle.
	/// </summary>
	private void EndBattleCheck()
	{
		_battleEnded = PVP && TimeLeft <= 0 && (App.get.AppState != AppState.Replay || LibModel.get.FullLog);

		if (_battleEnded)
			return;

		_battleEnded = true;
		
		bool unitsFinished = CheckUnits(Units);
		
		bool squadsFinished = CheckUnits(SquadUnits);
		
		bool heroFinished = CheckHeroes(AttackerHeroes);

		if (unitsFinished && squadsFinished && _deployedUnitsCounter == _totalAvailableUnitsAtStart
            && _destroyingObjects.Count == 0)
        {
			_battleEnded = true;
        }
		
		_battleEnded = _battleEnded && !HasAttackPerks() && heroFinished;
		
		if (_battleEnded)
			return;

		if (TotalBuildingsCount ==  0 || DestroyedBuildingsCount == TotalBuildingsCount)
		{
			_battleEnded = true;
		}

		if (_battleEnded)
			return;
	}

	/// <summary>
	/// True when every hero is destroyed, including for an empty list.
	/// </summary>
	private bool CheckHeroes(List<MapObject> heroes)
	{
		for (int i = 0; i < heroes.Count; i++)
		{			
			if (!heroes[i].IsDestroyed)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The answer is cached per energy value. A null config list counts as perks available;
	/// otherwise the answer is whether any attack perk class on the ship still has deploys
	/// available.
	/// </summary>
	private bool HasAttackPerks()
	{
		if (_lastEnergyCheck != null && _lastEnergyCheck.Value == UserInfo.get.energy)
		{
			return _hasPerks;
		}

		_lastEnergyCheck = UserInfo.get.energy;
		_hasPerks = false;	

		if (ConfigConstants.attack_perks_classes == null)
		{
			_hasPerks = true;
			return _hasPerks;
		}
		
		for (int i = 0; i < ConfigConstants.attack_perks_classes.Length; i++)
		{
			if (AvailablePerks.Contains(ConfigConstants.attack_perks_classes[i]))
			{
				if (PerksDeployHelper.get_available_for_deploy(int.Parse(ConfigConstants.attack_perks_classes[i])) > 0)
				{
					_hasPerks = true;
					break;
				}
			}
		}
		return _hasPerks;
	}

	/// <summary>
	/// Stops at the first non-empty list whose first unit is not an area healing perk and clears
	/// _battleEnded. The returned value is true when no such list exists, or when that list starts
	/// with a Healer and its size equals the alive unit count.
	/// </summary>
	private bool CheckUnits(SortedDictionary<int, List<MapObject>> units)
	{
		bool balkiriCheck = true;
		foreach (int unitCode in units.Keys)
		{
			if (units[unitCode].Count > 0)
			{
				if (units[unitCode][0] is AreaHealingPerk)
				{	
					continue;
				}

				balkiriCheck = units[unitCode][0] is Healer && _aliveUnits == units[unitCode].Count;

				_battleEnded = false;
				break;							
			}	
		}
		return balkiriCheck;
	}

	public bool EndBattleImmediatelyCalled
	{
		get
		{
			return _endBattleImmediatelyCalled;
		}
	}
	
	/// <summary>
	/// A replay ends on the next Update; a battle instead asks Update to run DoRetreat.
	/// </summary>
	public void EndBattleImmediately()
	{
		_endBattleImmediatelyCalled = true;
		if (App.get.AppState == AppState.Replay)
		{
			_endBattle = true;
			return;
		}

		_needCallRetreat = true;
	}
	
	/// <summary>
	/// The end is logged at the last AI action time. With a positive retreat time in PVP, deployed
	/// attacker units are gathered and sorted by HP, highest first, then by index, and their
	/// retreats are spread evenly. Example: retreat_time 10000, max interval 1000, 4 units gives
	/// 4000 in total, leaving at +1000, +2000, +3000 and +4000, with the end time moved to +4000.
	/// </summary>
	public void DoRetreat()
	{
		_retreatingCalled = true;

		if (ActiveTool is DeployTool)
		{ 
			(ActiveTool as DeployTool).BlockGUI();
		}

		long endWatchBattle = LogEndBattle();

		long RETREAT_TIME = ConfigConstants.retreat_time;
		
		if (!PVP)
		{
			RETREAT_TIME = 0;
		}
		
		if (RETREAT_TIME > 0)
		{
			FillListOfDeployedUnits(Units, _unitsForRetreat);
			FillListOfDeployedUnits(SquadUnits, _unitsForRetreat);
			FillListOfDeployedUnitsLIST(AttackerHeroes, _unitsForRetreat);
			
			StatsBeforeDoRetreat(_unitsForRetreat);

			// With nothing to retreat the cameras fly away and the battle ends on the next Update.
			if (_unitsForRetreat.Count == 0)
			{
				CamerasControl(DelayBeforeFormWithResultsAppeared);
				_endBattle = true;
				return;
			}
			
			_unitsForRetreat.Sort((l, r) =>
			{
				if (l.HP == r.HP)
				{
					return l.UnitIndex.CompareTo(r.UnitIndex);
				}
				return r.HP.CompareTo(l.HP);
			});

			RETREAT_TIME = Math.Min(RETREAT_TIME, _unitsForRetreat.Count * ConfigConstants.max_retreat_interval);
			_endBattleTime = endWatchBattle + RETREAT_TIME;
			long delayBetweenUnits = RETREAT_TIME/_unitsForRetreat.Count;

			for (int i = 0; i < _unitsForRetreat.Count; i++)
			{
				_unitsForRetreat[i].SetState(new ReadyToRetreatState(_unitsForRetreat[i], endWatchBattle + delayBetweenUnits * (i + 1)));
			}

			ViewHelper.Retreat(this);
		}
		else
		{
			_endBattle = true;
		}

		CamerasControl(RETREAT_TIME + DelayBeforeFormWithResultsAppeared);
	}
	
	/// <summary>
	/// The end time is never earlier than the battle start, even when the AI has not acted since.
	/// </summary>
	private long LogEndBattle()
	{
		long endWatchBattle = System.Math.Max(AI.LastPerformedActionTime, _battleStartedTime);
		
		BattleLogBuilder.Instance().AddBattleEntry(endWatchBattle, BattleLogAction.E); 
		return endWatchBattle;
	}

	/// <summary>
	/// Reports the remaining unit count and their summed "HousingSpace" only in a live battle;
	/// StatsBeforeDoRetreat below reports the same figures before retreat begins.
	/// </summary>
	private void StatsAfterDoRetreat(List<Unit> units)
	{
		if (App.get.AppState != AppState.Battle)
			return;
		
		StatUtils.get.sendUnitsAfterDoRetreat(units.Count);
		
		int housing = 0;
		for (int i = 0; i < units.Count; i++)
		{
			housing += (int) DictionaryUtils.GetValueOrDefault(units[i].Properties, "HousingSpace", 0);
		}
		StatUtils.get.sendHousingAfterDoRetreat(housing);
	}

	private void StatsBeforeDoRetreat(List<Unit> units)
	{
		if (App.get.AppState != AppState.Battle)
			return;
		
		StatUtils.get.sendUnitsBeforeDoRetreat(units.Count);
		
		int housing = 0;
		for (int i = 0; i < units.Count; i++)
		{
			housing += (int) DictionaryUtils.GetValueOrDefault(units[i].Properties, "HousingSpace", 0);
		}
		StatUtils.get.sendHousingBeforeDoRetreat(housing);	
	}

	private void FillListOfDeployedUnits(SortedDictionary<int, List<MapObject>> units, List<Unit> list)
	{
		foreach (int unitCode in units.Keys)
		{
			FillListOfDeployedUnitsLIST(units[unitCode], list);	
		}
	}
	
	/// <summary>
	/// Only plain units are considered. Deployed ones join the list; ones still waiting to deploy
	/// are set back to WaitingState so they never enter the field.
	/// </summary>
	private void FillListOfDeployedUnitsLIST(List<MapObject> units, List<Unit> list)
	{
		for (int i = 0; i < units.Count; i++)
		{
			Unit unit = units[i] as Unit;
			if (unit != null && unit.GetObjectType() == MapObjectType.Unit)
			{
				if (unit.IsDeployed)
				{
					list.Add(unit);	
				}
				else if (unit.ObjState is SquadDeployWaitingState || unit.ObjState is DeployWaitingState)
				{
					unit.SetState(new WaitingState(unit));
				}
			}			
		}
	}

	/// <summary>
	/// Cameras fly away here only when DoRetreat has not already scheduled them; game speed is
	/// reset to normal before the finish.
	/// </summary>
	private void EndBattle()
	{
		_endBattleCalled = true;
		_battleEnded = true;
		if (!_retreatingCalled)
		{
			CamerasControl(DelayBeforeFormWithResultsAppeared);
		}

		App.get.Speed = 1;
		
		OnBattleFinished();
	}

	private void CamerasControl(long awayTime)
	{
		ViewHelper.StopCameraJobs();
		ViewHelper.FlyAway(awayTime/1000f);
	}

	public long EndBattleTime
	{
		get { return _endBattleTime; }
	}

	/// <summary>
	/// In a replay the end is battle start plus the streamed replay length, so it moves forward as
	/// more data arrives.
	/// </summary>
	public void UpdateEndBattleTime()
	{
		_endBattleTime = BattleStartedTime + LibModel.get.ReplayLength;
	}
	
	public bool Retreating()
	{
		return BattleBegan && !BattleEnded && _retreatingCalled;
	}
	
	internal void SaveReplayLength()
	{
		_lastReplayLength = LibModel.get.ReplayLength;
	}

	private void OnStreamingReplayPaused()
	{
		if (StreamingReplayPaused != null)
		{
			StreamingReplayPaused();
		}
	}

	private void OnStreamingReplayUnpaused()
	{
		if (StreamingReplayUnpaused != null)
		{
			StreamingReplayUnpaused();
		}
	}
	
	/// <summary>
	/// Returns true to make Update skip the rest of the frame, and applies only to a replay that
	/// has begun. While waiting, a changed replay length or a full log resumes play. Otherwise,
	/// once real seconds since the pause plus the last replay length in seconds exceed the wait
	/// interval, the tool returns home. Example: pause at 100 s, length 30000 ms, interval 60: at
	/// 131 s, 31 + 30 = 61 &gt; 60.
	/// </summary>
	private bool CheckStreamingDefence()
	{
		if (BattleBegan && App.get.AppState == AppState.Replay)
		{
			if (_waitingForNextDeployLog || LibModel.get.StreamingDefence)
			{
				if (_waitingForNextDeployLog)
				{					
					if (_lastReplayLength != LibModel.get.ReplayLength || LibModel.get.FullLog)
					{						
						_waitingForNextDeployLog = false;
						ResumeReplay();
						OnStreamingReplayUnpaused();
						ProcessNewReplayData();
					}
					else
					{
						int lastTimeLeft = _lastReplayLength/1000;
						if (_lastStreamingPauseAt > 0 && 
							(Time.realtimeSinceStartup - _lastStreamingPauseAt + lastTimeLeft
							> ConfigConstants.streaming_pause_wait_interval))
						{
							ReplayTool tool = ActiveTool as ReplayTool;
							if (tool != null)
							{
								tool.ReturnHome();
							}
						}
						return true;
					}
				}
				else
				{
					// Running out of streamed time without a full log pauses the replay and starts
					// the wait.
					if (!LibModel.get.FullLog && TimeLeft <= 0)
					{
						_waitingForNextDeployLog = true;
						OnStreamingReplayPaused();
						PauseReplay();
						_lastStreamingPauseAt = Time.realtimeSinceStartup;
						return true;	
					}	
				}
				
				if (_lastReplayLength != LibModel.get.ReplayLength)
				{
					ProcessNewReplayData();
				}
			}
		}

		OnStreamingReplayUnpaused();
		return false;
	}

	/// <summary>
	/// The length is saved first so the next check does not see the same change twice, then the end
	/// time, deploy log and home button are refreshed.
	/// </summary>
	private void ProcessNewReplayData()
	{
		SaveReplayLength();
		UpdateEndBattleTime();
		ViewHelper.ProcessDeployLog(this);
		ReplayTool tool = ActiveTool as ReplayTool;

		if (tool != null)
		{
			tool.CheckTimeAndReturnHomeButton();
		}
		
		fxLog.Info(this, "REPLAY LENGTH CHANGED");
	}

	private void Update()
	{
		if (!Initialized)
			return;
		
		// While the replay is paused by the app, only pending actions are sent.
		if (_replayPaused && !_waitingForNextDeployLog)
		{
			SendActions();
			return;
		}
		
		if (CheckStreamingDefence())
		{
			return;
		}

		if (_waitingForNextDeployLog)
		{
			return;
		}

		if (!BattleEnded)
		{
			IncrementServerTime();	
		}		

		// The first active frame only records the scene load time, which starts the pre-battle
		// countdown.
		if (!_realStartCalled)
		{
			if (!InReplayTutorial())
			{
				ResetMeshTimer();	
			}			
			_sceneLoadedTime = SyncQueue.get.serverTime;
			_realStartCalled = true;
			return;
		}

        if (ActiveTool is DeployTool)
        {
            (ActiveTool as DeployTool).PerformDeploy();
        }
        
		//Squad deployment should work after EndBattle() in replay. Squad Attack perk - work too
        PerformDeploySquad();

		if (_perkCooldownActive && SyncQueue.get.serverTime >= _cooldownAt)
		{
			OnPerkCooldownChanged();
		}

		// When the PVP clock runs out, server time is pinned to the end time and the streaming
		// check runs again before a retreat is requested.
		if (PVP && BattleBegan && !BattleEnded && TimeLeft <= 0)
		{
			SyncQueue.get.UpdateServerTime(_endBattleTime);
			if (CheckStreamingDefence())
			{
				return;
			}
			if (!_retreatingCalled)
			{
				_needCallRetreat = true;
			}
		}

		// Once the battle has begun, AI runs up to the battle end time instead of the current
		// server time.
		AIRun(BattleBegan ? _endBattleTime : SyncQueue.get.serverTime);

		RenderModels(true);
		ShowMeshOfUnavailableCells();

		if (!_retreatingCalled && _needCallRetreat)
		{
			DoRetreat();
		}

		// True before the battle begins and while it runs, so deploy animations and the one-second
		// timer stop after the end.
		if (!BattleBegan || !BattleEnded)
		{
			CheckDeployAnimation();
			
			if (SyncQueue.get.serverTimeSec - _battleTimer >= 1)
			{
				OnBattleTimer();
				_battleTimer = SyncQueue.get.serverTimeSec;
			}
		}

		// EndBattle runs once per scene and consumes the request. Otherwise, in PVP or a replay,
		// the battle begins by itself when the countdown reaches zero.
		if (!_endBattleCalled && (_endBattle || BattleEnded))
		{
			EndBattle();
			_endBattle = false;
		}
		else if (!BattleBegan && (PVP || App.get.AppState == AppState.Replay) && TimeLeftBeforeBattleBegins == 0)
		{
			BeginBattle();
		}

		if (BattleBegan && !BattleEnded)
		{
			EndBattleCheck();
		}

		if (!_skipSendActionsOneFrame)
		{
			SendActions();
		}
		else
		{
			_skipSendActionsOneFrame = false;
		}
	}
	
	/// <summary>
	/// Effects and the ship go first, then jobs, helper state and targeting lists. Handlers are
	/// removed from App, the model, modifiers and every building. The shared statistics are
	/// cleared, and the object pool is reset only when App asks for it.
	/// </summary>
	public void OnDestroy()
	{
		StopShipAndJoltsEffectsImmediate();
		JobHelper.kill_job(_stopShipAndJoltsEffectsJob);
		DestroyAttackerShip();
		JobHelper.kill_job(_shipMovingJob);
		
		ReturnCrystalToPool();
		JobHelper.kill_job(_crystalJob);

		PerksDeployHelper.reset();
		StopAllInitJobs();
		ViewHelper.Clear();
		JobHelper.kill_job(_clearModeJob);
		KillDeployAnimation();
		
		LostUnits.Clear();

		if (App.isInstantinated)
		{
			App.get.Paused -= PausedHandler;
		}
		
		AI.Reset();

		if (PerformanceMonitor.isInstantinated)
		{
			PerformanceMonitor.get.SaveLastPerformanceStatus();
		}
		
		ViewHelper.StopCameraJobs();
		
		_airTurrets.Clear();
		_groundTurrets.Clear();
		_sentryCannons.Clear();
		_towersWithLimitedShots.Clear();
		_bombs.Clear();
		_healers.Clear();
		_defenderHealers.Clear();

		LibModel.get.ModelChangedCallback -= GetChangesFromModelAndApply;

		LibModifiers.get.Callback -= OnModifiersCallback;

		foreach (MapObject building in MapObjects.Values)
        {
            building.Attacked -= OnBuildingAttackedHandler;

			AttackerBattleMapObject turretOrCannon = building as AttackerBattleMapObject;
			if (turretOrCannon != null)
			{
				turretOrCannon.ObjectTriggered -= OnBuildingTriggered;
			}
		}
		
		DestroyTool();		
		
		DestroyPrefabsAndObjects();
		
		if (dynamicSGC != null)
		{
			UnityEngine.Object.Destroy(dynamicSGC);		
		}
		
		SetStopAllCoroutines();
		
		UnitPath.Reset();
        
		ViewHelper.SetCameraToDefaultOrTargetPosition();
        
        DamageByCodes.Clear();
        DamageReceivedByCodes.Clear();

        if (App.isInstantinated && App.ResetObjectsPool)
        {
            ObjectsPool.instance.reset(true);
        }
        ReleaseBadgesRTT();
	}

	private void ReleaseBadgesRTT()
	{
		SyncData.Badge badge = LibModel.get.GetAttakerSquadBadge();
		if (badge != null)
			BadgeWidgetHelper.ClearRTTObject(badge);

		badge = LibModel.get.GetDefenderSquadBadge();
		if (badge != null)
			BadgeWidgetHelper.ClearRTTObject(badge);
		
	}

	/// <summary>
	/// A live battle in progress is saved and reported when the app pauses. A replay pauses and
	/// resumes with the app, except while it waits for streamed data, because that pause is managed
	/// by CheckStreamingDefence.
	/// </summary>
	private void PausedHandler(bool paused)
	{
		Debug.LogWarning("PausedHandler " + paused);
		if (paused && App.get.AppState == AppState.Battle && BattleBegan && !BattleEnded)
		{
			Stat stat = new Stat("system", "app", "battle",
				"saved_on_pause", 1, "battle action saved on pause", StatFlag.IMMEDIATELY);
			StatUtils.get.sendOneByFlag(stat);
			ViewHelper.SaveBattleImmediately(this);
		}
		
		if (App.get.AppState != AppState.Replay || _waitingForNextDeployLog)
		{
			return;
		}
		
		if (paused)
		{
			PauseReplay();
		}
		else
		{
			ResumeReplay();
		}
	}

	/// <summary>
	/// Runs only in a live battle before the tutorial is complete, and no more often than
	/// _jobsInterval. It shows the lowest unit code. Up to three jobs run in a ring: when all slots
	/// are filled, a new one starts only once the slot at _currentJob has finished.
	/// </summary>
	private void CheckDeployAnimation()
	{
		if (App.get.AppState != AppState.Battle || LibModel.get.TutorialCompleted()
                || Units.Count == 0 || Time.realtimeSinceStartup - _lastAdded < _jobsInterval)
		{
			return;			
		}

		int unit = int.MaxValue;
		foreach (KeyValuePair<int, List<MapObject>> kvp in Units)
		{
			if (kvp.Key < unit)
			{
				unit = kvp.Key;
			}
		}

		if (unit == int.MaxValue)
		{
			return;
		}
		BuildAllPaths();
		if (_deployAnimationJobs.Count >= MAX_DEPLOY_JOBS)
		{
			if (!_deployAnimationJobs[_currentJob].running)
			{
				_deployAnimationJobs[_currentJob] = new Job(DeployAnimationRoutine(unit));
				_currentJob = (_currentJob + 1)%MAX_DEPLOY_JOBS;
				_lastAdded = Time.realtimeSinceStartup;
			}
		}
		else
		{
			_deployAnimationJobs.Add(new Job(DeployAnimationRoutine(unit)));
			_currentJob = (_currentJob + 1)%MAX_DEPLOY_JOBS;
			_lastAdded = Time.realtimeSinceStartup;
		}
	}

	private void KillDeployAnimation()
	{
		_stopDeployAnimation = true;
	}

	/// <summary>
	/// Retries the position each frame until one is free. A translucent ghost unit then walks from
	/// that point while two rings scale and fade along their curves. The unit and ring are released
	/// after _deployAnimationTime or when KillDeployAnimation stops the animation.
	/// </summary>
	private IEnumerator<object> DeployAnimationRoutine(int unitCode)
	{
		MapObject _unit = null;
		GameObject _deployRadius = null;
		bool pointFound = false;
		Int2 point = new Int2();
		while (!pointFound)
		{
			pointFound = FillFreeRandomPosition(point);
			yield return null;
		}
		
		Vector3 vectorPoint = point.ToVector3_XZ();
		
		float startedAt = Time.realtimeSinceStartup;

		bool deployRadiusCompleted = false;

		float curveLength = 0;
		float curveLengthInner = 0;
		float curveLengthAlpha = 0;
		float curveLengthInnerAlpha = 0;
		float scalingTime = 0;
		
		ObjectSelectionViewController properties = null;
		
		if (_formCursorMarker == null)
		{
			_formCursorMarker = GUIBehaviour.get.FindForm<FormCursorMarker>();
		}
		
		_formCursorMarker.Direct(vectorPoint, CursorMarkerDirection.South);
		
		int jobIndex = _currentJob;
		
		while (!_stopDeployAnimation && Time.realtimeSinceStartup - startedAt < _deployAnimationTime)
		{
			TargetWatcher.get.SetTarget(point.ToVector3_XZ(), transform, true, 0.75f);
			
			if (_unit == null)
			{
				_unit = MapObject.CreateUnit(unitCode);
				_unit.InstantiateUnit(point, true);
				_unit.SetAlpha(DEPLOY_ALPHA, false);
				_unit.Position = new Int2(point);
				(_unit as Unit).UnitIndex = _currentJob;
				(_unit as Unit).UpdatePositionOffset();
				(_unit as Unit).IsDeployed = true;
				(_unit as Unit).GetNewPath();
				(_unit as Unit).SetDamage(0);
				_unit.LastActionAt = SyncQueue.get.serverTime;
				_unit.IgnoreAIInStateMachine = true;

				Vector3 rotateTo = Vector3.zero;
				if ((_unit as Unit).NextPoint != null)
				{
					rotateTo = (_unit as Unit).NextPoint.ToVector3_XZ();
				}
					
				(_unit as Unit).RotateModel(rotateTo);							
				_unit.SetState(new MovingState(_unit));
			}

			_unit.Update(0);
			_unit.RenderModel();

			if (_deployRadius == null)
			{
				_deployRadius = ObjectsPool.instance.request_obj_instance(
                    "999999", "1", vectorPoint + new Vector3(0, 0.012f, 0), Quaternion.identity, ObjectPrefabType.Bubble);
				if (_deployRadius != null)
				{
					properties = _deployRadius.GetComponent<ObjectSelectionViewController>();
					if (properties != null)
					{
						properties.TryInit();
						properties.IsRepair = false;
						if (properties.PrefabIsValid())
						{
							properties.SetColor(ref _innerColorStart, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
							properties.SetColor(ref _colorStart, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);

							// Each curve's length is the time of its last key; the rings animate
							// until the longest curve has played out.
							curveLength = DeployCircle[DeployCircle.length - 1].time;
							curveLengthInner = DeployInnerCircle[DeployInnerCircle.length - 1].time;
	                			
							curveLengthAlpha = DeployCircleAlpha[DeployCircleAlpha.length - 1].time;
							curveLengthInnerAlpha = DeployInnerCircleAlpha[DeployInnerCircleAlpha.length - 1].time;
						}
					}
					
				}
			}

			if (_deployRadius != null && properties != null && properties.PrefabIsValid())
			{
				float maxCurve = Mathf.Max(new float[] {curveLength, curveLengthInner, curveLengthAlpha, curveLengthInnerAlpha});
				deployRadiusCompleted = scalingTime >= maxCurve;
				if (!deployRadiusCompleted)
				{
					if (_formCursorMarker != null && !_formCursorMarker.Widget.Active)
					{
						_formCursorMarker.Widget.Active = true;
					}

					scalingTime = Mathf.Clamp(scalingTime + Time.smoothDeltaTime, 0, maxCurve);

					float scale = DeployInnerCircle.Evaluate(scalingTime);
					bool inearEnable = scale > float.Epsilon;
					properties.SetActive(inearEnable, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
					if (inearEnable)
					{
						Color radiusColor = _innerColorStart * DeployCircleAlpha.Evaluate(scalingTime);
						properties.SetColor(ref radiusColor, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
						properties.SetScale(scale, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
					}

					scale = DeployCircle.Evaluate(scalingTime);
					bool outerEnable = scale > float.Epsilon;
					properties.SetActive(outerEnable, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
					if (outerEnable)
					{
						Color radiusColor = _colorStart * DeployCircleAlpha.Evaluate(scalingTime);
						properties.SetColor(ref radiusColor, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
						properties.SetScale(scale, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
					}
				}
				else
				{
					properties.SetActiveForAllElements(false);
					// Only the job still marked current hides the cursor marker, so an older job
					// does not hide the marker of a newer one.
					if (jobIndex == _currentJob && _formCursorMarker != null)
					{
						_formCursorMarker.Widget.Active = false;
					}
				}
			}

			yield return null;
		}

		if (_formCursorMarker != null && _stopDeployAnimation)
		{
			_formCursorMarker.Widget.Active = false;
		}
		
		if (_unit != null)
		{
			_unit.SetAlpha(1, true);
			_unit.SetState(new FreezeState(_unit));	
			_unit.Clear();
			_unit.ReleaseGameObject();
			_unit = null;
		}
		
		if (_deployRadius != null && properties != null && properties.PrefabIsValid())
		{
			properties.SetColor(ref _colorStart, ObjectSelectionViewController.RING_TYPE_ENUM.INEAR);
			properties.SetColor(ref _innerColorStart, ObjectSelectionViewController.RING_TYPE_ENUM.OUTER);
			properties.SetActiveForAllElements(false);

			ObjectsPool.instance.disable_obj(_deployRadius, "999999", "1", ObjectPrefabType.Bubble, false);
			_deployRadius = null;
		}
	}
	
	/// <summary>
	/// The cell is the command center position plus _deployCenterOffset. Example: a command center
	/// at (20,30) gives (12,22). Returns false when there is no command center or the cell is not
	/// available.
	/// </summary>
	private bool FillFreeRandomPosition(Int2 pos)
	{
		if (CommandCenter != null)
		{
			pos.x = CommandCenter.Position.x + _deployCenterOffset.x;
			pos.y = CommandCenter.Position.y + _deployCenterOffset.y;
		}
		else
		{
			return false;
		}

		return CheckPositionDeployAvailability(pos);
	}
	
	private void OnApplicationQuit()
	{
		ObjectsPool.instance.reset(true);
	}

	public bool IsOnPause
	{
		get { return _replayPaused; }
	}
	
	/// <summary>
	/// Does nothing when already paused, outside a replay or while the user has paused. It stores
	/// the time scale and the server time so ResumeReplay can restore both, rewinding server time
	/// so the paused span is not counted.
	/// </summary>
	public void PauseReplay()
	{
		if (_replayPaused)
		{
			return;
		}

		if (App.get.AppState != AppState.Replay)
		{
			return;
		}

		if (_replayPausedByUser)
		{
			return;
		}
		
		_timeScaleWas = Time.timeScale;
		Time.timeScale = 0;
		_replayPausedTime = SyncQueue.get.serverTime;
		_replayPaused = true;
		
		MasterAudioConstants.PauseGlobalSFX();
		
		fxLog.Debug(this, "REPLAY PAUSED");
	}

	public void ResumeReplay()
	{
		if (!_replayPaused)
		{
			return;
		}

		if (App.get.AppState != AppState.Replay)
		{
			return;
		}

		if (_replayPausedByUser)
		{
			return;
		}

		Time.timeScale = _timeScaleWas;
		
		_replayPaused = false;
		SyncQueue.get.UpdateServerTime(_replayPausedTime);
		
		MasterAudioConstants.ResumeGlobalSFX();
	
		fxLog.Debug(this, "REPLAY RESUMED");
	}

	public bool ReplayPausedByUser
	{
		get { return _replayPausedByUser; }
	}

	/// <summary>
	/// Toggles the user pause through App speed rather than timeScale; while it is on, PauseReplay
	/// and ResumeReplay do nothing.
	/// </summary>
	public void UserReplayPause()
	{
		_replayPausedByUser = !_replayPausedByUser;

		if (_replayPausedByUser)
		{
			_speedBeforePause = App.get.Speed;
			App.get.Speed = 0;
			MasterAudioConstants.PauseGlobalSFX();
		}
		else
		{
			App.get.Speed = _speedBeforePause;
			MasterAudioConstants.ResumeGlobalSFX();
		}
	}

	/// <summary>
	/// Changes only the pause flag and the stored server time, leaving time scale and audio alone;
	/// ResumeReplayTESTONLY below restores through the test-only time update.
	/// </summary>
	public void PauseReplayTESTONLY()
	{
		if (App.get.AppState != AppState.Replay)
		{
			return;
		}
		
		_replayPausedTime = SyncQueue.get.serverTime;
		_replayPaused = true;
	}
	
	public void ResumeReplayTESTONLY()
	{
		if (App.get.AppState != AppState.Replay)
		{
			return;
		}
	
		_replayPaused = false;
		SyncQueue.get.UpdateServerTimeTESTONLY(_replayPausedTime);
	}

	public bool PerkCooldownActive
	{
		get { return _perkCooldownActive; }
	}

	/// <summary>
	/// Update calls OnPerkCooldownChanged again once server time reaches the end, which raises
	/// PerkCooldownChanged with false.
	/// </summary>
	private void SetPerkCooldown(long time)
	{
		_cooldownAt = time;
		OnPerkCooldownChanged();
	}

	private void OnPerkCooldownChanged()
	{
		_perkCooldownActive = SyncQueue.get.serverTime < _cooldownAt;
		if (PerkCooldownChanged != null)
		{
			PerkCooldownChanged(_perkCooldownActive);
		}
	}
	
	/// <summary>
	/// At is milliseconds after battle start, and Period is the total spread of the squad deploy
	/// passed on to the effect and badge animation.
	/// </summary>
	private struct SquadDeployData
	{
		public long At;
		public SyncData.Badge Badge;
		public Int2 Position;
		public int Period;
	}
	
	/// <summary>
	/// Set from the BattleAction when UpdateBattleResults first builds the intermediate results,
	/// together with the buff and drop values below.
	/// </summary>
	public CrystalType Crystal { get; private set; }
	
	public int LootBuff { get; private set; }
	
	public int DropChance { get; private set; }

    public bool HasCrystalBuff { get; private set; }

    public int MineralsBuff { get; private set; }
    
    public int UraniumBuff { get; private set; }
    
    public int GoldOreBuff { get; private set; }
}

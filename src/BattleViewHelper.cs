/*
 * Runs the attacker side of a battle on a BattleMapView: the camera zoom-in, tracking and
 * fly-away, the music, periodic and immediate progress saves, and the final battle action.
 * SaveDataBeforeBattleAndStartMusic snapshots the player's resources, limits, buffs and heroes
 * into three deploy-action lists. Every save action and the final action then send those same
 * lists. In PvP battles, BeginBattleSaveJob starts a coroutine that saves about every 20 seconds
 * by running a save action against a clone of the opponent world and then rolling the model back.
 * FinishBattle kills that job and starts EndBattleRoutine, which executes the final BattleAction,
 * updates results and then clears the remaining jobs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleViewHelper : BattleViewHelperBase
{
	/// <summary>
	/// The X and Z offsets are added to the command center position only while the tutorial is not
	/// completed. For example, a command center at (40, 0, 30) gives a zoom-in target of (33, 0,
	/// 25).
	/// </summary>
	const int TUTORIAL_BATTLE_CAMERAOFFSET_X = -7;
	const int TUTORIAL_BATTLE_CAMERAOFFSET_Z = -5;
	/// <summary>
	/// Taken once in the constructor and passed to every SaveBattleAction and to the final
	/// BattleAction, so all of them carry the same id.
	/// </summary>
	int save_battle_action_id = 0;
	Job _startMusicJob;
	FlyAwayFromAsteroid _away = new FlyAwayFromAsteroid();
	
	/// <summary>
	/// Created lazily by StartCameraTracking. It stays null in battles where tracking never
	/// started, and GetWaypointsTracked then returns null.
	/// </summary>
	WaypointTracker _tracker;
	
	Job _battleSaveJob;
	Job _endBattleJob;

	/// <summary>
	/// Each list is filled before the battle starts. It begins with an {"ignore", 1} entry,
	/// followed by the entries that hold the data.
	/// </summary>
	List<SyncData.DeployAction> _attackerResources = new List<SyncData.DeployAction>();
	List<SyncData.DeployAction> _attackerHeroesAsDeployActions = new List<SyncData.DeployAction>();
	List<SyncData.DeployAction> _attackerBuffs = new List<SyncData.DeployAction>();

	/// <summary>
	/// Captures the server time in seconds and a new action id exactly once per helper. Every later
	/// save and the final action reuse both values.
	/// </summary>
	public BattleViewHelper() : base()
    {
		TimeForCollect = MonoSingleton<SyncQueue>.instance.serverTimeSec;
		save_battle_action_id = ActionBase.GetActionId();
    }

    /// <summary>
    /// The base call records _initialWaypoint first. The zoom-in below therefore happens only when
    /// there is both a command center and a current camera waypoint.
    /// </summary>
    public override void AfterViewInited(BattleMapView battleMapView)
    {
		base.AfterViewInited(battleMapView);
		
		if (battleMapView.CommandCenter != null)
        {
			if (_initialWaypoint != null)
            {
				Vector3 cameraZoomInPosition = battleMapView.CommandCenter.Position.ToVector3_XZ();
				// While the tutorial is not completed, the zoom target is shifted by the tutorial
				// offsets.
				if (!ClassSingleton<LibModel>.instance.TutorialCompleted())
				{
					cameraZoomInPosition.x += TUTORIAL_BATTLE_CAMERAOFFSET_X;
					cameraZoomInPosition.z += TUTORIAL_BATTLE_CAMERAOFFSET_Z;
				}
				FlyBy.instance.CameraZoomIn(cameraZoomInPosition, battleMapView.GetFlyByPercent());
            }
        }

		// A battle that is not PvP shows the pirate badge as the visited squad's badge and gives
		// the command center the pirate look.
		if (!battleMapView.PVP)
		{
			UserInfo.instance.visitSquadBadge = SyncData.Badge.GetPirateBadge();
			if (battleMapView.CommandCenter != null) {
				PirateLookLikeMaterialSetter.SetPirateLook(battleMapView.CommandCenter.GameObject);
			}
		}
    }

    /// <summary>
    /// A test battle never builds a server action: results are updated with a null action and the
    /// battle ends at once. Otherwise, PvP battles report the end of the scan to the stats before
    /// the final action runs.
    /// </summary>
    public override void FinishBattle(BattleMapView battleMapView)
    {
		if (ClassSingleton<LibModel>.instance.TestBattle)
        {
            battleMapView.UpdateBattleResults(true, null);
            battleMapView.OnBattleEnd();
            return;
        }
		if (battleMapView.PVP)
			MonoSingleton<StatUtils>.instance.scanBattleEnded();
		
        ExecuteBattleAction(battleMapView);
    }

	/// <summary>
	/// Kills any earlier music job first, so at most one music coroutine is pending.
	/// </summary>
	private void StartMusic(BattleMapView battleMapView)
	{
			JobHelper.kill_job(_startMusicJob);
			_startMusicJob = new Job(StartMusicRoutine(battleMapView));
	}

	private IEnumerator StartMusicRoutine(BattleMapView battleMapView)
	{
		// Waits one frame before reading Stars. Any star count above zero counts as a victory.
		yield return null;
		if (battleMapView.Stars > 0)
        {
			MonoSingleton<MusicManager>.instance.StartVictoryMusic();
        }
		else
        {
			MonoSingleton<MusicManager>.instance.StartDefeatMusic();
		}
	}
	
	/// <summary>
	/// When the player's world has a positive buildings entry under key 90100, the upgrades entry
	/// under the same key is returned. Otherwise the base returns the passed code unchanged.
	/// </summary>
	public override int GetAttackerShipCode(int attackerShipCode)
    {
		if (ClassSingleton<LibModel>.instance.GetFromOurWorldNoDry("user", "buildings", 90100.ToString()) > 0)
        {
			return ClassSingleton<LibModel>.instance.GetFromOurWorldNoDry("user", "upgrades", 90100.ToString());
		}
		return base.GetAttackerShipCode(attackerShipCode);
    }

    /// <summary>
    /// Only PvP battles report the scan start and begin waypoint tracking. The anyTouchHappened
    /// argument does not change anything here.
    /// </summary>
    public override void StartCameraJobs(BattleMapView battleMapView, bool anyTouchHappened)
    {
		if (battleMapView.PVP)
		{
			MonoSingleton<StatUtils>.instance.scanBattleStarted();
			StartCameraTracking(battleMapView);
		}
    }

    /// <summary>
    /// When there is no command center, OnlineUnitsLimit is left as it was. When there is one, a
    /// missing property gives a limit of 0.
    /// </summary>
    public override void InitForBattleAfterViewInitBase(BattleMapView battleMapView, 
		Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
    {
		battleMapView.TimeForBattle = ConfigConstants.battle_time;
		battleMapView.SetAttackerSquadCode(unitsWorld);
		if (battleMapView.CommandCenter != null)
		{
			battleMapView.OnlineUnitsLimit = (int)battleMapView.CommandCenter.Properties.GetValueOrDefault<string, object>(LibModelProperties.online_units_limit.ToString(), 0);
		}
    }

    /// <summary>
    /// A repeated call stops and reuses the existing tracker instead of creating a second one, so
    /// tracking restarts from BattleStartedTime.
    /// </summary>
    public void StartCameraTracking(BattleMapView battleMapView)
    {
        if(_tracker != null)
            _tracker.Stop();
        else
            _tracker = new WaypointTracker();
		
		_tracker.Start(battleMapView.BattleStartedTime);
    }

    public override void StopCameraJobs()
    {
        if(_away != null)
            _away.Stop();

        if (_tracker != null)
            _tracker.Stop();
    }

    public override void FlyAway(float time)
    {
        if (_away != null)
            _away.Start(time);
    }
    
    /// <summary>
    /// Returns null when tracking was never started. That null is passed unchanged into the save
    /// and final actions.
    /// </summary>
    Dictionary<long, Waypoint> GetWaypointsTracked()
    {
        if (_tracker == null)
            return null;
        return _tracker.GetWaypoints();
    }

    /// <summary>
    /// The snapshots must be taken here, before the battle changes the player's world, because
    /// every later save and the final action send these lists.
    /// </summary>
    public override void SaveDataBeforeBattleAndStartMusic(BattleMapView battleMapView)
    {
        SaveAttackerResources();
		SaveAttackerBuffs(_attackerBuffs);
        SaveAttackerHeroes(battleMapView);
        MonoSingleton<MusicManager>.instance.StartScanMusic();
    }

	/// <summary>
	/// With no heroes, the list stays empty. Otherwise a marker entry is added, followed by a
	/// heroes dictionary keyed by object id. For example, heroes with ids 7 and 9 give {"7": {code:
	/// ...}, "9": {code: ...}}. The dictionary is added to the list before it is filled, and it is
	/// filled through the same reference.
	/// </summary>
	private void SaveAttackerHeroes(BattleMapView battleMapView)
	{
		if (battleMapView.AttackerHeroes.Count == 0)
			return;

		_attackerHeroesAsDeployActions.Add(new SyncData.DeployAction() {{"ignore", 1}});
		var heroesJsonDict = new Dictionary<string, object>();
		_attackerHeroesAsDeployActions.Add(new SyncData.DeployAction() {{BattleAction.HEROES_KEY, heroesJsonDict}});

		foreach (MapObject attackerHero in battleMapView.AttackerHeroes)
		{
			heroesJsonDict.Add(attackerHero.ObjectId.ToString(), new Dictionary<string, object>() { { LibModelProperties.code.ToString(), attackerHero.Code } });
		}
	}

	/// <summary>
	/// Copies the "user" section's resources and limits into separate entries, each holding a new
	/// dictionary. Later additions to or replacements in the model's dictionaries therefore do not
	/// alter the snapshot. The marker entry is added even when neither section is found.
	/// </summary>
	private void SaveAttackerResources()
	{
		Dictionary<string, object> userAll = (Dictionary<string, object>)ClassSingleton<LibModel>.instance.our_world["user"];
		_attackerResources.Add(new SyncData.DeployAction() { { "ignore", 1 } });
		foreach (KeyValuePair<string, object> pair in userAll)
		{
			if (pair.Key == LibModelProperties.resources.ToString())
			{
				var res = new SyncData.DeployAction() {{LibModelProperties.resources.ToString(), new Dictionary<string, object>()}};
				_attackerResources.Add(res);
				foreach (KeyValuePair<string, object> pair2 in pair.Value as Dictionary<string, object>)
					(res[LibModelProperties.resources.ToString()] as Dictionary<string, object>).Add(pair2.Key, pair2.Value);
			}
			else if (pair.Key == LibModelProperties.limits.ToString())
			{
				var lim = new SyncData.DeployAction() {{LibModelProperties.limits.ToString(), new Dictionary<string, object>()}};
				_attackerResources.Add(lim);
				foreach (KeyValuePair<string, object> pair2 in pair.Value as Dictionary<string, object>)
					(lim[LibModelProperties.limits.ToString()] as Dictionary<string, object>).Add(pair2.Key, pair2.Value);
			}
		}
	}

	/// <summary>
	/// Appends to the list it is given and leaves the list untouched when the world has no buffs
	/// section. The copy goes two levels deep: each buff's inner dictionary is copied into a new
	/// one under the same key.
	/// </summary>
	public static void SaveAttackerBuffs(List<SyncData.DeployAction> attackerBuffs)
	{
		Dictionary<string, object> ourBuffs = ClassSingleton<LibModel>.instance.our_world.GetValueOrDefault(GlobalConstants.WorldSections.Buffs) as Dictionary<string, object>;
		if (ourBuffs == null)
			return;
		attackerBuffs.Add(new SyncData.DeployAction() { { "ignore", 1 } });
		Dictionary<string, object> buffs1 = new Dictionary<string, object>();
		attackerBuffs.Add(new SyncData.DeployAction() { { BattleAction.ATTACKER_BUFFS_KEY, buffs1 } });
		foreach (KeyValuePair<string, object> pair in ourBuffs)
		{
			buffs1.Add(pair.Key, new Dictionary<string, object>());
			foreach (KeyValuePair<string, object> pair2 in pair.Value as Dictionary<string, object>)
				(buffs1[pair.Key] as Dictionary<string, object>).Add(pair2.Key, pair2.Value);
		}
	}


    /// <summary>
    /// Runs only for non-test PvP battles with the battle-saving feature on. Any earlier save job
    /// is killed first, so only one saving loop runs at a time.
    /// </summary>
    public override void BeginBattleSaveJob(BattleMapView battleMapView)
    {
        if (!Feature.BattleSaving() || ClassSingleton<LibModel>.instance.TestBattle || !battleMapView.PVP)
            return;

        JobHelper.kill_job(_battleSaveJob);
        _battleSaveJob = new Job(BattleSavingRoutine(battleMapView));
    }

    /// <summary>
    /// The deadline is reset before the save work, so the next save comes 20 seconds after this one
    /// began. For example, if the loop starts at t=100, the first save happens on the first frame
    /// with t&gt;=120, say 120.3, and the next on the first frame with t&gt;=140.3. The loop ends
    /// as soon as the battle has ended.
    /// </summary>
    IEnumerator BattleSavingRoutine(BattleMapView battleMapView)
    {
        float timeAt = Time.realtimeSinceStartup + 20;
        while (Time.realtimeSinceStartup < timeAt && !battleMapView.BattleEnded)
        {
            yield return null;
            if (Time.realtimeSinceStartup >= timeAt && !battleMapView.BattleEnded)
            {
                timeAt = Time.realtimeSinceStartup + 20;

                Dictionary<string, object> opponentClone = ClassSingleton<LibModel>.instance.GetOpponentClone();
                yield return null;    // serialization is too long; it must be yielded before ExecuteBattleForSave, because waypoints updates
                              	    // has performed action could be reverted during serialization,
                                    // because opponent was changed during waiting one frame
                SaveBattleAction action = ExecuteBattleForSave(battleMapView, opponentClone);
                SaveBattle(action);
            }
        }
    }

    /// <summary>
    /// Saves synchronously, and only between the start and end of the battle. Unlike the save job,
    /// it does not check for PvP.
    /// </summary>
    public override void SaveBattleImmediately(BattleMapView battleMapView)
    {
        if (!battleMapView.BattleBegan || 
            battleMapView.BattleEnded ||
            !Feature.BattleSaving() || 
            ClassSingleton<LibModel>.instance.TestBattle)
            return;

        Dictionary<string, object> opponentClone = ClassSingleton<LibModel>.instance.GetOpponentClone();
        SaveBattleAction action = ExecuteBattleForSave(battleMapView, opponentClone);
        SaveBattle(action);
    }

    /// <summary>
    /// Temporarily makes the clone the model's opponent, so the save action is built and processed
    /// against it. The model is then rolled back before the saved opponent is reassigned. The
    /// last-action offset is clamped at zero: for a last action at 5000 and a start at 3000 it is
    /// 2000, and for a last action time of 0 it is 0 rather than -3000.
    /// </summary>
    SaveBattleAction ExecuteBattleForSave(BattleMapView battleMapView, Dictionary<string, object> opponentClone)
    {
        battleMapView.UpdateHeroesDamage();

        // run action on opponent clone and save it to server
        var tempWorld = ClassSingleton<LibModel>.instance.opponent;
        ClassSingleton<LibModel>.instance.opponent = opponentClone;

        RevengeT revenge_t = null;
        if (ClassSingleton<LibModel>.instance.RevengeId != 0)
            revenge_t = new RevengeT { replay_day = ClassSingleton<LibModel>.instance.RevengeDay, replay_id = ClassSingleton<LibModel>.instance.RevengeId };
        var waypoints = GetWaypointsTracked();

        SaveBattleAction action = new SaveBattleAction(
            ClassSingleton<LibModel>.instance.OpponentUid,
            ClassSingleton<LibModel>.instance.OpponentWorldId,
            ClassSingleton<LibModel>.instance.OpponentWorldCreatedAt,
            battleMapView.DamageDone,
            battleMapView.DefendersLost,
            battleMapView.LostUnits,
            battleMapView.AttackerHeroesDamage,
            battleMapView.DefenderHeroesDamage,
            _attackerResources,
            _attackerBuffs,
            battleMapView.GetAttackerShipCode(),
            _attackerHeroesAsDeployActions,
            TimeForCollect,
            revenge_t,
            waypoints,
            Math.Max(AI.LastPerformedActionTime - BattleLogBuilder.Instance().BattleStartedTime, 0),
            ClassSingleton<LibModel>.instance.OpponentIsBot,
            battleMapView.TowersWithLimitedShots,
            save_battle_action_id);

        ClassSingleton<LibProcessor>.instance.ProcessRequests(true);
        ClassSingleton<LibModel>.instance.Rollback();
        ClassSingleton<LibModel>.instance.opponent = tempWorld;
        return action;
    }

    public void SaveBattle(SaveBattleAction action)
    {
        action.Execute(false);
    }

	/// <summary>
	/// Killing the save job here stops periodic saves from running after the final action. Killing
	/// any earlier end job keeps the final routine from running twice.
	/// </summary>
	public void ExecuteBattleAction(BattleMapView battleMapView)
	{
        battleMapView.UpdateHeroesDamage();
        
        JobHelper.kill_job(_battleSaveJob);
        JobHelper.kill_job(_endBattleJob);
        _endBattleJob = new Job(EndBattleRoutine(battleMapView));
    }

    /// <summary>
    /// Builds the final action with the same action id as the saves, and with the battle length
    /// taken as the log builder's end time minus its start time. After executing the action, it
    /// sends the view's actions and keeps the action's At value. Results are updated and the battle
    /// is ended even when execution returned an error. The revenge is marked only when there was no
    /// error.
    /// </summary>
    IEnumerator EndBattleRoutine(BattleMapView battleMapView)
    {
        // create battle action
        RevengeT revenge_t = null;
        if (ClassSingleton<LibModel>.instance.RevengeId != 0)
            revenge_t = new RevengeT { replay_day = ClassSingleton<LibModel>.instance.RevengeDay, replay_id = ClassSingleton<LibModel>.instance.RevengeId };
        Dictionary<long, Waypoint> waypoints = GetWaypointsTracked();
        long battleLength = BattleLogBuilder.Instance().BattleEndTime - BattleLogBuilder.Instance().BattleStartedTime;

        int battleActionId = save_battle_action_id;
        BattleAction action = new BattleAction(
            ClassSingleton<LibModel>.instance.OpponentUid,
            ClassSingleton<LibModel>.instance.OpponentWorldId,
            ClassSingleton<LibModel>.instance.OpponentWorldCreatedAt,
            battleMapView.DamageDone,
            battleMapView.DefendersLost,
            battleMapView.LostUnits,
            battleMapView.AttackerHeroesDamage, 
            battleMapView.DefenderHeroesDamage,
            _attackerResources,
            _attackerBuffs,
            battleMapView.GetAttackerShipCode(),
            _attackerHeroesAsDeployActions,
            false,
            TimeForCollect,
            revenge_t, 
            waypoints,
            false,
            battleLength,
            ClassSingleton<LibModel>.instance.OpponentIsBot,
            battleMapView.TowersWithLimitedShots, 
            true, 
            battleActionId,
            true,
			GetAsteroidId());

        string err = action.Execute(false);
        
        yield return null; // do not get "Low on memory, deallocating 4096 bytes."
        battleMapView.SendActions(false);
        At = action.At;

        if (!string.IsNullOrEmpty(err))
        {
            fxLog.Warn(this, "Error processing final battle modifier: " + err);
        }
        else
        {
            battleMapView.MarkAttackAsRevenged(revenge_t);
        }

        battleMapView.UpdateBattleResults(true, action);

        battleMapView.OnBattleEnd();

        if (battleMapView.Stars > 0)
        {
            // Battle was won
            if (ClassSingleton<LibModel>.instance.RevengeId != 0 && battleMapView.Stars == 5)
            {
                var dailyRevengeAction = new SetDailyRevengeDone();
                dailyRevengeAction.ExecuteImmediatelyIfChanges();
            }
			AskForReviewSupport.SetJustFromBattleAndWonFlag();
        }
		else 
		{
			AskForReviewSupport.ResetJustFromBattleAndWonFlag();
		}

        // Kills the music and save jobs. The job running this routine is not among them.
        Clear();
    }

	/// <summary>
	/// Looks through the player's map for objects whose config classes include "asteroid", and
	/// returns the map key, parsed as an int, of the first one that matches the last scan mission.
	/// An asteroid without a mission matches through its configured first mission. Otherwise it
	/// matches through the next_mission of its current mission. For example, an asteroid at key
	/// "512" on mission 30 whose next_mission is 31 returns 512 when LastScanMission is 31. Returns
	/// 0 when nothing matches.
	/// </summary>
	private int GetAsteroidId()
	{
		var ourWorld = ClassSingleton<LibModel>.instance.our_world;
		if (ourWorld == null)
			return 0;
		var mapAll = ourWorld.GetValueOrDefault<string, object>(GlobalConstants.WorldSections.Map, null) as Dictionary<string, object>;
		if (mapAll == null)
			return 0;
		foreach (KeyValuePair<string, object> mapOne1 in mapAll)
		{
			Dictionary<string, object> mapOne = mapOne1.Value as Dictionary<string, object>;
			if (mapOne == null)
				continue;
			int code = (int)mapOne.GetValueOrDefault<string, object>(LibModelProperties.code.ToString(), 0);
			Dictionary<string, object> objConfig = LibProcessor.GetConfigItemByCode(code);
			if (objConfig == null)
				continue;
            string[] classes = objConfig.GetValueOrDefault<string, object>(LibModelProperties.classes.ToString(), null) as string[]; // check if asteroid
			if (classes == null || Array.IndexOf(classes, "asteroid") == -1)
				continue;
			int mission_code = (int)mapOne.GetValueOrDefault<string, object>(Const.asteroid_mission, 0);
			if (mission_code == 0) // asteroid with initial mission
			{
				int fisrt_mission = (int)objConfig.GetValueOrDefault<string, object>(Const.asteroid_first_mission, 0);
				if (fisrt_mission == 0) // no first mission means it asteroid is not even in scan, only found asteroids
					continue;
				if (ClassSingleton<LibProcessor>.instance.LastScanMission == fisrt_mission)
					return int.Parse(mapOne1.Key);
			}
            Dictionary<string, object> mission = LibProcessor.GetConfigCampaignMissionByCode(mission_code.ToString());
			if (mission == null)
				continue;
			if (ClassSingleton<LibProcessor>.instance.LastScanMission == (int)mission.GetValueOrDefault<string, object>(LibModelProperties.next_mission.ToString(), 0))
				return int.Parse(mapOne1.Key);
		}
		return 0;
	}
	
	/// <summary>
	/// Kills only the music and save jobs, so calling it does not stop a final battle routine that
	/// is already running.
	/// </summary>
	public override void Clear()
    {
        JobHelper.kill_job(_startMusicJob);
        JobHelper.kill_job(_battleSaveJob);
    }
}

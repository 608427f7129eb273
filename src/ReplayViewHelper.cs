/*
 * Replays a recorded battle. Deploy actions are read from the shared LibModel log, the attacker's
 * army, heroes, buffs, ship, resources and limits are rebuilt from them, and each recorded unit
 * waits to deploy at its recorded time and tile. InitForBattleBeforeViewInitBase parses the log
 * into _deployData and per-code unit counts; InitUnitsForReplay then binds each entry to an
 * already spawned map object. ProcessDeployLog reparses for later streamed chunks and creates
 * units directly, and _lastAt makes each pass take only actions newer than the previous one.
 * Camera waypoints from the model drive a CameraPlayer until a stop or touch, and on finish the
 * outcome is compared with the recorded result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReplayViewHelper : BattleViewHelperBase
{
	private const long DELAY_BEFORE_REPLAY_BEGINS = 1000L;

	private const long DELAY_BEFORE_REPLAY_BEGINS_TUTORIAL = 1000L;

	/// <summary>
	/// Entries from the current parse pass only; ClearAllPlannedData empties it at the start of
	/// every pass, so it never holds actions at or before the previous pass's _lastAt.
	/// </summary>
	private List<ReplayViewHelper.DeployData> _deployData = new List<ReplayViewHelper.DeployData>();

	/// <summary>
	/// False until the first parse. The first pass resets army and squad_army to empty, and
	/// AddUnitsToWorld creates fresh entries instead of adding to existing counts.
	/// </summary>
	private bool _worldInited;

	private CameraPlayer _player;

	/// <summary>
	/// Latest "at" processed in earlier passes. It starts at -1 so an action at time 0 passes the
	/// first test; after a pass with actions at 0, 500 and 1200 it becomes 1200, and the next chunk
	/// keeps only actions with at &gt; 1200.
	/// </summary>
	private int _lastAt = -1;

	/// <summary>
	/// Set by StopCameraJobs; once true, ProcessDeployLog stops feeding waypoints to the camera.
	/// </summary>
	private bool _stopCalled;

	/// <summary>
	/// Coroutine polling for streamed log chunks; it is killed on finish and clear, and before a
	/// new one is started.
	/// </summary>
	private Job _streamingDefenceRequestJob;

	public ReplayViewHelper()
	{
		this.TimeForCollect = ClassSingleton<LibModel>.get.ReplayFixedCollect;
	}

	public override void FinishBattle(BattleMapView battleMapView)
	{
		// Chunk requests stop before the results are finalised and compared.
		JobHelper.kill_job(this._streamingDefenceRequestJob);
		battleMapView.UpdateBattleResults(true, null);
		battleMapView.BeginClearJob();
		// Runs after UpdateBattleResults so the comparison sees the final stars, losses and
		// resources.
		this.CheckReplay(battleMapView);
		battleMapView.OnBattleEnd();
	}

	public override ToolBase GetTool(BattleMapView battleMapView)
	{
		ReplayTool replayTool = new ReplayTool(battleMapView);
		replayTool.SetupTool();
		return replayTool;
	}

	public override void BeginBattleInitUnits(BattleMapView battleMapView)
	{
		this.InitUnitsForReplay(battleMapView);
	}

	/// <summary>
	/// Reports the replay ident through StatUtils only when the replayed outcome disagrees with the
	/// recorded one.
	/// </summary>
	public virtual void CheckReplay(BattleMapView battleMapView)
	{
		if (!this.AreReplayBattleResultsEqualToReplayInfo(battleMapView))
		{
			MonoSingleton<StatUtils>.get.sendReplayError(ClassSingleton<LibModel>.get.ReplayIdent);
		}
	}

	protected bool AreReplayBattleResultsEqualToReplayInfo(BattleMapView battleMapView)
	{
		// Counts as equal without comparing anything when the tutorial is unfinished, the battle
		// has not ended, or it ended immediately. Otherwise stars must match exactly, and the
		// total lost units may not exceed the recorded total. Resources are checked only when the
		// recorded stars are above 0: minerals and uranium within
		// check_replay_resources_allowed_difference, gold ore within its own tolerance, and
		// crystal exactly. Example: recorded 0 stars, replay 0 stars, 5 lost against 6 recorded
		// gives a match.
		return !ClassSingleton<LibModel>.get.TutorialCompleted() || !battleMapView.BattleEnded || battleMapView.EndBattleImmediatelyCalled || (battleMapView.Stars == ClassSingleton<LibModel>.get.ReplayEarnedStars && ReplayViewHelper.GetLostUnitsCount<int>(battleMapView.LostUnits) <= ReplayViewHelper.GetLostUnitsCount<string>(ClassSingleton<LibModel>.get.ReplayLostUnits) && (ClassSingleton<LibModel>.get.ReplayEarnedStars <= 0 || (Math.Abs(battleMapView.MineralsEarned - ClassSingleton<LibModel>.get.ReplayEarnedMinerals) <= (float)ConfigConstants.check_replay_resources_allowed_difference && Math.Abs(battleMapView.UraniumEarned - ClassSingleton<LibModel>.get.ReplayEarnedUranium) <= (float)ConfigConstants.check_replay_resources_allowed_difference && Math.Abs(battleMapView.GoldOreEarned - ClassSingleton<LibModel>.get.ReplayEarnedGoldOre) <= (float)ConfigConstants.check_replay_gold_ore_allowed_difference && battleMapView.Crystal == ClassSingleton<LibModel>.get.ReplayEarnedCrystal)));
	}

	/// <summary>
	/// Sums the counts whatever the key type, so int-keyed live losses and string-keyed recorded
	/// losses compare as plain totals; null gives 0.
	/// </summary>
	protected static int GetLostUnitsCount<T>(Dictionary<T, int> LostUnits)
	{
		if (LostUnits == null)
		{
			return 0;
		}
		int total = 0;
		using (Dictionary<T, int>.Enumerator enumerator = LostUnits.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<T, int> current = enumerator.Current;
				total += current.Value;
			}
		}
		return total;
	}

	public override void SaveDataBeforeBattleAndStartMusic(BattleMapView battleMapView)
	{
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			MonoSingleton<MusicManager>.get.StartBattleMusic();
		}
		else
		{
			MonoSingleton<TutorialMusicManager>.get.StartTensionMusic(18f);
		}
		battleMapView.SaveReplayLength();
	}

	private void AddDeployData(SyncData.DeployAction action, int unitCode, Dictionary<int, int> units, Dictionary<int, int> squadUnits)
	{
		// Missing fields default to 0, so an action with no "at" waits 0 ms after battle start and
		// has no hero, perk or target.
		int at = (int)DictionaryUtils.GetValueOrDefault<string, object>(action, "at", 0);
		int x = (int)DictionaryUtils.GetValueOrDefault<string, object>(action, "x", 0);
		int y = (int)DictionaryUtils.GetValueOrDefault<string, object>(action, "y", 0);
		bool isSquadUnit = (int)DictionaryUtils.GetValueOrDefault<string, object>(action, "squad", 0) == 1;
		bool isHero = (int)DictionaryUtils.GetValueOrDefault<string, object>(action, "hero", 0) == 1;
		int heroId = (int)DictionaryUtils.GetValueOrDefault<string, object>(action, "hero_id", 0);
		int perkUnitCode = (int)DictionaryUtils.GetValueOrDefault<string, object>(action, "perk_unit_code", 0);
		int targetId = (int)DictionaryUtils.GetValueOrDefault<string, object>(action, "target_id", 0);
		// Heroes add nothing to the tallies; only normal and squad units are counted for
		// AddUnitsToWorld.
		if (!isHero)
		{
			Dictionary<int, int> dictionary = isSquadUnit ? squadUnits : units;
			if (!dictionary.ContainsKey(unitCode))
			{
				dictionary.Add(unitCode, 0);
			}
			// One action is one unit, so three actions for code 12 leave units[12] == 3.
			dictionary[unitCode]++;
		}
		this._deployData.Add(new ReplayViewHelper.DeployData(unitCode, at, new Int2(x, y), isHero, heroId, perkUnitCode, targetId, isSquadUnit));
	}

	public void InitUnitsForReplay(BattleMapView battleMapView)
	{
		for (int i = 0; i < this._deployData.Count; i++)
		{
			if (this._deployData[i].Hero)
			{
				this.InitHero(battleMapView, this._deployData[i]);
			}
			else
			{
				// Squad entries search the squad list and all others search the main unit list.
				SortedDictionary<int, List<MapObject>> dictionary = (!this._deployData[i].SquadUnit) ? battleMapView.Units : battleMapView.SquadUnits;
				List<MapObject> unitsOfCode = DictionaryUtils.GetValueOrDefault<int, List<MapObject>>(dictionary, this._deployData[i].Code, null);
				if (unitsOfCode != null)
				{
					// Takes the first unit of the code not yet scheduled. Because
					// SetDeployWaitingState marks it DeployScheduled, repeated entries for one
					// code claim different objects, and an entry with no free object left is
					// skipped.
					MapObject mapObject = unitsOfCode.Find(delegate(MapObject u)
					{
						Unit unit;
						return (unit = (u as Unit)) != null && !unit.DeployScheduled;
					});
					if (mapObject != null)
					{
						this.InitUnitForReplay(battleMapView, mapObject, this._deployData[i]);
					}
				}
			}
		}
		// The camera's outback check is turned off for replay playback and turned back on by Clear
		// and StopCameraJobsOnTouch.
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.heightControl.CheckOutback(false);
		}
	}

	private void InitUnitForReplay(BattleMapView battleMapView, MapObject unit, ReplayViewHelper.DeployData deployData)
	{
		this.SetDeployWaitingState(battleMapView, unit, deployData);
	}

	private void InitHero(BattleMapView battleMapView, ReplayViewHelper.DeployData deployData)
	{
		// The hero is matched by ObjectId against the recorded hero id; with no match the entry is
		// ignored. Its summon code is set after it is scheduled.
		Hero hero = battleMapView.AttackerHeroes.Find((MapObject h) => h.ObjectId == deployData.HeroId) as Hero;
		if (hero != null)
		{
			this.InitUnitForReplay(battleMapView, hero, deployData);
			hero.SummonedUnitsCode = deployData.PerkUnitCode;
		}
	}

	/// <summary>
	/// Perks first get their deploy offset and a control target or owning hero. Every object is
	/// then moved to DeployWaitingState at the absolute time BattleStartedTime + DeployTime and
	/// flagged DeployScheduled so InitUnitsForReplay will not pick it again.
	/// </summary>
	private void SetDeployWaitingState(BattleMapView battleMapView, MapObject unit, ReplayViewHelper.DeployData deployData)
	{
		if (unit.GetObjectType() == MapObjectType.Perk)
		{
			(unit as Perk).DeployOffsetTime = deployData.DeployTime;
			if (unit is ControlPerk)
			{
				battleMapView.SetHeroControlPerkTarget(unit as ControlPerk, deployData.TargetId, deployData.HeroId);
			}
			else if (unit is HeroPerk)
			{
				(unit as HeroPerk).PerkHero = battleMapView.AttackerHeroes.Find((MapObject h) => h.ObjectId == deployData.HeroId);
			}
		}
		(unit as Unit).SetState(new DeployWaitingState(unit, battleMapView.BattleStartedTime + deployData.DeployTime, deployData.DeployPosition), false);
		(unit as Unit).DeployScheduled = true;
		// Squad units are not registered with the view as deployed units.
		if (!deployData.SquadUnit)
		{
			battleMapView.AddDeployedUnit(unit.Code);
		}
	}

	public override void StartCameraJobs(BattleMapView battleMapView, bool anyTouchHappend)
	{
		// Waypoints start on their own only if the viewer has not touched the screen.
		if (!anyTouchHappend)
		{
			this.PlayWaypoints();
		}
	}

	public override void Clear()
	{
		base.Clear();
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.heightControl.CheckOutback(true);
		}
		JobHelper.kill_job(this._streamingDefenceRequestJob);
	}

	/// <summary>
	/// Subclasses may override; the tutorial path in InitForBattleBeforeViewInitBase does not call
	/// it.
	/// </summary>
	protected virtual long GetDelayBeforeReplay()
	{
		return 1000L;
	}

	public override void InitForBattleBeforeViewInitBase(BattleMapView battleMapView, Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
		// Every pass rebuilds _deployData; the _lastAt filter below keeps only actions newer than
		// any earlier pass.
		this.ClearAllPlannedData();
		// Holds this pass's maximum "at". _lastAt is written only at the end so that every
		// comparison within the pass uses the previous value.
		int newLastAt = this._lastAt;
		Dictionary<int, int> dictionary = new Dictionary<int, int>();
		Dictionary<int, int> squadUnits = new Dictionary<int, int>();
		// On the first pass the army lists are replaced so counts come only from the log.
		if (!this._worldInited)
		{
			unitsWorld["army"] = new Dictionary<string, object>();
			unitsWorld["squad_army"] = new Dictionary<string, object>();
		}
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			battleMapView.TimeBeforeBattleBegins = this.GetDelayBeforeReplay();
		}
		else
		{
			battleMapView.TimeBeforeBattleBegins = 1000L;
		}
		// Without a log, the army dictionaries stay as they are, but _lastAt and _worldInited are
		// still set below.
		if (ClassSingleton<LibModel>.get.DeployedUnits != null)
		{
			foreach (KeyValuePair<string, SyncData.DeployAction[]> current in ClassSingleton<LibModel>.get.DeployedUnits)
			{
				int code;
				// Unit entries use numeric unit-code keys. The special keys are matched by string
				// first; any other non-numeric key leaves code 0 and is dropped at the break
				// below.
				bool isNumericKey = int.TryParse(current.Key, out code);
				SyncData.DeployAction[] value = current.Value;
				for (int i = 0; i < value.Length; i++)
				{
					SyncData.DeployAction deployAction = value[i];
					// Special keys are applied on every pass regardless of "at". Limits or
					// resources are copied into our_world's user and mirrored into UserInfo.
					if (current.Key == BattleAction.ATTACKER_LIMITS_KEY)
					{
						Dictionary<string, object> user = ClassSingleton<LibModel>.get.our_world["user"] as Dictionary<string, object>;
						if (deployAction.ContainsKey("limits"))
						{
							user["limits"] = deployAction["limits"];
							MonoSingleton<UserInfo>.get.uraniumLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "uranium");
							MonoSingleton<UserInfo>.get.mineralsLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "minerals");
							MonoSingleton<UserInfo>.get.goldOreLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "gold_ore");
						}
						else if (deployAction.ContainsKey("resources"))
						{
							user["resources"] = deployAction["resources"];
							MonoSingleton<UserInfo>.get.minerals = ClassSingleton<LibModel>.get.Get("user", "resources", "minerals");
							MonoSingleton<UserInfo>.get.uranium = ClassSingleton<LibModel>.get.Get("user", "resources", "uranium");
							MonoSingleton<UserInfo>.get.gold_ore = ClassSingleton<LibModel>.get.Get("user", "resources", "gold_ore");
						}
					}
					else if (current.Key == BattleAction.HEROES_KEY)
					{
						if (deployAction.ContainsKey(BattleAction.HEROES_KEY))
						{
							unitsWorld["heroes"] = deployAction[BattleAction.HEROES_KEY];
							ClassSingleton<LibModel>.get.our_world["heroes"] = deployAction[BattleAction.HEROES_KEY];
						}
					}
					else if (current.Key == BattleAction.SHIP_KEY)
					{
						// A missing ship code is passed on as -1.
						battleMapView.SetAttackerShipCode((int)DictionaryUtils.GetValueOrDefault<string, object>(deployAction, "code", -1));
					}
					else if (current.Key == BattleAction.ATTACKER_BUFFS_KEY)
					{
						if (deployAction.ContainsKey(BattleAction.ATTACKER_BUFFS_KEY))
						{
							unitsWorld["buffs"] = deployAction[BattleAction.ATTACKER_BUFFS_KEY];
							ClassSingleton<LibModel>.get.our_world["buffs"] = deployAction[BattleAction.ATTACKER_BUFFS_KEY];
						}
					}
					else
					{
						int deployAt = (int)DictionaryUtils.GetValueOrDefault<string, object>(deployAction, "at", 0);
						// Only actions later than the previous pass's last time are taken.
						if (this._lastAt < deployAt)
						{
							if (deployAt > newLastAt)
							{
								newLastAt = deployAt;
							}
							// Squad deploys spawn a badge effect instead of units. An action
							// without badge data is skipped, though its "at" has already raised
							// newLastAt.
							if ((int)DictionaryUtils.GetValueOrDefault<string, object>(deployAction, "this_is_squad", 0) == 1)
							{
								int period = (int)DictionaryUtils.GetValueOrDefault<string, object>(deployAction, "period", 0);
								Dictionary<string, object> badgeData = DictionaryUtils.GetValueOrDefault<string, object>(deployAction, "badge", null) as Dictionary<string, object>;
								if (badgeData == null)
								{
									continue;
								}
								int x = (int)DictionaryUtils.GetValueOrDefault<string, object>(deployAction, "x", 0);
								int y = (int)DictionaryUtils.GetValueOrDefault<string, object>(deployAction, "y", 0);
								SyncData.Badge badge = new SyncData.Badge();
								// Missing or null badge parts become empty strings, and missing
								// colours become 0.
								object backValue = DictionaryUtils.GetValueOrDefault<string, object>(badgeData, "b", string.Empty);
								badge.back = ((backValue != null) ? backValue.ToString() : string.Empty);
								object decorValue = DictionaryUtils.GetValueOrDefault<string, object>(badgeData, "d", string.Empty);
								badge.decor = ((decorValue != null) ? decorValue.ToString() : string.Empty);
								object imageValue = DictionaryUtils.GetValueOrDefault<string, object>(badgeData, "i", string.Empty);
								badge.image = ((imageValue != null) ? imageValue.ToString() : string.Empty);
								badge.back_color = (int)DictionaryUtils.GetValueOrDefault<string, object>(badgeData, "bc", 0);
								badge.decor_color = (int)DictionaryUtils.GetValueOrDefault<string, object>(badgeData, "dc", 0);
								badge.image_color = (int)DictionaryUtils.GetValueOrDefault<string, object>(badgeData, "ic", 0);
								// The key's code identifies the attacker's squad.
								battleMapView.AttackerSquadCode = code;
								battleMapView.InstantiateSquadDeployEffect(deployAt, badge, period, new Int2(x, y));
							}
							else
							{
								// The break ends the whole action list for this key, so actions
								// after a flagged one under the same code are dropped too.
								if (!isNumericKey || (int)DictionaryUtils.GetValueOrDefault<string, object>(deployAction, "ignore", 0) == 1)
								{
									break;
								}
								this.AddDeployData(deployAction, code, dictionary, squadUnits);
							}
						}
					}
				}
			}
			// Counts are merged into the world only after all keys are read.
			this.AddUnitsToWorld(unitsWorld, dictionary, "army");
			this.AddUnitsToWorld(unitsWorld, squadUnits, "squad_army");
		}
		this._lastAt = newLastAt;
		this._worldInited = true;
	}

	/// <summary>
	/// Does nothing when unitsWorld is null. Before the first init every code starts a new entry;
	/// afterwards counts are added, so an existing count of 3 plus units[12] == 2 becomes 5.
	/// </summary>
	private void AddUnitsToWorld(Dictionary<string, object> unitsWorld, Dictionary<int, int> units, string worldKey)
	{
		if (unitsWorld == null)
		{
			return;
		}
		Dictionary<string, object> dictionary = DictionaryUtils.GetValueOrDefault<string, object>(unitsWorld, worldKey, null) as Dictionary<string, object>;
		if (dictionary == null)
		{
			dictionary = new Dictionary<string, object>();
			unitsWorld[worldKey] = dictionary;
		}
		foreach (KeyValuePair<int, int> current in units)
		{
			string key = current.Key.ToString();
			Dictionary<string, object> unitEntry = (!this._worldInited) ? new Dictionary<string, object>() : (DictionaryUtils.GetValueOrDefault<string, object>(dictionary, key, null) as Dictionary<string, object>);
			if (unitEntry == null)
			{
				unitEntry = new Dictionary<string, object>();
			}
			int count = (int)DictionaryUtils.GetValueOrDefault<string, object>(unitEntry, "count", 0);
			unitEntry["count"] = count + current.Value;
			dictionary[key] = unitEntry;
		}
	}

	private void ClearAllPlannedData()
	{
		this._deployData.Clear();
	}

	public override void InitForBattleAfterViewInitBase(BattleMapView battleMapView, Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
		// Battle length comes from the recorded replay length.
		battleMapView.TimeForBattle = ClassSingleton<LibModel>.get.ReplayLength;
	}

	public override void StopCameraJobs()
	{
		// The flag is set even without a player, so later log chunks do not start the camera.
		this._stopCalled = true;
		if (this._player != null)
		{
			this._player.Stop();
		}
	}

	public override void StopCameraJobsOnTouch()
	{
		this.StopCameraJobs();
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.heightControl.CheckOutback(true);
		}
	}

	/// <summary>
	/// Keys are converted with Convert.ToInt64, so a non-numeric key throws FormatException.
	/// </summary>
	private Dictionary<long, Waypoint> GetWaypointsFromModel()
	{
		Dictionary<long, Waypoint> dictionary = new Dictionary<long, Waypoint>();
		foreach (KeyValuePair<string, Waypoint> current in ClassSingleton<LibModel>.get.CameraWaypoints)
		{
			dictionary.Add(Convert.ToInt64(current.Key), current.Value);
		}
		return dictionary;
	}

	public override void AddWaypoints()
	{
		// Without a player one is created and started; otherwise new waypoints are appended as
		// extra tracks.
		if (this._player == null)
		{
			this.PlayWaypoints();
		}
		else if (ClassSingleton<LibModel>.get.CameraWaypoints != null && ClassSingleton<LibModel>.get.CameraWaypoints.Count > 0)
		{
			Dictionary<long, Waypoint> waypointsFromModel = this.GetWaypointsFromModel();
			if (waypointsFromModel.Count > 0)
			{
				this._player.AddTracks(waypointsFromModel);
			}
		}
	}

	private void PlayWaypoints()
	{
		if (ClassSingleton<LibModel>.get.CameraWaypoints != null && ClassSingleton<LibModel>.get.CameraWaypoints.Count > 0)
		{
			Dictionary<long, Waypoint> waypointsFromModel = this.GetWaypointsFromModel();
			if (waypointsFromModel.Count > 0)
			{
				this._player = new CameraPlayer(waypointsFromModel);
				this._player.Play();
			}
		}
	}

	public override void AfterBattleBegan(BattleMapView battleMapView)
	{
		// Polling runs only when streaming defence is on and the full log is absent. Any earlier
		// job is killed first so only one runs.
		if (ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.get.FullLog && ClassSingleton<LibModel>.get.StreamingDefence)
		{
			JobHelper.kill_job(this._streamingDefenceRequestJob);
			this._streamingDefenceRequestJob = new Job(this.StreamingDefenceRequestRoutine(battleMapView));
		}
	}

	private IEnumerator StreamingDefenceRequestRoutine(BattleMapView battleMapView)
	{
		// Real time is used so the 20 s interval ignores time scale. Each condition is checked
		// again after the frame yield because the battle may end in between.
		float nextRequestTime = Time.realtimeSinceStartup + 20f;
		while (!battleMapView.BattleEnded && !ClassSingleton<LibModel>.get.FullLog && ClassSingleton<LibModel>.get.StreamingDefence)
		{
			yield return null;
			if (Time.realtimeSinceStartup >= nextRequestTime && !battleMapView.BattleEnded && !ClassSingleton<LibModel>.get.FullLog && ClassSingleton<LibModel>.get.StreamingDefence)
			{
				fxLog.Info(this, "REQUESTING a new streaming replay chunk");
				nextRequestTime = Time.realtimeSinceStartup + 20f;
				this.SendGetNewDeployLogRequest();
			}
		}
		fxLog.Debug(this, "REPLAY CHUNKS JOB COMPLETED");
	}

	private void SendGetNewDeployLogRequest()
	{
		// Sent as an immediate server action tied to the opponent world from the last response;
		// nothing is sent if the SyncQueue does not exist.
		SyncData.SystemRequest systemRequest = new SyncData.SystemRequest();
		systemRequest.immediate_request = true;
		systemRequest.streaming_defence_playing = true;
		systemRequest.streaming_defence_world_id = ClassSingleton<LibModel>.get.OpponentWorldIdFromLastResponseWithOpponent;
		if (MonoSingleton<SyncQueue>.isInstantinated)
		{
			MonoSingleton<SyncQueue>.get.SendAction(systemRequest, ActionType.server);
		}
	}

	public override void ProcessDeployLog(BattleMapView battleMapView)
	{
		// Reparses with a throwaway units world, so counts do not touch the real world. Each new
		// entry then gets a newly created unit instead of a search for a spawned one.
		this.InitForBattleBeforeViewInitBase(battleMapView, null, new Dictionary<string, object>());
		for (int i = 0; i < this._deployData.Count; i++)
		{
			ReplayViewHelper.DeployData deployData = this._deployData[i];
			if (deployData.Hero)
			{
				this.InitHero(battleMapView, deployData);
			}
			else
			{
				// A nonzero hero id marks the unit as a hero's summon.
				bool heroIsSummon = deployData.HeroId != 0;
				Unit unit = battleMapView.AddUnitToBattle(deployData.Code, deployData.DeployTime, deployData.DeployPosition, deployData.DeployPosition, false, false, deployData.SquadUnit, false, heroIsSummon, false, null);
				this.InitUnitForReplay(battleMapView, unit, deployData);
			}
		}
		if (!this._stopCalled)
		{
			this.AddWaypoints();
		}
	}

	/// <summary>
	/// One parsed deploy action. DeployTime is milliseconds relative to BattleStartedTime, and
	/// HeroId is used both to find heroes and to mark summons.
	/// </summary>
	private struct DeployData
	{
		public int Code;

		public int DeployTime;

		public Int2 DeployPosition;

		public bool Hero;

		public int HeroId;

		public int PerkUnitCode;

		public int TargetId;

		public bool SquadUnit;

		public DeployData(int code, int deployTime, Int2 deployPosition, bool hero, int heroId, int perkUnitCode, int targetId, bool squadUnit)
		{
			this.Code = code;
			this.DeployTime = deployTime;
			this.DeployPosition = deployPosition;
			this.Hero = hero;
			this.HeroId = heroId;
			this.PerkUnitCode = perkUnitCode;
			this.TargetId = targetId;
			this.SquadUnit = squadUnit;
		}
	}
}

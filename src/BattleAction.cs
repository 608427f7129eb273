/*
 * Builds the request parameters for reporting a finished battle, and reads battle results back out
 * of the same parameter set. The constructor combines the caller's damage and loss tables with
 * shared state: the tutorial flag and trophies from LibModel, the mission from LibProcessor, the
 * config hash, and the unit log and start time held by the BattleLogBuilder singleton. That log
 * must already hold the battle being reported. The static helpers turn the unit log into per-unit
 * deploy lists and counts, and PrepareSerializedParamsForBattleModifier restores typed
 * dictionaries after a JSON round trip.
 */
using System;
using System.Collections.Generic;

public class BattleAction : ActionBase {
	public const string BATTLE_ACTION_NAME = "battle";
	/// <summary>
	/// True when LibProcessor's last scanned mission is -1. It is set once by the public
	/// constructor and decides there whether mission, asteroid_id and battle_log are sent.
	/// </summary>
	public bool PVP { get; private set; }

	public const int UNITS_RETURNED_VERSION = 2;
	public const string TUTORIAL_BATTLE_PARAM = "tutorial_battle";
	
	/// <summary>
	/// Adds no parameters, so PVP stays false and the result getters fall back to their defaults
	/// unless parameters are added later.
	/// </summary>
	internal BattleAction() : base(40101, -1, 1) {
	}
	
	/// <summary>
	/// Optional tables that are null are left out rather than sent empty, but damageDone is added
	/// whatever its value. When forDryMode is true, deployed units, attack info, destroyed units,
	/// camera waypoints and the asteroid id are skipped, so the battle log is not walked for them.
	/// </summary>
	public BattleAction(string opponentUid, int opponentWorldId, double opponentWorldCreatedAt,
        Dictionary<string, int> damageDone,
        Dictionary<int, int> lostDefenders, Dictionary<int, int> lostUnits,
        Dictionary<int, int> attackerHeroesDamage, Dictionary<int, int> defenderHeroesDamage,
        List<SyncData.DeployAction> attackerResources, List<SyncData.DeployAction> attackerBuffs, int attackerShipCode,
        List<SyncData.DeployAction> attackerHeroes, 
        bool forDryMode, int collectAt, RevengeT revenge = null, Dictionary<long, Waypoint> cameraWaypoints = null,
        bool intermediate_run = false, long battleLength = 0, bool opponent_is_bot = false,
        List<TowerWithLimitedShots> towersWithLimitedShots = null, bool gpgs_increment = true, int action_id = 0,
        bool checkBattleLog = true, int asteroidId = 0
        ) : base(40101, -1, 1) {

		if (intermediate_run) {
			AddParameter("intermediate_run", true);
		}
		if (lostDefenders != null) AddParameter("lost_defenders", lostDefenders);
        if (attackerHeroesDamage != null) AddParameter("attacker_heroes_damage", attackerHeroesDamage);
		if (defenderHeroesDamage != null) AddParameter("defender_heroes_damage", defenderHeroesDamage);
		// Marks the battle as a tutorial battle while LibModel reports the tutorial as not
		// completed.
		if (!ClassSingleton<LibModel>.Instance.TutorialCompleted()) AddParameter(TUTORIAL_BATTLE_PARAM, true);

        AddParameter("no_limit_collect", ConfigConstants.battle_collect_no_limit);
		
		AddParameter("damage_done", damageDone);
		AddParameter("opponent_uid", opponentUid);
		AddParameter("opponent_world_id", opponentWorldId);
		AddParameter("opponent_world_created_at", opponentWorldCreatedAt);
		AddParameter("config_sha", Config.Instance.ConfigHash);
        AddParameter("opponent_is_bot", opponent_is_bot);
		// The start time comes from the shared battle log and not from an argument, so that log
		// must belong to this battle.
		AddParameter("battle_started_at", BattleLogBuilder.Instance().BattleStartedTime);
		AddParameter("battle_length", battleLength);
		AddParameter("loot_fix", 2);	
		AddParameter("pve_stars_fix", 1);	
		AddParameter("fixed_collect", collectAt);
        AddParameter("new_factories", 1);
		AddParameter("new_perks", 1);
        AddParameter("loot_version", ConfigConstants.loot_version);

        AddParameter("smooth_units_distribution", ConfigConstants.smooth_units_distribution);
        
        // Maps each limited-shot tower's object id to its attack counter; Dictionary.Add throws if
        // two towers share an object id.
        if (towersWithLimitedShots != null) {
            Dictionary<int, int> shots = new Dictionary<int, int> ();
               for (int i = 0; i < towersWithLimitedShots.Count; i++) {
                   shots.Add (towersWithLimitedShots [i].ObjectId, towersWithLimitedShots [i].AttacksCounterProp);
               }
               AddParameter ("prismatics_shots", shots);
           }

		// A last scanned mission of -1 marks a player-versus-player battle; any other value is
		// sent as the mission id below.
		PVP = (ClassSingleton<LibProcessor>.Instance.LastScanMission == -1);
        
		if (!PVP) {
			AddParameter("mission", ClassSingleton<LibProcessor>.Instance.LastScanMission);
		}
        
        // The asteroid id is sent only for non-dry, non-PVP submissions with a positive id, so the
        // default 0 leaves it out.
        if (!forDryMode && !PVP && asteroidId > 0) AddParameter("asteroid_id", asteroidId);
        
        if (!forDryMode) {
			// The deploy lists and attack counts are built from the BattleLogBuilder unit log as
			// it stands at this point.
			AddParameter("deployed_units", GetDeployedUnits(attackerResources, attackerBuffs, attackerShipCode, attackerHeroes));
			AddParameter("attack_info", GetAttackInfo());
			if (lostUnits != null) AddParameter("attack_info_destroyed", GetDestroyedInfo(lostUnits));
            if (cameraWaypoints != null) {
    			AddParameter("camera_waypoints", cameraWaypoints);
            }
        }

		if (revenge != null) {
			AddParameter("revenge_day", revenge.replay_day);
			AddParameter("revenge_id", revenge.replay_id);
		}

        if (Feature.LootIfStars()) {
            AddParameter("loot_if_stars", 1);
        }

		AddParameter("action_id", action_id);

		AddParameter ("battle_trophies", ClassSingleton<LibModel>.Instance.battle_trophies);
		// The text battle log is attached only to PVP battles, and only on stage builds or devices
		// with SendFullBattleLog; checkBattleLog false suppresses it.
		if (checkBattleLog && PVP) {
			if (Feature.IsItStage() || DeviceFeatures.SendFullBattleLog) {
				AddParameter ("battle_log", BattleLogBuilder.Instance ()
                          .ToString ());
			}
		}
		AddParameter ("gpgs_increment", gpgs_increment);
	}

	/// <summary>
	/// Keys for the attacker's limits, buffs, ship and heroes in the deployed units map, which they
	/// share with unit keys taken from the battle log.
	/// </summary>
	public static string ATTACKER_LIMITS_KEY = "attacker_limits";
	public static string ATTACKER_BUFFS_KEY = "attacker_buffs";
	public static string SHIP_KEY = "ship";
	public static string HEROES_KEY = "heroes";

	/// <summary>
	/// Restores typed collections in a parameter set that went through JSON, where maps come back
	/// keyed by string with object values. damage_done values become ints; hero damage,
	/// lost_defenders and prismatics_shots keys go through int.Parse; deployed_units becomes lists
	/// of DeployAction. It works on a deep clone and leaves the input as is. Values are unboxed
	/// with (int), so they must be boxed ints.
	/// </summary>
	public static Dictionary<string, object> PrepareSerializedParamsForBattleModifier(Dictionary<string, object> params_)
	{
		Dictionary<string, object> battle_params = new Dictionary<string, object>();

		battle_params = ObjectCopy.DeepCloneJSON<Dictionary<string, object>>(params_);

		if (battle_params.ContainsKey("damage_done"))
		{
			Dictionary<string, int> damage_done = new Dictionary<string, int>();

			foreach (KeyValuePair<string, object> kvp in battle_params["damage_done"] as Dictionary<string, object>)
			{
				damage_done.Add(kvp.Key, (int)kvp.Value);
			}

			battle_params["damage_done"] = damage_done;
		}
		// Trophy data is handed to LibModel from the clone before the remaining conversions run.
		ClassSingleton<LibModel>.Instance.SetBattleTrophies (battle_params);

		if (battle_params.ContainsKey("attacker_heroes_damage"))
		{
			Dictionary<int, int> attacker_heroes_damage = new Dictionary<int, int>();

			foreach (KeyValuePair<string, object> kvp in battle_params["attacker_heroes_damage"] as Dictionary<string, object>)
			{
				attacker_heroes_damage.Add(int.Parse(kvp.Key), (int)kvp.Value);
			}

			battle_params["attacker_heroes_damage"] = attacker_heroes_damage;
		}

		if (battle_params.ContainsKey("defender_heroes_damage"))
		{
			Dictionary<int, int> defender_heroes_damage = new Dictionary<int, int>();

			foreach (KeyValuePair<string, object> kvp in battle_params["defender_heroes_damage"] as Dictionary<string, object>)
			{
				defender_heroes_damage.Add(int.Parse(kvp.Key), (int)kvp.Value);
			}

			battle_params["defender_heroes_damage"] = defender_heroes_damage;
		}

		if (battle_params.ContainsKey("lost_defenders"))
		{
			Dictionary<int, int> lost_defenders = new Dictionary<int, int>();

			foreach (KeyValuePair<string, object> kvp in battle_params["lost_defenders"] as Dictionary<string, object>)
			{
				lost_defenders.Add(int.Parse(kvp.Key), (int)kvp.Value);
			}

			battle_params["lost_defenders"] = lost_defenders;
		}

		if (battle_params.ContainsKey("prismatics_shots"))
		{
			Dictionary<int, int> prismatics_shots = new Dictionary<int, int>();

			foreach (KeyValuePair<string, object> kvp in battle_params["prismatics_shots"] as Dictionary<string, object>)
			{
				prismatics_shots.Add(int.Parse(kvp.Key), (int)kvp.Value);
			}

			battle_params["prismatics_shots"] = prismatics_shots;
		}

		if (battle_params.ContainsKey("deployed_units"))
		{
			Dictionary<string, List<SyncData.DeployAction>> deployed_units = new Dictionary<string, List<SyncData.DeployAction>>();

			foreach (KeyValuePair<string, object> kvp_unit_type in battle_params["deployed_units"] as Dictionary<string, object>)
			{
				deployed_units.Add(kvp_unit_type.Key, new List<SyncData.DeployAction>());

				// Each unit type's actions must arrive as an array of maps for the loop below to
				// run.
				Dictionary<string, object>[] deploy_actions = kvp_unit_type.Value as Dictionary<string, object>[];

				foreach (Dictionary<string, object> deploy_action in deploy_actions)
				{
					SyncData.DeployAction deploayed_action = new SyncData.DeployAction();

					foreach (KeyValuePair<string, object> action_values in deploy_action)
					{
						int to_int;

						// Values whose text parses as an int are stored as int, and others keep
						// their original object: "12" or 12 becomes 12, while 1.5 stays as it is.
						if (int.TryParse(action_values.Value.ToString(), out to_int))
						{
							deploayed_action.Add(action_values.Key, to_int);
						} else
						{
							deploayed_action.Add(action_values.Key, action_values.Value);
						}

					}

					deployed_units[kvp_unit_type.Key].Add(deploayed_action);
				}

			}

			battle_params["deployed_units"] = deployed_units;

		}

		return battle_params;
		
	}

	/// <summary>
	/// Each result getter reads Parameters, returns 0 for a missing key, and needs a boxed int for
	/// the cast.
	/// </summary>
	public int BuffLoot {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "loot_buff", 0); }
	}

	public int DropChance {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "drop_chance", 0); }
	}
	public int UraniumBuff {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "uranium_buff", 0); }
	}
	public int MineralsBuff {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "minerals_buff", 0); }
	}
    public int GoldOreBuff {
        get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "gold_ore_buff", 0); }
    }
	/// <summary>
	/// Any nonzero "buff" value counts as true.
	/// </summary>
	public bool CrystalBuff {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "buff", 0) != 0; }
	}

	public int MineralsAvailable {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "minerals_available", 0); }
	}
	public int UraniumAvailable {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "uranium_available", 0); }
	}
    public int GoldOreAvailable {
        get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "gold_ore_available", 0); }
    }

	public int MineralsEarned {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "minerals_earned", 0); }
	}
	public int UraniumEarned {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "uranium_earned", 0); }
	}
    public int GoldOreEarned {
        get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "gold_ore_earned", 0); }
    }

	public int DamagePercent {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "damage_percent", 0); }
	}
	public int Fame {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "fame", 0); }
	}
	public int Stars {
		get { return (int)DictionaryUtils.GetValueOrDefault (Parameters, "stars", 0); }
	}
	/// <summary>
	/// Falls back to CrystalType.none when the stored value does not parse as a CrystalType.
	/// </summary>
	public CrystalType Crystal { get {
			CrystalType value;
			if (EnumUtils.TryParse (DictionaryUtils.GetValueOrDefault (Parameters, "crystal_type", CrystalType.none), out value)) {
				return value;
			}
			return CrystalType.none;
		} }

	/// <summary>
	/// Sends version 2 when the units-returned battle feature is on, and the base version
	/// otherwise.
	/// </summary>
	protected override int CommandVersion()
	{
		if (Feature.UnitsReturnedBattle())
		{
			return UNITS_RETURNED_VERSION;
		}
		else
		{
			return base.CommandVersion();
		}
	}
    
    /// <summary>
    /// Groups the unit log by unit key: a key such as "305i7" is cut at its first 'i' to "305", so
    /// all instances of one type share a list. Every logged unit creates its key even when it
    /// yields no deploy action, so a list can stay empty. The squad, limits, buffs, ship and heroes
    /// entries are added after this. The last four use Add, which throws if the key already exists.
    /// </summary>
    public static Dictionary<string, List<SyncData.DeployAction>> GetDeployedUnits(List<SyncData.DeployAction> attackerResources, List<SyncData.DeployAction> attackerBuffs, int attackerShipCode, List<SyncData.DeployAction> attackerHeroes) {
		Dictionary<string, List<SyncData.DeployAction>> deployed_units = new Dictionary<string, List<SyncData.DeployAction>>();
		foreach (var kvp in BattleLogBuilder.Instance().UnitsLog) {
			string unitKey = kvp.Key.Split('i')[0];
			if (!deployed_units.ContainsKey(unitKey)) {
				deployed_units.Add(unitKey, new List<SyncData.DeployAction>());
			}
			SyncData.DeployAction deployAction = GetDeployAction(kvp.Value);
			if (deployAction != null) {
				deployed_units[unitKey].Add(deployAction);
			}
		}
        AddSquadDeploy(deployed_units);
        AddAttackerLimitsAndResources (deployed_units, attackerResources);
		AddAttackerBuffs(deployed_units, attackerBuffs);
        AddAttackerShipCode (deployed_units, attackerShipCode);
		AddAttackerHeroes(deployed_units, attackerHeroes);
		return deployed_units;
	}

    /// <summary>
    /// Stores the ship as a one-entry list holding its code, and adds it whatever the code is,
    /// unlike the other attacker extras.
    /// </summary>
    private static void AddAttackerShipCode(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, int attackerShipCode) {
        deployedUnits.Add (SHIP_KEY, new List<SyncData.DeployAction> (){ new SyncData.DeployAction(){ { "code", attackerShipCode } } });
    }

	private static void AddAttackerHeroes(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, List<SyncData.DeployAction> attackerHeroes)
	{
		// A null or empty list adds no key at all; the limits and buffs helpers below follow the
		// same rule.
		if (attackerHeroes == null || attackerHeroes.Count == 0) { return; }

		deployedUnits.Add (HEROES_KEY, attackerHeroes);
	}

    private static void AddAttackerLimitsAndResources(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, List<SyncData.DeployAction> attackerResources) {
        if (attackerResources == null || attackerResources.Count == 0) { return; }
        deployedUnits.Add(ATTACKER_LIMITS_KEY, attackerResources);
    }

	private static void AddAttackerBuffs(Dictionary<string, List<SyncData.DeployAction>> deployedUnits, List<SyncData.DeployAction> attackerBuffs)
	{
		if (attackerBuffs == null || attackerBuffs.Count == 0) { return; }

		deployedUnits.Add (ATTACKER_BUFFS_KEY, attackerBuffs);
	}

	/// <summary>
	/// Counts logged unit instances per unit key, skipping any instance whose log holds a deploy
	/// entry marked Ignore. For example, keys 5i1, 5i2 and 7i1 with 5i2 ignored give {5: 1, 7: 1}.
	/// A type whose instances are all ignored does not appear.
	/// </summary>
	public static Dictionary<string, int> GetAttackInfo() {
		Dictionary<string, int> attack_info_obj = new Dictionary<string, int>();
		foreach (var kvp in BattleLogBuilder.Instance().UnitsLog) {
			string unitKey = kvp.Key.Split('i')[0];
			LogEntry entry = kvp.Value.Find(e => (e is LogEntryUnitMoveDeploy) && (e as LogEntryUnitMoveDeploy).Ignore);
			if (entry != null) continue;
			if (!attack_info_obj.ContainsKey(unitKey)){
				attack_info_obj.Add(unitKey, 0);
			}
			attack_info_obj[unitKey]++;
		}
		return attack_info_obj;
	}

    /// <summary>
    /// Copies the loss counts under string versions of the int keys; the constructor calls it only
    /// with a non-null table.
    /// </summary>
    public static Dictionary<string, int> GetDestroyedInfo(Dictionary<int, int> lostUnits) {
        Dictionary<string, int> attack_info_obj = new Dictionary<string, int>();
        foreach (var kvp in lostUnits) {
            attack_info_obj[kvp.Key.ToString()] = kvp.Value;
        }
        return attack_info_obj;
    }

    /// <summary>
    /// When the recorded squad deploy is a Sq action, it is added as one more action under its unit
    /// key. The key is cut at 'i' as for log keys, and the action is marked ignore=1 and
    /// this_is_squad=1, with its time, period, badge and position.
    /// </summary>
    private static void AddSquadDeploy(Dictionary<string, List<SyncData.DeployAction>> deployedUnits) {
        LogEntrySquadDeploy squadEntry = BattleLogBuilder.Instance().SquadDeploy as LogEntrySquadDeploy;
        if (squadEntry == null) {
            return;
        }
        if (squadEntry.Action == UnitLogAction.Sq) {
    		SyncData.DeployAction deployAction = new SyncData.DeployAction();
            string unitKey = squadEntry.Key.Split('i')[0];
            if (!deployedUnits.ContainsKey(unitKey)) {
                deployedUnits[unitKey] = new List<SyncData.DeployAction>();
            }
            deployedUnits[unitKey].Add(deployAction);
			deployAction.Add("at", (int)squadEntry.TimeStamp);
            deployAction.Add("period", squadEntry.Period);
			deployAction.Add("ignore", 1);
			deployAction.Add("badge", squadEntry.Badge);
			deployAction.Add("this_is_squad", 1);
			deployAction.Add("x", squadEntry.X);
			deployAction.Add("y", squadEntry.Y);
		}
	}

	/// <summary>
	/// Folds one unit's log entries into a single deploy action. A D entry supplies the time, x and
	/// y, plus flags that are added only when set or positive; a De entry supplies lx and ly.
	/// Returns null when neither kind is present.
	/// </summary>
	private static SyncData.DeployAction GetDeployAction(List<LogEntry> entries) {
		SyncData.DeployAction result = null;
		foreach (LogEntry entry in entries) {
			var unit_entry = entry as LogEntryUnit;
			if (unit_entry.Action == UnitLogAction.D) {
				if (result == null) {
					result = new SyncData.DeployAction();
				}
				// The timestamp is truncated to an int.
				result.Add("at", (int)entry.TimeStamp);
				LogEntryUnitMoveDeploy deploy_entry = entry as LogEntryUnitMoveDeploy;
				result.Add("x", deploy_entry.X);
				result.Add("y", deploy_entry.Y);
				if (deploy_entry.Squad) { result.Add("squad", 1); }
				if (deploy_entry.Hero) { result.Add("hero", 1); }
				if (deploy_entry.HeroId > 0) { result.Add("hero_id", deploy_entry.HeroId); }
				if (deploy_entry.TargetId > 0) { result.Add("target_id", deploy_entry.TargetId); }
				if (deploy_entry.Ignore) { result.Add("ignore", 1); }
				if (deploy_entry.PerkUnitCode > 0) { result.Add("perk_unit_code", deploy_entry.PerkUnitCode); }
			}
			if (unit_entry.Action == UnitLogAction.De) {
				if (result == null) {
					result = new SyncData.DeployAction();
				}
				result.Add("lx", (entry as LogEntryUnitMoveDeploy).X);
				result.Add("ly", (entry as LogEntryUnitMoveDeploy).Y);
			}
		}
		return result;
	}

	/// <summary>
	/// Turns off LibModel change events while the base action runs, and turns them back on once it
	/// returns.
	/// </summary>
	public override Dictionary<string, object> ExecuteImmediate ()
	{	
		ClassSingleton<LibModel>.Instance.RaiseModelChangedEvent = false;
		Dictionary<string, object> result = base.ExecuteImmediate ();
		ClassSingleton<LibModel>.Instance.RaiseModelChangedEvent = true;
		return result;
	}

	public override string ActionName {
		get {
			return BATTLE_ACTION_NAME;
		}
	}
}

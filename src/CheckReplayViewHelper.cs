/*
 * Builds the outcome record for a replayed battle and a per-object statistics report from the
 * battle view's counters. The report also uses replay data held by LibModel. CheckReplay is the
 * entry point. It queues one ReplayCheckData in the shared static queue and hands FluentSender a
 * list of per-code dictionaries. CollectObjectsStat builds that list in fixed passes over one
 * code-keyed SortedDictionary: units and perks, limited-shot towers, damaged bombs and resource
 * buildings, then damage. The shared replay fields are stamped on last. Battle-start and retreat
 * hooks push the battle end time into SyncQueue when it exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Reflection;

public class CheckReplayViewHelper : ReplayViewHelper
{
    /// <summary>
    /// The queue is static, so every helper instance shares it. Any entries already queued are
    /// dropped when a new helper is constructed.
    /// </summary>
    public static Queue<SyncData.ReplayCheckData> ReplayCheckDataList = new Queue<SyncData.ReplayCheckData>();

    public CheckReplayViewHelper()
    {
        ReplayCheckDataList.Clear();
    }

    public override void FinishBattle(BattleMapView battleMapView)
    {
        // The base handling runs before the view is told the battle ended.
        base.FinishBattle(battleMapView);

        battleMapView.OnBattleEnd();
    }

    public override void AfterBattleBegan(BattleMapView battleMapView)
    {
        // Without a SyncQueue instance there is nowhere to push the time, so the hook does
        // nothing.
        if (!MonoSingleton<SyncQueue>.isInstantinated)
        {
            return;
        }
        MonoSingleton<SyncQueue>.get.UpdateServerTime(battleMapView.EndBattleTime);
    }

    public override void Retreat(BattleMapView battleMapView)
    {
        if (!MonoSingleton<SyncQueue>.isInstantinated)
        {
            return;
        }
        MonoSingleton<SyncQueue>.get.UpdateServerTime(battleMapView.EndBattleTime);
    }

    protected override long GetDelayBeforeReplay()
    {
        // Zero means no delay before the replay starts.
        return 0L;
    }

    public override void CheckReplay(BattleMapView battleMapView)
    {
        // Resources count only on a win. With 0 stars and 500 minerals earned, minerals is stored
        // as 0. Crystal is truncated to an int.
        SyncData.ReplayCheckData data = new SyncData.ReplayCheckData()
        {
            replay_id = ClassSingleton<LibModel>.get.ReplayId,
            stars = battleMapView.Stars,
            minerals = battleMapView.Stars > 0 ? battleMapView.MineralsEarned : 0,
            uranium = battleMapView.Stars > 0 ? battleMapView.UraniumEarned : 0,
            gold_ore = battleMapView.Stars > 0 ? battleMapView.GoldOreEarned : 0,
            attack_info_destroyed = GetLostUnits(battleMapView),
            crystal = (int)battleMapView.Crystal,
            replay_day = ClassSingleton<LibModel>.get.ReplayDay,
            is_checked = AreReplayBattleResultsEqualToReplayInfo(battleMapView)
        };

        ReplayCheckDataList.Enqueue(data);
        
        // The object stats are sent in the same call, so each queued check has a matching stats
        // batch.
        MonoSingleton<FluentSender>.get.AddEvents(FluentSender.TAGS.CLIENT_STATS_BATTLE, CollectObjectsStat(battleMapView));
    }

    public Dictionary<string, int> GetLostUnits(BattleMapView battleMapView)
    {
        Dictionary<string, int> units = new Dictionary<string, int>();
        
        // A null loss table gives an empty dictionary rather than null.
        if (battleMapView.LostUnits == null)
        {
            return units;
        }
        
        foreach (KeyValuePair<int, int> kvp in battleMapView.LostUnits)
        {
            // Keys are turned into strings. Each source key is a distinct int, so Add never meets
            // a duplicate.
            units.Add(kvp.Key.ToString(), kvp.Value);
        }

        return units;
    }

    #region replay objects stats

    /// <summary>
    /// Holds one record per object code. Every public field becomes a key in the reported
    /// dictionary.
    /// </summary>
    public class ReplayObjStat
    {
        public int replay_id;
        public int code;
        public bool attacker;
        public int deployed_count;
        public int lost_count;
        public int housing_space;
        public int production_cost;
        public ResourceType production_resource;
        public int resources_lost_minerals;
        public int resources_lost_uranium;
        public int resources_lost_gold_ore;

        public string attacker_uid;
        public string defender_uid;
        public int attacker_fame;
        public int defender_fame;
        public int attacker_level;
        public int defender_level;
        public int attacker_cc_level;
        public int defender_cc_level;

        public int damage_got;
        public int damage_made;
        public int stars;

        public Dictionary<string, object> AsDictionary()
        {
            Dictionary<string, object> res = new Dictionary<string, object>();
        
            // The key names come from reflection, so renaming or adding a public field changes the
            // reported data. The enum field is stored as a ResourceType value, not a string.
            FieldInfo[] fields = GetType().GetFields();
        
            foreach (FieldInfo field in fields)
            {
                res.Add(field.Name, field.GetValue(this));
            }
        
            return res;

        }
    }
    public List<Dictionary<string, object>> CollectObjectsStat(BattleMapView battleMapView)
    {
        // Keying by code merges every object of one code into a single record and sorts the output
        // by ascending code.
        SortedDictionary<int, ReplayObjStat> res = new SortedDictionary<int, ReplayObjStat>();

        // Order matters. CreateReplayObjStat only sets the side flag and resource when a record is
        // first made, so units claim their codes before any other pass. Shared fields are stamped
        // last so records created by any pass receive them.
        ProcessUnitsAndPerksStats(battleMapView, res);
        ProcessTowerWithLimitedShotsStats(battleMapView, res);
        ProcessReloadResourcesByDamageDoneStats(battleMapView, res);
        ProcessDamageStats(res);

        SetCommonForAllObjectsReplayInfo(res);
        
        return GetReplayObjStatList(res);
    }

    private static List<Dictionary<string, object>> GetReplayObjStatList(SortedDictionary<int, ReplayObjStat> res)
    {
        List<Dictionary<string, object>> replayObjStats = new List<Dictionary<string, object>>();

        foreach (ReplayObjStat stat in res.Values)
        {
            replayObjStats.Add(stat.AsDictionary());
        }

        return replayObjStats;
    }

    private void ProcessDamageStats(SortedDictionary<int, ReplayObjStat> res)
    {
        // The four calls cover the damage-made and damage-received tables for each side.
        ProcessDamage(false, false, res);
        ProcessDamage(true, false, res);
        ProcessDamage(false, true, res);
        ProcessDamage(true, true, res);
    }

    private static void ProcessDamage(bool attacker, bool gamageGot, SortedDictionary<int, ReplayObjStat> res)
    {
        // Both tables are static on BattleMapView. They are keyed first by side, then by object
        // code.
        Dictionary<bool, Dictionary<int, int>> dict = gamageGot ? BattleMapView.DamageReceivedByCodes : BattleMapView.DamageByCodes;

        // A missing table or a side with no entry leaves the records untouched.
        if (dict == null || !dict.ContainsKey(attacker))
        {
            return;
        }
        
        Dictionary<int, int> dmgSubdict = dict[attacker];
        ReplayObjStat stat;

        foreach (KeyValuePair<int, int> dmgKVP in dmgSubdict)
        {
            // A code seen in both sides' tables shares one record. Its side flag comes from
            // whichever pass created it first.
            CreateReplayObjStat(dmgKVP.Key, attacker, ResourceType.none, res);
            stat = res[dmgKVP.Key];
            if (gamageGot)
            {
                // Values are assigned, not added. The last write for a code wins.
                stat.damage_got = dmgKVP.Value;
            }
            else
            {
                stat.damage_made = dmgKVP.Value;
            }
        }
    }
    
    private void SetCommonForAllObjectsReplayInfo(SortedDictionary<int, ReplayObjStat> res)
    {
        // Every shared value is read once before the loop. The defending side's fame and level
        // come from the opponent world data rather than replay fields.
        int rid = ClassSingleton<LibModel>.get.ReplayId;
        int stars = ClassSingleton<LibModel>.get.ReplayEarnedStars;
        string attackerUID = ClassSingleton<LibModel>.get.ReplayAttackerUid;
        string defenderUID = ClassSingleton<LibModel>.get.ReplayDefenderUid;
        int attackerFame = ClassSingleton<LibModel>.get.ReplayAttackerFameBeforeBattle;
        int defenderFame = ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("user", "stats", "fame");
        Dictionary<string, object> attackerStats = ClassSingleton<LibModel>.get.ReplayAttackerStats;
        // A missing stats dictionary gives level 0.
        int attackerLevel = attackerStats != null ? (int)attackerStats.GetValueOrDefault("level", 0) : 0;
        int defenderLevel = ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("user", "stats", "level");
        int attakerCCLevel = ClassSingleton<LibModel>.get.ReplayAttackerCCLevel;
        // The defender's CC level is read from the config item whose code is stored under the
        // fixed upgrade key. A missing config gives 0.
        Dictionary<string, object> defCCConfig = LibProcessor.GetConfigItemByCode(ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("user", "upgrades", 40100.ToString()));
        int defCCLevel = defCCConfig != null ? (int)defCCConfig.GetValueOrDefault("level", 0) : 0;

        foreach (KeyValuePair<int, ReplayObjStat> kvp in res)
        {
            ReplayObjStat v = kvp.Value;
            v.attacker_uid = attackerUID;
            v.defender_uid = defenderUID;
            v.replay_id = rid;
            v.stars = stars;
            v.attacker_fame = attackerFame;
            v.defender_fame = defenderFame;
            v.attacker_level = attackerLevel;
            v.defender_level = defenderLevel;
            v.attacker_cc_level = attakerCCLevel;
            v.defender_cc_level = defCCLevel;
        }
    }
    
    private void ProcessUnitsAndPerksStats(BattleMapView battleMapView, SortedDictionary<int, ReplayObjStat> res)
    {
        if (battleMapView == null)
        {
            return;
        }
        
        // Without a start-of-battle roster there is nothing to report for units or perks.
        if (battleMapView.UnitsAtStart == null)
        {
            return;
        }

        // A missing loss table is treated as zero losses for every code.
        Dictionary<int, int> lostUnits = battleMapView.LostUnits == null ? new Dictionary<int, int>() : battleMapView.LostUnits;
        ReplayObjStat stat;
        Dictionary<string, object> conf;

        int productionCost = 0;
        int totalProductionCost = 0;
        int housingSpace = 0;
        ResourceType productionResource = ResourceType.none;

        foreach (KeyValuePair<int, int> kvp in battleMapView.UnitsAtStart)
        {
            conf = LibProcessor.GetConfigAllUnitsByCode(kvp.Key);
            if (conf == null)
            {
                // Codes with no unit config get no record in this pass.
                continue;
            }

            CreateReplayObjStat(kvp.Key, true, ResourceType.none, res);
            stat = res[kvp.Key];
            stat.deployed_count = kvp.Value;
            stat.lost_count = lostUnits.ContainsKey(kvp.Key) ? lostUnits[kvp.Key] : 0;
            // Housing space is reset per code because only units set it.
            housingSpace = 0;

            if (IsItUnit(conf))
            {
                productionCost = (int)conf.GetValueOrDefault("Cost", 0);
                // Enum.Parse throws if the Resource value is empty or not a ResourceType name.
                productionResource = (ResourceType)Enum.Parse(typeof(ResourceType), conf.GetValueOrDefault("Resource", string.Empty).ToString());
                // The cost counts only lost units. For example, 3 lost at Cost 50 gives 150.
                totalProductionCost = stat.lost_count * productionCost;
                housingSpace = (int)conf.GetValueOrDefault("HousingSpace", 0);
            }
            else if (IsItPerk(conf))
            {
                int baseRecharge = (int)conf.GetValueOrDefault("base_energy", 0);

                // This is the triangular number of earlier uses. Each reuse adds one more penalty
                // step.
                int i = (stat.lost_count - 1) * stat.lost_count / 2;
                int penalty = i * (int)conf.GetValueOrDefault("reuse_penalty", 0);

                // For example, take 3 uses with base_energy 10 and reuse_penalty 5. Then i = 3,
                // penalty = 15 and totalEnergy = 30 + 15 = 45.
                int totalEnergy = baseRecharge * stat.lost_count + penalty;

                productionResource = ResourceType.none;
                totalProductionCost = 0;
                
                Dictionary<string, object> shipConf = LibProcessor.GetConfigItemByCode(battleMapView.GetAttackerShipCode());
                if (shipConf != null)
                {
                    productionCost = (int)shipConf.GetValueOrDefault("recharge_cost", 0);
                    productionResource = (ResourceType)Enum.Parse(typeof(ResourceType), shipConf.GetValueOrDefault("recharge_res", string.Empty).ToString());
                    // Energy is converted into the ship's recharge resource. With recharge_cost 2,
                    // the 45 energy above costs 90.
                    totalProductionCost = totalEnergy * productionCost;
                }
            }

            stat.production_cost = totalProductionCost;
            stat.production_resource = productionResource;
            stat.housing_space = housingSpace;

        }
    }

    private static void ProcessTowerWithLimitedShotsStats(BattleMapView battleMapView, SortedDictionary<int, ReplayObjStat> res)
    {
        if (battleMapView == null)
        {
            return;
        }
        
        foreach (TowerWithLimitedShots tower in battleMapView.TowersWithLimitedShots)
        {
            // Towers that never fired add nothing and get no record.
            if(tower.AttacksCounterProp == 0) continue;
            Dictionary<string, object> twConf = tower.Properties;

            // The reload resource is parsed even when the record already exists. Only a new record
            // keeps it.
            CreateReplayObjStat(tower.Code, false,
                (ResourceType) Enum.Parse(typeof (ResourceType),
                    twConf.GetValueOrDefault("reload_res", string.Empty).ToString()), res);
            
            // Costs are added, so towers sharing a code sum. For example, 4 shots at attack_cost
            // 25 adds 100.
            res[tower.Code].production_cost += tower.AttacksCounterProp * (int)twConf.GetValueOrDefault("attack_cost", 0);
        }
    }
    
    private static void ProcessReloadResourcesByDamageDoneStats(BattleMapView battleMapView, SortedDictionary<int, ReplayObjStat> res)
    {
        // DamageDone is keyed by map object id, not by code. Each id is resolved to a code through
        // the opponent map.
        if (battleMapView.DamageDone == null)
        {
            return;
        }

        int code;
        Dictionary<string, object> conf;
        
        foreach (KeyValuePair<string, int> kvp in battleMapView.DamageDone)
        {
            code = ClassSingleton<LibModel>.get.GetFromOpponentWorldNoDry("map", kvp.Key, "code");

            conf = LibProcessor.GetConfigItemByCode(code);

            if (conf == null)
            {
                // Objects with no config are skipped. So are objects that are neither bombs nor
                // resource buildings.
                continue;
            }

            if (IsItBomb(conf))
            {
                ProcessBombStats(battleMapView, conf, code, res);
            }
            else if (IsItResourceBuilding(conf))
            {
                ProcessResourceBuildingStats(battleMapView, conf, code, kvp.Key, kvp.Value, res);
            }
        }
    }

    private static void ProcessBombStats(BattleMapView battleMapView, Dictionary<string, object> config, int _code, SortedDictionary<int, ReplayObjStat> res)
    {
        CreateReplayObjStat(_code, false,
            (ResourceType) Enum.Parse(typeof (ResourceType),
                config.GetValueOrDefault("BuildResource", string.Empty).ToString()), res);

        // Each damaged bomb of this code adds one RearmCost.
        res[_code].production_cost += (int) config.GetValueOrDefault("RearmCost", 0);
    }

    private static void ProcessResourceBuildingStats(BattleMapView battleMapView, Dictionary<string, object> config, int _code, string objectId, int damage, SortedDictionary<int, ReplayObjStat> res)
    {
        if (config == null)
        {
            return;
        }

        CreateReplayObjStat(_code, false, ResourceType.none, res);
        ReplayObjStat stat = res[_code];

        int healthMax = (int) config.GetValueOrDefault("Hitpoints", 0);
        // Max health uses the buffed hitpoints value, so remaining health matches what the
        // building had in battle.
        healthMax = Config.GetBuffedValueOfVal(healthMax,
            (int) config.GetValueOrDefault("class_id", 0), "Hitpoints", false);
        // Remaining health is clamped to the range 0 to healthMax. For example, a max of 1000 with
        // 1200 damage passes 0. The id must parse as an int.
        int[] resourceLoot = battleMapView.intermediate_battle_results.GetResourcesLootForBuilding(int.Parse(objectId), Mathf.Clamp(healthMax - damage, 0, healthMax));

        if (resourceLoot == null)
        {
            // A null loot array adds nothing, but the record created above stays with zero
            // resources.
            return;
        }
        
        // Loot array order is minerals, uranium, gold ore. Values are added, so several buildings
        // of one code sum into the single record.
        stat.resources_lost_minerals += resourceLoot[0];
        stat.resources_lost_uranium += resourceLoot[1];
        stat.resources_lost_gold_ore += resourceLoot[2];
    }

    private static void CreateReplayObjStat(int _code, bool _attacker, ResourceType _productionResource, SortedDictionary<int, ReplayObjStat> res)
    {
        // Creation happens only once per code. Later calls leave the side flag and resource as
        // first set.
        if (!res.ContainsKey(_code))
        {
            res.Add(_code,
                new ReplayObjStat()
                {
                    code = _code,
                    attacker = _attacker,
                    production_resource = _productionResource
                });
        }
    }

    private static bool IsItPerk(Dictionary<string, object> config)
    {
        if (config == null)
        {
            return false;
        }
        
        // Only a string array counts. Any other stored type, or a missing key, gives false.
        string[] classes = config.GetValueOrDefault("classes", null) as string[];

        if (classes == null)
        {
            return false;
        }

        // The config matches when "perks" is one of its classes.
        return Array.IndexOf(classes, "perks") != -1;
    }
    private static bool IsItUnit(Dictionary<string, object> config)
    {
        if (config == null)
        {
            return false;
        }

        string[] classes = config.GetValueOrDefault("classes", null) as string[];

        if (classes == null)
        {
            return false;
        }

        // The config matches when "units" is one of its classes.
        return Array.IndexOf(classes, "units") != -1;
    }
    private static bool IsItBomb(Dictionary<string, object> config)
    {
        if (config == null)
        {
            return false;
        }

        string[] classes = config.GetValueOrDefault("classes", null) as string[];

        if (classes == null)
        {
            return false;
        }

        // The config matches when "bomb_new" is one of its classes.
        return Array.IndexOf(classes, "bomb_new") != -1;
    }
    private static bool IsItResourceBuilding(Dictionary<string, object> config)
    {
        if (config == null)
        {
            return false;
        }

        string[] classes = config.GetValueOrDefault("classes", null) as string[];

        if (classes == null)
        {
            return false;
        }

        // Any one of the three classes is enough for the config to count as a resource building.
        return Array.IndexOf(classes, "collector") != -1 || Array.IndexOf(classes, "storage") != -1 ||
               Array.IndexOf(classes, "command_center") != -1;
    }

    #endregion
    
}

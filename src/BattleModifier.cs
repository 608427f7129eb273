/*
 * Settles an attack against the loaded opponent world and writes the outcome back into cmd,
 * returning null on success or a dictionary with a "code" entry on failure. It first reads the
 * attacker's resources, then points the shared LibModel world at the opponent. It scans the
 * opponent map for the command center, storages and collectors and works out how much of each
 * resource can be looted. Collectors are run, the loot is spread over storages, and each entry of
 * cmd["damage_done"] is turned into earned resources and stars. Outside dry mode and in the Battle
 * state, it applies and commits the opponent-side modifiers, switches back to the attacker's world
 * and then applies the attacker-side ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class BattleModifier {
	/// <summary>
	/// Scratch parameter dictionary reused by every LibModifiers call in this class. It is cleared
	/// before each use so keys from one call do not carry into the next. Because it is static,
	/// apply_battle_modifier and ExecuteRegenCmd both write into this same instance.
	/// </summary>
	private static Dictionary<String, Object> _modifier_params = new Dictionary<string, System.Object>();

	/// <summary>
	/// Runs battle logic at once - update user data state, adding resources, discovered goods bonus, changing object states... etc.
	/// Return NULL if everything is OK
	/// Return result dict if any error occured
	/// </summary>
	/// <param name="params_">all battle session steps accumulated by us</param>
	/// <param name="cmd">previuosly prepared battle 'battle' command with validated request</param>
	/// <param name="item">item definition</param> 
	public static Dictionary<String, Object> apply_battle_modifier(Dictionary<String, Object> params_, Dictionary<String, Object> cmd, Dictionary<String, Object> item) {
		// Precondition: the opponent must be loaded with a "map" section. This check runs before
		// the world is swapped, so returning here leaves the attacker's world in place.
		if (ClassSingleton<LibModel>.get.opponent == null || !ClassSingleton<LibModel>.get.opponent.ContainsKey("map")) {
			return new Dictionary<string, object> { { "code", "opponent's world was not loaded" } };
		}
		// When true, tmp_world collects hitpoint and loot entries per map object, and extra keys
		// are written into cmd at the end.
		bool intermediate_run = (bool)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "intermediate_run", false);
		// 1. save previous resources state - to calculate real attack damage
		int initial_minerals = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.minerals.ToString());
		int initial_uranium = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.uranium.ToString());
		int initial_gold_ore = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.gold_ore.ToString());
		
		// 2. read upgrades and settings
		Dictionary<String, Object> action = LibProcessor.GetConfigItemByCode(ClassSingleton<LibModel>.get.Get("user", "upgrades", "40100"));
		int current_cc_level = 0;
		if (action != null) {
			current_cc_level = (int)action["level"];
		}
		// A command that has no "mission" key is treated as PvP. Every mission-based (PvE) branch
		// below keys off this flag.
		bool is_pvp = !cmd.ContainsKey("mission");
		// loot_fix 1 removes the amplifier from what the opponent loses, and any value of 1 or
		// more caps earned loot at the attacker's limits. Values above 1 also enable the boost
		// scaling in step 17.4.
		int loot_fix = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "loot_fix", 0);
		// When set in PvP, loot only counts if the battle earns at least one star; see allow_loot.
		bool allow_loot_ore_if_stars = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "loot_if_stars", 0) > 0;
		// A positive fixed_collect replaces the battle start as the collect timestamp. It also
		// makes every collector get an entry in step 10, even one whose collect failed.
		int fixed_collect = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "fixed_collect", 0);
		
		// 3. check did user before replay mission ?
		int user_amount_of_minerals_before_mission = 0;
		int user_amount_of_uranium_before_mission = 0;
		int user_amount_of_ore_before_mission = 0;
		Dictionary<int, IntermediateBattleResults.Entity> tmp_world = new Dictionary<int, IntermediateBattleResults.Entity>();
		// PvE only: amounts stored for this mission under "pve" are subtracted from the opponent
		// totals below, so only resources above that baseline count as lootable.
		if (!is_pvp) {
			user_amount_of_minerals_before_mission = ClassSingleton<LibModel>.get.Get("pve", cmd["mission"].ToString(), ResourceType.minerals.ToString());
			user_amount_of_uranium_before_mission = ClassSingleton<LibModel>.get.Get("pve", cmd["mission"].ToString(), ResourceType.uranium.ToString());
			user_amount_of_ore_before_mission = ClassSingleton<LibModel>.get.Get("pve", cmd["mission"].ToString(), ResourceType.gold_ore.ToString());
		}
		
		// 4. process attacks actions
		long battle_started_at = long.Parse(cmd["battle_started_at"].ToString());
		// Converts milliseconds to whole seconds, for example 1234567 ms becomes 1234 s.
		int true_started_at = (int)Math.Floor(battle_started_at / 1000.0);
		
		// 5. get current opponent's world
		Dictionary <String, Object> tmp_my_world = ClassSingleton<LibModel>.get.world;
		// From here on every Get/Set with "user" or "map" reads the opponent's world. Every exit
		// path must restore tmp_my_world, or later code runs against the opponent's data. The
		// early error returns below restore it as well.
		ClassSingleton<LibModel>.get.world = ClassSingleton<LibModel>.get.opponent;
		
		// 6. find elders and update
		int opp_cc_level = 1;
		// Read after the swap, so this is the opponent's upgrade. opp_cc_level stays 1 in PvE or
		// when no config is found. opp_current_cc_code is still written to cmd in PvP.
		int opp_current_cc_code = ClassSingleton<LibModel>.get.Get("user", "upgrades", "40100");
		Dictionary<String, Object> opp_cc = LibProcessor.GetConfigItemByCode(opp_current_cc_code);
		if (is_pvp && opp_cc != null) {
			opp_cc_level = (int) opp_cc["level"];
		}
		// ccid and cc_hp come from the command center found in the scan. With no command center,
		// ccid stays 0 and later lookups use map key "0".
		int ccid = 0;
		int cc_hp = 0;
		
		// These are the opponent's limits. After the scan, the command center capacity is
		// subtracted from the uranium and minerals limits so they can act as divisors for the
		// storage shares.
		int opp_limit_u = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.uranium.ToString());
		List<int> uranium_storages = new List<int>();
		int opp_limit_m = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.minerals.ToString());
		List<int> mineral_storages = new List<int>();
		int opp_limit_o = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.gold_ore.ToString());
		List<int> ore_storages = new List<int>();
		List<int> collector_ids = new List<int>();
		
		int total_hitpoints = 0;
		int defeated_cc_level = 0;
		List<String> change_sets = new List<String>();
		int collectors_out_loot_total = 0;
		List<String> destroyed_objects = new List<string>();
		
		// Walks the opponent map. Config items without classes, and decorative or non-combat
		// classes, are skipped entirely: they add no hitpoints and no loot.
		foreach (KeyValuePair<String, Object> kvp in ClassSingleton<LibModel>.get.opponent["map"] as Dictionary<String, Object>) {
			int code = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "code");
			Dictionary<string, object> object_data = LibProcessor.GetConfigItemByCode(code);
			// Map keys are numeric strings; a non-numeric key makes Int32.Parse throw.
			int map_item_id = Int32.Parse(kvp.Key);
			String[] classes = DictionaryUtils.GetValueOrDefault<String, System.Object>(object_data, "classes", null) as String[];
			if (classes == null) {
				continue;
			}
			if (Array.IndexOf(classes, "obstacle") != -1 || Array.IndexOf(classes, "military_base") != -1 ||
				Array.IndexOf(classes, "broken_mil_base") != -1 ||
				Array.IndexOf(classes, "decor") != -1 || Array.IndexOf(classes, "statue") != -1 ||
				Array.IndexOf(classes, "research_center") != -1 || Array.IndexOf(classes, "new_factory") != -1 ||
				Array.IndexOf(classes, "ship") != -1 || Array.IndexOf(classes, "broken_ship") != -1 ||
				Array.IndexOf(classes, "units_lab") != -1 || Array.IndexOf(classes, "asteroid") != -1) {
				continue;
			}
			
			IntermediateBattleResults.Entity result = null; 
			// Walls and bombs add nothing to total_hitpoints, so destroying them cannot raise the
			// damage percent used for stars.
			if (Array.IndexOf(classes, "wall") == -1 && Array.IndexOf(classes, "bomb") == -1) {
				// √ each hitpoints should be calculated through modifiers
				int total_hp = (int)ClassSingleton<LibModifiers>.get.get_buffed_value(object_data["Hitpoints"], "Hitpoints", object_data);
				total_hitpoints += total_hp;
				
				// An entity is created only in intermediate runs. Every later write to result or
				// tmp_world is guarded by the same flag.
				if (intermediate_run) {
					result = new IntermediateBattleResults.Entity();
					result.hp_max = total_hp;
					result.hp_now = result.hp_max;
					result.type = ResourceType.none;
					tmp_world[map_item_id] = result;
				}
			}
			
			if (Array.IndexOf(classes, "command_center") != -1 || Array.IndexOf(classes, "storage") != -1) {
				// find capacity
				int max_capacity = 0;
				// Capacity rule: in state 1 an item with the "upgrade" class uses MaxStored from
				// its UpgradeFrom config item, while in state 1 without that class capacity stays
				// 0. In any other state the item's own MaxStored is used.
				if (ClassSingleton<LibModel>.get.Get("map", kvp.Key, "state") == 1 && Array.IndexOf(classes, "upgrade") != -1) {
					int upgrade = (int)object_data["UpgradeFrom"];
					max_capacity = (int)LibProcessor.GetConfigItemByCode(upgrade)["MaxStored"];
				} else if (ClassSingleton<LibModel>.get.Get("map", kvp.Key, "state") != 1) {
					max_capacity = (int)object_data["MaxStored"];
				}
				
				if (Array.IndexOf(classes, "command_center") != -1) {
					// If several command centers are present, the last one iterated wins. Its
					// capacity is how much of each resource the command center itself holds, as
					// set up in step 7.
					ccid = Int32.Parse(kvp.Key);
					cc_hp = (int)ClassSingleton<LibModifiers>.get.get_buffed_value(
						object_data["Hitpoints"], "Hitpoints", object_data);
					ClassSingleton<LibModel>.get.Set("map", kvp.Key, "capacity", max_capacity);
				} else {
					// Storages are grouped by resource for steps 12–14. A storage whose Resource
					// matches none of the three gets a capacity but joins no list.
					if (object_data["Resource"].ToString() == ResourceType.minerals.ToString()) {
						mineral_storages.Add(map_item_id);
						if (intermediate_run) result.type = ResourceType.minerals;
					} else if (object_data["Resource"].ToString() == ResourceType.uranium.ToString()) {
						uranium_storages.Add(map_item_id);
						if (intermediate_run) result.type = ResourceType.uranium;
					} else if (object_data["Resource"].ToString() == ResourceType.gold_ore.ToString()) {
						ore_storages.Add(map_item_id);
						if (intermediate_run) result.type = ResourceType.gold_ore;
					}
					ClassSingleton<LibModel>.get.Set("map", kvp.Key, "capacity", max_capacity);
				}
			}
			else if (Array.IndexOf(classes, "collector") != -1) {
				if (intermediate_run) {
					String resource_type = object_data["Resource"].ToString();
					if (resource_type == ResourceType.uranium.ToString()) {
						result.type = ResourceType.uranium;
					} else if (resource_type == ResourceType.minerals.ToString()) {
						result.type = ResourceType.minerals;
					} else if (resource_type == ResourceType.gold_ore.ToString()) {
						result.type = ResourceType.gold_ore;
					}
				}
				// Map keys are unique, so collector_ids holds no duplicates. This keeps
				// to_collect_arr.Add from meeting an existing key.
				collector_ids.Add(map_item_id);
			}
		}
		
		// Defaults apply in PvE: 100% of storages and collectors, no absolute cap, and amplifier
		// 1. The ore caps below also apply in PvP unless loot_version 2 overrides them.
		int max_storages_percent = 100;
		int max_storages_absolute = int.MaxValue;
		int max_collector_percent = 100;
		
		// Ore loot is limited to ore_loot_percent of the opponent's ore and never more than
		// max_loot_ore. Ore collectors yield ore_collectors_percent.
		int max_loot_ore = 1600;
		int ore_loot_percent = 6;
		int ore_collectors_percent = 75;
		
		// loot_version 2 takes the loot limits from the opponent's command center config and
		// resets amplifier to 1. Version 1 keeps the params_ values and the level-difference
		// amplifier.
		int loot_version = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "loot_version", 1);
		double amplifier = 1;
		
		if (is_pvp) {
			// params_ must hold the cc_modifier_* entries and the three max_* keys in PvP, or the
			// lookups and casts throw.
			amplifier = get_cc_modifier(params_, current_cc_level, opp_cc_level);

			max_storages_percent = (int)params_["max_storages_percent"];
			max_storages_absolute = (int)params_["max_storages_absolute"];
			max_collector_percent = (int)params_["max_collector_percent"];
			// Tells later processing which command center was attacked. check_drop is raised when
			// that center can drop crystals and may be reset to 0 after stars are counted.
			cmd["opponent_cc_code"] = opp_current_cc_code;
			if (opp_cc != null) {
				if (opp_cc.ContainsKey("CrystalDropChance")) {
					cmd["check_drop"] = 1;
				}
				
				if (loot_version == 2) {
					max_storages_percent = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(opp_cc, "loot_percent", max_storages_percent);
					max_storages_absolute = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(opp_cc, "max_loot", max_storages_absolute);
					max_collector_percent = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(opp_cc, "collectors_percent", max_collector_percent);
					max_loot_ore = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(opp_cc, "max_loot_ore", max_loot_ore);
					ore_loot_percent = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(opp_cc, "ore_loot_percent", ore_loot_percent);
					ore_collectors_percent = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(opp_cc, "ore_collectors_percent", ore_collectors_percent);
					amplifier = 1;
				}
			}
		}
	
		// 7. calculate resources left behind for COMMAND CENTER & STORAGES
		int minerals_collect_buildings = 0;
		int uranium_collect_buildings = 0;
		// Minerals: the command center holds up to its capacity, and only the excess sits in
		// storages where the loot percentage applies. Example: total 10000, capacity 2000, 20% and
		// cap 1500 at amplifier 1 give excess 8000, then 1600, capped to 1500. The center keeps
		// 2000 and buildings hold 3500.
		int opp_max_capacity_cc = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.minerals.ToString());
		if (!is_pvp) {
			opp_max_capacity_cc -= user_amount_of_minerals_before_mission;
		}
		int minerals_loot_collect_buildings = 0;
		// The command center's minerals capacity is reused as its uranium capacity too.
		int allowed_to_loot_cc_m = ClassSingleton<LibModel>.get.Get("map", ccid.ToString(), "capacity");
		opp_limit_u -= allowed_to_loot_cc_m;
		opp_limit_m -= allowed_to_loot_cc_m;
		// When the total fits inside the command center, storages get no loot and the center holds
		// everything.
		if (opp_max_capacity_cc > allowed_to_loot_cc_m) {
			minerals_collect_buildings = allowed_to_loot_cc_m;
			minerals_loot_collect_buildings = (int)Math.Floor(amplifier * Math.Min(max_storages_absolute, Math.Floor((opp_max_capacity_cc - allowed_to_loot_cc_m) * max_storages_percent / 100.0)));
		} else {
			minerals_collect_buildings = opp_max_capacity_cc;
		}
		int cc_minerals_stored = minerals_collect_buildings;
		
		// Uranium follows the same split as minerals, using the same command center capacity.
		int opp_max_capacity_u = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.uranium.ToString());
		if (!is_pvp) {
			opp_max_capacity_u -= user_amount_of_uranium_before_mission;
		}
		int uranium_loot_collect_buildings = 0;
		if (opp_max_capacity_u > allowed_to_loot_cc_m) {
			uranium_collect_buildings = allowed_to_loot_cc_m;
			uranium_loot_collect_buildings = (int)Math.Floor(amplifier * Math.Min(max_storages_absolute, Math.Floor((opp_max_capacity_u - allowed_to_loot_cc_m) * max_storages_percent / 100.0)));
		} else {
			uranium_collect_buildings = opp_max_capacity_u;
		}
		int cc_uranium_stored = uranium_collect_buildings;
		
		// Ore has no command center share: loot is a percentage of the whole ore total. Example:
		// 50000 ore at 6% gives 3000, capped to 1600.
		int opp_max_capacity_o = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.gold_ore.ToString());
		if (!is_pvp) {
			opp_max_capacity_o -= user_amount_of_ore_before_mission;
		}
		int ore_loot_collect_buildings = 0;
		ore_loot_collect_buildings = (int)Math.Floor(amplifier * Math.Min(max_loot_ore, Math.Floor(opp_max_capacity_o * ore_loot_percent / 100.0)));
			
		minerals_collect_buildings += minerals_loot_collect_buildings;
		uranium_collect_buildings += uranium_loot_collect_buildings;
		// Ore loot from storages goes into collectors_out_loot_total, not into a "buildings"
		// counter like the other two resources.
		collectors_out_loot_total += ore_loot_collect_buildings;
		
		// 8. calculate resources left behind for COLLECTORS
		int minerals_collect_collectors = 0;
		int uranium_collect_collectors = 0;
		int ore_collect_collectors = 0;
		
		Dictionary<int, CollectorResources> to_collect_arr = new Dictionary<int, CollectorResources>();
		// Priority: fixed_collect, then the battle start in seconds. collect_at stays 0 only when
		// both are zero, and then no "at" parameter is passed to the collect.
		bool forced_collect_date = fixed_collect > 0;
		int collect_at = 0;
		if (fixed_collect > 0) {
			collect_at = fixed_collect;
		} else if (battle_started_at != 0) {
			collect_at = true_started_at;
		}
		
		// 1 takes the collector's whole out value; otherwise only the amount the collect action
		// actually moved counts.
		bool no_limit_collect = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "no_limit_collect", 0) == 1 ? true : false; // 1 - collect all resources in collecotrs	
		
		// 9. Perform all collects that will occur on server soon
		foreach (int collector_id in collector_ids) {
			int collector_code = ClassSingleton<LibModel>.get.Get("map", collector_id.ToString(), "code");
			int collector_state = ClassSingleton<LibModel>.get.Get("map", collector_id.ToString(), "state");
			Dictionary<String, Object> collector = LibProcessor.GetConfigItemByCode(collector_code);
			// The collector's Resource string must name a ResourceType member, or Enum.Parse
			// throws.
			ResourceType rt = (ResourceType)((int)Enum.Parse(typeof(ResourceType), collector["Resource"].ToString()));
			CollectAction action2 = new CollectAction(collector_code, collector_state, collector_id);
			int value_res = 0;
			if (collect_at > 0) {
				action2.AddParameter("at", collect_at);
			}
			String result = action2.Execute(true, true, true, !ClassSingleton<LibModel>.get.DryMode);
			CollectorResources res = new CollectorResources(0, 0, ResourceType.none);
			if (String.IsNullOrEmpty(result)) {
				int attack_loot = 0;
				if (rt == ResourceType.minerals) {
					if (no_limit_collect) {
						if (ClassSingleton<LibModel>.get.DryMode) {
							value_res = ClassSingleton<LibModel>.get.Get("map", collector_id.ToString(), "out");
						} else {
							value_res = action2.OutValue;
						}
					} else {
						// can't take 100% 
						if (ClassSingleton<LibModel>.get.DryMode) {
							// In dry mode, the collected amount is the change in the opponent's
							// total caused by the collect. Example: 10000 before and 10800 after
							// gives 800. The "revert" below then sets the total back to 10000.
							value_res = ClassSingleton<LibModel>.get.Get("user", "resources", rt.ToString()) - (opp_max_capacity_cc + user_amount_of_minerals_before_mission);
						} else {
							value_res = action2.CollectValue.Value;
						}
					}
					
					// Both floors apply before the amplifier. Example: 800 at 50% gives 400, and
					// amplifier 1.2 then gives 480.
					attack_loot = (int)Math.Floor(amplifier * Math.Floor(value_res * max_collector_percent / 100.0));
					minerals_collect_buildings += attack_loot;
					minerals_collect_collectors += attack_loot;
					
					// revert
					if (ClassSingleton<LibModel>.get.DryMode) {
						// Restores the pre-collect total, so later reads of opponent resources are
						// not raised by the simulated collect.
						ClassSingleton<LibModel>.get.Set("user", "resources", rt.ToString(), opp_max_capacity_cc + user_amount_of_minerals_before_mission);
					}
				} else if (rt == ResourceType.uranium) {
					if (no_limit_collect) {
						if (ClassSingleton<LibModel>.get.DryMode) {
							value_res = ClassSingleton<LibModel>.get.Get("map", collector_id.ToString(), "out");
						} else {
							value_res = action2.OutValue;
						}
					} else {
						// can't take 100% 
						if (ClassSingleton<LibModel>.get.DryMode) {
							value_res = ClassSingleton<LibModel>.get.Get("user", "resources", rt.ToString()) - (opp_max_capacity_u + user_amount_of_uranium_before_mission);
						} else {
							value_res = action2.CollectValue.Value;
						}
					}
					attack_loot = (int)Math.Floor(amplifier * Math.Floor(value_res * max_collector_percent / 100.0));
					uranium_collect_buildings += attack_loot;
					uranium_collect_collectors += attack_loot;
					
					// revert
					if (ClassSingleton<LibModel>.get.DryMode) {
						ClassSingleton<LibModel>.get.Set("user", "resources", rt.ToString(), opp_max_capacity_u + user_amount_of_uranium_before_mission);
					}
				} else if (rt == ResourceType.gold_ore) { 
					if (no_limit_collect) {
						if (ClassSingleton<LibModel>.get.DryMode) {
							value_res = ClassSingleton<LibModel>.get.Get("map", collector_id.ToString(), "out");
						} else {
							value_res = action2.OutValue;
						}
					} else {
						// can't take 100% 
						if (ClassSingleton<LibModel>.get.DryMode) {
							// Dry mode ore uses the same before-and-after difference as the other
							// resources.
							value_res = ClassSingleton<LibModel>.get.Get("user", "resources", rt.ToString()) - (opp_max_capacity_o + user_amount_of_ore_before_mission);
						} else {
							value_res = action2.CollectValue.Value;
						}
					}
					// Ore collectors use ore_collectors_percent rather than max_collector_percent.
					attack_loot = (int)Math.Floor(amplifier * Math.Floor(value_res * ore_collectors_percent / 100.0));
					ore_collect_collectors += attack_loot;
					collectors_out_loot_total += attack_loot;
					
					// revert
					if (ClassSingleton<LibModel>.get.DryMode) {
						ClassSingleton<LibModel>.get.Set("user", "resources", rt.ToString(), opp_max_capacity_o + user_amount_of_ore_before_mission);
					}
				}
					
				res.ValueTotal = value_res;
				res.Val = attack_loot;
				res.Type = rt;
				
				if (!forced_collect_date) {
					to_collect_arr.Add(collector_id, res);
				}
				
				// The collector's loot counts as both its capacity and its remaining stock in the
				// intermediate results.
				if (intermediate_run) {
						IntermediateBattleResults.Entity ent = tmp_world[collector_id];
						ent.resources_capacity = attack_loot;
						ent.resources_left = attack_loot;
				}
			}
			if (forced_collect_date) {
				to_collect_arr.Add(collector_id, res);
			}
		}
		
		// 10. display on client side only
		foreach (KeyValuePair<int, CollectorResources> res in to_collect_arr) {
			// These map fields are read back later: resource_count in step 15 for damage loot, and
			// resource_collected_count and resource_lost in step 17.4. resource_lost starts at 0
			// and is set when the collector takes damage.
			ClassSingleton<LibModel>.get.Set("map", res.Key.ToString(), "resource_type", (int)res.Value.Type);
			ClassSingleton<LibModel>.get.Set("map", res.Key.ToString(), "resource_count", res.Value.Val); 
			ClassSingleton<LibModel>.get.Set("map", res.Key.ToString(), "resource_collected_count", res.Value.ValueTotal);
			ClassSingleton<LibModel>.get.Set("map", res.Key.ToString(), "resource_lost", 0);
		}
		
		// 11. adjust resources in command center
		ClassSingleton<LibModel>.get.Set("map", ccid.ToString(), ResourceType.minerals.ToString(), cc_minerals_stored);
		ClassSingleton<LibModel>.get.Set("map", ccid.ToString(), ResourceType.uranium.ToString(), cc_uranium_stored);
		minerals_collect_collectors += cc_minerals_stored;
		uranium_collect_collectors += cc_uranium_stored;
		
		// 12. setup data for mineral storages
		foreach (int storage_id in mineral_storages) {
			// Here "code" holds the storage capacity. Each storage gets a share proportional to
			// its capacity: capacity 3000, loot 1500 and limit 6000 give 750. Flooring keeps each
			// share at or below its exact proportion.
			int code = ClassSingleton<LibModel>.get.Get("map", storage_id.ToString(), "capacity");
			int value_to_add = 0;
			// A limit of 0 or below, or no loot, gives every storage 0 and avoids dividing by
			// zero.
			if (minerals_loot_collect_buildings > 0 && opp_limit_m > 0) {
				value_to_add = (int)Math.Floor(code * (double)minerals_loot_collect_buildings / opp_limit_m);
			}
			ClassSingleton<LibModel>.get.Set("map", storage_id.ToString(), "resource_count", value_to_add);
			ClassSingleton<LibModel>.get.Set("map", storage_id.ToString(), "resource_type", (int)ResourceType.minerals);
			minerals_collect_collectors += value_to_add;
			
			if (intermediate_run) {
				IntermediateBattleResults.Entity ent = tmp_world[storage_id];
				ent.resources_capacity = value_to_add;
				ent.resources_left = value_to_add;
			}
		}
		
		// 13. setup data for uranium storages
		foreach (int storage_id in uranium_storages) {
			int code = ClassSingleton<LibModel>.get.Get("map", storage_id.ToString(), "capacity");
			int value_to_add = 0;
			if (uranium_loot_collect_buildings > 0 && opp_limit_u > 0) {
				value_to_add = (int)Math.Floor(code * (double)uranium_loot_collect_buildings / opp_limit_u);
			}
			ClassSingleton<LibModel>.get.Set("map", storage_id.ToString(), "resource_count", value_to_add);
			ClassSingleton<LibModel>.get.Set("map", storage_id.ToString(), "resource_type", (int)ResourceType.uranium);
			uranium_collect_collectors += value_to_add;
			
			if (intermediate_run) {
				IntermediateBattleResults.Entity ent = tmp_world[storage_id];
				ent.resources_capacity = value_to_add;
				ent.resources_left = value_to_add;
			}
		}
		
		// 14. setup data for ore storages
		foreach (int storage_id in ore_storages) {
			int code = ClassSingleton<LibModel>.get.Get("map", storage_id.ToString(), "capacity");
			int value_to_add = 0;
			// Unlike minerals and uranium, the ore limit is not reduced by command center
			// capacity.
			if (ore_loot_collect_buildings > 0 && opp_limit_o > 0) {
				value_to_add = (int)Math.Floor(code * (double)ore_loot_collect_buildings / opp_limit_o);
			}
			ClassSingleton<LibModel>.get.Set("map", storage_id.ToString(), "resource_count", value_to_add);
			ClassSingleton<LibModel>.get.Set("map", storage_id.ToString(), "resource_type", (int)ResourceType.gold_ore);
			ore_collect_collectors += value_to_add;
			
			if (intermediate_run) {
				IntermediateBattleResults.Entity ent = tmp_world[storage_id];
				ent.resources_capacity = value_to_add;
				ent.resources_left = value_to_add;
			}
		}
		
		// 15. merge all results together
		int minerals_earned = 0;
		int uranium_earned = 0;
		int ore_earned = 0;
		int destroyed_resource_items_u = 0;
		int destroyed_resource_items_m = 0;
		int destroyed_resource_items_o = 0;
		int destroyed_cc_hp_percent = 0;
		bool updated_ccid = false;
		List<int> bombs_destroyed = new List<int>();
		
		// Each entry maps an opponent map id to damage dealt. An object counts as destroyed when
		// damage reaches its buffed maximum: at or above it when buffs_round is 1, exactly equal
		// otherwise.
		foreach (KeyValuePair<String, int> kvp in cmd["damage_done"] as Dictionary<String, int>) {
			int code = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "code");
			int map_item_id = Int32.Parse(kvp.Key);
			Dictionary<string, object> object_data = LibProcessor.GetConfigItemByCode(code);
			int hp_max = (int)ClassSingleton<LibModifiers>.get.get_buffed_value(object_data["Hitpoints"], "Hitpoints", object_data);
			bool is_destroyed = ConfigConstants.buffs_round == 1 ? hp_max <= kvp.Value : hp_max == kvp.Value;
			if (is_destroyed) {
				// The config item must carry a classes array, or IndexOf throws.
				bool is_wall = Array.IndexOf(object_data["classes"] as String[], "wall") != -1;
				bool is_bomb = Array.IndexOf(object_data["classes"] as String[], "bomb") != -1;
				
				if (is_bomb) {
					bombs_destroyed.Add(Int32.Parse(kvp.Key));
				} else {
					if (!is_wall) {
						// Despite its name, this accumulates destroyed hitpoints; it becomes a
						// percentage in step 15.
						destroyed_cc_hp_percent += hp_max;
					}
				}
				// Every destroyed object, walls and bombs included, adds a stat key that the
				// attacker's stats receive after the world switch back.
				destroyed_objects.Add("destroyed_" + object_data["class_id"].ToString());
				if (is_bomb || is_wall) {
					continue;
				}
			}
			
			int base_value = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "resource_count");
			// Loot is proportional to damage: hp 1000, damage 400 and resource_count 750 give 300.
			// Objects never given a resource_count yield whatever Get returns for that missing
			// field.
			int damage_amount = (int)Math.Floor(kvp.Value * (double)base_value / hp_max);
			
			// The command center drops its stored minerals and uranium in proportion to damage,
			// and both count as destroyed resources for the opponent-side subtraction.
			if (map_item_id == ccid) {
				int cc_minerals = ClassSingleton<LibModel>.get.Get("map", kvp.Key, ResourceType.minerals.ToString());
				int cc_uranium = ClassSingleton<LibModel>.get.Get("map", kvp.Key, ResourceType.uranium.ToString());
				int damage_amount_cc_minerals = (int)Math.Floor(kvp.Value * (double)cc_minerals / hp_max);
				int damage_amount_cc_uranium = (int)Math.Floor(kvp.Value * (double)cc_uranium / hp_max);
				destroyed_resource_items_u += damage_amount_cc_uranium;
				destroyed_resource_items_m += damage_amount_cc_minerals;
				minerals_earned += damage_amount_cc_minerals;
				uranium_earned += damage_amount_cc_uranium;
				
				// The defeat flag needs damage exactly equal to hp_max, even where is_destroyed
				// accepts more.
				if (hp_max == kvp.Value) {
					updated_ccid = true;
					if (is_pvp) {
						defeated_cc_level = int.Parse(object_data["level"].ToString());
						
						// PvP command center defeats fire an event. An error restores the
						// attacker's world before returning.
						_modifier_params.Clear();
						_modifier_params["event_id"] = "GPGS_EVENT_ID_CC_DEFEATED";
						_modifier_params["value"] = 1;
						Dictionary<String, Object> result = ClassSingleton<LibModifiers>.get.gpgs_increment_event(_modifier_params, cmd, item);
						if (result != null && result.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return result; }
					}
				}
			} else if (collector_ids.IndexOf(map_item_id) != -1) {
				int storage_type = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "resource_type");
				if (storage_type == (int)ResourceType.minerals) {
					minerals_earned += damage_amount;
				} else if (storage_type == (int)ResourceType.uranium) {
					uranium_earned += damage_amount;
				} else if (storage_type == (int)ResourceType.gold_ore) {
					ore_earned += damage_amount;
				}
				
				ClassSingleton<LibModel>.get.Set("map", kvp.Key, "resource_lost", damage_amount);
			} else if (mineral_storages.IndexOf(map_item_id) != -1 || uranium_storages.IndexOf(map_item_id) != -1 || ore_storages.IndexOf(map_item_id) != -1) {
				int drop_type = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "resource_type");
				if (drop_type == (int)ResourceType.minerals) {
					minerals_earned += damage_amount;
					destroyed_resource_items_m += damage_amount;
				} else if (drop_type == (int)ResourceType.uranium) {
					uranium_earned += damage_amount;
					destroyed_resource_items_u += damage_amount;
				} else if (drop_type == (int)ResourceType.gold_ore) {
					ore_earned += damage_amount;
					destroyed_resource_items_o += damage_amount;
				}
			}
		}
		// Maps an opponent map id to shots fired, and reduces its attacks_left. This runs in dry
		// mode too, since it comes before the dry mode check.
		Dictionary <int, int> prismatic_shots = DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "prismatics_shots", null) as Dictionary<int, int>;
		if (prismatic_shots != null && prismatic_shots.Count > 0) {
			foreach (KeyValuePair<int, int> item_shot in prismatic_shots) {
				_modifier_params.Clear();
				_modifier_params["class"] = "map";
				_modifier_params["object"] = item_shot.Key;
				_modifier_params["name"] = "attacks_left";
				_modifier_params["value"] = item_shot.Value;
				Dictionary<String, Object> result = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
				if (result != null && result.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return result; }
			}
		}
		// 15. count stars
		int damage_percent = (destroyed_cc_hp_percent * 100) / total_hitpoints;
		int stars = IntermediateBattleResults.ComputeStars(damage_percent, updated_ccid);
		// && binds tighter than ||, so check_drop is cleared in every PvE battle, and in PvP when
		// there are no stars outside dry mode.
		if (stars == 0 && !ClassSingleton<LibModel>.get.DryMode || is_pvp == false) cmd["check_drop"] = 0; // no loot or loot on AI player - disable drop drop
		
		// 16. trophiess change
		int trophies1 = 0;
		int trophies2 = 0;
		if (!ClassSingleton<LibModel>.get.DryMode) {
			if (!is_pvp) {
				trophies1 = 0;
				trophies2 = 0;
			} else if (ClassSingleton<LibModel>.get.battle_trophies != null) {
				if (stars > 0) {
					// The table must contain a "win_<stars>" and "win_opponent_lose_<stars>" entry
					// for every star count ComputeStars can return.
					trophies1 = ClassSingleton<LibModel>.get.battle_trophies["win_" + stars];
					trophies2 = -ClassSingleton<LibModel>.get.battle_trophies["win_opponent_lose_" + stars];
				} else {
					trophies1 = -ClassSingleton<LibModel>.get.battle_trophies["on_lose_attacker_lose"];
					trophies2 = ClassSingleton<LibModel>.get.battle_trophies["on_lose_opponent_gain"];
				}
			} else if (MonoSingleton<App>.get.AppState != AppState.Replay) {
				fxLog.Error("BattleModifier -> apply_battle_modifier", "Battle trophies are empty!");
				ClassSingleton<LibModel>.get.world = tmp_my_world;
				return new Dictionary<string, object> { { "code", "no battle trophies" } };
			}
		}
		
		// 17. apply to casual players
		Dictionary<String, Object> ret = new Dictionary<String, Object>();
		// 17.1 START MODIFIER CHAIN !!! BEFORE THAT - BE REALLY SURE WE CAN PREPARE CHAINS NOW, when both worlds are valid at battle page
		bool allow_loot = !is_pvp || !allow_loot_ore_if_stars || (stars > 0); // allow normal collection in casual attack or collect by ore if stars counted
		
		if (!ClassSingleton<LibModel>.get.DryMode) {
			_modifier_params.Clear();
			// 17.1.5 update fame
			if (trophies2 != 0) {
				_modifier_params["class"] = "user";
				_modifier_params["object"] = "stats";
				_modifier_params["name"] = "fame";
				_modifier_params["value"] = Math.Abs(trophies2);
				if (trophies2 < 0) {
					ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
					if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
				} else {
					ret = ClassSingleton<LibModifiers>.get.add(_modifier_params, cmd, item);
					if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
				}
			}
			
			// 17.2 remove minerals & uranium from resources of home resources - CC destroyed
			int loot_minerals = destroyed_resource_items_m;
			int loot_uranium = destroyed_resource_items_u;
			int loot_gold_ore = destroyed_resource_items_o;
			
			if (MonoSingleton<App>.get.AppState == AppState.Battle) {
				// Removes the amplifier from loot above the command center stock, so the opponent
				// loses the unamplified amount. Example: destroyed 3500, center 2000 and amplifier
				// 1.5 give 2000 + 1000 = 3000. Ore is never adjusted here.
				if (loot_fix == 1) // 1 - apply resources limits 
				{
					if (destroyed_resource_items_m > cc_minerals_stored) {
						loot_minerals = cc_minerals_stored + (int)Math.Floor((destroyed_resource_items_m - cc_minerals_stored)/amplifier);
					}
					if (destroyed_resource_items_u > cc_uranium_stored) {
						loot_uranium = cc_uranium_stored + (int)Math.Floor((destroyed_resource_items_u - cc_uranium_stored)/amplifier);
					}
				}
				
				
				if (is_pvp) {
					_modifier_params.Clear();
					_modifier_params["class"] = "user";
					_modifier_params["object"] = "resources";
					_modifier_params["name"] = ResourceType.minerals.ToString();
					// When loot is not allowed, the subtract still runs, with value 0.
					_modifier_params["value"] = allow_loot ? loot_minerals : 0;
					ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
					if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
					
					_modifier_params.Clear();
					_modifier_params = new Dictionary<String, Object>();
					_modifier_params["class"] = "user";
					_modifier_params["object"] = "resources";
					_modifier_params["name"] = ResourceType.uranium.ToString();
					_modifier_params["value"] = allow_loot ? loot_uranium : 0;
					ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
					if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
					
					_modifier_params.Clear();
					_modifier_params = new Dictionary<String, Object>();
					_modifier_params["class"] = "user";
					_modifier_params["object"] = "resources";
					_modifier_params["name"] = ResourceType.gold_ore.ToString();
					_modifier_params["value"] = allow_loot ? loot_gold_ore : 0;
					ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
					if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
					
					// 17.3 increment win defends trophy
					if (stars == 0) {
						_modifier_params.Clear();
						_modifier_params = new Dictionary<String, Object>();
						_modifier_params["class"] = "user";
						_modifier_params["object"] = "stats";
						_modifier_params["name"] = "win_defends";
						_modifier_params["value"] = stars == 0 ? 1 : 0;
						ret = ClassSingleton<LibModifiers>.get.add(_modifier_params, cmd, item);
						if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
					}
					
					// 17.4 increment count
					foreach (int storage_id in collector_ids) {
						int code2 = ClassSingleton<LibModel>.get.Get("map", storage_id.ToString(), "code");
						Dictionary<string, object> object_data = LibProcessor.GetConfigItemByCode(code2);
						
						double value = 0;
						if (loot_version == 1) {
							// loot_version 1 derives output per second from ResourceMax over
							// ResourceTime; other versions use ResourcePerHour divided by 3600.
							double resource_max = double.Parse(ClassSingleton<LibModifiers>.get.get_buffed_value(object_data["ResourceMax"], "ResourceMax", object_data).ToString());
							double resource_time = double.Parse(ClassSingleton<LibModifiers>.get.get_buffed_value(object_data["ResourceTime"], "ResourceTime", object_data).ToString());
							value = resource_max / resource_time;
						} else {
							value = double.Parse(ClassSingleton<LibModifiers>.get.get_buffed_value(object_data["ResourcePerHour"], "ResourcePerHour", object_data).ToString()) / 3600;
						}
						
						
						int total_collected = ClassSingleton<LibModel>.get.Get("map", storage_id.ToString(), "resource_collected_count");
						int collected_amp = ClassSingleton<LibModel>.get.Get("map", storage_id.ToString(), "resource_lost");
						if (loot_fix == 1) {
							// Matches step 17.2: with loot_fix 1 the amplifier is removed from
							// what the collector lost.
							collected_amp = (int)Math.Floor(collected_amp / amplifier);
						}
						int total_actual_collected = total_collected - collected_amp;
						// Keeps the rewind from going negative when losses exceed the collected
						// amount.
						total_actual_collected = Math.Max(0, total_actual_collected);
						int collected_sec = (int)Math.Floor(total_actual_collected / value);
						bool has_boost = ClassSingleton<LibModel>.get.Get("map", storage_id.ToString(), "boost_till") > collect_at;
						// With loot_fix above 1 and a boost active past the collect time, the
						// seconds are divided by collect_boost_amp because a boosted collector
						// filled faster.
						if (has_boost && loot_fix > 1) {
							collected_sec = collected_sec / ConfigConstants.collect_boost_amp;
						}
						int collected_at = true_started_at - collected_sec;
						// When loot is not allowed, collected_at stays unchanged, matching the
						// zero subtractions above.
						if (allow_loot) {
							ClassSingleton<LibModel>.get.Set("map", storage_id.ToString(), "collected_at", collected_at);
						}
					}
					
					// 17.5 destroy objects
					foreach (int code in bombs_destroyed) {
						int id = ClassSingleton<LibModel>.get.Get("map", code.ToString(), "code");
						String class_id = LibProcessor.GetConfigItemByCode(id)["class_id"].ToString();
						Dictionary <String, Object> object_data = LibProcessor.GetConfigItemByCode(id);
						if (Array.IndexOf(object_data["classes"] as String[], "bomb_new") != -1) {
							_modifier_params.Clear();
							_modifier_params["class"] = "map";
							_modifier_params["object"] = code.ToString();
							_modifier_params["name"] = "state";
							_modifier_params["value"] = 4;
							ret = ClassSingleton<LibModifiers>.get.update(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
						} else {
							_modifier_params.Clear();
							_modifier_params["class"] = "user";
							_modifier_params["object"] = "buildings";
							_modifier_params["name"] = class_id;
							_modifier_params["value"] = 1;
							ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
							
							_modifier_params.Clear();
							_modifier_params["id"] = code;
							ret = ClassSingleton<LibModifiers>.get.remove_object(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
						}
					}
					
					// 17.6 destroy units
					Dictionary <int, int> dead_squad_units = DictionaryUtils.GetValueOrDefault<String, System.Object>(params_, "lost_defenders", null) as Dictionary <int, int>;
					if (dead_squad_units != null) {
						foreach (KeyValuePair<int, int> kvp in dead_squad_units) {
							_modifier_params.Clear();
							_modifier_params["class"] = "squad_army";
							_modifier_params["object"] = kvp.Key;
							_modifier_params["name"] = "count";
							_modifier_params["value"] = kvp.Value;
							ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
							
							_modifier_params.Clear();
							_modifier_params["p1"] = "units";
							_modifier_params["p2"] = kvp.Key;
							_modifier_params["p3"] = "HousingSpace";
							_modifier_params["name"] = "housing_space";
							// The subtract below reads cmd["housing_space"], so this read_config
							// call must run first on each iteration.
							ret = ClassSingleton<LibModifiers>.get.read_config(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
							
							_modifier_params.Clear();
							_modifier_params["class"] = "user";
							_modifier_params["object"] = "squad";
							_modifier_params["name"] = "cur_army";
							_modifier_params["value"] = (int)cmd["housing_space"] * kvp.Value;
							ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
						}
					}
					
					// 17.7 destroy heroes
					Dictionary <int, int> defender_heroes = DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "defender_heroes_damage", null) as Dictionary<int, int>;
					ret = ExecuteRegenCmd(defender_heroes, cmd, destroyed_objects);
					if (ret != null && ret.Count > 0) { ClassSingleton<LibModel>.get.world = tmp_my_world; return ret; }
				}
				
				// 17.8 apply actions - building all adds actions and resources
				change_sets.Add(ClassSingleton<LibModel>.get.GetChangesForServer());
				
				List<String> cleanup = new List<String>();
				foreach (string cbb in change_sets) {
					string[] arr = cbb.Split(',');
					foreach (string cb2 in arr) {
						if (cb2 == String.Empty) continue;
						int existing_changes = -1;
						for (int tr = 0; tr < cleanup.Count; tr++) {
							if (cleanup[tr].Split('=')[0] == cb2.Split('=')[0]) {
								existing_changes = tr;
								break;
							}
						}
						if (existing_changes != -1) {
							cleanup[existing_changes] = cb2;
						} else {
							cleanup.Add(cb2);
						}
					}
				}
				cleanup.Sort(StringComparer.Ordinal);
				
				String _hash = String.Join(",", cleanup.ToArray());
				cmd["opponent_changes"] = _hash;
				
				// now we commit - and retrieve changes only for the opponent
				ClassSingleton<LibModel>.get.Commit(true);
				
				// 18. switch world - back to the normal one
				ClassSingleton<LibModel>.get.world = tmp_my_world;
				
				// 17.9 check user stats - increment victories, check trophies, distribute prizes... etc.
				if (is_pvp) {
					_modifier_params.Clear();
					foreach (string com in destroyed_objects) {
						_modifier_params["class"] = "user";
						_modifier_params["object"] = "stats";
						_modifier_params["name"] = com;
						_modifier_params["value"] = 1;
						ret = ClassSingleton<LibModifiers>.get.add(_modifier_params, cmd, item);
						if (ret != null && ret.Count > 0) return ret;
					}
				}
				cmd["pvp"] = is_pvp ? 1 : 0;
				
				// PvE reward for new stars only. pve_stars_fix 1 compares with this mission's
				// stored stars, otherwise with the user's pve_stars stat. Example: previous 1 and
				// now 3 give 2.
				if (!is_pvp) {
					int prev_stars = 0;
					int pve_stars_fix = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "pve_stars_fix", 0);
					if (pve_stars_fix == 1) {
						prev_stars = ClassSingleton<LibModel>.get.Get("pve", DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "mission", "none").ToString(), "stars");
					} else {
						prev_stars = ClassSingleton<LibModel>.get.Get("user", "stats", "pve_stars");
					}
					cmd["new_stars_pve"] = stars > prev_stars ? stars - prev_stars : 0;
				}
				
				if (trophies1 != 0) {
					_modifier_params.Clear();
					_modifier_params["class"] = "user";
					_modifier_params["object"] = "stats";
					_modifier_params["name"] = "fame";
					_modifier_params["value"] = Math.Abs(trophies1);
					
					if (trophies1 < 0) {
						ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
						if (ret != null && ret.Count > 0) return ret;
					} else {
						ret = ClassSingleton<LibModifiers>.get.add(_modifier_params, cmd, item);
						if (ret != null && ret.Count > 0) return ret;
					}
					
					// 17.9 (2) post achievement to google
					_modifier_params.Clear();
					_modifier_params["event_id"] = "GPGS_EVENT_ID_FAME";
					// Sent with its sign, so a loss reports a negative value.
					_modifier_params["value"] = trophies1;
					ret = ClassSingleton<LibModifiers>.get.gpgs_increment_event(_modifier_params, cmd, item);
					if (ret != null && ret.Count > 0) return ret;
				}
				
				// 17.10 unit destroy actions
				Dictionary <int, int> attacker_heroes = DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "attacker_heroes_damage", null) as Dictionary<int, int>;
				// Attacker heroes regenerate without adding stats, hence the null list.
				ret = ExecuteRegenCmd(attacker_heroes, cmd, null);
				if (ret != null && ret.Count > 0) return ret;
				
				// Finds the first map item with the "ship" class in the attacker's world; perks
				// need it for energy. It stays empty when there is none.
				string shipPickedMapItemId = string.Empty;
				foreach (KeyValuePair<String, Object> kvp in ClassSingleton<LibModel>.get.world["map"] as Dictionary<String, Object>) {
					int code = ClassSingleton<LibModel>.get.Get("map", kvp.Key, "code");
					Dictionary <String, Object> object_data = LibProcessor.GetConfigItemByCode(code);
					String[] classes = object_data["classes"] as String[];
					if (Array.IndexOf(classes, "ship") != -1) {
						shipPickedMapItemId = kvp.Key;
						break;
					}
				}
				
				// Earliest "at" among deploy actions subtracted from the army, or -1 when there
				// are none.
				int new_at_unit_limits = -1;
				int at_version = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "cmd_version", 0);
				// params_ must contain deployed_units. Keys are sorted ordinally so the modifier
				// calls always run in the same order.
				Dictionary<String, List<SyncData.DeployAction>> unit_processor = params_["deployed_units"] as Dictionary<string, List<SyncData.DeployAction>>;
				List<String> keys = unit_processor.Keys.ToList();
				keys.Sort(StringComparer.Ordinal);
				foreach (String _class_id in keys) {
					List <SyncData.DeployAction> deploy_metadata = unit_processor[_class_id];
					String _cid = "units";

					int unit_id;
					if (!Int32.TryParse(_class_id, out unit_id)) {
						continue;
					}

					Dictionary<String, Object> unit = LibProcessor.GetConfigUnitByCode(unit_id);
					if (unit == null) {
						continue;
					}
					
					if (Array.IndexOf(unit["classes"] as String[], "perks") != -1) {
						_cid = "perks";
					}
					
					int cnt = deploy_metadata.Count;
					
					// now we use server simulations and can use count
					// in units deployed by count - we can have units with same type placed
					// and so we need to update a bit the positional information for sessions when using count > 1
					if (at_version >= 2 && _cid != "perks") {
						int usual_units = 0;
						int squad_units = 0;
						bool is_unit_hero = false;
						
						for (int i = 0; i < cnt; i++) {
							if (deploy_metadata[i].ContainsKey("ignore") || (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(deploy_metadata[i], "hero", 0) == 1) {
								is_unit_hero = true;
								break;
							}
							
							// we need positional information when deploying from list - which we can get through map deployment
							bool is_unit_deployed_on_map = deploy_metadata[i].ContainsKey("lx") || deploy_metadata[i].ContainsKey("ly");
							if (is_unit_deployed_on_map) {
								// squad can produce squad units and usual units
								int is_squad = (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(deploy_metadata[i], "squad", 0);
								if (is_squad == 1) {
									squad_units++;
								} else {
									usual_units++;
								}
							}
						}
						
						if (is_unit_hero) {
							continue;
						}

						_modifier_params.Clear();

						// reinforce usual army and don't touch SquadArmy
						if (usual_units > 0 && cmd.ContainsKey("new_factories")) {
							_modifier_params.Clear();
							_modifier_params["unit_class"] = (int)unit["class_id"];
							_modifier_params["unit_count"] = usual_units;
							ret = ClassSingleton<LibModifiers>.get.reinforce_factory_units(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) return ret;
						}
						
						// change squad army count - and don't use cc army
						if (squad_units > 0) {
							_modifier_params.Clear();
							_modifier_params["class"] = "squad_army";
							_modifier_params["object"] = _class_id;
							_modifier_params["name"] = "count";
							_modifier_params["value"] = squad_units;
							ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) return ret;
							
							_modifier_params.Clear();
							_modifier_params["class"] = "user";
							_modifier_params["object"] = "squad";
							_modifier_params["name"] = "cur_army";
							_modifier_params["value"] = (int)unit["HousingSpace"] * squad_units;
							ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) return ret;
						}
						
						if (usual_units == 0) {
							continue;
						}
						
						cnt = usual_units;
					}
					
					// perks give special treatment
					if (_cid == "perks" && cmd.ContainsKey("new_perks")) {
						if (shipPickedMapItemId != string.Empty) 
						{
							int ship_code = ClassSingleton<LibModel>.get.Get("map", shipPickedMapItemId, "code");
							Dictionary<String, Object> action_data = LibProcessor.GetConfigItemByCode(ship_code);
							String[] can_build_classes = action_data["CanBuildClasses"] as String[];
							if (can_build_classes == null || Array.IndexOf(can_build_classes, unit["class_id"].ToString()) == -1) {
								return new Dictionary<String, object> { {"code", "you can not use this perk yet"} };
							}
							
							int tmp_double = cnt-1;
							int tmp_gauss = (tmp_double+1)*tmp_double/2;
							int tmp_ext = tmp_gauss*(int)unit["reuse_penalty"];
							int total_energy = (int)unit["base_energy"]*cnt + tmp_ext;
							
							_modifier_params.Clear();
							_modifier_params["class"] = "map";
							_modifier_params["object"] = shipPickedMapItemId;
							_modifier_params["name"] = "energy";
							_modifier_params["value"] = total_energy;
							ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) return ret;
							
							_modifier_params.Clear();
							_modifier_params["class"] = "user";
							_modifier_params["object"] = "resources";
							_modifier_params["name"] = "energy";
							_modifier_params["value"] = total_energy;
							ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
							if (ret != null && ret.Count > 0) return ret;
						} else {
							return new Dictionary<String, object> { {"code", "Perks are not available as you have no ship built"} };
						}
					}
					// usual army and squad army
					else {
						// Removes deployed units from the army and their housing from
						// user.<_cid>.count.
						_modifier_params.Clear();
						_modifier_params["class"] = "army";
						_modifier_params["object"] = _class_id;
						_modifier_params["name"] = "count";
						_modifier_params["value"] = cnt;
						ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
						if (ret != null && ret.Count > 0) return ret;
						
						_modifier_params.Clear();
						_modifier_params["class"] = "user";
						_modifier_params["object"] = _cid;
						_modifier_params["name"] = "count";
						_modifier_params["value"] = (int)unit["HousingSpace"] * cnt;
						ret = ClassSingleton<LibModifiers>.get.subtract(_modifier_params, cmd, item);
						if (ret != null && ret.Count > 0) return ret;
						
						foreach (SyncData.DeployAction _action in deploy_metadata) {
							if (new_at_unit_limits < 0 || (int)_action["at"] < new_at_unit_limits) {
								new_at_unit_limits = (int)_action["at"];
							}
						}
					}
					
					// Runs after every unit type, so cmd holds the running minimum. Example: start
					// 1000000 ms and at 2500 ms give 1002 s.
					if (new_at_unit_limits != -1) {
						int server_at = (int)Math.Floor((battle_started_at + new_at_unit_limits) / 1000.0);
						cmd["unit_limits_new_at"] = server_at;
					}
				}
			} else {
				// 18.1 SWITCH WORLD BACK - if not enough resources or something went wrong
				ClassSingleton<LibModel>.get.world = tmp_my_world;
			}
		} else {
			// 18.2 SWITCH WORLD BACK, saving memory
			ClassSingleton<LibModel>.get.world = tmp_my_world;
		}
		
		// 19 save to command what was earned res
		cmd["minerals_available"] = minerals_collect_collectors-minerals_earned;
		cmd["uranium_available"] = uranium_collect_collectors-uranium_earned;
		cmd["gold_ore_available"] = ore_collect_collectors-ore_earned;
		
		// Caps earned loot at the attacker's limits, read from the restored world. Example: 9000
		// held, limit 10000 and 1500 earned give 1000.
		if (!ClassSingleton<LibModel>.get.DryMode && (int)DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "loot_fix", 0) >= 1) 
		{
			minerals_earned = Math.Min(initial_minerals + minerals_earned, ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.minerals.ToString())) - initial_minerals;
			uranium_earned = Math.Min(initial_uranium + uranium_earned, ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.uranium.ToString())) - initial_uranium;
			ore_earned = Math.Min(initial_gold_ore + ore_earned, ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.gold_ore.ToString())) - initial_gold_ore;
		}
		// Runs after the cap so disallowed loot always reports 0.
		if (!allow_loot) {
			minerals_earned = 0;
			uranium_earned = 0;
			ore_earned = 0;
		}
		
		cmd["minerals_earned"] = minerals_earned;
		cmd["uranium_earned"] = uranium_earned;
		cmd["gold_ore_earned"] = ore_earned;
		cmd["minerals_after_splicing"] = minerals_collect_collectors;
		cmd["uranium_after_splicing"] = uranium_collect_collectors;
		cmd["gold_ore_after_splicing"] = ore_collect_collectors;
		// Level of the defeated command center, 0 unless it was fully destroyed in PvP.
		cmd["exp"] = defeated_cc_level;
		
		cmd["stars"] = stars;
		// Same integer percentage as damage_percent, so total_hitpoints must again be non-zero.
		cmd["damage_percent"] = (destroyed_cc_hp_percent * 100) / total_hitpoints;
		
		cmd["victory"] = stars > 0 ? 1 : 0;
		
		// Intermediate runs report pre-damage loot totals instead of the remainders. params_ must
		// also hold both shield_time entries.
		if (intermediate_run) {
			cmd["total_hitpoints"] = total_hitpoints;
			cmd["resources_data"] = tmp_world;
			cmd["cc_id"] = ccid;
			cmd["cc_minerals"] = ClassSingleton<LibModel>.get.Get("map", ccid.ToString(), ResourceType.minerals.ToString());
			cmd["cc_uranium"] = ClassSingleton<LibModel>.get.Get("map", ccid.ToString(), ResourceType.uranium.ToString());
			cmd["cc_hitpoints"] = cc_hp;
			cmd["shield_time_p50"] = int.Parse(params_["shield_time_p50"].ToString());
			cmd["shield_time_cc"] = int.Parse(params_["shield_time_cc"].ToString());
			cmd["minerals_available"] = minerals_collect_collectors;
			cmd["uranium_available"] = uranium_collect_collectors;
			cmd["gold_ore_available"] = ore_collect_collectors;
		}

		return null;
	}
	
	/// <summary>
	/// 1.5 execute regeneration modifiers based on battle results
	/// </summary>
	private static Dictionary<String, Object> ExecuteRegenCmd(Dictionary <int, int> heroes, Dictionary<String, Object> cmd, List<String> destroyed_objects)
	{
		// null heroes means nothing to do. Each entry maps a hero id to hitpoints lost, and a
		// regen action runs on its heroplace item. The loop stops at the first error result.
		if (heroes != null) {
			Dictionary <String, Object> tmp = new Dictionary<string, object>();
			foreach (KeyValuePair<int, int> kvp in heroes)
			{
				tmp.Clear();
			
				_modifier_params.Clear();
				_modifier_params["section"] = "actions";
				_modifier_params["class"] = "heroplace";
				_modifier_params["name"] = "regen";
				
				tmp["hp_lost"] = kvp.Value;
				// "at" comes from cmd and defaults to 0; state is passed both in the action
				// parameters and in the command data.
				tmp["at"] = DictionaryUtils.GetValueOrDefault<String, System.Object>(cmd, "at", 0);
				
				int hero_id = ClassSingleton<LibModel>.get.Get("heroes", kvp.Key.ToString(), "heroplace_id");
				tmp["object_id"] = hero_id;
				
				int map_item_code = ClassSingleton<LibModel>.get.Get("map", hero_id.ToString(), "code");
				tmp["object_code"] = map_item_code;
				
				int map_item_state = ClassSingleton<LibModel>.get.Get("map", hero_id.ToString(), "state");
				tmp["state"] = map_item_state;
				
				_modifier_params["state"] = map_item_state;
				
				Dictionary<String, Object> result = ClassSingleton<LibModifiers>.get.execute_action(_modifier_params, tmp, LibProcessor.GetConfigItemByCode(map_item_code));
				if (result != null && result.Count > 0) return result;
				
				if (destroyed_objects != null) {
					destroyed_objects.Add("destroyed_heroes");
				}
			}
		}
		return null;
	}

    /// <summary>
    /// Clamps the level difference to the range [cc_modifier_min, cc_modifier_max] and reads
    /// params_["cc_modifier_&lt;n&gt;"]. Example: min -2, max 3, opponent 10 and attacker 5 give
    /// difference 5, clamped to 3. Negative keys such as "cc_modifier_-1" must exist too.
    /// </summary>
    private static double get_cc_modifier(Dictionary<string,object> params_, int attacker_cc_level, int opponent_cc_level) {
        int cc_modifier_max = int.Parse(params_["cc_modifier_max"].ToString());
        int cc_modifier_min = int.Parse(params_["cc_modifier_min"].ToString());
        int difference = opponent_cc_level - attacker_cc_level;

        if (difference > cc_modifier_max) return double.Parse(params_["cc_modifier_" + cc_modifier_max].ToString());
        if (difference < cc_modifier_min) return double.Parse(params_["cc_modifier_" + cc_modifier_min].ToString());

        return double.Parse(params_["cc_modifier_" + difference].ToString());
    }
}

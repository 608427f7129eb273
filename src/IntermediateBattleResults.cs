/*
 * Tracks a running battle's resource loot, damage percent, stars and shield time, starting from a
 * command dictionary of base data and the attacker's starting stock. Per-building state lives in
 * Entity objects in loot, keyed by building id, and the command center is handled apart through
 * the cc_ fields. Each UpdateResourcesForBuildingForDamage call takes a building's new hp and
 * turns the newly lost share of its stock into a delta. It moves that delta from available to
 * earned, then recomputes damage_percent, stars, shield_seconds and the attacker totals.
 */
using System.Collections.Generic;
using System;

public class IntermediateBattleResults {
	
	/// <summary>
	/// Slot numbers of the three-element arrays that both loot methods return: minerals at 0,
	/// uranium at 1, gold ore at 2.
	/// </summary>
	public const int MINERALS_INDEX = 0;
	public const int URANIUM_INDEX = 1;
	public const int GOLD_ORE_INDEX = 2;

	public class Entity
	{
		public ResourceType type;
		public int resources_left;
		public int resources_capacity;
		public int hp_max;
		public int hp_now;

	}
	public Dictionary <int, Entity>loot;
	public int cc_id;
	public int cc_minerals;
	/// <summary>
	/// cc_minerals_left and cc_uranium_left start at the full amounts and shrink as damage updates
	/// take loot from the command center.
	/// </summary>
	public int cc_minerals_left;
	public int cc_uranium;
	public int cc_uranium_left;
	public bool is_cc_destroyed;
	public int cc_hitpoints;
	
	public int minerals_available;
	public int uranium_available;
	public int gold_ore_available;
	
	private int minerals_available_on_start;
	private int uranium_available_on_start;
	private int gold_ore_available_on_start;
	
	public int minerals_earned;
	public int uranium_earned;
	public int gold_ore_earned;
	public int sum_damage;
	public int damage_percent;
	public int stars;
	public int shield_seconds;
	
	/// <summary>
	/// Sum of hp_max per destroyed building id, filled alongside sum_damage.
	/// </summary>
	public Dictionary <int, int>damage_debug = new Dictionary <int, int>();

	public int attacker_minerals_on_start;
	public int attacker_uranium_on_start;
	public int attacker_gold_ore_on_start;
	public int attacker_minerals;
	public int attacker_uranium;
	public int attacker_gold_ore;
	public int total_hitpoints;

	private Dictionary <string, int>shield_times = new Dictionary<string, int>();

	public Dictionary <string, object> intermediate_bt_run_parameters;
	
	/// <summary>
	/// Shared result buffer: UpdateResourcesForBuildingForDamage clears and returns this same array
	/// on every call, so a result kept from an earlier call is overwritten.
	/// </summary>
	private int[] _resUpdate = new int[3];

	public IntermediateBattleResults(
		Dictionary<string, object> cmd,
		int attacker_minerals,
		int attacker_uranium,
		int attacker_gold_ore
		) {

		loot = cmd[ "resources_data" ] as Dictionary <int, Entity>;
		total_hitpoints = (int)cmd["total_hitpoints"];
		
		cc_id = (int)cmd["cc_id"];
		cc_minerals = (int)cmd[ "cc_minerals" ];
		cc_uranium = (int)cmd[ "cc_uranium" ];
		cc_minerals_left = cc_minerals;
		cc_uranium_left = cc_uranium;
		cc_hitpoints = (int)cmd["cc_hitpoints"];

		minerals_available = (int)cmd[ "minerals_available" ];
		uranium_available = (int)cmd[ "uranium_available" ];
		gold_ore_available = (int)cmd[ "gold_ore_available" ];
		
		minerals_available_on_start = minerals_available;
		uranium_available_on_start = uranium_available;
		gold_ore_available_on_start = gold_ore_available;

		shield_times[ "shield_time_p50" ] = int.Parse( cmd[ "shield_time_p50" ].ToString() );
		shield_times[ "shield_time_cc" ] = int.Parse( cmd[ "shield_time_cc" ].ToString() );

		attacker_uranium_on_start = attacker_uranium;
		attacker_minerals_on_start = attacker_minerals;
		attacker_gold_ore_on_start = attacker_gold_ore;

		this.attacker_minerals = attacker_minerals_on_start;
		this.attacker_uranium = attacker_uranium_on_start;
		this.attacker_gold_ore = attacker_gold_ore_on_start;
	
	}

	#region Stars & shield calculations

	/// <summary>
	/// Adds one star each for a destroyed command center, damage of at least 50, above 67, above 83
	/// and exactly 100, so results range 0 to 5; 90 percent with the center standing gives 3.
	/// </summary>
	public static int ComputeStars( int damage_percents, bool cc_is_destroyed ) {
		int	result = 0;

		if (cc_is_destroyed) {
			result++;
		}
		
		if (damage_percents >= 50) {
			result++;
		}
		
		if( damage_percents > 67 ) {
			result++;
		}
		
		if( damage_percents > 83 ) {
			result++;
		}
		
		if( damage_percents == 100 ) {
			result++;
		}

		return result;
	}

	/// <summary>
	/// Returns 0 below 50 percent when the command center stands; the command center value is
	/// checked last, so it replaces the 50 percent value when both apply.
	/// </summary>
	public int ShieldSeconds(
			int damage_percents,
			bool is_cc_destroyed ) {

		int result = 0;

		if (damage_percents >= 50) {
			result = int.Parse( shield_times[ "shield_time_p50" ].ToString() );
		}

		if( is_cc_destroyed ) {
			result = int.Parse( shield_times[ "shield_time_cc" ].ToString() );
		}

		return result;

	}

	#endregion

	#region Resources calculations

	/// <summary>
	/// Returns the cumulative loot a building yields at hp_now, without changing earned or
	/// available totals; unknown ids give zeros. It still stores hp_now on the entity, so a later
	/// damage update for a building set to 0 here returns zeros.
	/// </summary>
	public int[] GetResourcesLootForBuilding(
			int id,
			int hp_now
			) {

		int[] result = new int[ 3 ];
		result[ 0 ] = 0;
		result[ 1 ] = 0;
		result[ 2 ] = 0;
		if( !loot.ContainsKey( id ) ) {
			return result;
		}

		Entity entity = loot[ id ];

		entity.hp_now = hp_now;

		if (cc_id == id) {
			is_cc_destroyed = ( entity.hp_now == 0 );

			// Example: cc_minerals 1000, hp_max 400, hp_now 100 gives floor(1000 * 300 / 400) =
			// 750.
			int minerals_loot = (int) ( Math.Floor( 
				(double) cc_minerals * ( entity.hp_max - entity.hp_now ) / entity.hp_max
			) );
			int uranium_loot = (int) ( Math.Floor( 
				(double) cc_uranium * ( entity.hp_max - entity.hp_now ) / entity.hp_max
			) ) ;
			
			result[ 0 ] = minerals_loot;
			result[ 1 ] = uranium_loot;
		} else {
			int generic_loot = (int) ( Math.Floor( 
				(double) entity.resources_capacity * ( entity.hp_max - entity.hp_now ) / entity.hp_max
			) ) ;
			
			if( entity.type == ResourceType.minerals ) {
				result[ 0 ] = generic_loot;
			} else if ( entity.type == ResourceType.uranium ) {
				result[ 1 ] = generic_loot;
			} else if ( entity.type == ResourceType.gold_ore ) {
				result[ 2 ] = generic_loot;
			}
		}

		return result;
	}

	/// <summary>
	/// Returns only the increment since the previous update and applies it to the running totals.
	/// </summary>
	public int[] UpdateResourcesForBuildingForDamage(
					int id,
					int hp_now
			) {

		_resUpdate[ 0 ] = 0;
		_resUpdate[ 1 ] = 0;
		_resUpdate[ 2 ] = 0;

		if( !loot.ContainsKey( id ) ) {
			return _resUpdate;
		}

		Entity entity = loot[ id ];

		if( entity.hp_now == 0 ) {			// повторный выстрел в разрушенное здание - ничего не доделываем
			return _resUpdate;
		}

		entity.hp_now = hp_now;

		if (cc_id == id) {
			is_cc_destroyed = ( entity.hp_now == 0 );
			// анрасчет того, сколько мы должны притырить за урон по ЦК

			int minerals_loot = ( int )( Math.Floor( 
				( double )cc_minerals * ( entity.hp_max - entity.hp_now ) / entity.hp_max
			) );
			// Delta is old remainder minus new remainder. Example: cc_minerals 1000, hp_max 400; a
			// hit to 300 hp loots 250, leaving 750, delta 250; a later hit to 100 hp loots 750,
			// leaving 250, delta 500.
			int minerals_loot_prev = cc_minerals_left;
			cc_minerals_left = cc_minerals - minerals_loot;
			int minerals_for_update = ( minerals_loot_prev - cc_minerals_left );

			int uranium_loot = ( int )( Math.Floor( 
				( double )cc_uranium * ( entity.hp_max - entity.hp_now ) / entity.hp_max
			) ) ;
			int uranium_loot_prev = cc_uranium_left;
			cc_uranium_left = cc_uranium - uranium_loot;
			int uranium_for_update = ( uranium_loot_prev - cc_uranium_left );
			
			// апдейт всего того, что мы успели получить как лоот,
			// а также апдейт того, что мы успели получить для конкретных локаций
			minerals_earned += minerals_for_update;
			minerals_available -= minerals_for_update;
			uranium_earned += uranium_for_update;
			uranium_available -= uranium_for_update;
			
			_resUpdate[ 0 ] = minerals_for_update;
			_resUpdate[ 1 ] = uranium_for_update;
		} else {
			int generic_loot = ( int )( Math.Floor( 
				( double )entity.resources_capacity * ( entity.hp_max - entity.hp_now ) / entity.hp_max
			) ) ;
			
			// Same remainder-difference scheme, with resources_left as the stored remainder; it is
			// updated even when the type matches none of the branches below.
			int generic_loot_prev = entity.resources_left;
			entity.resources_left = entity.resources_capacity - generic_loot;
			int generic_for_update = generic_loot_prev - entity.resources_left;
			
			if( entity.type == ResourceType.minerals ) {
				minerals_earned += generic_for_update;
				minerals_available -= generic_for_update;
				_resUpdate[ 0 ] = generic_for_update;
			} else if( entity.type == ResourceType.uranium ) {
				uranium_earned += generic_for_update;
				uranium_available -= generic_for_update;
				_resUpdate[ 1 ] = generic_for_update;
			} else if( entity.type == ResourceType.gold_ore ) {
				gold_ore_earned += generic_for_update;
				gold_ore_available -= generic_for_update;
				_resUpdate[ 2 ] = generic_for_update;
			}
		}
		
		// расчет дополнительных полей - процентажа и выбитых звезд
		
		if ( entity.hp_now == 0 ) {
			// Only destroyed buildings count, each adding its full hp_max; partial damage does not
			// raise damage_percent.
			sum_damage += entity.hp_max;
			int value = DictionaryUtils.GetValueOrDefault( damage_debug, id, 0 );
			damage_debug[ id ] = value + entity.hp_max; 
		}
		
		// Integer percent rounded down: 1500 destroyed hp out of 4000 gives 37.
		damage_percent = sum_damage > 0 ? ( sum_damage * 100 ) / total_hitpoints : 0;
		stars = ComputeStars( damage_percent, is_cc_destroyed );
		shield_seconds = ShieldSeconds( damage_percent, is_cc_destroyed );
		
		// расчет dry данных для гуя
		
		attacker_minerals = attacker_minerals_on_start + minerals_earned;
		attacker_uranium = attacker_uranium_on_start + uranium_earned;
		attacker_gold_ore = attacker_gold_ore_on_start + gold_ore_earned;

		return _resUpdate;
	}

	#endregion
}

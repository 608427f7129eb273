/*
 * Holds game tuning values as public static fields whose initializers act as built-in defaults,
 * and InitConstants overwrites them from the shared config. For each field, InitConstants asks
 * LibProcessor.GetConfigConstantByCode for the entry coded with the field's own name, and
 * GetConstantValue picks the value out of that entry's dictionary. Integer and string fields keep
 * their current value when nothing comes back, while string-array fields take whatever is
 * returned, null included. Position and rotation strings use the slash-separated x/y/z form that
 * ConvertStringToVector turns into a Vector3. Every field is a shared mutable static, so anything
 * read before InitConstants runs is a default.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every member is static, so an instance of this class would hold no state of its own.
/// </summary>
public class ConfigConstants
{	
	/// <summary>
	/// Each initializer here is the value a field keeps until InitConstants finds a config entry
	/// coded with the field's name. Fields without an initializer start at the C# default: 0 for
	/// int and null for string arrays.
	/// </summary>
	public static int streaming_pause_wait_interval = 330;
	/// <summary>
	/// Has no initializer, so this stays 0 unless the config supplies a value. The same holds for
	/// the other bare int fields, such as remove_units_enable, enable_gpgs and splash_air_strike.
	/// </summary>
	public static int hero_control;	
	public static int remove_units_enable;
	public static int jim_call_delay = 5;
	public static int allow_save_editor_state;
	public static int include_ai8_fixes;
	public static int buffs_round;
	public static int min_cc_lvl_base_edit = 3;
	public static int enable_gpgs;
	public static int gold_ore_storage_cc_level = 7;
	public static int battle_collect_no_limit;
	public static int minerals_spice_rate = 1;
	public static int uranium_spice_rate = 1;
	public static int gold_ore_spice_rate = 60;
	public static int flyby_time = 1;
	/// <summary>
	/// Kept as text, and InitConstants only ever replaces it with another config object cast to
	/// string. Using it as a position takes a call to ConvertStringToVector.
	/// </summary>
	public static string flyby_drag_control_start_pos = "0/0/0";
	/// <summary>
	/// Worked example: ConvertStringToVector splits "5/25/-5" on '/' into three pieces and returns
	/// (5, 25, -5). The end position below differs only in its y, which is 30.
	/// </summary>
	public static string flyby_maincamera_start_pos = "5/25/-5";
	public static string flyby_maincamera_end_pos = "5/30/-5";
	public static int splash_air_strike;
	public static int splash_air_spot;
	public static int zoom_send_interval = 15;
	public static int smooth_units_distribution = 1;
	public static int loot_version = 1;
	public static int show_crystal_in_battle;
	public static int factory_min_width = 3;
	public static int units_creation_delay_end = 2;
	public static int units_creation_delay = 1;
	/// <summary>
	/// Same three-number slash format as the flyby strings. The leading minus in "-39" parses as a
	/// negative x, giving (-39, 11, -50).
	/// </summary>
	public static string builder_ship_start_coord = "-39/11/-50";
	public static string builder_ship_dest_offset = "0/4/0";
	public static string battle_ship_start_coord = "42/10/-24";
	public static string battle_ship_dest_coord = "35/7/-19";
	/// <summary>
	/// Rotation triples share the slash text format with the coordinates, so ConvertStringToVector
	/// reads this one as (15, 291, 348).
	/// </summary>
	public static string battle_ship_dest_rot = "15/291/348";
	public static string battle_end_ship_dest_coord = "-103/55/51";
	public static string battle_end_ship_dest_rot = "342/297/338";
	/// <summary>
	/// Starts null, and InitConstants assigns it without a null check. It therefore remains null
	/// whenever the config has no entry or the value is not a string[], so readers must cope with
	/// null.
	/// </summary>
	public static string[] attack_perks_classes;
	public static int perks_deploy_cooldown = 1500;	
	public static string research_center_bbl_offset = "0/3/-8";
	/// <summary>
	/// A composite format string for string.Format with {0} as its only placeholder. With the
	/// default, an argument "x" yields "Art/Flags/x".
	/// </summary>
	public static string flags_pics_path_format = "Art/Flags/{0}";
	public static int squad_max_members = 25;
	public static int chat_max_messages = 40;
	/// <summary>
	/// The default chat limits are 40 for chat_max_messages and 500 for the global chat. Each is
	/// overridden on its own, so nothing keeps one below the other.
	/// </summary>
	public static int global_chat_max_messages = 500;
	public static int chat_message_max_chars = 140;
	/// <summary>
	/// The squad name bounds default to 3 and 20 characters. InitConstants loads them separately
	/// and never checks that the minimum stays at or below the maximum.
	/// </summary>
	public static int squad_name_max_chars = 20;
	public static int squad_name_min_chars = 3;
	public static int squad_description_max_chars = 100;
	/// <summary>
	/// Like every string[] field here, both badge color lists are null until InitConstants runs,
	/// and they become null again on any run where the config lacks them.
	/// </summary>
	public static string[] squad_badge_colors;
	public static string[] squad_badge_back_colors;
	
	/// <summary>
	/// Eleven separately named arrays, each loaded by its own block in InitConstants. The loader
	/// has no loop over them, so adding another needs both a new field here and a matching block
	/// there.
	/// </summary>
	public  static string[] color1;
	public static string[] color2;
	public static string[] color3;
	public static string[] color4;
	public static string[] color5;
	public static string[] color6;
	public static string[] color7;
	public static string[] color8;
	public static string[] color9;
	public static string[] color10;
	public static string[] color11;
	
	/// <summary>
	/// Badge part lists with no initializer. They follow the same array rule: null whenever the
	/// config does not return a string[].
	/// </summary>
	public static string[] squad_badge_backs;
	public static string[] squad_badge_decors;
	public static string[] squad_badge_images;
	/// <summary>
	/// Unlike the arrays, these badge part names default to their own field names. With no config
	/// entry, back_1 still reads "back_1" and image_12 reads "image_12".
	/// </summary>
	public static string back_1 = "back_1";
	public static string back_2 = "back_2";
	public static string back_3 = "back_3";
	public static string back_4 = "back_4";
	public static string image_1 = "image_1";
	public static string image_2 = "image_2";
	public static string image_3 = "image_3";
	public static string image_4 = "image_4";
	public static string image_5 = "image_5";
	public static string image_6 = "image_6";
	public static string image_7 = "image_7";
	public static string image_8 = "image_8";
	public static string image_9 = "image_9";
	public static string image_10 = "image_10";
	public static string image_11 = "image_11";
	public static string image_12 = "image_12";
	/// <summary>
	/// Integer scales that default to 40, 40 and 60. Each is overridden independently of the
	/// others.
	/// </summary>
	public static int badge_scroll_scale = 40;
	public static int badge_progress_scale = 40;
	public static int badge_progress_icon_only_scale = 60;
	public static int one_user_donate_limit = 5;
	public static int lag_monitor_enabled = 1;
	public static int lag_monitor_interval = 4;
	/// <summary>
	/// retreat_time, battle_time and max_retreat_interval are stored as raw ints with no conversion
	/// or cross-check. A config override has to use the same unit as these defaults.
	/// </summary>
	public static int retreat_time = 7000;
	public static int battle_time = 180000;
	public static int max_retreat_interval = 1000;		
	public static int battle_min_cc_lvl = 3;
	public static int squad_build_code = 45201;
	public static int badge_battle_widget_scale = 30;
	public static int chicken_bots_orange_weight = 400;
	public static int expected_server_lock_time_on_pause = 190;
	public static int collect_boost_amp = 2;	
	/// <summary>
	/// Null until the config supplies a string[]. Any other value type leaves it null as well.
	/// </summary>
	public static string[] supported_languages;
	public static int webplayer_pushes_generation_interval_sec = 60;
	/// <summary>
	/// Replaced only by a non-null config value. InitConstants stores the text as given, without
	/// inspecting it.
	/// </summary>
	public static string webplayer_pushes_generation_pushes_endpoint = "http://push-relay.example/fbpush_v1";
	public static string webplayer_pushes_generation_pushes_endpoint_stage = "http://stage-server.example";
	public static int badge_dbl_deploy_widget_scale = 60;
	public static int badge_single_deploy_widget_scale = 60;
	public static int number_of_cached_friends_pictures = 50;
	public static int chat_message_fadeout_seconds_delay = 2;
	public static int shadow_strength_in_persent = 50;
	public static int bombs_damage_reduction_coeff = 100;
	public static int tutor_version = 1;
	public static int badge_single_deploy_perk_scale = 150;
	public static string badge_default_back_name = string.Empty;	
	public static int badge_dbl_deploy_perk_scale = 100;
	public static int badge_default_icon_color = 256256256;
	public static int badge_default_back_color = 256256256;
	/// <summary>
	/// Defaults to the same text as image_7's default. The two fields are loaded separately, so
	/// overriding one leaves the other unchanged.
	/// </summary>
	public static string badge_default_icon_name = "image_7";
	public static string pirate_bage_icon_name = "image_13";
	public static int crystal_drop_delay = 4;
	public static int crystal_bubble_delay = 7;
	public static int gc_invite_all = 1;
	public static int gc_invite_friends_number;
	public static string[] fb_messages_quests;
	public static int mouse_move_control;
	public static int high_perfomance_scale_factor = 140;
	/// <summary>
	/// height_start_percent and height_end_percent default to 70 and 100. They are read
	/// independently, so nothing here keeps start at or below end.
	/// </summary>
	public static int height_start_percent = 70;
	public static int height_end_percent = 100;
	public static int min_disk_space = 5;
	/// <summary>
	/// The replay tolerances default to 5000, 20, 5 and 60. Each is a plain int with its own config
	/// code.
	/// </summary>
	public static int check_replay_resources_allowed_difference = 5000;
	public static int check_replay_gold_ore_allowed_difference = 20;
	public static int check_replay_lost_units_allowed_difference = 5;
	public static int check_replay_need_world_allowed_delay_sec = 60;
	public static int min_hero_level_to_get_ability = 5;
	/// <summary>
	/// The three reconnect values default to 2, 20 and 2. They are plain ints loaded independently,
	/// and InitConstants does not check that the starting interval stays within the maximum.
	/// </summary>
	public static int smartfox_reconnect_interval_seconds = 2;
	public static int smartfox_reconnect_max_interval_seconds = 20;
	public static int smartfox_reconnect_multiplication_coef = 2;
	public static int show_pause_button_in_replay = 1;
	public static int wp8_save_screen_correction_coefs_to_player_prefs = 1;
	public static int outback_height_percent = 20;
	public static int min_cc_level_to_view_earn_redmin_button = 3;
	public static int smartfox_can_connect_min_cc_level = 6;
	public static int is_over_gui_check_interval_mobile_mc = 100;
	public static int is_over_gui_check_interval_canvas_mc = 1;
	
	/// <summary>
	/// Returns the raw value object of one config entry, or null when there is none. The entry's
	/// optional "type_prefix" text is prepended to "value" to form the key that holds the value.
	/// </summary>
	public static object GetConstantValue(Dictionary<string, object> config)
	{
		// InitConstants passes the lookup result straight in. A null entry therefore ends here,
		// and the caller keeps the field's current value or, for arrays, stores null.
		if (config == null)
		{
			return null;
		}
		
		// When the entry has no type_prefix, string.Empty makes the key just "value". A prefix
		// such as "int_" makes it "int_value". The ToString call lets a non-string prefix object
		// still contribute its text.
		string typePrefix = DictionaryUtils.GetValueOrDefault<string, object>(config, "type_prefix", string.Empty).ToString();
		string valueKey = string.Format("{0}{1}", typePrefix, "value");
		// The value is looked up with null as the fallback and returned uncast. InitConstants then
		// applies (int), as string or as string[], so the boxed runtime type has to match the
		// field that receives it.
		return DictionaryUtils.GetValueOrDefault<string, object>(config, valueKey, null);
	}
	
	/// <summary>
	/// Parses text of the form "x/y/z" into a Vector3. It returns Vector3.zero when the text is
	/// null or empty, or when it does not split into exactly three parts.
	/// </summary>
	public static Vector3 ConvertStringToVector (string str)
	{
		var res = Vector3.zero;
		if (string.IsNullOrEmpty(str))
		{
			// Null and empty input are logged through fxLog as an error. The other malformed
			// shapes below return zero without any log.
			fxLog.Error("ConfigConstants", "[ConvertStringToVector] string is NULL");
			return res;
		}
			
		string[] pieces = str.Split('/');
		// Only exactly three pieces are parsed, so "1/2" and "1/2/3/4" both give Vector3.zero. An
		// empty piece, as in "1//3", still makes three pieces and reaches float.Parse, which
		// throws.
		if (pieces != null && pieces.Length == 3)
		{
			// float.Parse uses the current culture and throws FormatException on non-numeric text.
			// A fractional value such as "1.5" therefore depends on the device's decimal
			// separator, whereas every default in this class uses whole numbers.
			res.x = float.Parse(pieces[ 0 ]);
			res.y = float.Parse(pieces[1]);
			res.z = float.Parse(pieces[2]);
		}
		return res;
	}
	
	/// <summary>
	/// Runs one independent look-up block per field, so their order does not matter. A new constant
	/// needs a field above and a block here with the same code string. On a second call, int and
	/// string fields fall back to their current values rather than the initializers, while arrays
	/// are reassigned even when the result is null.
	/// </summary>
	public static void InitConstants()
	{
		var config = LibProcessor.GetConfigConstantByCode("streaming_pause_wait_interval");
		var value = GetConstantValue(config);
		// (int) is an unbox, so the config value must be a boxed int exactly. A boxed long, double
		// or string throws InvalidCastException, which skips every later block and leaves those
		// fields at their previous values.
		streaming_pause_wait_interval = value == null ? streaming_pause_wait_interval : (int) value;

		config = LibProcessor.GetConfigConstantByCode("hero_control");
		value = GetConstantValue(config);
		hero_control = value == null ? hero_control : (int)value;

		config = LibProcessor.GetConfigConstantByCode("remove_units_enable");
		value = GetConstantValue(config);
		remove_units_enable = value == null ? remove_units_enable : (int)value;

		config = LibProcessor.GetConfigConstantByCode("jim_call_delay");
		value = GetConstantValue(config);
		jim_call_delay = value == null ? jim_call_delay : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("allow_save_editor_state");
		value = GetConstantValue(config);
		allow_save_editor_state = value == null ? allow_save_editor_state : (int)value;

		config = LibProcessor.GetConfigConstantByCode("include_ai8_fixes");
		value = GetConstantValue(config);
		include_ai8_fixes = value == null ? include_ai8_fixes : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("buffs_round");
		value = GetConstantValue(config);
		buffs_round = value == null ? buffs_round : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("min_cc_lvl_base_edit");
		value = GetConstantValue(config);
		min_cc_lvl_base_edit = value == null ? min_cc_lvl_base_edit : (int)value;

		config = LibProcessor.GetConfigConstantByCode("enable_gpgs");
		value = GetConstantValue(config);
		enable_gpgs = value == null ? enable_gpgs : (int)value;		
		
		config = LibProcessor.GetConfigConstantByCode("gold_ore_storage_cc_level");
		value = GetConstantValue(config);
		gold_ore_storage_cc_level = value == null ? gold_ore_storage_cc_level : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("battle_collect_no_limit");
		value = GetConstantValue(config);
		battle_collect_no_limit = value == null ? battle_collect_no_limit : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("minerals_spice_rate");
		value = GetConstantValue(config);
		minerals_spice_rate = value == null ? minerals_spice_rate : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("uranium_spice_rate");
		value = GetConstantValue(config);
		uranium_spice_rate = value == null ? uranium_spice_rate : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("gold_ore_spice_rate");
		value = GetConstantValue(config);
		gold_ore_spice_rate = value == null ? gold_ore_spice_rate : (int)value;

		config = LibProcessor.GetConfigConstantByCode("flyby_time");
		value = GetConstantValue(config);
		flyby_time = value == null ? flyby_time : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("flyby_drag_control_start_pos");
		value = GetConstantValue(config);
		// A non-null value that is not a string passes this check. The as cast then stores null,
		// replacing the default "0/0/0".
		if (value != null)
			flyby_drag_control_start_pos = value as string;

		config = LibProcessor.GetConfigConstantByCode("flyby_maincamera_start_pos");
		value = GetConstantValue(config);
		if (value != null)
			flyby_maincamera_start_pos = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("flyby_maincamera_end_pos");
		value = GetConstantValue(config);
		if (value != null)
			flyby_maincamera_end_pos = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("splash_air_strike");
		value = GetConstantValue(config);
		splash_air_strike = value == null ? splash_air_strike : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("splash_air_spot");
		value = GetConstantValue(config);
		splash_air_spot = value == null ? splash_air_spot : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("zoom_send_interval");
		value = GetConstantValue(config);
		zoom_send_interval = value == null ? zoom_send_interval : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("smooth_units_distribution");
		value = GetConstantValue(config);
		smooth_units_distribution = value == null ? smooth_units_distribution : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("loot_version");
		value = GetConstantValue(config);
		loot_version = value == null ? loot_version : (int)value;

		config = LibProcessor.GetConfigConstantByCode("show_crystal_in_battle");
		value = GetConstantValue(config);
		show_crystal_in_battle = value == null ? show_crystal_in_battle : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("factory_min_width");
		value = GetConstantValue(config);
		factory_min_width = value == null ? factory_min_width : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("units_creation_delay_end");
		value = GetConstantValue(config);
		units_creation_delay_end = value == null ? units_creation_delay_end : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("units_creation_delay");
		value = GetConstantValue(config);
		units_creation_delay = value == null ? units_creation_delay : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("builder_ship_start_coord");
		value = GetConstantValue(config);
		// Coordinate strings are stored without parsing. A malformed override only surfaces when
		// ConvertStringToVector reads it, as a zero vector or a FormatException.
		if (value != null)
			builder_ship_start_coord = value as string;

		config = LibProcessor.GetConfigConstantByCode("builder_ship_dest_offset");
		value = GetConstantValue(config);
		if (value != null)
			builder_ship_dest_offset = value as string;	
		
		config = LibProcessor.GetConfigConstantByCode("battle_ship_start_coord");
		value = GetConstantValue(config);
		if (value != null)
			battle_ship_start_coord = value as string;		
		
		config = LibProcessor.GetConfigConstantByCode("battle_ship_dest_coord");
		value = GetConstantValue(config);
		if (value != null)
			battle_ship_dest_coord = value as string;		
		
		config = LibProcessor.GetConfigConstantByCode("battle_ship_dest_rot");
		value = GetConstantValue(config);
		if (value != null)
			battle_ship_dest_rot = value as string;		
		
		config = LibProcessor.GetConfigConstantByCode("battle_end_ship_dest_coord");
		value = GetConstantValue(config);
		if (value != null)
			battle_end_ship_dest_coord = value as string;			
		
		config = LibProcessor.GetConfigConstantByCode("battle_end_ship_dest_rot");
		value = GetConstantValue(config);
		if (value != null)
			battle_end_ship_dest_rot = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("attack_perks_classes");
		value = GetConstantValue(config);
		// The array pattern has no null check. If a later run finds no entry, the field becomes
		// null even though an earlier run had filled it.
		attack_perks_classes = value as string[];	
		
		config = LibProcessor.GetConfigConstantByCode("perks_deploy_cooldown");
		value = GetConstantValue(config);
		perks_deploy_cooldown = value == null ? perks_deploy_cooldown : (int)value;		
		
		config = LibProcessor.GetConfigConstantByCode("research_center_bbl_offset");
		value = GetConstantValue(config);
		if (value != null)
			research_center_bbl_offset = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("flags_pics_path_format");
		value = GetConstantValue(config);
		// An override is stored verbatim, placeholder or not. A string.Format call with a single
		// argument throws only if the stored text uses an index above {0}.
		if (value != null)
			flags_pics_path_format = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("squad_max_members");
		value = GetConstantValue(config);
		squad_max_members = value == null ? squad_max_members : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("chat_max_messages");
		value = GetConstantValue(config);
		chat_max_messages = value == null ? chat_max_messages : (int)value;	

		config = LibProcessor.GetConfigConstantByCode("global_chat_max_messages");
		value = GetConstantValue(config);
		global_chat_max_messages = value == null ? global_chat_max_messages : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("chat_message_max_chars");
		value = GetConstantValue(config);
		chat_message_max_chars = value == null ? chat_message_max_chars : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("squad_name_max_chars");
		value = GetConstantValue(config);
		squad_name_max_chars = value == null ? squad_name_max_chars : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("squad_name_min_chars");
		value = GetConstantValue(config);
		squad_name_min_chars = value == null ? squad_name_min_chars : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("squad_description_max_chars");
		value = GetConstantValue(config);
		squad_description_max_chars = value == null ? squad_description_max_chars : (int)value;		
		
		config = LibProcessor.GetConfigConstantByCode("squad_badge_colors");
		value = GetConstantValue(config);
		// Assigned unconditionally. A config list that arrives as another collection type, such as
		// List<object>, is not converted and leaves this field null.
		squad_badge_colors = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("squad_badge_back_colors");
		value = GetConstantValue(config);
		squad_badge_back_colors = value as string[];	
		
		// The same unconditional as string[] assignment repeats for all eleven color arrays. Each
		// code string matches its field name exactly.
		config = LibProcessor.GetConfigConstantByCode("color1");
		value = GetConstantValue(config);
		color1 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color2");
		value = GetConstantValue(config);
		color2 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color3");
		value = GetConstantValue(config);
		color3 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color4");
		value = GetConstantValue(config);
		color4 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color5");
		value = GetConstantValue(config);
		color5 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color6");
		value = GetConstantValue(config);
		color6 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color7");
		value = GetConstantValue(config);
		color7 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color8");
		value = GetConstantValue(config);
		color8 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color9");
		value = GetConstantValue(config);
		color9 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color10");
		value = GetConstantValue(config);
		color10 = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("color11");
		value = GetConstantValue(config);
		color11 = value as string[];		

		config = LibProcessor.GetConfigConstantByCode("squad_badge_backs");
		value = GetConstantValue(config);
		squad_badge_backs = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("squad_badge_decors");
		value = GetConstantValue(config);
		squad_badge_decors = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("squad_badge_images");
		value = GetConstantValue(config);
		squad_badge_images = value as string[];

		config = LibProcessor.GetConfigConstantByCode("back_1");
		value = GetConstantValue(config);
		// Badge back and image names follow the string pattern, so an absent entry keeps the
		// name-equal default.
		if (value != null)
			back_1 = value as string;	
		
		config = LibProcessor.GetConfigConstantByCode("back_2");
		value = GetConstantValue(config);
		if (value != null)
			back_2 = value as string;	
			
		config = LibProcessor.GetConfigConstantByCode("back_3");
		value = GetConstantValue(config);
		if (value != null)
			back_3 = value as string;	
		
		config = LibProcessor.GetConfigConstantByCode("back_4");
		value = GetConstantValue(config);
		if (value != null)
			back_4 = value as string;		
		
		config = LibProcessor.GetConfigConstantByCode("image_1");
		value = GetConstantValue(config);
		if (value != null)
			image_1 = value as string;	
		
		config = LibProcessor.GetConfigConstantByCode("image_2");
		value = GetConstantValue(config);
		if (value != null)
			image_2 = value as string;	
		
		config = LibProcessor.GetConfigConstantByCode("image_3");
		value = GetConstantValue(config);
		if (value != null)
			image_3 = value as string;	
		
		config = LibProcessor.GetConfigConstantByCode("image_4");
		value = GetConstantValue(config);
		if (value != null)
			image_4 = value as string;	
		
		config = LibProcessor.GetConfigConstantByCode("image_5");
		value = GetConstantValue(config);
		if (value != null)
			image_5 = value as string;	
		
		config = LibProcessor.GetConfigConstantByCode("image_6");
		value = GetConstantValue(config);
		if (value != null)
			image_6 = value as string;	

		config = LibProcessor.GetConfigConstantByCode("image_7");
		value = GetConstantValue(config);
		if (value != null)
			image_7 = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("image_8");
		value = GetConstantValue(config);
		if (value != null)
			image_8 = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("image_9");
		value = GetConstantValue(config);
		if (value != null)
			image_9 = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("image_10");
		value = GetConstantValue(config);
		if (value != null)
			image_10 = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("image_11");
		value = GetConstantValue(config);
		if (value != null)
			image_11 = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("image_12");
		value = GetConstantValue(config);
		if (value != null)
			image_12 = value as string;

		config = LibProcessor.GetConfigConstantByCode("badge_scroll_scale");
		value = GetConstantValue(config);
		// The badge scales are unboxed as int like the other numeric settings.
		badge_scroll_scale = value == null ? badge_scroll_scale : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("badge_progress_scale");
		value = GetConstantValue(config);
		badge_progress_scale = value == null ? badge_progress_scale : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("badge_progress_icon_only_scale");
		value = GetConstantValue(config);
		badge_progress_icon_only_scale = value == null ? badge_progress_icon_only_scale : (int)value;

		config = LibProcessor.GetConfigConstantByCode("one_user_donate_limit");
		value = GetConstantValue(config);
		one_user_donate_limit = value == null ? one_user_donate_limit : (int)value;

		config = LibProcessor.GetConfigConstantByCode("lag_monitor_enabled");
		value = GetConstantValue(config);
		lag_monitor_enabled = value == null ? lag_monitor_enabled : (int)value;

		config = LibProcessor.GetConfigConstantByCode("lag_monitor_interval");
		value = GetConstantValue(config);
		lag_monitor_interval = value == null ? lag_monitor_interval : (int)value;

		config = LibProcessor.GetConfigConstantByCode("retreat_time");
		value = GetConstantValue(config);
		retreat_time = value == null ? retreat_time : (int)value;

		config = LibProcessor.GetConfigConstantByCode("battle_time");
		value = GetConstantValue(config);
		// Loaded independently of retreat_time and max_retreat_interval, and nothing here compares
		// the three.
		battle_time = value == null ? battle_time : (int)value;

		config = LibProcessor.GetConfigConstantByCode("max_retreat_interval");
		value = GetConstantValue(config);
		max_retreat_interval = value == null ? max_retreat_interval : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("battle_min_cc_lvl");
		value = GetConstantValue(config);
		battle_min_cc_lvl = value == null ? battle_min_cc_lvl : (int)value;

		config = LibProcessor.GetConfigConstantByCode("squad_build_code");
		value = GetConstantValue(config);
		squad_build_code = value == null ? squad_build_code : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("badge_battle_widget_scale");
		value = GetConstantValue(config);
		badge_battle_widget_scale = value == null ? badge_battle_widget_scale : (int)value;		
		
		config = LibProcessor.GetConfigConstantByCode("chicken_bots_orange_weight");
		value = GetConstantValue(config);
		chicken_bots_orange_weight = value == null ? chicken_bots_orange_weight : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("expected_server_lock_time_on_pause");
		value = GetConstantValue(config);
		expected_server_lock_time_on_pause = value == null ? expected_server_lock_time_on_pause : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("collect_boost_amp");
		value = GetConstantValue(config);
		collect_boost_amp = value == null ? collect_boost_amp : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("supported_languages");
		value = GetConstantValue(config);
		// Follows the array pattern, so a run with no entry leaves supported_languages null.
		supported_languages = value as string[];
		
		config = LibProcessor.GetConfigConstantByCode("webplayer_pushes_generation_interval_sec");
		value = GetConstantValue(config);
		webplayer_pushes_generation_interval_sec = value == null ? webplayer_pushes_generation_interval_sec : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("webplayer_pushes_generation_pushes_endpoint");
		value = GetConstantValue(config);
		// Both endpoint strings are replaced only by non-null values. A non-string value, through
		// the as cast, stores null.
		if (value != null)
			webplayer_pushes_generation_pushes_endpoint = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("webplayer_pushes_generation_pushes_endpoint_stage");
		value = GetConstantValue(config);
		if (value != null)
			webplayer_pushes_generation_pushes_endpoint_stage = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("badge_dbl_deploy_widget_scale");
		value = GetConstantValue(config);
		badge_dbl_deploy_widget_scale = value == null ? badge_dbl_deploy_widget_scale : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("badge_single_deploy_widget_scale");
		value = GetConstantValue(config);
		badge_single_deploy_widget_scale = value == null ? badge_single_deploy_widget_scale : (int)value;

		config = LibProcessor.GetConfigConstantByCode("number_of_cached_friends_pictures");
		value = GetConstantValue(config);
		number_of_cached_friends_pictures = value == null ? number_of_cached_friends_pictures : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("chat_message_fadeout_seconds_delay");
		value = GetConstantValue(config);
		chat_message_fadeout_seconds_delay = value == null ? chat_message_fadeout_seconds_delay : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("shadow_strength_in_persent");
		value = GetConstantValue(config);
		shadow_strength_in_persent = value == null ? shadow_strength_in_persent : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("bombs_damage_reduction_coeff");
		value = GetConstantValue(config);
		bombs_damage_reduction_coeff = value == null ? bombs_damage_reduction_coeff : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("tutor_version");
		value = GetConstantValue(config);
		tutor_version = value == null ? tutor_version : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("badge_single_deploy_perk_scale");
		value = GetConstantValue(config);
		badge_single_deploy_perk_scale = value == null ? badge_single_deploy_perk_scale : (int)value;

		config = LibProcessor.GetConfigConstantByCode("badge_default_back_name");
		value = GetConstantValue(config);
		// Follows the string pattern. Its initializer is string.Empty rather than null, so the
		// field is non-null before InitConstants runs.
		if (value != null)
			badge_default_back_name = value as string;
				
		config = LibProcessor.GetConfigConstantByCode("badge_dbl_deploy_perk_scale");
		value = GetConstantValue(config);
		badge_dbl_deploy_perk_scale = value == null ? badge_dbl_deploy_perk_scale : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("badge_default_icon_color");
		value = GetConstantValue(config);
		badge_default_icon_color = value == null ? badge_default_icon_color : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("badge_default_back_color");
		value = GetConstantValue(config);
		badge_default_back_color = value == null ? badge_default_back_color : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("badge_default_icon_name");
		value = GetConstantValue(config);
		if (value != null)
			badge_default_icon_name = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("pirate_bage_icon_name");
		value = GetConstantValue(config);
		if (value != null)
			pirate_bage_icon_name = value as string;
		
		config = LibProcessor.GetConfigConstantByCode("crystal_drop_delay");
		value = GetConstantValue(config);
		crystal_drop_delay = value == null ? crystal_drop_delay : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("crystal_bubble_delay");
		value = GetConstantValue(config);
		crystal_bubble_delay = value == null ? crystal_bubble_delay : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("gc_invite_all");
		value = GetConstantValue(config);
		gc_invite_all = value == null ? gc_invite_all : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("gc_invite_friends_number");
		value = GetConstantValue(config);
		gc_invite_friends_number = value == null ? gc_invite_friends_number : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("fb_messages_quests");
		value = GetConstantValue(config);
		// Follows the array pattern. It also holds null before the first run.
		fb_messages_quests = value as string[];	
		
		config = LibProcessor.GetConfigConstantByCode("mouse_move_control");
		value = GetConstantValue(config);
		mouse_move_control = value == null ? mouse_move_control : (int)value;		

		config = LibProcessor.GetConfigConstantByCode("high_perfomance_scale_factor");
		value = GetConstantValue(config);
		high_perfomance_scale_factor = value == null ? high_perfomance_scale_factor : (int)value;			
		
		config = LibProcessor.GetConfigConstantByCode("height_start_percent");
		value = GetConstantValue(config);
		height_start_percent = value == null ? height_start_percent : (int)value;			
		
		config = LibProcessor.GetConfigConstantByCode("height_end_percent");
		value = GetConstantValue(config);
		height_end_percent = value == null ? height_end_percent : (int)value;	

		config = LibProcessor.GetConfigConstantByCode("min_disk_space");
		value = GetConstantValue(config);
		min_disk_space = value == null ? min_disk_space : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("check_replay_resources_allowed_difference");
		value = GetConstantValue(config);
		// The replay tolerances are loaded one by one as ints, with no range checks.
		check_replay_resources_allowed_difference = value == null ? check_replay_resources_allowed_difference : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("check_replay_gold_ore_allowed_difference");
		value = GetConstantValue(config);
		check_replay_gold_ore_allowed_difference = value == null ? check_replay_gold_ore_allowed_difference : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("check_replay_lost_units_allowed_difference");
		value = GetConstantValue(config);
		check_replay_lost_units_allowed_difference = value == null ? check_replay_lost_units_allowed_difference : (int)value;		
		
		config = LibProcessor.GetConfigConstantByCode("check_replay_need_world_allowed_delay_sec");
		value = GetConstantValue(config);
		check_replay_need_world_allowed_delay_sec = value == null ? check_replay_need_world_allowed_delay_sec : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("min_hero_level_to_get_ability");
		value = GetConstantValue(config);
		min_hero_level_to_get_ability = value == null ? min_hero_level_to_get_ability : (int)value;	
		
		config = LibProcessor.GetConfigConstantByCode("smartfox_reconnect_interval_seconds");
		value = GetConstantValue(config);
		// Each reconnect setting keeps its current value when the config has no entry for it.
		smartfox_reconnect_interval_seconds = value == null ? smartfox_reconnect_interval_seconds : (int)value;					
		
		config = LibProcessor.GetConfigConstantByCode("smartfox_reconnect_max_interval_seconds");
		value = GetConstantValue(config);
		smartfox_reconnect_max_interval_seconds = value == null ? smartfox_reconnect_max_interval_seconds : (int)value;		

		config = LibProcessor.GetConfigConstantByCode("smartfox_reconnect_multiplication_coef");
		value = GetConstantValue(config);
		smartfox_reconnect_multiplication_coef = value == null ? smartfox_reconnect_multiplication_coef : (int)value;

		config = LibProcessor.GetConfigConstantByCode("show_pause_button_in_replay");
		value = GetConstantValue(config);
		show_pause_button_in_replay = value == null ? show_pause_button_in_replay : (int)value;

		config = LibProcessor.GetConfigConstantByCode("wp8_save_screen_correction_coefs_to_player_prefs");
		value = GetConstantValue(config);
		// Loaded on every platform. This method has no platform check.
		wp8_save_screen_correction_coefs_to_player_prefs = value == null ? wp8_save_screen_correction_coefs_to_player_prefs : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("outback_height_percent");
		value = GetConstantValue(config);
		outback_height_percent = value == null ? outback_height_percent : (int)value;

		config = LibProcessor.GetConfigConstantByCode("min_cc_level_to_view_earn_redmin_button");
		value = GetConstantValue(config);
		min_cc_level_to_view_earn_redmin_button = value == null ? min_cc_level_to_view_earn_redmin_button : (int)value;

		config = LibProcessor.GetConfigConstantByCode("smartfox_can_connect_min_cc_level");
		value = GetConstantValue(config);
		smartfox_can_connect_min_cc_level = value == null ? smartfox_can_connect_min_cc_level : (int)value;

		config = LibProcessor.GetConfigConstantByCode("is_over_gui_check_interval_mobile_mc");
		value = GetConstantValue(config);
		// These are the last two blocks, defaulting to 100 and 1. After them, every int and string
		// field holds either its config value or its prior one.
		is_over_gui_check_interval_mobile_mc = value == null ? is_over_gui_check_interval_mobile_mc : (int)value;
		
		config = LibProcessor.GetConfigConstantByCode("is_over_gui_check_interval_canvas_mc");
		value = GetConstantValue(config);
		is_over_gui_check_interval_canvas_mc = value == null ? is_over_gui_check_interval_canvas_mc : (int)value;
	}
}

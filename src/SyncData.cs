/*
 * Defines the data shapes the client exchanges with the game server. SyncData carries a sync
 * response: system info, world and opponent dictionaries, squads, attacks and replay metadata.
 * SystemRequest carries what the client sends, and PopupParameters, PopupButton and ConfigResponse
 * describe popups and unit and item configs. Most types are bare public fields read and written by
 * JsonFx, which uses each field name as its JSON key unless a JsonName attribute renames it, as
 * Badge does. The few methods derive text or state from those fields: Badge compares and builds
 * badges, ChatMessage works out donation limits from DonateData and the current user, and the
 * popup classes localize text through one shared helper.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Root response object. Every field keeps its type default until data fills it, except
/// full_replay, which has its own initializer.
/// </summary>
public class SyncData
{
	public SystemResponse system;

	/// <summary>
	/// Starts true, so it stays true when incoming data leaves the key out.
	/// </summary>
	public bool full_replay = true;
	public bool streaming_defence;
	/// <summary>
	/// Both search lists arrive as arrays of SquadInfo; squads below holds the same type keyed by
	/// string.
	/// </summary>
	public SquadInfo[] squad_search_results;
	public SquadInfo[] squad_search_results_random;
	public Dictionary<string, SquadInfo> squads;
	public SquadBasicInfo squad;
	/// <summary>
	/// Left as loose string-to-object dictionaries, not the typed World class below, so readers
	/// fetch nested values by key and cast them; visit_world and opponent work the same way.
	/// </summary>
	public Dictionary<string, object> world;
	public Dictionary<string, object> opponent;
	public Dictionary<string, int> battle_trophies;
	public bool opponent_is_bot;
	public Dictionary<string, int> resources;
	public bool scan_failure;
	public bool squad_create_failure;
	public int shield;
	public Dictionary<string, object> visit_world;
	/// <summary>
	/// Each key maps to an array of DeployAction, and each DeployAction is itself a
	/// string-to-object dictionary.
	/// </summary>
	public Dictionary<string, DeployAction[]> deployed_units;
	public string battle_log;
	public Dictionary<string, Waypoint> camera_waypoints;
	public Dictionary<string, int> damage_done;
	public Attack[] attacks;
	public Attack[] attacks_by_us;
	public string last_transaction_id;

	/// <summary>
	/// These replay_ fields describe a single replay and reuse the names of fields on Attack
	/// (attacker_uid, minerals, stars and so on) behind a replay_ prefix.
	/// </summary>
	public string replay_ident;
	public int replay_ai_version;
	public int replay_fixed_collect;

	public string replay_attacker_uid;
	public string replay_defender_uid;
	public string replay_attacker_name;
	public string replay_defender_name;

	public int replay_attacker_fame;
	public int replay_defender_fame;
	public int replay_attacker_fame_before_battle;
	public int replay_defender_fame_before_battle;
	public int replay_attacker_level;
	public int replay_defender_level;
	public int replay_attacker_cc_level;
	public int replay_minerals;
	public int replay_uranium;
	public int replay_gold_ore;
	public int replay_attacker_minerals;
	public int replay_attacker_uranium;
	public int replay_attacker_gold_ore;
	public string replay_crystal;
	public Dictionary<string, int> replay_attack_info_destroyed;
	public Dictionary<string,object> replay_attacker_stats;
	public int replay_day;
	public int replay_id;
	public int replay_stars;
	public int replay_damage_percent;

	public string[] products_to_consume;
	public string[] ingame_id_products_to_consume;
	public Dictionary<string,object> perf_settings;

	public string login_password;

	/// <summary>
	/// Each entry is an untyped dictionary, so its keys are read and cast wherever it is used.
	/// </summary>
	public Dictionary<string, object>[]	actions_to_execute;

	public string replay_attacker_squad_name;
	public string replay_defender_squad_name;
	public Badge replay_attacker_squad_badge;
	public Badge replay_defender_squad_badge;


	/// <summary>
	/// One inbox entry. It implements PureGUI.IScrollItemData, so it can go wherever that interface
	/// is expected.
	/// </summary>
	public class InboxMessage : PureGUI.IScrollItemData
	{
		/// <summary>
		/// The explicit values fix the integer behind each member, so reordering the members does
		/// not change it.
		/// </summary>
		public enum Type
		{
			InviteToSquadMessage = 0,
			DefaultMessage = 1,
		}

		public Type type;
		public bool show_button;
		public ColorsValues button_color;
		public string button_text;
		public string image_id;
		public string text;
		public string title;
		public string[] text_params;
		public string[] title_params;
		public long applied_at;
		public Dictionary<string, object> action;
		public string sender_uid;
		public int    action_id;
		public bool   empty_timer_strings;


		public string questId;
		public string sound_id;
		public bool google_quest;
	}

	/// <summary>
	/// Outgoing request header. Apart from the two initialized fields below, everything stays at
	/// its default until the caller sets it.
	/// </summary>
	public class SystemRequest
	{
		public bool immediate_request;
		public int need_world;
		public string user_id;
		public string name;
		public string game_version;
		public int ai_version;
		public int min_ai_version;
		public double build_timestamp;
		public string locale;
		public int request_num;
		public int lifetime_request_num;
		public bool streaming_defence_playing;
		public int streaming_defence_world_id;
		/// <summary>
		/// Both lists start null and are never created here, so code that adds an action or stat
		/// must assign a list first.
		/// </summary>
		public List<Dictionary<string, object>> actions = null;
		public List<Stat> stats = null;
		public string session_id;
		public string session_token;
		public bool saved_commands;
		public bool last_command;
		public string last_opponent_uid;
		public bool last_opponent_is_bot;
		public bool pve;
		public Platforms platform;
		public int build;
		public Dictionary< string, string > system_info;
		public bool demo_mode;
		public bool replay_check_mode;
		/// <summary>
		/// Defaults to string.Empty rather than null, so reading it never yields null unless
		/// something assigns null.
		/// </summary>
		public string replay_checker_forced_ident = string.Empty;
	}

	public class SystemResponse
	{
		/// <summary>
		/// One server error entry. The boolean flags tell the client how to treat it: non_critical,
		/// notify_only, ignore and show_message are independent and may be combined.
		/// </summary>
		public class Errors
		{
			public string code;
			public bool non_critical;
			public bool notify_only;
			public bool ignore;
			public string message_code;
			public bool show_message;
		}

		public class Files
		{
			/// <summary>
			/// A dictionary that the two getters below read as a single pair, with the key as the
			/// url and the value as the md5.
			/// </summary>
			public class Config : Dictionary<string, object>
			{
				/// <summary>
				/// Returns the first key the enumerator yields, or null when the dictionary is
				/// empty. With more than one entry, which key comes first follows Dictionary's
				/// enumeration order.
				/// </summary>
				public string url { get {	using (Dictionary<string, object>.KeyCollection.Enumerator enumerator = Keys.GetEnumerator()) {
						return enumerator.MoveNext() ? enumerator.Current : null; } } }


				/// <summary>
				/// Returns the first value cast to string, or null when empty. A non-string,
				/// non-null value throws InvalidCastException at the cast.
				/// </summary>
				public string md5 { get { using (Dictionary<string, object>.ValueCollection.Enumerator enumerator = Values.GetEnumerator()) {
						return enumerator.MoveNext() ? (string)enumerator.Current : null; } } }
			};

			public Config config;
		}

		public string name;
		public string visit_username;
		public int visit_userlevel;
		public Badge visit_squad_badge;
		public string visit_squad_name;
		public long download_time;
		public int request_num;
		public List<Errors> errors;
		public Files files;
		public Dictionary<string, Dictionary<string, string> > locale_files;
		public string opponent_uid;
		public int opponent_world_id;
		public double opponent_world_created_at;
		public int has_replay;
		public int replay_length;
		public int revenge_id;
		public int revenge_day;
		public bool demo_battle;
		public string session_id;
		public int squad_id;

		/// <summary>
		/// Popups the response asks the client to show, each described by a PopupParameters.
		/// </summary>
		public PopupParameters[] popups;
		public bool global_chat_banned;
	}
	
	/// <summary>
	/// Typed world view. Army, Stats and Achivements declare no members, so only user and map carry
	/// data.
	/// </summary>
	public class World
	{
		public class User
		{
			public ParametersI resources;
			public ParametersI limits;
			public ParametersI other;
		}

		public class MapData
		{
			public int code;
			public int x;
			public int y;
			public int state;
		}

		/// <summary>
		/// A map cell keyed by string, where each MapData holds a code, an x and y position and a
		/// state.
		/// </summary>
		public class Map : Dictionary<string, MapData>
		{
		}

		public class Army
		{
		}

		public class Stats
		{
		}

		public class Achivements
		{
		}

		public User user;
		public Map map;
	}

	/// <summary>
	/// One attack record. The attacker_ and defender_ fields split each resource and fame figure by
	/// side.
	/// </summary>
	public class Attack : PureGUI.IScrollItemData
	{
		public bool replay_available;
		public int id;
		public string ident;
		public bool can_revenge;
		public string attacker_uid;
		public string defender_uid;
		public int created_at;
		public int replay_day;
		public int minerals;
		public int attacker_minerals;
		public int uranium;
		public int attacker_uranium;
		public int fame;
		public int fame_for_attacker;
		public int gold_ore;
		public int attacker_gold_ore;
		public string crystal;
		public bool seen;
		public bool first_shown;
		public bool graves_collected;
		public string attacker_name;
		public string defender_name;
		public int attacker_level;
		public int attacker_fame;
		public int defender_fame;
		public int stars;
		public int battle_started_at;
		public bool attacks_by_us;
		public Dictionary<string, int> attack_info;
		public Dictionary<string, int> attack_info_destroyed;
		public string squad_name;
		public Badge squad_badge;
		public int squad_id;
		public bool is_bot;
		public int damage_percent;

		/// <summary>
		/// Typed as the interface rather than DeployAction, so any IScrollItemData can be listed.
		/// </summary>
		public List<PureGUI.IScrollItemData> deployed_units;
	}

	/// <summary>
	/// Squad badge made of three layers (decor, back, image), each a string name with an int color.
	/// </summary>
	public class Badge : object
	{
		/// <summary>
		/// Sends any Badge to the field-by-field overload. Any other object falls back to
		/// object.Equals, which is reference equality.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is Badge)
			{
				return Equals(obj as Badge);
			}
			return base.Equals(obj);
		}

		/// <summary>
		/// Two badges are equal only when all six fields match. A null argument returns false. For
		/// example, a default badge equals another default badge but not a clone whose decor was
		/// later set.
		/// </summary>
		public bool Equals(Badge obj)
		{
			if (obj == null)
			{
				return false;
			}
			return (decor == obj.decor) && (back == obj.back) && (image == obj.image) && (decor_color == obj.decor_color) && (back_color == obj.back_color) && (image_color == obj.image_color);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		// Default Badge
		public static Badge GetDefaultBage()
		{
			// Sets only the image and back layers from ConfigConstants, so decor stays null and
			// decor_color stays 0.
			Badge in_bage = new Badge();

			in_bage.image_color = ConfigConstants.badge_default_icon_color;
			in_bage.image =	    ConfigConstants.badge_default_icon_name;
			in_bage.back_color = ConfigConstants.badge_default_back_color;
			in_bage.back =	    ConfigConstants.badge_default_back_name;

			return in_bage;
		}

		// Create Pirate Badge
		public static Badge GetPirateBadge()
		{
			// Same layers and colors as the default badge, except the icon name comes from
			// ConfigConstants.pirate_bage_icon_name; decor is left null here too.
			return new Badge {image = ConfigConstants.pirate_bage_icon_name,
							  image_color = ConfigConstants.badge_default_icon_color,
							  back_color = ConfigConstants.badge_default_back_color,
							  back = ConfigConstants.badge_default_back_name} ;
		}

		// Clone Badge
		public static Badge CreateCloneBage(Badge in_srcBadge)
		{
			// Copies all six fields. The source must not be null.
			return new  Badge {image_color = in_srcBadge.image_color, image = in_srcBadge.image, back_color = in_srcBadge.back_color, back = in_srcBadge.back, decor = in_srcBadge.decor, decor_color = in_srcBadge.decor_color} ;
		}

		/// <summary>
		/// JsonName swaps the long field names for one- and two-letter keys, so the JSON for a
		/// badge uses "d", "b", "i", "dc", "bc" and "ic".
		/// </summary>
		[JsonName("d")]
		public string decor;
		[JsonName("b")]
		public string back;
		[JsonName("i")]
		public string image;
		[JsonName("dc")]
		public int decor_color;
		[JsonName("bc")]
		public int back_color;
		[JsonName("ic")]
		public int image_color;
	};

	/// <summary>
	/// A squad as shown in lists. The old_ fields sit beside their current values (old_total_fame,
	/// old_place).
	/// </summary>
	public class SquadInfo : PureGUI.IScrollItemData
	{
		public int id;
		public string name;
		public string description;
		public int type;
		public int members_count;
		public Badge badge;
		public int min_fame;
		public int total_fame;
		public int old_total_fame;
		public int place;
		public int old_place;
		public SquadMember[] members;
		public int widget_using_type;
		public int widget_visual_type;
		public bool selected;
	}

	public class SquadMember : PureGUI.IScrollItemData
	{
		public string uid;
		public string name;
		public int type;
		public int level;
		public int fame;
		public int old_fame;
		public int rank;
		public int old_rank;
		public SquadInfo squad;
		public int widget_using_type;
		public int widget_visual_type;
		public bool selected;
		public string separator_text;
		public int squad_units_donated_weekly;
		public bool online;

		/// <summary>
		/// Lists the identity, level, fame and rank fields, old values included, for logging.
		/// </summary>
		public override string ToString ()
		{
			return string.Format ("[SquadMember uid={0}, name={1}, type={2}, level={3}, fame={4}, old_fame={5}, rank={6}, old_rank={7}, online={8}]", uid, name, type, level, fame, old_fame, rank, old_rank, online);
		}
	}

	/// <summary>
	/// Declares no members of its own, so it behaves as a plain string-to-object dictionary.
	/// </summary>
	public class DeployAction : Dictionary<string, object>
	{
	}

	public class SquadBasicInfo
	{
		public int id;
		public string name;
		public Badge badge;
		public int role;
	}

	/// <summary>
	/// A chat entry. Besides plain text it can describe a shared replay (replay_ident, stars,
	/// percent) or a unit donation request (the limit fields).
	/// </summary>
	public class ChatMessage : PureGUI.IScrollItemData
	{
		/// <summary>
		/// Cache for getIdent. It is null until that method first runs.
		/// </summary>
		private string _ident = null;

		public int id;
		public int action_id = -1;
		public ChatMessageMode type;
		public string message;
		public string[] message_params;
		public string sender_uid;
		public string sender_name;
		public int sender_level;
		public int sender_squad_role;
		public string sender_squad_name;
		public int timestamp;
		public long sf_timestamp;
		public long actual_limit_left_set_timstamp;
		public long expiration_time;

		public string replay_ident;
		public string attacker_squad;
		public string attacker_name;
		public string defender_name;
		public int percent;
		public int stars;
		public bool is_attack;
		public int ai_version;
		public int trophy_count;
		public int damage_percent;

		[Obsolete("Not used anymore")]
		public bool is_expired;

		public long left_seconds;
		public int limit;
		[Obsolete("Used only for debugging")]
		public int limit_left;
		[Obsolete("Used only for debugging")]
		public int actual_limit_left;
		public int min_limit_left;
		public int user_limit;
		public int squad_size;
		public int squad_id;

		[Obsolete("Not used anymore")]
		public bool can_be_forced;
		public Badge attacker_squad_badge;
		public Dictionary<string, int> users_limits_left;
		public bool fadeout;

		/// <summary>
		/// Joins sender_uid, timestamp and id with no separator and caches the result on first
		/// call; later changes to those fields do not change it. For example, "u1", 100 and 7 give
		/// "u11007".
		/// </summary>
		public string getIdent()
		{
			if(_ident == null)
				_ident = sender_uid + timestamp.ToString() + id.ToString();
			return _ident;
		}

		/// <summary>
		/// True when the sender is the current user, compared against the UserInfo singleton's
		/// uniqueIdentifier.
		/// </summary>
		public bool IsItOurs()
		{
			return sender_uid == MonoSingleton<UserInfo>.get.uniqueIdentifier;
		}

		/// <summary>
		/// Requires both a positive personal allowance and some room left in the request as a
		/// whole.
		/// </summary>
		public bool CanDonate()
		{
			return CurrentUserDonateLimitLeft() > 0 && !RequestFullyDonated();
		}

		/// <summary>
		/// Takes the request's remaining room, subtracts the units DonateData reports as pending
		/// for this sender, and clamps at 0. For example, 5 left with 3 pending gives 2, and with 7
		/// pending gives 0.
		/// </summary>
		public int MinLimitLeftWithAllRequests()
		{
			return Math.Max(this.min_limit_left - DonateData.GetUnitsLimitForUid(this.sender_uid), 0);
		}

		public bool RequestFullyDonated()
		{
			return MinLimitLeftWithAllRequests() == 0;
		}

		/// <summary>
		/// Starts from the current user's own entry in users_limits_left when there is one,
		/// otherwise from user_limit, then subtracts DonateData's unit count for the sender. The
		/// result is not clamped and can go negative. For example, an entry of 4 with 1 counted
		/// gives 3.
		/// </summary>
		public int CurrentUserDonateLimitLeft()
		{
			string uid = MonoSingleton<UserInfo>.get.uniqueIdentifier;

			var count = DonateData.GetUnitsCountForUid(this.sender_uid);

			return (users_limits_left != null && users_limits_left.ContainsKey(uid)) ? users_limits_left[uid] - count : this.user_limit - count;
		}

		/// <summary>
		/// Always compares against user_limit, even when CurrentUserDonateLimitLeft used a per-user
		/// entry from users_limits_left.
		/// </summary>
		public bool DonatedAtLeastOne()
		{
			return CurrentUserDonateLimitLeft() < user_limit;
		}

		/// <summary>
		/// Empty when there is no message. With no params it returns the localized text, or the key
		/// itself when L10N has none. Otherwise it fills the params into that text with
		/// string.Format, which throws if the text names a placeholder index beyond the params.
		/// </summary>
		public string GetLocalizedMessage()
		{
			return string.IsNullOrEmpty(this.message)
						? string.Empty
						: this.message_params == null || this.message_params.Length == 0
								? L10N.GetLocalizedOrInputValue(this.message)
								: string.Format(L10N.GetLocalizedOrInputValue(this.message), this.message_params);
		}
	};

	/// <summary>
	/// Expected battle outcome (stars, resources, destroyed counts) for one replay, with is_checked
	/// marking whether it has been checked.
	/// </summary>
	public class ReplayCheckData
	{
		public int replay_id;
		public int stars;
		public int minerals;
		public int uranium;
		public int gold_ore;
		public int crystal;
		public Dictionary<string, int> attack_info_destroyed;
		public int replay_day;
		public bool is_checked;
	}
}

public class PopupButton
{
	public string text;
	public string[] text_params;
	public string url;
	public string action;
	public bool restart_can_be_ignored;
	public bool disable_blurscreen;
	public string color;

	/// <summary>
	/// Localizes text and fills in text_params through the helper PopupParameters shares.
	/// </summary>
	public string GetButtonText()
	{
		return PopupParameters.GetLocalizedTextWithParametersSupport(this.text, this.text_params);
	}
}

public class PopupWarningParam
{
	public int total_time;
	public int current_time;
	public string action;
	public string url;
	public bool timer_up;
}

/// <summary>
/// Describes one popup: its texts, optional picture, window size, buttons and an optional warning
/// timer.
/// </summary>
public class PopupParameters
{
	public string popup_type;
	public string title;
	public string description;
	public bool localized;
	public string[] description_params;
	public string[] title_params;
	/// <summary>
	/// These nullable fields tell a missing value apart from zero; null means the field was not
	/// set.
	/// </summary>
	public TextAnchor? description_alignment;
	public int? description_label_width;
	public int? description_label_height;
	public bool adjust_description_label_size;
	public PopupWarningParam warning_param;

	public string pic_url;
	public int? pic_x;
	public int? pic_y;
	public int? pic_width;
	public int? pic_height;

	public bool no_close;
	public bool show_preloader;
	public int? window_width;
	public int? window_height;

	public PopupButton[] buttons;

	public int auto_handler_in;

	public string GetTitle()
	{
		return PopupParameters.GetLocalizedTextWithParametersSupport(this.title, this.title_params);
	}

	public string GetDescription()
	{
		return PopupParameters.GetLocalizedTextWithParametersSupport(this.description, this.description_params);
	}

	/// <summary>
	/// Shared by the title, description and button getters. A null or empty key gives string.Empty.
	/// Null or empty parameters give the localized text, or the key itself when L10N has none.
	/// Otherwise the parameters are filled in with string.Format.
	/// </summary>
	public static string GetLocalizedTextWithParametersSupport(string localizationKey, string[] parameters)
	{
		return string.IsNullOrEmpty(localizationKey)
							? string.Empty
							: parameters == null || parameters.Length == 0
									? L10N.GetLocalizedOrInputValue(localizationKey)
									: string.Format(L10N.GetLocalizedOrInputValue(localizationKey), parameters);
	}

	/// <summary>
	/// Formats only popup_type, title and description.
	/// </summary>
	public override string ToString ()
	{
		return string.Format ("[PopupParameters popup_type={0}, title={1}, description={2}]", popup_type.ToString(), title, description);
	}
}


/// <summary>
/// Unit and item configs, each keyed by string and typed through the nested dictionary classes
/// below.
/// </summary>
public class ConfigResponse
{
	public Configs configs;

	public class Configs
	{
		public class UnitsData
		{
			public int code;
			public string map_code;
			public List<string> classes;

			public string Name;
			public int Limit;
			public int FactoryLevel;
			public int RecearchLevel;
			public int MoveSpeed;
			public int HP;
		}

		/// <summary>
		/// Maps a string key to UnitsData, with no members of its own; Items below does the same
		/// for ItemsData.
		/// </summary>
		public class Units : Dictionary<string,  UnitsData>
		{
		}

		public class ItemsData
		{
			public int code;
			public string map_code;
			public List<string> classes;

			public string Name;
			public int BuildTimeD;
			public int BuildTimeH;
			public int BuildTimeM;
			public string BuildResource;
			public int BuildCost;
		}

		public class Items : Dictionary<string,  ItemsData>
		{
		}

		public Units units;
		public Items items;
	}
}

/// <summary>
/// Modifiers caller class.
/// Calls modifiers stored in LibModifiers
/// </summary>
using System;

using System.Collections.Generic;





/// <summary>
/// Stateless static dispatcher that turns a modifier name into a call on the shared LibModifiers
/// instance. It keeps no fields, so any state a call touches lives in LibModifiers or in the
/// dictionaries passed in. Adding a modifier takes two edits that must be kept in step by hand: a
/// public LibModifiers method taking (params_, cmd, item), and a matching case below. Nothing here
/// finds methods by reflection.
/// </summary>
public static class ModifiersCaller

{

    /// <summary>

    /// Call the specified method with params, cmd and item

    /// </summary>

    public static Dictionary<string, object> Call(string method,

                                           Dictionary<string, object> params_,

                                           Dictionary<string, object> cmd,

                                           Dictionary<string, object> item)	{
		// The name is matched by a C# string switch, which compares exact, case-sensitive strings,
		// so "Add" or "add " will not reach add. A null name matches no case and falls through to
		// default. Every branch returns at once, so there is no fall-through between cases and no
		// shared checking or post-processing of results. The order of the cases does not change
		// which one matches.
		switch(method) {
			// Every branch has the same shape. params_, cmd and item are passed on unchanged and
			// in this order, and whatever the target returns, null included, goes back to the
			// caller as is. The instance is fetched through ClassSingleton<LibModifiers>.get on
			// each call rather than held in a field, so it is resolved again for every dispatch.
			case "add_object": return ClassSingleton<LibModifiers>.get.add_object(params_, cmd, item);
			case "remove_key": return ClassSingleton<LibModifiers>.get.remove_key(params_, cmd, item);
			case "get_buff_for_key_class": return ClassSingleton<LibModifiers>.get.get_buff_for_key_class(params_, cmd, item);
			case "remove_object": return ClassSingleton<LibModifiers>.get.remove_object(params_, cmd, item);
			case "subtract_param": return ClassSingleton<LibModifiers>.get.subtract_param(params_, cmd, item);
			case "subtract_length": return ClassSingleton<LibModifiers>.get.subtract_length(params_, cmd, item);
			case "apply_battle_results": return ClassSingleton<LibModifiers>.get.apply_battle_results(params_, cmd, item);
			// Each case string is spelled exactly like the method it calls, so a modifier name
			// found in data can be traced by searching LibModifiers for the same identifier. Pairs
			// such as subtract and subtract_param, or divide and divide_param, differ only by
			// suffix and are separate entries.
			case "subtract": return ClassSingleton<LibModifiers>.get.subtract(params_, cmd, item);
			case "check_map_empty": return ClassSingleton<LibModifiers>.get.check_map_empty(params_, cmd, item);
			case "load_replays": return ClassSingleton<LibModifiers>.get.load_replays(params_, cmd, item);
			case "set_process_length": return ClassSingleton<LibModifiers>.get.set_process_length(params_, cmd, item);
			case "on_finish": return ClassSingleton<LibModifiers>.get.on_finish(params_, cmd, item);
			case "update": return ClassSingleton<LibModifiers>.get.update(params_, cmd, item);
			case "add": return ClassSingleton<LibModifiers>.get.add(params_, cmd, item);
			case "add_param": return ClassSingleton<LibModifiers>.get.add_param(params_, cmd, item);
			case "random_param": return ClassSingleton<LibModifiers>.get.random_param(params_, cmd, item);
			case "divide": return ClassSingleton<LibModifiers>.get.divide(params_, cmd, item);
            case "divide_param": return ClassSingleton<LibModifiers>.get.divide_param(params_, cmd, item);
			case "percent_of_total": return ClassSingleton<LibModifiers>.get.percent_of_total(params_, cmd, item);
			case "get_percent": return ClassSingleton<LibModifiers>.get.get_percent(params_, cmd, item);
			case "multiply": return ClassSingleton<LibModifiers>.get.multiply(params_, cmd, item);
			case "multiply_param": return ClassSingleton<LibModifiers>.get.multiply_param(params_, cmd, item);
			// min and max here are members of the LibModifiers instance, not System.Math. Like
			// every other entry they take the three dictionaries rather than numbers, and this
			// method passes them no operands of its own.
			case "min": return ClassSingleton<LibModifiers>.get.min(params_, cmd, item);
			case "max": return ClassSingleton<LibModifiers>.get.max(params_, cmd, item);
			case "max_param": return ClassSingleton<LibModifiers>.get.max_param(params_, cmd, item);
			case "give_fame": return ClassSingleton<LibModifiers>.get.give_fame(params_, cmd, item);
			// push and pop are two independent dispatches with no state shared through this class.
			// Any pairing between them depends on what LibModifiers keeps between calls, since
			// Call itself remembers nothing.
			case "push": return ClassSingleton<LibModifiers>.get.push(params_, cmd, item);
			case "pop": return ClassSingleton<LibModifiers>.get.pop(params_, cmd, item);
			case "read_config": return ClassSingleton<LibModifiers>.get.read_config(params_, cmd, item);
			case "check_param_for_variable": return ClassSingleton<LibModifiers>.get.check_param_for_variable(params_, cmd, item);
			case "check_param": return ClassSingleton<LibModifiers>.get.check_param(params_, cmd, item);
			case "check_param_include": return ClassSingleton<LibModifiers>.get.check_param_include(params_, cmd, item);
			// The comparison entries routed here are above, above_equal, below_equal, equals and
			// not_equals. Any other comparison name is not listed and ends in the default branch's
			// exception.
			case "above": return ClassSingleton<LibModifiers>.get.above(params_, cmd, item);
			case "above_equal": return ClassSingleton<LibModifiers>.get.above_equal(params_, cmd, item);
			case "below_equal": return ClassSingleton<LibModifiers>.get.below_equal(params_, cmd, item);
			// Because C# identifiers are case-sensitive, equals resolves to a LibModifiers method
			// of that exact name. It does not resolve to object.Equals, which would take a single
			// argument.
			case "equals": return ClassSingleton<LibModifiers>.get.equals(params_, cmd, item);
			case "not_equals": return ClassSingleton<LibModifiers>.get.not_equals(params_, cmd, item);
			case "command_like": return ClassSingleton<LibModifiers>.get.command_like(params_, cmd, item);
			case "execute_action": return ClassSingleton<LibModifiers>.get.execute_action(params_, cmd, item);
			case "read_model": return ClassSingleton<LibModifiers>.get.read_model(params_, cmd, item);
			case "collect_graves": return ClassSingleton<LibModifiers>.get.collect_graves(params_, cmd, item);
			case "sqrt_param": return ClassSingleton<LibModifiers>.get.sqrt_param(params_, cmd, item);
			case "show_message": return ClassSingleton<LibModifiers>.get.show_message(params_, cmd, item);
			case "register_push": return ClassSingleton<LibModifiers>.get.register_push(params_, cmd, item);
			case "reset_push": return ClassSingleton<LibModifiers>.get.reset_push(params_, cmd, item);
            case "allow_action": return ClassSingleton<LibModifiers>.get.allow_action(params_, cmd, item);
            case "verify_transaction": return ClassSingleton<LibModifiers>.get.verify_transaction(params_, cmd, item);
            case "apply_scan": return ClassSingleton<LibModifiers>.get.apply_scan(params_, cmd, item); 
            case "apply_visiting": return ClassSingleton<LibModifiers>.get.apply_visiting(params_, cmd, item);
            case "apply_replay_modifier": return ClassSingleton<LibModifiers>.get.apply_replay_modifier(params_, cmd, item);
            case "create_cc_cmd": return ClassSingleton<LibModifiers>.get.create_cc_cmd(params_, cmd, item);
			case "finish_units_production": return ClassSingleton<LibModifiers>.get.finish_units_production(params_, cmd, item);
			case "build_all_units_till_cmd": return ClassSingleton<LibModifiers>.get.build_all_units_till_cmd(params_, cmd, item);
			// build_all_units_till_cmd and build_all_units_till_cmd_new are distinct entries, and
			// both stay reachable. Which one runs depends only on the name the caller supplies, so
			// moving a caller from one to the other is a data change, not a change here.
			case "build_all_units_till_cmd_new": return ClassSingleton<LibModifiers>.get.build_all_units_till_cmd_new(params_, cmd, item);
			case "reinforce_factory_units": return ClassSingleton<LibModifiers>.get.reinforce_factory_units(params_, cmd, item);
            case "remove_from_queue": return ClassSingleton<LibModifiers>.get.remove_from_queue(params_, cmd, item); 
			case "recharge_till_cmd": return ClassSingleton<LibModifiers>.get.recharge_till_cmd(params_, cmd, item);
			case "finish_recharge_now": return ClassSingleton<LibModifiers>.get.finish_recharge_now(params_, cmd, item);
			case "post_achievement": return ClassSingleton<LibModifiers>.get.post_achievement(params_, cmd, item);
			case "save_social_tokens": return ClassSingleton<LibModifiers>.get.save_social_tokens(params_, cmd, item);
			case "url_processor": return ClassSingleton<LibModifiers>.get.url_processor(params_, cmd, item);
			case "delayed_stats": return ClassSingleton<LibModifiers>.get.delayed_stats(params_, cmd, item);
			case "apply_skip_tutorial_modifier": return ClassSingleton<LibModifiers>.get.apply_skip_tutorial_modifier(params_, cmd, item);
			case "stats": return ClassSingleton<LibModifiers>.get.stats(params_, cmd, item);
			case "set_if_in_range":	return ClassSingleton<LibModifiers>.get.set_if_in_range(params_, cmd, item);
			case "connect_referrer": return ClassSingleton<LibModifiers>.get.connect_referrer(params_, cmd, item);
			case "array_value": return ClassSingleton<LibModifiers>.get.array_value(params_, cmd, item);
			// iterate_map_objects receives the same single item dictionary as every other entry.
			// This method does no looping of its own and returns the one dictionary LibModifiers
			// hands back.
			case "iterate_map_objects":	return ClassSingleton<LibModifiers>.get.iterate_map_objects(params_, cmd, item);
			case "get_index_by_roll": return ClassSingleton<LibModifiers>.get.get_index_by_roll(params_, cmd, item);
			case "get_array_sum": return ClassSingleton<LibModifiers>.get.get_array_sum(params_, cmd, item);
			case "check_client_version": return ClassSingleton<LibModifiers>.get.check_client_version(params_, cmd, item);
			case "get_client_platform": return ClassSingleton<LibModifiers>.get.get_client_platform(params_, cmd, item);
			// Entries from here down follow the same contract as the arithmetic and comparison
			// ones above. This method treats every name alike and does no separate handling for
			// any of them.
			case "fb_login": return ClassSingleton<LibModifiers>.get.fb_login(params_, cmd, item);
			case "check_fb_messenger": return ClassSingleton<LibModifiers>.get.check_fb_messenger(params_, cmd, item);
			case "check_messenger": return ClassSingleton<LibModifiers>.get.check_messenger(params_, cmd, item);
			case "gc_login": return ClassSingleton<LibModifiers>.get.gc_login(params_, cmd, item);
			case "gps_login": return ClassSingleton<LibModifiers>.get.gps_login(params_, cmd, item);
			case "share_gc_ingame": return ClassSingleton<LibModifiers>.get.share_gc_ingame(params_, cmd, item);
			case "invite_fb_dialog": return ClassSingleton<LibModifiers>.get.invite_fb_dialog(params_, cmd, item);
			case "invite_gps_dialog": return ClassSingleton<LibModifiers>.get.invite_gps_dialog(params_, cmd, item);
			case "share_fb_ingame": return ClassSingleton<LibModifiers>.get.share_fb_ingame(params_, cmd, item);
			case "share_game_gc_dialog": return ClassSingleton<LibModifiers>.get.share_game_gc_dialog(params_, cmd, item);
			case "share_game_fb_dialog": return ClassSingleton<LibModifiers>.get.share_game_fb_dialog(params_, cmd, item);
            case "open_shop_category": return ClassSingleton<LibModifiers>.get.open_shop_category(params_, cmd, item);
			case "open_battle_history": return ClassSingleton<LibModifiers>.get.open_battle_history(params_, cmd, item);
            case "open_friends_form": return ClassSingleton<LibModifiers>.get.open_friends_form(params_, cmd, item);
			case "name_base": return ClassSingleton<LibModifiers>.get.name_base(params_, cmd, item);
			// The squad_ entries are grouped together for reading only, and moving or reordering
			// them changes nothing. C# rejects duplicate case labels at compile time, so each name
			// can match at most one branch.
			case "squad_get_info": return ClassSingleton<LibModifiers>.get.squad_get_info(params_, cmd, item);
			case "squad_search": return ClassSingleton<LibModifiers>.get.squad_search(params_, cmd, item);
			case "squad_send_request": return ClassSingleton<LibModifiers>.get.squad_send_request(params_, cmd, item);
			case "squad_join_open": return ClassSingleton<LibModifiers>.get.squad_join_open(params_, cmd, item);
			case "squad_leave": return ClassSingleton<LibModifiers>.get.squad_leave(params_, cmd, item);
			case "squad_create": return ClassSingleton<LibModifiers>.get.squad_create(params_, cmd, item);
			case "squad_change_settings": return ClassSingleton<LibModifiers>.get.squad_change_settings(params_, cmd, item);
			case "squad_change_role": return ClassSingleton<LibModifiers>.get.squad_change_role(params_, cmd, item);
			case "squad_make_commander": return ClassSingleton<LibModifiers>.get.squad_make_commander(params_, cmd, item);
			case "squad_make_sergeant": return ClassSingleton<LibModifiers>.get.squad_make_sergeant(params_, cmd, item);
			case "squad_kick": return ClassSingleton<LibModifiers>.get.squad_kick(params_, cmd, item);
			case "squad_find_to_join": return ClassSingleton<LibModifiers>.get.squad_find_to_join(params_, cmd, item);
			case "squad_make_recruit": return ClassSingleton<LibModifiers>.get.squad_make_recruit(params_, cmd, item);
			case "squad_accept_invite": return ClassSingleton<LibModifiers>.get.squad_accept_invite(params_, cmd, item);
			case "squad_reject_invite": return ClassSingleton<LibModifiers>.get.squad_reject_invite(params_, cmd, item);
            case "donate_to_recipient": return ClassSingleton<LibModifiers>.get.donate_to_recipient(params_, cmd, item);
            case "squad_invite_friend": return ClassSingleton<LibModifiers>.get.squad_invite_friend(params_, cmd, item);
			// The sfs_ names include separate _client variants, as with sfs_create_request and
			// sfs_create_request_client. Each is its own case, so both spellings must be listed
			// for both to be dispatched.
			case "sfs_drop_request": return ClassSingleton<LibModifiers>.get.sfs_drop_request(params_, cmd, item);
			case "sfs_create_request": return ClassSingleton<LibModifiers>.get.sfs_create_request(params_, cmd, item);
			case "save_transaction": return ClassSingleton<LibModifiers>.get.save_transaction(params_, cmd, item);
			case "sfs_create_request_client": return ClassSingleton<LibModifiers>.get.sfs_create_request_client(params_, cmd, item);
			case "sfs_set_force_request": return ClassSingleton<LibModifiers>.get.sfs_set_force_request(params_, cmd, item);
			case "sfs_set_force_request_client": return ClassSingleton<LibModifiers>.get.sfs_set_force_request_client(params_, cmd, item);
			case "open_squad_info":	return ClassSingleton<LibModifiers>.get.open_squad_info(params_, cmd, item);
			case "invoke_tool_method_no_prms": return ClassSingleton<LibModifiers>.get.invoke_tool_method_no_prms(params_, cmd, item);
			case "select_obj_and_action": return ClassSingleton<LibModifiers>.get.select_obj_and_action(params_, cmd, item);
			case "open_url": return ClassSingleton<LibModifiers>.get.open_url(params_, cmd, item);
			case "push_form_button": return ClassSingleton<LibModifiers>.get.push_form_button(params_, cmd, item);
			case "mute_player":	return ClassSingleton<LibModifiers>.get.mute_player(params_, cmd, item);
			case "show_message_tool": return ClassSingleton<LibModifiers>.get.show_message_tool(params_, cmd, item);
			case "gpgs_quest_check_sig": return ClassSingleton<LibModifiers>.get.gpgs_quest_check_sig(params_, cmd, item);
			case "gpgs_add_reward_to_inbox": return ClassSingleton<LibModifiers>.get.gpgs_add_reward_to_inbox(params_, cmd, item);
			case "find_match": return ClassSingleton<LibModifiers>.get.find_match(params_, cmd, item);
			// The four self_check names are independent entries. This dispatcher does not chain
			// them, so calling one here does not invoke the others.
			case "self_check": return ClassSingleton<LibModifiers>.get.self_check(params_, cmd, item);
			case "self_check_detect_changes": return ClassSingleton<LibModifiers>.get.self_check_detect_changes(params_, cmd, item);
			case "self_check_downloaded_from": return ClassSingleton<LibModifiers>.get.self_check_downloaded_from(params_, cmd, item);
			case "self_check_classes": return ClassSingleton<LibModifiers>.get.self_check_classes(params_, cmd, item);
			case "gpgs_increment_event": return ClassSingleton<LibModifiers>.get.gpgs_increment_event(params_, cmd, item);
			case "apply_base_edit": return ClassSingleton<LibModifiers>.get.apply_base_edit(params_, cmd, item);
			case "save_battle": return ClassSingleton<LibModifiers>.get.save_battle(params_, cmd, item);
			case "change_uid": return ClassSingleton<LibModifiers>.get.change_uid(params_, cmd, item);
			case "save_params_to_cmd": return ClassSingleton<LibModifiers>.get.save_params_to_cmd(params_, cmd, item);
			// Unknown names, an empty string and null all end here. The exception is raised
			// without a message, so the requested name is not recorded in it and has to be
			// recovered from the caller's data or a stack trace through Call. Nothing is caught
			// here, so the exception propagates to whoever invoked Call.
			default:
				throw new NotImplementedException();
		}
	}
}

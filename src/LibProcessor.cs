/*
 * Runs game commands against configuration. Exec finds the item's config by code and walks its
 * classes from last to first, looking for an action entry for the requested state and falling back
 * to state -1. ApplyModifiers then runs that entry's modifiers through LibModifiers. An empty
 * result means success: the model's pending changes are wrapped into a SyncData.SystemRequest and
 * queued, the model is committed, and filter, message, push, quest and level-up follow-ups run; a
 * non-empty result rolls the model back. Queued requests and ActionBase actions stay pending until
 * ProcessRequests executes and sends them. Quest checks use a hash from change keys to quest ids
 * so that only quests whose inputs changed are checked again.
 */
using System.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LibProcessor : ClassSingleton<LibProcessor>
{
	/// <summary>
	/// Static flag. When set, ResetConnectionFlag skips SocialConnectionHelper, and the quest,
	/// level-up and rollback paths in ApplyModifiers run even when sendRequestAndCommit is false.
	/// </summary>
	public static bool forceClientProcessorActionsForTESTS = false;
	/// <summary>
	/// Filter parameter key that CheckAllowedId compares with a unit id; the factory on_finish
	/// failure path also reads it from the action parameters.
	/// </summary>
	private const string ID_PARAM_KEY = "object_id";

	public CallbackI QuestStartedCallback;
	public CallbackI QuestFinishedCallback;
	/// <summary>
	/// Invoked by Filter right after the filter has been reloaded from LibModel.
	/// </summary>
	public Callback FilterCallback;
	/// <summary>
	/// Set through SetFilters. Filter reloads the filter only while this is true and clears it
	/// afterwards, so each request causes one reload on the next successful action.
	/// </summary>
	private bool _raiseFilterEvent;
	private bool _raiseShowMessageEvent;
	/// <summary>
	/// Current filter, built by UpdateFilterAction: the name is the part after "cmd_" of a filter
	/// key, and the params are all the other keys. An empty name means no filter is active.
	/// </summary>
	private Dictionary<string, object> _filterActionParams = new Dictionary<string, object>();
	private string _filterActionName = string.Empty;
	/// <summary>
	/// Commands that FilterAction lets through whatever filter is active.
	/// </summary>
	private List<string> _alwaysAllowedActions = new List<string>() { "get_quest_reward", "create_cc_cmd", "execute_quest", "filter_quest", "quest_progress", "battle", "process_url", "see_quest", "skip_tutorial", "social_tokens", "set_days_in_row_counter", "get_gui_params" };
	/// <summary>
	/// Message parameter sets queued by SetShowMessage and drained by OnShowGUI after a successful
	/// action.
	/// </summary>
	private Queue<Dictionary<string, object>> _showMessageParams = new Queue<Dictionary<string, object>>();
	/// <summary>
	/// Filled by RegisterPush and ResetPush, drained by OnRegisterPush and emptied by ClearPushes
	/// when an exception occurs.
	/// </summary>
	private Queue<Dictionary<string, object>> _registerPushParams = new Queue<Dictionary<string, object>>();
	private Queue<Dictionary<string, object>> _resetPushParams = new Queue<Dictionary<string, object>>();
	public CallbackBoolStrDict ShowGUI;
	/// <summary>
	/// Actions that ProcessRequests executes before any request is sent; EnqueueToTop can place
	/// quest actions at the front.
	/// </summary>
	private Queue<ActionBase> _actions = new Queue<ActionBase>();
    /// <summary>
    /// Requests added through AddRequest, sent in insertion order by ProcessRequests and then
    /// cleared.
    /// </summary>
    private List<Request> _requests = new List<Request>();
    /// <summary>
    /// Commands that skip quest checks after a successful action, but only once the tutorial is
    /// completed.
    /// </summary>
    private List<string> _doNotCheckQuestsCommands = new List<string>() { "order", "cancel_unit" };
	/// <summary>
	/// Mission number from the last scan-like command, set by UpdateLastMission; it is -1 when that
	/// command carried no mission.
	/// </summary>
	public int LastScanMission = -1;

    /// <summary>
    /// Maps a "class/object/name" change key to the ids of quests whose start or finish check
    /// depends on it, filled by FillHash. While it is empty, CheckQuests scans every quest; after
    /// that it checks only the quests linked to changed keys.
    /// </summary>
    private Dictionary<string, List<int>> _questsGetHash = new Dictionary<string, List<int>>();
    /// <summary>
    /// Ids of quests that already have a pending start or finish action. CheckQuests and
    /// OnQuestStarted skip them until DequeueQuest or ProcessRequests removes them.
    /// </summary>
    private List<int> _questsInQueue = new List<int>();
    /// <summary>
    /// Commands whose request is flagged immediate_request, unless the action parameters set
    /// ignore_immediate_send.
    /// </summary>
    private List<string> _immediateSendCommands = new List<string> { "buy_spice", "process_url", "skip_tutorial", "clear_mode", "gpgs_quest_reward_request", "battle" };
    public CallbackI QuestCheckedCallback;

	/// <summary>
	/// Quest actions collected during one CheckQuests call; they are moved to the front of _actions
	/// at the end of that call and the lists are cleared.
	/// </summary>
	private List<StartQuestAction> _startQuestActions = new List<StartQuestAction>();
	private List<FinishQuestAction> _finishQuestActions = new List<FinishQuestAction>();

	//Tutorial mission
	private int _shouldLoadTutorialMission = 0;

    //Users
    private string _newUserId = string.Empty;

	#region Filters

	/// <summary>
	/// Acts only after SetFilters(true): it reloads the filter from LibModel, notifies
	/// FilterCallback, then clears the flag so later actions do not reload it again.
	/// </summary>
	private void Filter()
	{
		if (_raiseFilterEvent)
		{
			UpdateFilterAction();

			if (FilterCallback != null)
			{
				FilterCallback();
			}

			SetFilters(false);
		}
	}

	public void SetFilters(bool val)
	{
        _raiseFilterEvent = val;
	}

    /// <summary>
    /// Skipped when forceClientProcessorActionsForTESTS is set, so no SocialConnectionHelper
    /// instance is touched then.
    /// </summary>
    void ResetConnectionFlag()
    {
        if(!forceClientProcessorActionsForTESTS)
            MonoSingleton<SocialConnectionHelper>.instance.ResetConnectionFlag();
    }

	/// <summary>
	/// Rebuilds the filter name and params from LibModel's allowed-action dictionary. The old
	/// filter is always cleared first, so a null dictionary leaves no filter active. Example: keys
	/// "cmd_build" and "object_id"=5 give the name "build" and params {object_id: 5}. If several
	/// keys start with "cmd_", the last one enumerated sets the name.
	/// </summary>
	public void UpdateFilterAction()
	{
		Dictionary<string, object> filter = ClassSingleton<LibModel>.instance.GetAllowedAction();

		ResetFilterAction();

		if (filter != null)
		{
			foreach (string val in filter.Keys)
			{
				if(val.StartsWith("cmd_"))
				{
					_filterActionName = val.Substring("cmd_".Length);
				}
				else
				{
					_filterActionParams.Add(val, filter[val]);
				}
			}
		}
	}

	private void ResetFilterAction()
	{
		_filterActionParams.Clear();
		_filterActionName = string.Empty;
	}

	/// <summary>
	/// Returns true when no filter name is set or the name matches it. "order" is also accepted
	/// while the filter is "finish_production_now".
	/// </summary>
	public bool CheckActionName(string name)
	{
		if (String.IsNullOrEmpty(_filterActionName))
		{
			return true;
		}

		if (name == "order" && _filterActionName == "finish_production_now")
		{
			return true;
		}
		return name == _filterActionName;
	}

	/// <summary>
	/// Returns true when there are no filter params, or when the object_id param is absent (default
	/// -1) or equal to -1; otherwise the id must equal that param. Example: params {object_id: 7}
	/// allow id 7 only.
	/// </summary>
	public bool CheckAllowedId(int id)
	{
		if (_filterActionParams.Count == 0)
		{
			return true;
		}
		int unit_id = (int)DictionaryUtils.GetValueOrDefault(_filterActionParams, ID_PARAM_KEY, -1);
		return (unit_id == -1 || unit_id == id);
	}

    /// <summary>
    /// Returns an empty string when the action is allowed, otherwise an error text that
    /// ApplyModifiers stores as the "code" of the result. The action passes outright if it is
    /// always allowed, if no filter is set, or if it is finish_squad_cooldown while the filter is
    /// on_finish. Any other name that differs from the filter fails. With a matching name, every
    /// filter param must equal the action's value for that key, except that "object_code" is
    /// compared with item_code.
    /// </summary>
    private string FilterAction(Dictionary<string, object> params_, string action_name, string item_code)
	{
		if (_alwaysAllowedActions.Contains(action_name) ||
			String.IsNullOrEmpty(_filterActionName) ||
			(action_name == "finish_squad_cooldown" && _filterActionName == "on_finish"))
		{
			return string.Empty;
		}

		if(action_name != _filterActionName)
		{
			return "Action is not allowed now";
		}

		if (_filterActionParams.Count == 0)
		{
			return string.Empty;
		}

        foreach (KeyValuePair<string, object> pair in _filterActionParams)
        {
			string action_val = string.Empty;

            if (pair.Key == "object_code")
            {
                action_val = item_code;
            }
            else
            {
                // Values are compared as strings, so a boxed int 5 matches a filter value of "5".
                action_val = DictionaryUtils.GetValueOrDefault(params_, pair.Key, string.Empty).ToString();
            }

            // A missing or empty action value fails even when the filter value is itself empty.
            // Example: filter {object_id: 5} with params lacking object_id gives "Wrong action
            // parameters".
            if (String.IsNullOrEmpty(action_val) || action_val != pair.Value.ToString())
            {
                return "Wrong action parameters";
            }
        }

        return string.Empty;
	}

	#endregion Filters

	#region Messages

	/// <summary>
	/// Sets the flag that OnShowGUI checks. A non-null set is queued; null clears the queue, which
	/// is how failures and OnShowGUI itself discard pending messages.
	/// </summary>
	public void SetShowMessage(bool raiseEvent, Dictionary<string, object> params_)
	{
		_raiseShowMessageEvent = raiseEvent;

        if (params_ == null)
        	_showMessageParams.Clear();
        else
        	_showMessageParams.Enqueue(params_);
	}

    /// <summary>
    /// Null params are ignored. Queued params wait until OnRegisterPush runs at the end of the next
    /// action.
    /// </summary>
    public void RegisterPush(Dictionary<string, object> params_ )
    {
        if (params_ != null)
        {
            _registerPushParams.Enqueue(params_);
        }
    }

    public void ResetPush(Dictionary<string, object> params_)
    {
        if (params_ != null)
        {
            _resetPushParams.Enqueue(params_);
        }
    }

    void ClearPushes()
    {
        _registerPushParams.Clear();
        _resetPushParams.Clear();
    }

    /// <summary>
    /// Drains both push queues. On success every entry goes to PushManager; on failure only entries
    /// whose "force" is true do, and the rest are dropped. Register entries are handled before
    /// reset entries.
    /// </summary>
    void OnRegisterPush(bool success)
    {
        while (_registerPushParams.Count > 0)
        {
            Dictionary<string, object> parms = _registerPushParams.Dequeue();
            // When present, "force" is unboxed directly, so it must be stored as a bool.
            bool force = success || (bool)DictionaryUtils.GetValueOrDefault(parms, "force", false);
            if (force)
            {
                MonoSingleton<PushManager>.instance.RegisterPush(parms);
            }
        }
        while (_resetPushParams.Count > 0)
        {
            Dictionary<string, object> parms = _resetPushParams.Dequeue();
            bool force = success || (bool)DictionaryUtils.GetValueOrDefault(parms, "force", false);
            if (force)
            {
                MonoSingleton<PushManager>.instance.ResetPush(parms);
            }
        }
    }

	/// <summary>
	/// Runs only when a message was requested. Each queued set that has a "form" key is passed to
	/// ShowGUI, with that value's string as the form name; then the flag and the queue are cleared.
	/// Sets without "form", or every set when ShowGUI is null, are discarded.
	/// </summary>
	void OnShowGUI()
	{
		if (_raiseShowMessageEvent)
		{
			while (_showMessageParams.Count > 0)
			{
                Dictionary<string, object> parms = _showMessageParams.Dequeue();
				if (ShowGUI != null && parms.ContainsKey("form"))
				{
					ShowGUI(parms["form"].ToString(), parms);
				}
			}

			SetShowMessage(false, null);
		}
	}

	#endregion

	/// <summary>
	/// Runs command method on the item with this config code at state. Classes are scanned from the
	/// last entry backwards, so later classes take priority. Within a class the exact state is
	/// tried first, then the state-independent "-1" entry. Example: with classes
	/// {"building","factory"} and the method defined only under building/-1, factory is tried and
	/// misses, then building matches with state -1. Returns ApplyModifiers' result; a "bad action"
	/// error under key "1" when no class defines the command; or the exception message under key
	/// "1:".
	/// </summary>
	public Dictionary<string, object> Exec(int code, string method, int state, Dictionary<string, object> parameters, bool sendRequestAndCommit = true, SyncData.SystemRequest request = null)
	{
		Dictionary<string, object> modifiers = new Dictionary<string, object>();

        try
        {
            Dictionary<string, object> item = GetConfigItemByCode(code);

            if (item == null)
            {
                Debug.LogError(code);
            }

            string[] classes = item["classes"] as string[];
            // The "actions" config is nested as class name, then state key, then command name;
            // ApplyModifiers reads the modifier array at that same path.
            Dictionary<string, object> actions = Config.instance.Value<Dictionary<string, object>>("actions");

            for (int i = classes.Length - 1; i >= 0; i--)
            {
                foreach (KeyValuePair<string, object> pair in actions)
                {
                    if (pair.Key == classes[i])
                    {
                        Dictionary<string, object> states = pair.Value as Dictionary<string, object>;

                        if (state != -1 && TryFindCommandForState(method, state, states))
                        {
                            return ApplyModifiers(item, pair.Key, state, method, parameters, request, sendRequestAndCommit);
                        }
                        else if (TryFindCommandForState(method, -1, states))
                        {
                            return ApplyModifiers(item, pair.Key, -1, method, parameters, request, sendRequestAndCommit);
                        }
                    }
                }
            }

            Dictionary<string, object> error = new Dictionary<string, object>{
                {"code", "bad action"}
            };

            modifiers = new Dictionary<string, object> {
                {"1" , error}
            };
        }
        catch (Exception ex)
        {
            fxLog.Error(ex);

            Dictionary<string, object> error = new Dictionary<string, object>{
                {"exception", ex.Message}
            };

            modifiers = new Dictionary<string, object> {
                {"1:", error}
            };
        }

        return modifiers;
	}

	/// <summary>
	/// True when states has a key equal to the decimal string of state and that entry's commands
	/// include cmd. Example: state 3 matches key "3", and state -1 matches "-1".
	/// </summary>
	private bool TryFindCommandForState(string cmd, int state, Dictionary<string, object> states)
	{
        bool founded = false;

        foreach (KeyValuePair<string, object> pair2 in states)
        {
            if (pair2.Key.CompareTo(state.ToString()) == 0)
            {
                Dictionary<string, object> commands = pair2.Value as Dictionary<string, object>;

                foreach (KeyValuePair<string, object> pair3 in commands)
                {
                    if (pair3.Key == cmd)
                    {
                        founded = true;
                        break;
                    }
                }

                if (founded) break;
            }
        }

        return founded;
	}

    /// <summary>
    /// Reads one value from the "review_opts" config and returns defaultValue when the section or
    /// the key is missing. The stored value is cast to T, so its boxed type must match T.
    /// </summary>
    public static T GetReviewOpts<T>(string param, T defaultValue)
    {
        Dictionary<string, object> opts = Config.instance.Value<Dictionary<string, object>>("review_opts");

        if (opts == null)
        {
            return defaultValue;
        }

        return (T)DictionaryUtils.GetValueOrDefault(opts, param, defaultValue);
    }

	/// <summary>
	/// The config getters below each read one entry by code or name from a named config section;
	/// int codes are turned into their decimal strings to form the key.
	/// </summary>
	public static Dictionary<string, object> GetConfigItemByCode(int code)
	{
		return GetConfigItemByCode(code.ToString());
	}

	public static Dictionary<string, object> GetConfigItemByCode(string code)
	{
		return Config.instance.Value<Dictionary<string, object>>("items", code);
	}

	public static Dictionary<string, object> GetConfigCampaignMissionByCode(string code)
	{
		return Config.instance.Value<Dictionary<string, object>>("campaign_missions", code);
	}

	public static Dictionary<string, object> GetConfigUnitSpecialByCode(int code)
	{
		return Config.instance.Value<Dictionary<string, object>>("units_specials", code.ToString());
	}

    public static Dictionary<string, object> GetConfigUnitByCode(int code)
    {
        return Config.instance.Value<Dictionary<string, object>>("units", code.ToString());
    }

	/// <summary>
	/// Tries "units", "heroes", "heroes_perks" and "units_specials" in that order and returns the
	/// first entry found, or null.
	/// </summary>
	public static Dictionary<string, object> GetConfigAllUnitsByCode(int code)
	{
		var item = Config.instance.Value<Dictionary<string, object>>("units", code.ToString());
		if (item == null)
		{
			item = Config.instance.Value<Dictionary<string, object>>("heroes", code.ToString());
		}
		if (item == null)
		{
			item = Config.instance.Value<Dictionary<string, object>>("heroes_perks", code.ToString());
		}
		if (item == null)
		{
			item = Config.instance.Value<Dictionary<string, object>>("units_specials", code.ToString());
		}
		return item;
	}
    
	/// <summary>
	/// True only when Config exists and its class-to-code map lists code under "hero_perks";
	/// IsHeroByCode does the same check under "hero".
	/// </summary>
	public static bool IsHeroPerkByCode(string code)
	{
		return MonoSingleton<Config>.isInstantinated && Config.instance.classToCode.ContainsKey("hero_perks") && 
			Config.instance.classToCode["hero_perks"].Contains(code);
	}
	public static bool IsHeroByCode(string code)
	{
		return MonoSingleton<Config>.isInstantinated && Config.instance.classToCode.ContainsKey("hero") && Config.instance.classToCode["hero"].Contains(code);
	}

    public static Dictionary<string, object> GetConfigMissionDialogByCode(int code)
    {
        return Config.instance.Value<Dictionary<string, object>>("mission_dialogs", code.ToString());
    }

    public static Dictionary<string, object> GetConfigRecAchDialogByCode(int code)
    {
        return Config.instance.Value<Dictionary<string, object>>("recommended_ach_dialogs", code.ToString());
    }

	public static Dictionary<string, object> GetConfigHeroByCode(int code)
	{
		return Config.instance.Value<Dictionary<string, object>>("heroes", code.ToString());
	}

	public static Dictionary<string, object> GetConfigHeroPerkByCode(int code)
	{
		return Config.instance.Value<Dictionary<string, object>>("heroes_perks", code.ToString());
	}

	public static Dictionary<string, object> GetConfigQuestByCode(int code)
    {
        return Config.instance.Value<Dictionary<string, object>>("quests", code.ToString());
    }

    public static Dictionary<string, object> GetConfigLevelsByCode(int code)
    {
        return Config.instance.Value<Dictionary<string, object>>("levels", code.ToString());
    }

    public static Dictionary<string, object> GetConfigLeaderboardByName(string name)
    {
        return Config.instance.Value<Dictionary<string, object>>("leaderboards", name);
    }

    public static Dictionary<string, object> GetConfigUrlsByName(string name)
    {
        return Config.instance.Value<Dictionary<string, object>>("urls", name);
    }

    /// <summary>
    /// Reads the code stored for unitClass under the user's upgrades, then returns that unit's
    /// configured "level". A missing unit config or level gives 1.
    /// </summary>
    public static int GetUnitLevelByClass(int unitClass)
    {
        int unitCode = ClassSingleton<LibModel>.instance.Get("user", "upgrades", unitClass.ToString());
        Dictionary<string, object> unit = GetConfigUnitByCode(unitCode);
        if (unit == null)
        {
            return 1;
        }
        return (int)DictionaryUtils.GetValueOrDefault(unit, "level", 1);
    } 

    /// <summary>
    /// Return configuration item for a feature by name.
    /// </summary>
    /// <returns>The feature by name.</returns>
    /// <param name="name">Name.</param>
    public static Dictionary<string, object> GetFeatureByName(string name)
    {
        // Returns null until Config exists and has finished loading.
        if (MonoSingleton<Config>.isInstantinated && Config.instance.ConfigLoaded)
        {
            return Config.instance.Value<Dictionary<string, object>>("features", name);
        }
        return null;
    }

    public static Dictionary<string, object> GetConfigConstantByCode(string code)
    {
        return Config.instance.Value<Dictionary<string, object>>("constants", code);
    }

    /// <summary>
    /// Runs each modifier configured for class_/state/cmd through LibModifiers. A non-null result
    /// is an error, keyed by its index, so an empty dictionary means success. On success outside
    /// dry mode, the pending changes become a queued request, the model is committed and the
    /// follow-ups run. When errors are returned, the model is rolled back. The action type comes
    /// from config only when the request is sent and committed.
    /// </summary>
    private Dictionary<string, object> ApplyModifiers(Dictionary<string, object> item, string class_, int state, string cmd, Dictionary<string, object> parameters, SyncData.SystemRequest request, bool sendRequestAndCommit = true)
	{
		Dictionary<string, object> modifiers = new Dictionary<string, object>();

        try
		{
            ActionType actionType = ActionType.user;
            ActionType actionTypeByConfig = GetActionType(cmd);
            if (sendRequestAndCommit)
            {
                // Action without commit and send to the server is automatically ActionType.user.
                actionType = actionTypeByConfig;
            }
			// LastScanMission is updated before filtering, so it changes even when the filter then
			// rejects the command.
			UpdateLastMission(cmd, parameters);
			string errorMsg = FilterAction(parameters, cmd, item["code"].ToString());

			// Commands typed auto in config bypass the filter; otherwise a filter error skips
			// every modifier and becomes the single result under "0".
			if (actionTypeByConfig == ActionType.auto || string.IsNullOrEmpty(errorMsg)) // Apply modifiers for server and for view
			{
				Dictionary<string, object>[] actionModifiers = Config.instance.Value<Dictionary<string, object>[]>("actions", class_, state.ToString(), cmd);
				if (actionModifiers != null && actionModifiers.Length > 0)
				{

					int i = 0;
					foreach (Dictionary<string, object> modifier in actionModifiers)
					{
						// The index i also advances for null results, so keys follow positions in
						// the config array. Example: only the third modifier failing gives key
						// "2".
						Dictionary<string, object> newModifier = ClassSingleton<LibModifiers>.instance.ExecuteModifier(modifier, parameters, item);
						if (newModifier != null)
						{
							modifiers.Add(i.ToString(), newModifier);
						}
						i++;
					}
				}
				else
				{
					// An action with no modifiers leaves the result empty and is treated as a
					// success.
					fxLog.Warn(this, string.Format("Action without modifiers class={0}, state={1}, cmd={2}", class_, state, cmd));
				}
			}
			else
			{
				modifiers.Add("0", new Dictionary<string, object> { { "code", errorMsg } });
			}

			// Success path. In dry mode nothing here runs: no request is built, committed or
			// rolled back.
			if (!ClassSingleton<LibModel>.instance.DryMode && modifiers.Count == 0)
			{
                if( request == null )
                {
                    request = new SyncData.SystemRequest();
                }

                // need_world is moved out of the parameters into the request, so it is not
                // repeated in the action data; when absent the request gets 0.
                if( parameters.ContainsKey("need_world") )
                {
                    request.need_world = (int)parameters["need_world"];
                    parameters.Remove("need_world");
                }
                else
                {
                    request.need_world = 0;
                }

                request.user_id = MonoSingleton<UserInfo>.instance.uniqueIdentifier;

                if( MonoSingleton<UserInfo>.instance.userName != null )
                {
                    request.name = MonoSingleton<UserInfo>.instance.userName;
                }

                request.actions = new List<Dictionary<string, object>>();

                Dictionary<string, object> reqData = new Dictionary<string, object>();

                reqData[ "cmd" ] = cmd;
                // cmd and object_code are set first, and parameters with the same keys are
                // skipped, so they cannot override these two.
                reqData[ "object_code" ] = (int)item[ "code" ];

                foreach(KeyValuePair<string, object> pair in parameters)
                {
                    if(!reqData.ContainsKey( pair.Key ) )
                    {
                        reqData.Add( pair.Key, pair.Value );
                    }
                }

                // Parameters may supply their own "changes"; otherwise the model's pending server
                // changes are attached.
                if(!reqData.ContainsKey("changes") )
                {
                    reqData.Add( "changes", ClassSingleton<LibModel>.instance.GetChangesForServer() );
                }

                request.actions.Add( reqData );

                // Taken before Commit. The quest and level-up checks below use these changes.
                Changes changesView = ClassSingleton<LibModel>.instance.GetChangesForView();
                
				if (sendRequestAndCommit)
				{

				    // When present, ignore_immediate_send is unboxed directly and must be a bool.
				    bool ignore_immediate_send = (bool)(DictionaryUtils.GetValueOrDefault(parameters, "ignore_immediate_send", false));
				    if (_immediateSendCommands.Contains(cmd) && (ignore_immediate_send == false))
				    {
				        request.immediate_request = true;
				    }

					// The request is only queued here; ProcessRequests sends it.
					AddRequest(request, actionType);
                
					ClassSingleton<LibModel>.instance.Commit();
				}
				
				// Filter, message, push and new-user-id handling run even when
				// sendRequestAndCommit is false.
				Filter();
                OnShowGUI();
                OnRegisterPush(true);

                if (MonoSingleton<App>.instance.AppState == AppState.Builder)
                {
                    // In Builder state the parameters must carry an int "at" (copied into reqData
                    // above); it is passed to the quest and level-up actions.
                    int at = (int)reqData["at"];
					if (sendRequestAndCommit || forceClientProcessorActionsForTESTS)
					{
						// Commands in _doNotCheckQuestsCommands skip quest checks only after the
						// tutorial is completed; level-up is checked in either case.
						if (!_doNotCheckQuestsCommands.Contains(cmd) || !ClassSingleton<LibModel>.instance.TutorialCompleted())
						{
							CheckQuests(changesView, at, sendRequestAndCommit);
						}
						TryLevelUp(changesView, at);
					}
                }
                // A pending user id switch restarts the app here, after all other follow-ups.
                CheckNewUserId();
			}
			else if (!ClassSingleton<LibModel>.instance.DryMode && modifiers.Count > 0)
			{
				// Failure path. Without sendRequestAndCommit or the test flag, the errors are
				// returned and no state is reset or rolled back.
				if (sendRequestAndCommit || forceClientProcessorActionsForTESTS)
				{
                    // The pending filter reload, queued messages and non-forced pushes are
                    // discarded before the rollback.
                    ResetConnectionFlag();
					SetFilters(false);
					SetShowMessage(false, null);
                    OnRegisterPush(false);

					// Rollback temporary changes in save file
					ClassSingleton<LibModel>.instance.Rollback();

					string[] classes = DictionaryUtils.GetValueOrDefault(item, "classes", null) as string[];
					// The factory case needs int "object_id" and "at" parameters; its
					// StopProductionAction runs immediately, after the rollback.
					if (cmd == "on_finish" && state == 3 && classes != null && Array.IndexOf(classes, "factory") != -1)
					{
						//Special case: user is trying to apply action, but not enough resources - so switch production to the basic resource
						var action = new StopProductionAction((int)item["code"], state, (int)parameters[ID_PARAM_KEY], (int)parameters["at"]);
						action.ExecuteImmediate();
					}
					else
					{
						fxLog.Debug(this, string.Format("Error during action executing. Action is {0}", cmd));
						foreach (KeyValuePair<string, object> pair in modifiers)
						{
							Dictionary<string, object> modifier = pair.Value as Dictionary<string, object>;
							fxLog.Debug(this, string.Format("Error is {0}", modifier != null ? modifier.ToPrettyString() : string.Empty));
						}
					}

					// A failed battle restarts the app when an App instance exists.
					if (cmd == "battle" && MonoSingleton<App>.isInstantinated)
					{
						MonoSingleton<App>.instance.RestartApp(false);
					}
				}
			}
		}
		catch (Exception ex)
		{
            // Any exception clears filter, message and push state. The model is rolled back only
            // if modifiers were already collected, and the message is added under "exception" so
            // the result is never empty.
            ResetConnectionFlag();
			SetFilters(false);
			SetShowMessage(false, null);
            ClearPushes();

			if (!ClassSingleton<LibModel>.instance.DryMode && modifiers.Count > 0)
			{
				ClassSingleton<LibModel>.instance.Rollback();
			}
			fxLog.Error(ex);
			modifiers.Add("exception", new Dictionary<string, object> { { "exception", ex.Message } });
		}

        return modifiers;
	}
	
	/// <summary>
	/// Acts only outside dry mode, and only for scan, replay, process_url, or create_cc_cmd
	/// wrapping a "scan" cmd. It stores the "mission" parameter parsed from its string form, or -1
	/// if absent. Example: mission "12" and mission 12 both give 12. Other commands leave
	/// LastScanMission unchanged.
	/// </summary>
	public void UpdateLastMission(string cmd, Dictionary<string, object> parameters)
	{		
		if (!ClassSingleton<LibModel>.instance.DryMode)
		{
			if (cmd == "scan" || cmd == "replay" || cmd == "process_url" || (cmd == "create_cc_cmd" && parameters.ContainsKey("cmd") && parameters["cmd"].ToString()=="scan"))
			{
				if (parameters.ContainsKey("mission"))
				{
					LastScanMission = int.Parse(parameters["mission"].ToString());
				}
				else
				{
					LastScanMission = -1;
				}
			}
		}
    }

	public void EnqueueAction(ActionBase action)
	{
		_actions.Enqueue(action);
	}

	/// <summary>
	/// Executes queued actions first, in queue order; actions enqueued while they run are picked up
	/// by the same loop. Then sends the requests in the order they were added, clears them and the
	/// queued-quest list, and triggers any pending tutorial mission. Finally, when applyChanges is
	/// set, LibModel notifies about all changes.
	/// </summary>
	public void ProcessRequests(bool applyChanges)
	{
		while (_actions.Count > 0)
		{
			ActionBase action = _actions.Dequeue();
			action.ExecuteImmediate();
		}

		for (int i = 0; i < _requests.Count; ++i)
		{
			Request request = _requests[i];
            MonoSingleton<App>.instance.SendRequest(request.Data, request.Type);
		}

		_requests.Clear();
        _questsInQueue.Clear();

        //Generate request with tutorial mission
        LoadTutorialMission();

        if (applyChanges)
        {
		    ClassSingleton<LibModel>.instance.NotifyAboutAllChanges();
        }
	}

    public void AddRequest(SyncData.SystemRequest data, ActionType type)
	{
        _requests.Add(new Request(data, type));
	}

	/// <summary>
	/// On the first user stats "exp" or "level" change, runs LevelUpAction.Execute with true as its
	/// first argument and, only if that returns no error, again with false. At most one level-up is
	/// attempted per call.
	/// </summary>
	private void TryLevelUp(Changes changes, int at)
	{
		for (int i = 0; i < changes.Count; ++i)
		{
			ChangeValue change = changes[i];
			if (change.Class == "user" && change.Object == "stats")
			{
				if (change.Name == "exp" || change.Name == "level")
				{
					LevelUpAction action = new LevelUpAction(at);
					string errMsg = action.Execute(true, true, true, true);
					if (String.IsNullOrEmpty(errMsg))
					{
						action.Execute(false, true, true, true);
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Outside dry mode, and only when the units limit or units_limit_last_at changed, visits every
	/// map entry whose key parses as an int. Each factory whose "stopped" value is 1 gets a
	/// ResumeProductionAction, which uses the same two-step Execute pattern as TryLevelUp.
	/// </summary>
	private void TryResumeProduction(Changes changes, int at)
	{
		if (!ClassSingleton<LibModel>.instance.DryMode)
		{
			bool unitCountChanged = false;
			for (int i = 0; i < changes.Count; ++i)
			{
				ChangeValue change = changes[i];
				if (change.Class == "user" && change.Object == "limits" && change.Name == "units" ||
				    change.Class == "user" && change.Object == "other" && change.Name == "units_limit_last_at")
				{
					unitCountChanged = true;
					break;
				}
			}
			if (unitCountChanged)
			{
				var world = ClassSingleton<LibModel>.instance.world;
				foreach (KeyValuePair<string, object> pair in world["map"] as Dictionary<string, object>)
				{
					bool isStopped = false;
					int mapCode = int.Parse(pair.Key);
					int itemID = ClassSingleton<LibModel>.instance.Get("map", mapCode.ToString(), "code");
					Dictionary<string, object> itemConf = LibProcessor.GetConfigItemByCode(itemID);
					string[] classes = DictionaryUtils.GetValueOrDefault(itemConf, "classes", null) as string[];
					if (classes != null && Array.IndexOf(classes, "factory") != -1)
					{
						int stopped = ClassSingleton<LibModel>.instance.Get("map", mapCode.ToString(), "stopped");
						if (stopped == 1)
						{
							isStopped = true;
						}
					}
					if (isStopped)
					{
						int state = ClassSingleton<LibModel>.instance.Get("map", mapCode.ToString(), "state");
						var action = new ResumeProductionAction(itemID, state, mapCode, at);
						string errMsg = action.Execute(true, true, true, true);
						if (String.IsNullOrEmpty(errMsg))
						{
							action.Execute(false, true, true, true);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// With an empty hash or null changes, runs a full scan and rebuilds the hash: it tries to
	/// start each configured quest not already at status 1, then tries to finish each world quest
	/// at status 1, skipping quests FilterQuest rejects or that are already queued. Otherwise it
	/// checks only quests linked to a changed key, once each: those at status 1 are finished and
	/// the rest started, and QuestCheckedCallback fires for each failed attempt. Collected actions
	/// are then moved to the front of _actions.
	/// </summary>
	public void CheckQuests(Changes changes, int at, bool sendRequestAndCommit = true)
	{
		Dictionary<string, object> quests = null;
		if (ClassSingleton<LibModel>.instance.world.ContainsKey("quests"))
		{
			quests = ClassSingleton<LibModel>.instance.world["quests"] as Dictionary<string, object>;
		}
		Dictionary<string, object> config = Config.instance.Value<Dictionary<string, object>>("quests");
		if (_questsGetHash.Count == 0 || changes == null)
		{
			_questsGetHash.Clear();
			if (config != null)
			{
				foreach (var pair in config)
				{
					// Quests already at status 1 are left for the finish loop below.
					if (quests != null && quests.ContainsKey(pair.Key) && ClassSingleton<LibModel>.instance.Get("quests", pair.Key, "status") == 1)
					{
						continue;
					}

					int questID = int.Parse(pair.Key);

					if (!this.FilterQuest(questID))
					{
						continue;
					}

					if (_questsInQueue.Contains(questID))
					{
						continue;
					}

					TryStartQuest(questID, at, sendRequestAndCommit);
				}
			}
			if (quests != null)
			{
				foreach (var pair in quests)
				{
					Dictionary<string, object> quest = pair.Value as Dictionary<string, object>;
					if (!quest.ContainsKey("status") || (int)quest["status"] != 1) //Status must be 1
					{
						continue;
					}
					int questID = int.Parse(pair.Key);

					if (!this.FilterQuest(questID))
					{
						continue;
					}

					if (_questsInQueue.Contains(questID))
					{
						continue;
					}
					TryFinishQuest(questID, at, sendRequestAndCommit);
				}
			}
		}
		else
		{
			ChangeValue[] changes_array = changes.ToArray();
			List<int> alredyChecked = new List<int>();
			var result = false;
			for (int i = 0; i < changes_array.Length; ++i)
			{
				ChangeValue change = changes_array[i];
				
				// Change key in class/object/name form, looked up in the hash that FillHash builds
				// from actions' UniqueGets.
				string key = String.Format("{0}/{1}/{2}", change.Class, change.Object, change.Name);
				if (!_questsGetHash.ContainsKey(key))
				{
					continue;
				}
				
				List<int> codes = _questsGetHash[key];
				foreach (int code in codes)
				{
					if (alredyChecked.Contains(code) || _questsInQueue.Contains(code))
					{
						continue;
					}
					alredyChecked.Add(code);
					Dictionary<string, object> quest = DictionaryUtils.GetValueOrDefault(quests, code.ToString(), null) as Dictionary<string, object>;
					if (quest != null && (int)DictionaryUtils.GetValueOrDefault(quest, "status", 0) == 1) //Status must be 1
					{
						result = TryFinishQuest(code, at, sendRequestAndCommit);
					}
					else
					{
						result = TryStartQuest(code, at, sendRequestAndCommit);
					}
					if (!result)
					{
						OnQuestChecked(code);
					}
				}
			}
		}

		// Each EnqueueToTop puts an action at the very front, so iterating backwards keeps
		// collection order, and start actions, pushed last, run before finish actions. Example:
		// finish [F0,F1] and start [S0] give S0, F0, F1, then the older actions.
		for (int i = _finishQuestActions.Count - 1; i >= 0; --i)
		{
			this.EnqueueToTop(_finishQuestActions[i]);
		}
		for (int i = _startQuestActions.Count - 1; i >= 0; --i)
		{
			this.EnqueueToTop(_startQuestActions[i]);
		}

		_finishQuestActions.Clear();
		_startQuestActions.Clear();
	}

	public void ClearQuestsHash()
	{
		_questsGetHash.Clear();
	}

	/// <summary>
	/// A FilterQuestAction with no error text allows the quest. With an error, the quest is still
	/// allowed when the single error has code "nodata"; any other error, or more than one, rejects
	/// it.
	/// </summary>
	public bool FilterQuest(int questCode)
	{
		FilterQuestAction action = new FilterQuestAction(questCode);

		var res = action.Execute(true, true, true, true);
		if (!String.IsNullOrEmpty(res))
		{
			if (action.errors.Count == 1)
			{
				var err = action.GetFirstError();
				if (action.ErrorCode(err) == "nodata")
				{
					return true;
				}
				return false;
			}
			return false;
		}
		return true;
	}

	private void OnQuestChecked(int questId)
	{
		if (QuestCheckedCallback != null)
		{
			QuestCheckedCallback(questId);
		}
	}

	/// <summary>
	/// Rebuilds the queue with action first and the existing actions after it in their old order;
	/// the cost grows with queue length.
	/// </summary>
	private void EnqueueToTop(ActionBase action)
	{
		List<ActionBase> actions = new List<ActionBase>();
		while (_actions.Count > 0)
		{
			actions.Add(_actions.Dequeue());
		}
		actions.Insert(0, action);
		for (int i = 0; i < actions.Count; ++i)
		{
			this.EnqueueAction(actions[i]);
		}
	}

	/// <summary>
	/// Notifies listeners, then tries to finish the quest at once unless it already has a pending
	/// action.
	/// </summary>
	public void OnQuestStarted(int questId, int at, bool sendAndCommint)
	{
        if (QuestStartedCallback != null)
        {
            QuestStartedCallback(questId);
        }
        if (!_questsInQueue.Contains(questId))
        {
            TryFinishQuest(questId, at, sendAndCommint);
        }
	}

	public void OnQuestFinished(int questId)
	{
		if (QuestFinishedCallback != null)
        {
            QuestFinishedCallback(questId);
        }
	}

	/// <summary>
	/// Calls Execute(true, false, false, true) and records the action's UniqueGets in the hash
	/// whether or not it succeeds, so the quest is checked again when those values change. On
	/// success the action keeps sendRequestAndCommit, waits for CheckQuests to enqueue it, and the
	/// quest is marked queued. TryFinishQuest follows the same pattern with FinishQuestAction.
	/// </summary>
	private bool TryStartQuest(int questId, int at, bool sendRequestAndCommit)
	{
		StartQuestAction action = new StartQuestAction(questId, at);
		var error = action.Execute(true, false, false, true);
		this.FillHash(questId, action);
		if (String.IsNullOrEmpty(error))
		{
			action.SendAndCommit = sendRequestAndCommit;
			_startQuestActions.Add(action);
			_questsInQueue.Add(questId);
			return true;
		}
		return false;
	}

	/// <summary>
	/// Adds questId under each of the action's UniqueGets keys, creating lists as needed and never
	/// adding the same id twice to one key.
	/// </summary>
	private void FillHash(int questId, ActionBase action)
	{
		if (action.UniqueGets == null)
		{
			return;
		}
		for (int i = 0; i < action.UniqueGets.Length; ++i)
		{
			string changeKey = action.UniqueGets[i];

			if (!_questsGetHash.ContainsKey(changeKey))
			{
				_questsGetHash.Add(changeKey, new List<int>() { questId });
			}
			else if (!_questsGetHash[changeKey].Contains(questId))
			{
				_questsGetHash[changeKey].Add(questId);
			}
		}
	}

	private bool TryFinishQuest(int questId, int at, bool sendRequestAndCommit)
	{
		FinishQuestAction action = new FinishQuestAction(questId, at);
		var error = action.Execute(true, false, false, true);
		this.FillHash(questId, action);
		if (String.IsNullOrEmpty(error))
		{
			action.SendAndCommit = sendRequestAndCommit;
			_finishQuestActions.Add(action);
			_questsInQueue.Add(questId);
			return true;
		}
		return false;
	}

	/// <summary>
	/// The "action_types" config maps ActionType names to command arrays. Returns the first key
	/// that lists cmd and parses as an ActionType; returns user when there is none or the config is
	/// missing.
	/// </summary>
	public ActionType GetActionType(string cmd)
	{
		Dictionary<string, object> actionTypes = Config.instance.Value<Dictionary<string, object>>("action_types");
		if (actionTypes != null)
		{
            foreach (KeyValuePair<string, object> pair in actionTypes)
			{

				string[] cmds = actionTypes[pair.Key] as string[];
				if (cmds != null && Array.IndexOf(cmds, cmd) != -1)
				{
			        ActionType actionType = ActionType.user;
   					if (EnumUtils.TryParse(pair.Key, out actionType))
			        {
			            return actionType;
			        }
				}
			}
		}
		return ActionType.user;
	}

	/// <summary>
	/// Removes the quest from the pending set so that CheckQuests and OnQuestStarted consider it
	/// again.
	/// </summary>
	public void DequeueQuest(int questId)
	{
		_questsInQueue.Remove(questId);
	}

    /// <summary>
    /// Reads from LibModel the unit code for class 40100 and returns that config item's "level".
    /// </summary>
    public int cc_level()
    {
		int ccCode = ClassSingleton<LibModel>.instance.GetUnitCodeByClass(40100);
		return (int)GetConfigItemByCode(ccCode)["level"];
    }

	/// <summary>
	/// Returns the user stats level from LibModel's own world, or 0 when LibModel or that world is
	/// not ready or the read throws.
	/// </summary>
	public int level()
	{
		try
		{
			if (ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.instance.OurWorldLoaded())
            {
		    return ClassSingleton<LibModel>.instance.GetFromOurWorldNoDry("user", "stats", "level");
		    }
		}
		catch (Exception ex)
		{
			fxLog.Error(ex);
		}
		return 0;
	}

	/// <summary>
	/// Returns 0 while a sync is in progress. It reads the item code from user upgrades "40100"; in
	/// battle or replay it reads from the opponent world instead, from map entry "1" when a battle
	/// map view exists and is not PVP, otherwise from the opponent's upgrades. Returns that item's
	/// configured level, or 0 when the item or level is missing.
	/// </summary>
	public int current_view_cc_level()
	{
		if (MonoSingleton<App>.instance.IsSyncInProgress)
		{
			return 0;
		}

		int ccCode = ClassSingleton<LibModel>.instance.Get("user", "upgrades", "40100");

		if (MonoSingleton<App>.instance.BattleOrReplay())
        {
			if (MonoSingleton<App>.instance.BattleMapView != null && !MonoSingleton<App>.instance.BattleMapView.PVP)
			{
			    ccCode = ClassSingleton<LibModel>.instance.GetFromOpponentWorldNoDry("map", "1", "code");
			}
			else
			{
				ccCode = ClassSingleton<LibModel>.instance.GetFromOpponentWorldNoDry("user", "upgrades", "40100");
			}
        }

		Dictionary<string, object> ccItem = GetConfigItemByCode(ccCode);
		if (ccItem == null)
		{
			return 0;
		}
		return (int)DictionaryUtils.GetValueOrDefault(ccItem, "level", 0);
	}
	
	public int fame()
	{
		return ClassSingleton<LibModel>.instance.GetFromOurWorldNoDry("user", "stats", "fame");
	}

	/// <summary>
	/// Remembers mission for LoadTutorialMission only when FilterAction allows this command with
	/// these parameters; otherwise resets it to 0.
	/// </summary>
	public void ShouldLoadTutorialMission(int mission, Dictionary<string, object> params_, string cmd, string item_code)
	{
		string errorMsg = FilterAction(params_, cmd, item_code);

		if (String.IsNullOrEmpty(errorMsg))
		{
			_shouldLoadTutorialMission = mission;
		}
		else
		{
			_shouldLoadTutorialMission = 0;
		}
	}

	/// <summary>
	/// Does nothing once the tutorial is completed or when GetSendClearOnComplete returns 0.
	/// Otherwise it builds a tutorial replay response and has App receive it again.
	/// </summary>
	public void LoadTutorialReplay()
	{
		if (ClassSingleton<LibModel>.instance.TutorialCompleted() || ClassSingleton<LibModel>.instance.GetSendClearOnComplete() == 0)
		{
			return;
		}
		MonoSingleton<App>.instance.CreateResponseWithTutorialReplay();
		MonoSingleton<App>.instance.ReReceiveLastResponse(false, true);
	}

	/// <summary>
	/// Called at the end of ProcessRequests. When the TutorialLessRequests feature is on and a
	/// mission is pending, it builds a response with that mission as the opponent, clears the
	/// pending mission, then has App receive the response again.
	/// </summary>
	public void LoadTutorialMission()
	{
		if (!Feature.TutorialLessRequests())
			return;
		
		if (_shouldLoadTutorialMission > 0)
		{
			MonoSingleton<App>.instance.CreateResponseWithOpponent(_shouldLoadTutorialMission.ToString());
			_shouldLoadTutorialMission = 0;
			MonoSingleton<App>.instance.ReReceiveLastResponse(false, true);
		}
	}

    /// <summary>
    /// Only stores the id; the restart happens in CheckNewUserId after the next successful action.
    /// </summary>
    internal void SetNeedNewUserId(string new_id)
    {
        _newUserId = new_id;
    }

    internal void CheckNewUserId()
    {
        // Returns early without an App instance or a pending id; after requesting the restart the
        // id is cleared, so the restart is requested once.
        if( !MonoSingleton<App>.isInstantinated || String.IsNullOrEmpty(_newUserId))
        {
            return;
        }
        
        MonoSingleton<App>.instance.setNewPreferedIdAndRestart(_newUserId);
        _newUserId = string.Empty;
    }
}

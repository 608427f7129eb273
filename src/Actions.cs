/*
 * Defines the client's game actions. Each class derives from ActionBase (SaveBattleAction through
 * BattleAction), names itself through ActionName and stores its inputs with AddParameter in its
 * constructor. Several actions override Execute to force a dry run, with the arguments true,
 * false, true. Their cost, experience and energy properties then read the resulting DryChanges
 * entries and derive amounts from the old and new values. These properties return null or 0 until
 * DryChanges holds a matching entry. FinishQuestAction wraps the base ExecuteImmediate with quest
 * bookkeeping whenever LibModel is not in DryMode. OrderAction.UnitsInQueue reads a factory's
 * queue fields from LibModel into one static list.
 */
using System.Collections.Generic;

/// <summary>
/// Выполнение квеста
/// </summary>
public class ExecuteQuestAction : ActionBase
{
    /// <summary>
    /// Uses the fixed base code, state -1 and object id 1, the same arguments as the other
    /// account-level actions here, so the quest is identified only by the quest_id parameter.
    /// </summary>
    public ExecuteQuestAction(int questId) : base(40101, -1, 1)
    {
        AddParameter("quest_id", questId);
    }

    /// <summary>
    /// This name is the only difference from FilterQuestAction, which builds exactly the same
    /// quest_id parameter.
    /// </summary>
    public override string ActionName
    {
        get { return "execute_quest"; }
    }
}

public class FilterQuestAction : ActionBase
{
    /// <summary>
    /// The parameters are identical to those of ExecuteQuestAction, and only ActionName tells the
    /// two apart.
    /// </summary>
    public FilterQuestAction(int questId) : base(40101, -1, 1)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName
    {
        get { return "filter_quest"; }
    }
}

public class FinishGenerationAction : ActionBase
{
    /// <summary>
    /// Adds no parameters of its own, so the request carries only what the base constructor sets
    /// up.
    /// </summary>
    public FinishGenerationAction() : base(40101, -1, 1)
    {
    }

    public override string ActionName
    {
        get { return "finish_generation"; }
    }
}

public class FinishNowAction : ActionBase
{
    /// <summary>
    /// The constructor adds nothing, so SpiceNeeded and TotalTime only return real values after
    /// something has put spice_needed or total_time into Parameters.
    /// </summary>
    public FinishNowAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    public int SpiceNeeded
    {
        get
        {
            // Falls back to 1, not 0 as FinishProductionNow does. The (int) cast unboxes, so the
            // stored value must be a boxed int: a boxed long or double would throw
            // InvalidCastException.
            return Parameters.ContainsKey("spice_needed") ? (int) Parameters["spice_needed"] : 1;
        }
    }

    public int TotalTime
    {
        get
        {
            // Same default of 1 as SpiceNeeded when total_time has not been filled in.
            return Parameters.ContainsKey("total_time") ? (int)Parameters["total_time"] : 1;
        }
    }

    public override string ActionName
    {
        get { return "finish_now"; }
    }
}

public class FinishProductionNow : ActionBase
{
    /// <summary>
    /// Passes code, state and object id straight through. The three read-only properties below
    /// return 0 for any key that is absent.
    /// </summary>
    public FinishProductionNow(int code, int state, int objId) : base(code, state, objId)
    {
    }

    public int SpiceNeeded
    {
        get { return Parameters.ContainsKey("spice_needed") ? (int)Parameters["spice_needed"] : 0; }
    }

    public int TotalTime
    {
        // Reads total_time_real, a different key from the total_time that FinishNowAction uses for
        // its property of the same name.
        get { return Parameters.ContainsKey("total_time_real") ? (int) Parameters["total_time_real"] : 0; }
    }

    public int TotalTimeLimit
    {
        // Reads the time_to_limit key. As with the other getters, a missing key gives 0 rather
        // than an exception.
        get { return Parameters.ContainsKey("time_to_limit") ? (int)Parameters["time_to_limit"] : 0; }
    }

    public override string ActionName
    {
        get { return "finish_production_now"; }
    }
}

public class FinishQuestAction : ActionBase
{
    /// <summary>
    /// Uses the four-argument base overload so that the at time travels with the request.
    /// </summary>
    public FinishQuestAction(int questId, int at) : base(40101, -1, 1, at)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName
    {
        get { return "finish_quest"; }
    }

    /// <summary>
    /// Runs in three steps: dequeue the quest, run the base action, then report completion only if
    /// the base result is empty. Both quest steps are skipped while LibModel.DryMode is set.
    /// </summary>
    public override Dictionary<string, object> ExecuteImmediate()
    {
        if (!ClassSingleton<LibModel>.get.DryMode)
        {
            // The unboxing cast relies on quest_id having been stored as an int, which the
            // constructor guarantees.
            var questNumber = (int) Parameters["quest_id"];
            // The dequeue happens before base.ExecuteImmediate and is not undone in this method,
            // even when the base call reports a result that blocks the completion step below.
            ClassSingleton<LibProcessor>.get.DequeueQuest(questNumber);
        }
        var result = base.ExecuteImmediate();
        // DryMode is read again instead of reusing the first check, so a change to the flag during
        // base.ExecuteImmediate decides whether the completion step runs.
        if (!ClassSingleton<LibModel>.get.DryMode)
        {
            var questNumber = (int) Parameters["quest_id"];
            // A null or empty dictionary counts as success. Any entry in result skips both
            // OnQuestFinished and the statistics call.
            if (result == null || result.Count == 0)
            {
                ClassSingleton<LibProcessor>.get.OnQuestFinished(questNumber);
                MonoSingleton<StatUtils>.get.sendQuestFinished(questNumber);
            }
        }
        return result;
    }
        
}

public class GatherAction : ActionBase
{
    public GatherAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    /// <summary>
    /// Takes the first DryChanges entry that changes the user's minerals, uranium or gold_ore and
    /// computes OldValue minus Value. For example, minerals going from 200 to 350 gives -150, so an
    /// increase shows up as a negative amount.
    /// </summary>
    public CostValueType GatherCost // returns null if object is empty (gather early)
    {
        get
        {
            // DryChanges stays null until a dry execution has filled it, and the property then
            // gives null. Only the first matching entry counts.
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    // Enum.Parse cannot fail here, because Name has just matched the ToString of
                    // one of three ResourceType members.
                    if (item.Class == "user" && item.Object == "resources" && (item.Name == ResourceType.minerals.ToString()
                        || item.Name == ResourceType.uranium.ToString() || item.Name == ResourceType.gold_ore.ToString()))
                        return new CostValueType(item.OldValue - item.Value, (ResourceType)System.Enum.Parse(typeof(ResourceType), item.Name));
                }
            // Null when the run changed none of the three resources, which the trailing comment on
            // the property ties to an empty object.
            return null;
        }
    }

    public override string ActionName { get { return "gather"; } }
}

public class GetAsteroidGUIParamsAction : ActionBase
{
    /// <summary>
    /// The constructor adds none of these keys. Dotted names group fields under the resource_icon,
    /// avatar_icon and status_text prefixes, while the two player-name constants use the bare
    /// player_name key and player_name.level.
    /// </summary>
    public const string ParamResourceIconType = "resource_icon";

    public const string ParamResourceIconColor = "resource_icon.color";
    public const string ParamResourceIconSubIcon = "resource_icon.sub_icon";
    public const string ParamResourceIconSubText = "resource_icon.sub_text";
    public const string ParamResourceIconExtraText = "resource_icon.extra_text";

    public const string ParamAvatarIconColor = "avatar_icon.color";

    public const string ParamAvatarIconName = "avatar_icon.name";
    public const string ParamAvatarIconHeaderText = "avatar_icon.header_text";
    public const string ParamAvatarIconMsgText = "avatar_icon.msg_text";
    public const string ParamAvatarIconBtnText = "avatar_icon.btn_text";

    public const string ParamStatusTextText = "status_text.text";
    public const string ParamStatusTextColor = "status_text.color";
    public const string ParamPlayerNameName = "player_name";
    public const string ParamPlayerNameLevel = "player_name.level";

    /// <summary>
    /// Passes code, state and object id through without adding parameters, so the GUI values come
    /// back later rather than being sent.
    /// </summary>
    public GetAsteroidGUIParamsAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    public override string ActionName { get { return "get_gui_params"; } }
}

public class GetQuestRewardAction : ActionBase
{
    /// <summary>
    /// Same fixed base arguments and quest_id parameter as the other quest actions. Only ActionName
    /// differs.
    /// </summary>
    public GetQuestRewardAction(int questId) : base(40101, -1, 1)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName
    {
        get { return "get_quest_reward"; }
    }
}

public class GPGSQuestRewardRequest : ActionBase
{
    /// <summary>
    /// The three strings are stored as given, including null, unlike SocialTokens, which replaces
    /// null with an empty string.
    /// </summary>
    public GPGSQuestRewardRequest(string command_data, string quest_title, string quest_desc) : base(40101, -1, 1)
    {
        AddParameter("command_data", command_data);
        AddParameter("quest_title", quest_title);
        AddParameter("quest_desc", quest_desc);
    }

    public override string ActionName
    {
        get { return "gpgs_quest_reward_request"; }
    }
}

public class ImmediateOnFinishToGetInfoAction : ActionBase
{
    /// <summary>
    /// When build is true, code is used as is. Otherwise GetUpgradeToCode maps it to its upgrade
    /// target first, and it must be static so it can run inside the base initializer. at is set
    /// from the sync queue's current server time in seconds.
    /// </summary>
    public ImmediateOnFinishToGetInfoAction(int code, bool build, int state = 1, int obj_id = 0) : base(build ? code : GetUpgradeToCode(code), state, obj_id) // by default it is ON_FINISH INTO BUILD
    {
        AddParameter("at", MonoSingleton<SyncQueue>.get.serverTimeSec);
    }

    /// <summary>
    /// Returns code unchanged when there is no config item or when UpgradeTo is 0. For example, a
    /// config with UpgradeTo 1201 maps 1200 to 1201, and UpgradeTo 0 keeps 1200. The (int) cast
    /// needs the stored value to be a boxed int.
    /// </summary>
    static int GetUpgradeToCode(int code)
    {
        var config = LibProcessor.GetConfigItemByCode(code);
        if (config != null)
        {
            var upgrade_to = (int) config.GetValueOrDefault("UpgradeTo", code);
            if (upgrade_to == 0) upgrade_to = code;
            return upgrade_to;
        }
        return code;
    }

    /// <summary>
    /// Ignores the caller's dry, sendAndCommit and doNotLogGets and always passes true, false,
    /// true. Only clearDryWorld is forwarded, so this action only predicts changes for Exp to read.
    /// </summary>
    public override string Execute(bool dry = true, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        return base.Execute(true, false, true, clearDryWorld); // force dry
    }

    /// <summary>
    /// Value minus OldValue of the first user stats exp change. For example, exp moving from 1500
    /// to 1620 gives 120. Returns 0 before execution or when exp did not change.
    /// </summary>
    public int Exp
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "stats" && item.Name == "exp")
                        return item.Value - item.OldValue;
                }
            return 0;
        }
    }

    public override string ActionName { get { return "on_finish"; } }
}

public class ImmediateOnFinishUnitToGetInfoAction : ActionBase
{
    /// <summary>
    /// Stored at construction and written into the map object by Execute just before the forced dry
    /// run.
    /// </summary>
    private int _unit_class;

    /// <summary>
    /// Unlike ImmediateOnFinishToGetInfoAction, objCode is used as given with no upgrade lookup,
    /// and state is fixed rather than chosen by the caller.
    /// </summary>
    public ImmediateOnFinishUnitToGetInfoAction(int objCode, int unit_class, int obj_id) : base(objCode, 3 /*UPGRADING_TO_HERE*/, obj_id)
    {
        AddParameter("at", MonoSingleton<SyncQueue>.get.serverTimeSec);
        _unit_class = unit_class;
    }
    
    /// <summary>
    /// Saves DryMode, switches it on and writes upgrade_class for the object, then restores the
    /// saved flag before the forced dry base run. The write therefore happens while DryMode is on,
    /// and the caller's mode is back in place afterwards.
    /// </summary>
    public override string Execute(bool dry = true, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        var dryMode = ClassSingleton<LibModel>.get.DryMode;
        ClassSingleton<LibModel>.get.DryMode = true;
        // The map key is the object_id parameter converted to a string, which becomes "0" if that
        // parameter is absent.
        ClassSingleton<LibModel>.get.Set("map", Parameters.GetValueOrDefault("object_id", 0).ToString(),
            "upgrade_class", _unit_class);
        ClassSingleton<LibModel>.get.DryMode = dryMode;
        
        return base.Execute(true, false, true, clearDryWorld); // force dry
    }
        
    /// <summary>
    /// Computed the same way as ImmediateOnFinishToGetInfoAction.Exp: the exp difference from the
    /// first matching dry change, otherwise 0.
    /// </summary>
    public int Exp
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "stats" && item.Name == "exp")
                        return item.Value - item.OldValue;
                }
            return 0;
        }
    }

    public override string ActionName { get { return "on_finish"; } }
}

public class IncrementFBMsgCounterAction : ActionBase
{
    /// <summary>
    /// No parameters. The counter change is expressed by the action name alone.
    /// </summary>
    public IncrementFBMsgCounterAction() : base(40101, -1, 1)
    {
    }

    public override string ActionName
    {
        get { return "increment_fb_msg_counter"; }
    }
}
    
public class LevelUpAction : ActionBase
{
    /// <summary>
    /// Passes at to the base overload that accepts a time, as FinishQuestAction does.
    /// </summary>
    public LevelUpAction(int at) : base(40101, -1, 1, at)
    {
    }

    public override string ActionName
    {
        get { return "level_up"; }
    }

    /// <summary>
    /// Forwards every argument unchanged. The level-up sound plays only when the error string is
    /// null or empty and the run was not dry, so previews and failures stay silent.
    /// </summary>
    public override string Execute(bool dry = true, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        var error = base.Execute(dry, sendAndCommit, doNotLogGets, clearDryWorld);

        if (string.IsNullOrEmpty(error) && !dry)
        {
            // The format call builds the sound key gui.level_up.
            MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "level_up"));
        }

        return error;
    }
}

public class LoadReplaysAction : ActionBase
{
    /// <summary>
    /// The flag is sent as a boxed bool rather than as 0 or 1.
    /// </summary>
    public LoadReplaysAction(bool replays_by_us) : base(40101, -1, 1)
    {
        AddParameter("replays_by_us", replays_by_us);
    }

    public override string ActionName
    {
        get { return "load_replays"; }
    }
}

public class MoveAction : ActionBase
{
    /// <summary>
    /// State is fixed at -1. The target cell travels as separate x and y parameters.
    /// </summary>
    public MoveAction(int code, int objId, int x, int y) : base(code, -1, objId)
    {
        AddParameter("x", x);
        AddParameter("y", y);
    }

    public override string ActionName
    {
        get { return "move"; }
    }
}

public class MutePlayerAction : ActionBase
{
    /// <summary>
    /// The player's uid is sent under the key uid, alongside the message text.
    /// </summary>
    public MutePlayerAction(string muted_player_uid, string muted_message) : base(40101, -1, 1)
    {
        AddParameter("uid", muted_player_uid);
        AddParameter("message", muted_message);
    }

    public override string ActionName
    {
        get { return "mute_player"; }
    }
}

public class OnFinishAction : ActionBase
{
    /// <summary>
    /// Shares the on_finish name with the two ImmediateOnFinish info actions but does not override
    /// Execute, so the caller's dry and commit arguments are used.
    /// </summary>
    public OnFinishAction(int code, int state, int objectId, int at) : base(code, state, objectId, at)
    {
    }

    public override string ActionName
    {
        get { return "on_finish"; }
    }
}

public class OrderAction : ActionBase
{
    /// <summary>
    /// Adds the ordered unit class as unit_class_id on top of the building's code, state and object
    /// id.
    /// </summary>
    public OrderAction(int code, int state, int objId, int unitClassId) : base(code, state, objId)
    {
        AddParameter("unit_class_id", unitClassId);
    }

    /// <summary>
    /// One list shared by every call to UnitsInQueue, which clears it first and returns it. A
    /// result a caller keeps is therefore emptied and refilled by the next call, for any object.
    /// </summary>
    private static readonly List<KeyValuePair<int, int>> unitsInQueue = new List<KeyValuePair<int, int>>();

    public override string ActionName
    {
        get { return "order"; }
    }

    /// <summary>
    /// Uses the same scan and OldValue minus Value rule as GatherCost: the first minerals, uranium
    /// or gold_ore change, or null when there is none.
    /// </summary>
    public CostValueType OrderCost
    {
        get
        {
            if (DryChanges != null)
            {
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "resources" && (item.Name == ResourceType.minerals.ToString()
                        || item.Name == ResourceType.uranium.ToString() || item.Name == ResourceType.gold_ore.ToString()))
                        return new CostValueType(item.OldValue - item.Value, (ResourceType)System.Enum.Parse(typeof(ResourceType), item.Name));
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Builds a list of (unit code, count) pairs from the map fields of objId. The unit in
    /// production, read from out, comes first with count 1, followed by the queued slots from
    /// a_start up to but not including a_end.
    /// </summary>
    public static List<KeyValuePair<int, int>> UnitsInQueue(int objId)
    {
        unitsInQueue.Clear();
        int a_start = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "a_start");
        int a_end = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "a_end");
        int at = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "at");
        int stopped = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "stopped");
        int line = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "line");
        // Returns the empty list when line is 0, or when at and stopped are both 0.
        if ((at == 0 && stopped == 0) || line == 0) return unitsInQueue;
        int current = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "out");
        // The current unit is counted once before any slot is read.
        unitsInQueue.Add(new KeyValuePair<int, int>(current, 1));
        // With no queued slots, the result holds only the current unit.
        if (a_start >= a_end) return unitsInQueue;
        // Each slot k is read from the fields a_k for the unit code and a_kcounter for the amount,
        // both on the same map object.
        for (int k = a_start; k < a_end; k++)
        {
            int code = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "a_" + k.ToString());
            int counter = ClassSingleton<LibModel>.get.Get("map", objId.ToString(), "a_" + k.ToString() + "counter");
            // Only slots matching the current unit merge into the first entry, and other codes are
            // never merged with each other. For example, out 7 with slots (7,2), (9,1), (9,4)
            // gives (7,3), (9,1), (9,4).
            if (current == code)
                unitsInQueue[0] = new KeyValuePair<int, int>(code, unitsInQueue[0].Value + counter);
            else
                unitsInQueue.Add(new KeyValuePair<int, int>(code, counter));
        }
        return unitsInQueue;
    }
}

public class ProcessUrlAction : ActionBase
{
    /// <summary>
    /// Both the full URL and the query string are stored as given.
    /// </summary>
    public ProcessUrlAction(string full_url, string query) : base(40101, -1, 1)
    {
        AddParameter("full_url", full_url);
        AddParameter("query", query);
    }

    /// <summary>
    /// In the BaseEditor app state, returns an empty string without running the action, which
    /// callers see the same way as a run with no error. isInstantinated is checked first, so
    /// App.get is read only when an instance exists.
    /// </summary>
    public override string Execute(bool dry = true, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.BaseEditor)
        {
            return string.Empty;
        }
        else
        {
            return base.Execute(dry, sendAndCommit, doNotLogGets, clearDryWorld);
        }
    }

    public override string ActionName
    {
        get { return "process_url"; }
    }
}

public class QuestProgress : ActionBase
{
    /// <summary>
    /// The quest code goes out under the quest_id key used by the other quest actions.
    /// </summary>
    public QuestProgress(int questCode) : base(40101, -1, 1)
    {
        AddParameter("quest_id", questCode);
    }

    /// <summary>
    /// Like the info actions, this always runs dry without send or commit, so progress and target
    /// come from the prediction.
    /// </summary>
    public override string Execute(bool dry = true, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        return base.Execute(true, false, true, clearDryWorld); // force dry
    }

    public override string ActionName
    {
        get { return "quest_progress"; }
    }

    /// <summary>
    /// progress and target are not set by the constructor. They read whatever execution placed in
    /// Parameters, and give 0 when a key is absent.
    /// </summary>
    public int progress { get { return Parameters.ContainsKey("progress") ? (int)Parameters["progress"] : 0; } }

    public int target { get { return Parameters.ContainsKey("target") ? (int)Parameters["target"] : 0; } }

}

public class RearmAction : ActionBase
{
    public RearmAction(int code, int state, int objId) : base(code, state, objId)
    {
    }
	
    /// <summary>
    /// Subtracts the dry Value from the current LibModel value instead of from OldValue. For
    /// example, 1000 in the model and 900 predicted gives 100.
    /// </summary>
    public CostValueType RearmCost
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "resources" && (item.Name == ResourceType.minerals.ToString()
                        || item.Name == ResourceType.uranium.ToString() || item.Name == ResourceType.gold_ore.ToString()))
                        return new CostValueType(ClassSingleton<LibModel>.get.Get(item.Class, item.Object, item.Name) - item.Value, (ResourceType)System.Enum.Parse(typeof(ResourceType), item.Name));
                }
            return null;
        }
    }
	
    public override string ActionName
    {
        get { return "rearm"; }
    }
}

/// <summary>
/// Прием доставленных юнитов
/// </summary>
public class ReceiveUnitAction : ActionBase
{
    /// <summary>
    /// The unit code and the id of the delivering action are sent as separate parameters.
    /// </summary>
    public ReceiveUnitAction(int unit_code, int action_id) : base(40101, -1, 1)
    {
        AddParameter("unit_code", unit_code);
        AddParameter("action_id", action_id);
    }

    public override string ActionName
    {
        get { return "receive_unit"; }
    }
}

public class RechargeAction : ActionBase
{
    public RechargeAction(int code, int state, int objId) : base(code, state, objId)
    {
    }
	
    /// <summary>
    /// Computed with OldValue minus Value, as GatherCost is: the first minerals, uranium or
    /// gold_ore change, or null.
    /// </summary>
    public CostValueType RechargeCost
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "resources" && (item.Name == ResourceType.minerals.ToString()
                        || item.Name == ResourceType.uranium.ToString() || item.Name == ResourceType.gold_ore.ToString()))
                        return new CostValueType(item.OldValue - item.Value, (ResourceType)System.Enum.Parse(typeof(ResourceType), item.Name));
                }
            return null;
        }
    }
    /// <summary>
    /// Value minus OldValue of the first map change named recharges, on any object. For example, 2
    /// to 5 gives 3, and the result is 0 if no such change exists.
    /// </summary>
    public int Energy
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "map" && item.Name == "recharges")
                        return item.Value - item.OldValue;
                }
            return 0;
        }
    }
    public override string ActionName
    {
        get { return "recharge"; }
    }
}

public class RechargeAllAction : ActionBase
{
    public RechargeAllAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    /// <summary>
    /// Reads total_cost directly from Parameters with a default of 0, not from DryChanges. A
    /// non-int stored value makes the cast throw.
    /// </summary>
    public int Cost
    {
        get { return (int)Parameters.GetValueOrDefault("total_cost", 0); }
    }

    public override string ActionName
    {
        get { return "recharge_all"; }
    }
}

public class ReclaimAction : ActionBase
{
    public ReclaimAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    /// <summary>
    /// Accepts any resource name that EnumUtils.TryParse can turn into a CrystalType and returns
    /// OldValue minus Value of the first such change, or null.
    /// </summary>
    public CrystalCost Cost
    {
        get {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    CrystalType res;
                    if (item.Class == "user" && item.Object == "resources" && EnumUtils.TryParse(item.Name, out res))
                        return new CrystalCost(item.OldValue - item.Value, res);
                }
            return null;
        }
    }

    public override string ActionName
    {
        get { return "reclaim"; }
    }
}

public class ReloadAction: ActionBase
{
    public ReloadAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    /// <summary>
    /// Reads res_needed from Parameters. The constructor does not set it, so it stays 0 until
    /// execution fills it.
    /// </summary>
    public int ResourceNeeded
    {
        get { return (int)Parameters.GetValueOrDefault("res_needed", 0); }
    }
    
    public override string ActionName
    {
        get { return "reload"; }
    }
}

public class RemoveUnitFromFactoryAction : ActionBase
{
    /// <summary>
    /// State is fixed at -1. The same unit_code and units_to_remove keys are used by
    /// RemoveUnitFromSquadAction.
    /// </summary>
    public RemoveUnitFromFactoryAction(int code, int objId, int unitCode, int unitsCount) : base(code, -1, objId)
    {
        AddParameter("unit_code", unitCode);
        AddParameter("units_to_remove", unitsCount);
    }

    public override string ActionName
    {
        get { return "remove_unit_from_factory"; }
    }
}

public class RemoveUnitFromSquadAction : ActionBase
{
    /// <summary>
    /// Builds the same parameters as RemoveUnitFromFactoryAction and differs only in ActionName.
    /// </summary>
    public RemoveUnitFromSquadAction(int code, int objId, int unitCode, int unitsCount) : base(code, -1, objId)
    {
        AddParameter("unit_code", unitCode);
        AddParameter("units_to_remove", unitsCount);
    }

    public override string ActionName
    {
        get { return "remove_unit_from_squad"; }
    }
}

public class RepairAction : ActionBase
{
    /// <summary>
    /// new_code is sent alongside the current code passed to the base constructor.
    /// </summary>
    public RepairAction(int code, int state, int objId, int newCode) : base(code, state, objId)
    {
        AddParameter("new_code", newCode);
    }

    /// <summary>
    /// Computed like RearmCost: the current model value minus the dry Value for the first minerals,
    /// uranium or gold_ore change.
    /// </summary>
    public CostValueType RepairCost
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "resources" && (item.Name == ResourceType.minerals.ToString()
                        || item.Name == ResourceType.uranium.ToString() || item.Name == ResourceType.gold_ore.ToString()))
                        return new CostValueType(ClassSingleton<LibModel>.get.Get(item.Class, item.Object, item.Name) - item.Value, (ResourceType)System.Enum.Parse(typeof(ResourceType), item.Name));
                }
            return null;
        }
    }
    
    public override string ActionName
    {
        get { return "repair"; }
    }
}

public class ReplayAction : ActionBase
{
    /// <summary>
    /// attackedByUs is stored under attack_by_us, a different spelling from the replays_by_us key
    /// in LoadReplaysAction.
    /// </summary>
    public ReplayAction(int replayId, int replayDay, bool attackedByUs) : base(40101, -1, 1)
    {
        AddParameter("replay_id", replayId);
        AddParameter("replay_day", replayDay);
        AddParameter("attack_by_us", attackedByUs);
    }

    public override string ActionName
    {
        get { return "replay"; }
    }
}

public class RequestNowAction : ActionBase
{
    /// <summary>
    /// Adds no parameters. RequestCost becomes available only after a dry execution.
    /// </summary>
    public RequestNowAction(int code, int state, int objId) : base(code, state, objId)
    {
    }
    
    /// <summary>
    /// Looks only for a spice change and returns the current model spice minus the predicted value.
    /// For example, 50 now and 30 predicted gives 20 spice.
    /// </summary>
    public CostValueType RequestCost
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "resources" && item.Name == ResourceType.spice.ToString())
                        return new CostValueType(ClassSingleton<LibModel>.get.Get(item.Class, item.Object, item.Name) - item.Value, ResourceType.spice);
                }
            return null;
        }
    }

    public override string ActionName { get { return "request_now"; } }
}

public class ResetFactoryReinforceAction : ActionBase
{
    /// <summary>
    /// Passes code, state and object id through with no extra parameters.
    /// </summary>
    public ResetFactoryReinforceAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    public override string ActionName { get { return "reset_factory_reinforce"; } }
}

public class ResumeProductionAction : ActionBase
{
    /// <summary>
    /// Uses the overload that takes at, so the resume time travels with the request.
    /// </summary>
    public ResumeProductionAction(int code, int state, int objId, int at) : base(code, state, objId, at)
    {
        
    }

    public override string ActionName { get { return "resume_production"; } }
}

public class SaveBattleAction : BattleAction
{
    /// <summary>
    /// Fills the two BattleAction flag positions with false and then adds action_id after the base
    /// constructor has built its parameters.
    /// </summary>
    public SaveBattleAction(string opponentUid, int opponentWorldId, double opponentWorldCreatedAt, Dictionary<string, int> damageDone, Dictionary<int, int> lostDefenders, Dictionary<int, int> lostUnits, Dictionary<int, int> attackerHeroesDamage, Dictionary<int, int> defenderHeroesDamage, List<SyncData.DeployAction> attackerResources, List<SyncData.DeployAction> attackerBuffs, int attackerShipCode, List<SyncData.DeployAction> attackerHeroes, int collectAt, RevengeT revenge, Dictionary<long, Waypoint> cameraWaypoints, long battleLength, bool opponent_is_bot, List<TowerWithLimitedShots> towersWithLimitedShots, int action_id) : 
        base(opponentUid, opponentWorldId, opponentWorldCreatedAt, damageDone, lostDefenders, lostUnits, attackerHeroesDamage, defenderHeroesDamage, attackerResources, attackerBuffs, attackerShipCode, attackerHeroes, false, collectAt, revenge, cameraWaypoints, false, battleLength, opponent_is_bot, towersWithLimitedShots)
    {
        AddParameter("action_id", action_id);
    }

    /// <summary>
    /// Replaces Parameters with the given dictionary as a whole. None of the battle parameters are
    /// built and no action_id is added, so the dictionary must already contain everything the
    /// action needs.
    /// </summary>
    public SaveBattleAction(Dictionary<string, object> parameters)
    {
        Parameters = parameters;
    }

    public override string ActionName
    {
        get { return "save_battle"; }
    }
}

/// <summary>
/// Plain holder for the replay id and day. ScanAction copies them into its parameters when a
/// revenge scan is requested.
/// </summary>
public class RevengeT
{
    public int replay_id;
    public int replay_day;
}

public class ScanAction : ActionBase
{
    /// <summary>
    /// A non-null revenge selects a revenge scan by replay, and pvp and the last opponents are then
    /// not sent. Without revenge, a random scan sends pvp and LibModel's list of recent opponent
    /// ids.
    /// </summary>
    public ScanAction(int pvp = 0, RevengeT revenge = null, int check_shield = 1) : base(40101, -1, 1)
    {
        if (revenge != null)
        {
            // The replay id is sent under the key revenge, while the day uses replay_day.
            AddParameter("revenge", revenge.replay_id);
            AddParameter("replay_day", revenge.replay_day);
        }
        else // random scan
        {
            AddParameter("pvp", pvp);
            AddParameter("last_opponents_ids", ClassSingleton<LibModel>.get.LastOppenentsIDs);
        }

        // Goes through SetCheckShield, the same method callers can use after construction.
        SetCheckShield(check_shield);
    }

    /// <summary>
    /// Computed like RearmCost: the current model value minus the dry Value for the first minerals,
    /// uranium or gold_ore change, or null.
    /// </summary>
    public CostValueType ScanCost
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "resources" && (item.Name == ResourceType.minerals.ToString()
                        || item.Name == ResourceType.uranium.ToString() || item.Name == ResourceType.gold_ore.ToString()))
                        return new CostValueType(ClassSingleton<LibModel>.get.Get(item.Class, item.Object, item.Name) - item.Value, (ResourceType)System.Enum.Parse(typeof(ResourceType), item.Name));
                }
            return null;
        }
    }

    public void SetCheckShield(int check_shield)
    {
        AddParameter("check_shield", check_shield);
    }

    /// <summary>
    /// Adds a force_uid parameter. Nothing here removes it, so it goes with every execution after
    /// the call.
    /// </summary>
    public void SetForceOpponentUID(string uid)
    {
        AddParameter("force_uid", uid);
    }

    public override string ActionName
    {
        get { return "scan"; }
    }
}


public class SeeQuestAction : ActionBase
{
    public SeeQuestAction(int questId) : base(40101, -1, 1)
    {
        AddParameter("quest_id", questId);
    }

    public override string ActionName
    {
        get { return "see_quest"; }
    }
}

public class SellAction : ActionBase
{
    public SellAction(int code, int objState, int objId) : base(code, objState, objId)
    {
    }
	
    /// <summary>
    /// The sign is reversed from the other cost properties: the dry Value minus the current model
    /// value, so a gain is positive. For example, 300 now and 450 predicted gives 150.
    /// </summary>
    public CostValueType SellCost // returns null if object is empty (sell after gather)
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "resources" && (item.Name == ResourceType.minerals.ToString()
                        || item.Name == ResourceType.uranium.ToString() || item.Name == ResourceType.gold_ore.ToString()))
                        return new CostValueType(item.Value - ClassSingleton<LibModel>.get.Get(item.Class, item.Object, item.Name), (ResourceType)System.Enum.Parse(typeof(ResourceType), item.Name));
                }
            return null;
        }
    }
    public override string ActionName
    {
        get { return "sell"; }
    }
}

public class SendRequestAction : ActionBase
{
    /// <summary>
    /// The message text and the timeout are added after the base parameters.
    /// </summary>
    public SendRequestAction(int code, int state, int objId, string message, int req_timeout) : base(code, state, objId)
    {
        AddParameter("message", message);
        AddParameter("req_timeout", req_timeout);
    }

    public override string ActionName
    {
        get { return "send_request"; }
    }
}

public class SetBindedFriends : ActionBase
{
    /// <summary>
    /// The count is sent under max_binded_friends.
    /// </summary>
    public SetBindedFriends(int friends_cnt) : base(40101, -1, 1)
    {
        AddParameter("max_binded_friends", friends_cnt);
    }

    public override string ActionName
    {
        get { return "set_binded_friends"; }
    }
}

public class SetDailyReplayShared : ActionBase
{
    public SetDailyReplayShared() : base(40101, -1, 1)
    {
        // Sends the flag as the constant 1. The constructor takes no input.
        AddParameter("every_day_replay_shared", 1);
    }

    public override string ActionName
    {
        get { return "set_daily_replay_shared"; }
    }
}

public class SetDailyRevengeDone : ActionBase
{

    public SetDailyRevengeDone() : base(40101, -1, 1)
    {
        // Same pattern as SetDailyReplayShared, with the flag every_day_revenge_5_stars_done set
        // to 1.
        AddParameter("every_day_revenge_5_stars_done", 1);
    }

    public override string ActionName
    {
        get { return "set_daily_revenge_done"; }
    }
}

public class SetDaysInRowCounterAction : ActionBase
{
    /// <summary>
    /// No parameters. The action name alone identifies the request.
    /// </summary>
    public SetDaysInRowCounterAction() : base(40101, -1, 1)
    {
    }

    public override string ActionName
    {
        get { return "set_days_in_row_counter"; }
    }
}

public class SetFBInvites : ActionBase
{
    /// <summary>
    /// The invite count is sent under fb_invites.
    /// </summary>
    public SetFBInvites(int invites_cnt) : base(40101, -1, 1)
    {
        AddParameter("fb_invites", invites_cnt);
    }

    public override string ActionName
    {
        get { return "set_fb_invites"; }
    }
}

public class SetFBLogin : ActionBase
{
    /// <summary>
    /// The id is taken and sent as an int.
    /// </summary>
    public SetFBLogin(int fb_id) : base(40101, -1, 1)
    {
        AddParameter("fb_id", fb_id);
    }

    public override string ActionName
    {
        get { return "set_fb_login"; }
    }
}

public class SetFBSharedInGame : ActionBase
{
    public SetFBSharedInGame() : base(40101, -1, 1)
    {
        // Constant flag value of 1 with no constructor input.
        AddParameter("fb_shared_ingame", 1);
    }

    public override string ActionName
    {
        get { return "set_fb_shared_in_game"; }
    }
}

public class SetGCLogin : ActionBase
{
    /// <summary>
    /// The id is sent as an int under gc_id.
    /// </summary>
    public SetGCLogin(int gc_id) : base(40101, -1, 1)
    {
        AddParameter("gc_id", gc_id);
    }

    public override string ActionName
    {
        get { return "set_gc_login"; }
    }
}

public class SetGCSharedInGame : ActionBase
{
    public SetGCSharedInGame() : base(40101, -1, 1)
    {
        // Constant flag value of 1, the same as SetFBSharedInGame.
        AddParameter("gc_shared_ingame", 1);
    }

    public override string ActionName
    {
        get { return "set_gc_shared_in_game"; }
    }
}

public class SetGPSInvites : ActionBase
{
    /// <summary>
    /// The count is sent under gps_invites.
    /// </summary>
    public SetGPSInvites(int invites_cnt) : base(40101, -1, 1)
    {
        AddParameter("gps_invites", invites_cnt);
    }

    public override string ActionName
    {
        get { return "set_gps_invites"; }
    }
}

public class SetGPSLogin : ActionBase
{
    /// <summary>
    /// The id is sent as an int under gps_id.
    /// </summary>
    public SetGPSLogin(int gps_id) : base(40101, -1, 1)
    {
        AddParameter("gps_id", gps_id);
    }

    public override string ActionName
    {
        get { return "set_gps_login"; }
    }
}

public class SetHasNameAction : ActionBase
{
    /// <summary>
    /// No parameters.
    /// </summary>
    public SetHasNameAction() : base(40101, -1, 1)
    {
    }
    public override string ActionName { get { return "set_has_name"; } }
}

public class SetLimitSeenForCCAction : ActionBase
{
    /// <summary>
    /// The category string is stored as given, including null.
    /// </summary>
    public SetLimitSeenForCCAction(string category) : base(40101, -1, 1)
    {
        AddParameter("category", category);
    }

    public override string ActionName
    {
        get { return "set_limit_seen_for_cc"; }
    }
}

public class SetReferrerAction : ActionBase
{
    /// <summary>
    /// The uid passed in is stored under inviter_uid.
    /// </summary>
    public SetReferrerAction(string uid) : base(40101, -1, 1)
    {
        AddParameter("inviter_uid", uid);
    }

    public override string ActionName
    {
        get { return "set_referrer"; }
    }
}

public class SkipTutorialAction : ActionBase
{
    /// <summary>
    /// Always sends need_world as 1.
    /// </summary>
    public SkipTutorialAction() : base(40101, -1, 1)
    {
        AddParameter("need_world", 1);
    }

    public override string ActionName
    {
        get { return "skip_tutorial"; }
    }
}

public class SocialTokens : ActionBase
{
    /// <summary>
    /// Each null token is replaced with an empty string, so all five token keys are always present.
    /// make_changes is fixed at 1.
    /// </summary>
    public SocialTokens(string ios_token, string android_token, string fb_token, string amazon_token, string wp8_token) : base(40101, -1, 1) 
    {
        AddParameter("ios_token", ios_token ?? string.Empty);
        AddParameter("android_token", android_token ?? string.Empty);
        AddParameter("fb_token", fb_token ?? string.Empty);
        AddParameter("amazon_token", amazon_token ?? string.Empty);
        AddParameter("wp8_token", wp8_token ?? string.Empty);
        AddParameter("make_changes", 1);
    }

    public override string ActionName { get { return "social_tokens"; } }
}

public class SquadAcceptInviteAction : ActionBase
{
    /// <summary>
    /// The list object itself is added as the uids parameter.
    /// </summary>
    public SquadAcceptInviteAction(int code, int state, int objId, List<string> uids) : base(code, state, objId)
    {
        AddParameter("uids", uids);
    }

    public override string ActionName
    {
        get { return "squad_accept_invite"; }
    }
}

public class SquadChangeSettingsAction : ActionBase
{
    /// <summary>
    /// The squad type is stored as its int value, while badge is stored as the SyncData.Badge
    /// object.
    /// </summary>
    public SquadChangeSettingsAction(int code, int state, int objId, string description, int min_fame, SquadType type, SyncData.Badge badge) : 
        base(code, state, objId)
    {
        AddParameter("description", description);
        AddParameter("min_fame", min_fame);
        AddParameter("type", (int)type);
        AddParameter("badge", badge);
    }

    public override string ActionName
    {
        get { return "squad_change_settings"; }
    }
}

public class SquadCreateAction : ActionBase
{
    /// <summary>
    /// Takes badge before type, the reverse of SquadChangeSettingsAction's constructor, but stores
    /// them under the same keys, plus name.
    /// </summary>
    public SquadCreateAction(int code, int state, int objId, string name, string description, int min_fame, SyncData.Badge badge, SquadType type) : 
        base(code, state, objId)
    {
        AddParameter("name", name);
        AddParameter("description", description);
        AddParameter("min_fame", min_fame);
        AddParameter("badge", badge);
        AddParameter("type", (int)type);
    }
    
    public override string ActionName
    {
        get { return "squad_create"; }
    }
    
    /// <summary>
    /// Computed like RearmCost: the current model value minus the dry Value for the first minerals,
    /// uranium or gold_ore change, or null.
    /// </summary>
    public CostValueType CreateCost
    {
        get
        {
            if (DryChanges != null)
                foreach (ChangeValue item in DryChanges)
                {
                    if (item.Class == "user" && item.Object == "resources" && (item.Name == ResourceType.minerals.ToString()
                        || item.Name == ResourceType.uranium.ToString() || item.Name == ResourceType.gold_ore.ToString()))
                        return new CostValueType(ClassSingleton<LibModel>.get.Get(item.Class, item.Object, item.Name) - item.Value, (ResourceType)System.Enum.Parse(typeof(ResourceType), item.Name));
                }
            return null;
        }
    }
}

public class SquadsFindToJoinAction : ActionBase
{
    /// <summary>
    /// Adds no parameters. Its name is squad_find_to_join, which differs from the class name's
    /// SquadsFind wording.
    /// </summary>
    public SquadsFindToJoinAction(int code, int state, int objId) : base(code, state, objId)
    {
    }

    public override string ActionName
    {
        get { return "squad_find_to_join"; }
    }
}

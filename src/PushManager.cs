/*
 * Rebuilds the device's scheduled local notifications from the current game state. processPushes
 * clears every existing local push, then gathers messages for shield expiry, finished construction
 * and upgrades, lab upgrades, ship recharge, factory production, resource collection, an
 * unfinished tutorial and five come-back reminders. It also adds the server-driven messages kept
 * in _modifiers_pushes and hands the whole list to processAndInstallPushes for one registration
 * call. RegisterPush and ResetPush only edit that dictionary, so their changes take effect on the
 * next processPushes call.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PushManager : MonoSingleton<PushManager>
{
    /// <summary>
    /// Lead time before the shield ends: 30*60 = 1800 seconds, so the shield push fires half an
    /// hour before the shield runs out.
    /// </summary>
    private const int SHIELD_SECONDS_TO_NOTIFY = 30 * 60;

    /// <summary>
    /// Come-back offsets from the moment processPushes runs: 1, 3, 5, 7 and 14 days in seconds.
    /// Every run clears and re-adds them, so they move forward on each call.
    /// </summary>
    private const int FIRST_NOTICE_PUSH = 24 * 60 * 60;
    private const int SECOND_NOTICE_PUSH = 72 * 60 * 60;
    private const int THIRD_NOTICE_PUSH = 120 * 60 * 60;
    private const int FOURTH_NOTICE_PUSH = 168 * 60 * 60;
    private const int FIFTH_NOTICE_PUSH = 336 * 60 * 60;
    /// <summary>
    /// Delay in seconds, 10 minutes, for the unfinished-tutorial push.
    /// </summary>
    private const int TUTOR_NOT_COMPLETED_NOTIFY = 600;

    /// <summary>
    /// A collection push is only scheduled when its time lies more than 1800 seconds ahead. The
    /// percentage puts the alert point at 80% of a collector's ResourceTime.
    /// </summary>
    private const int RESOURCES_NEED_TO_BE_COLLECTED_MIN_TIME = 30 * 60;
    private const int RESOURCES_NEED_TO_BE_COLLECTED_LEVEL_PERCENTAGE = 80;

    private Job webPlayerPushesGeneratorJob;

    /// <summary>
    /// Source of the 0–999 "i" value in every push payload.
    /// </summary>
    private System.Random random = new System.Random();
    /// <summary>
    /// Messages from RegisterPush, keyed by category id. A second registration with the same id
    /// replaces the first, and one-time entries are dropped after the next processPushes pass.
    /// </summary>
    private Dictionary<string, PushMessage> _modifiers_pushes = new Dictionary<string, PushMessage>();

    public static string ID_KEY    = "id";
    public static string AT_KEY    = "at";
    public static string TEXT_KEY  = "text";
    public static string ARGS_KEY  = "args";
    public static string ONE_TIME_PUSH = "one_time_push";

    //--------------------- NEW code for push notifications starts HERE -----------------------------

	void Start() {
	}

    /// <summary>
    /// Builds the payload for a push. For example, type "lab" gives a JSON object with "type":"lab"
    /// and "i" set to a random number from 0 to 999, stored as a string.
    /// </summary>
    private String jsonForTypeWithId(string type)
    {
        Dictionary<string, string> data = new Dictionary<string, string>();
        data.Add("type", type);
        data.Add("i", random.Next(0, 1000).ToString());

        return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(data);
    }

    /// <summary>
    /// Prefers description_id, falling back to class_id and then to an empty string, so a config
    /// with only class_id 12 yields "12".
    /// </summary>
    private string GetDescriptionKey(Dictionary<string, object> config)
    {
        string value = config.GetValueOrDefault<string, object>("class_id", string.Empty).ToString();
        value = config.GetValueOrDefault<string, object>("description_id", value).ToString();
        return value;
    }

    public void processPushes()
    {
        debugLocalNotificationsInfo();
        // Clearing first means each call fully replaces the schedule, and any push not re-added
        // below is dropped.
        Push.get.removeAllLocalPushes();

        debugLocalNotificationsInfo();

        fxLog.Debug(this, "Starting to process map to set local pushes...");

        List<PushMessage> pushes = new List<PushMessage>();

        // Used as the seconds left on the shield. For example, 7200 schedules the push 7200 - 1800
        // = 5400 seconds from now, while a value under 1800 adds no shield push.
        int shield_time = SyncQueue.get.secondsFrom(ClassSingleton<LibModel>.get.Get("user", "other", "shield"));
        fxLog.Debug(this, "Shield seconds: " + shield_time);
        if (shield_time >= SHIELD_SECONDS_TO_NOTIFY)
        {
            PushMessage message = new PushMessage();
            message.time_at = DateTime.Now.AddSeconds(shield_time - SHIELD_SECONDS_TO_NOTIFY);

            message.body     = GlobalConstants.PushManagerMessages.ShieldIsAboutToRunOut;
            message.title    = message.body;
            message.category = "shield";
            message.data     = jsonForTypeWithId("shield");

            pushes.Add(message);
        }

        int last_factory_end_time = 0;
        // Stays int.MaxValue unless a collector below sets it, and it is only read when
        // addCollectPush becomes true.
        int collectTime = int.MaxValue;
        // Checked once, before the loop, so the classToCode lookup inside the loop runs only when
        // config is loaded and has a collector entry.
        bool configForCollectorsIsOk = Config.isInstantinated && Config.get.ConfigLoaded && Config.get.classToCode.ContainsKey("collector");
        bool addCollectPush = false;

        Dictionary<string, object> map_objects = ClassSingleton<LibModel>.get.our_world;
        if (map_objects != null && map_objects.ContainsKey("map"))
        {
            ClassSingleton<LibModel>.get.ExecuteOnWorld(map_objects, delegate
            {
                // Keys are object ids as strings, and the ship and factory branches parse them
                // with int.Parse.
                foreach(KeyValuePair<string, object> pair in (Dictionary<string, object>) map_objects["map"])
                {
                    int at = ClassSingleton<LibModel>.get.Get("map", pair.Key, "at");
                    int state = ClassSingleton<LibModel>.get.Get("map", pair.Key, "state");
                    int code = ClassSingleton<LibModel>.get.Get("map", pair.Key, "code");
                    Dictionary<string, object> item_config = LibProcessor.GetConfigItemByCode(code);
                    // Objects whose code has no config are skipped entirely, including the
                    // collector check.
                    if (item_config == null)
                        continue;

                    // A positive at marks a running timer. The construction, lab, ship and factory
                    // branches all sit inside this check, while the collector check further down
                    // runs for every object.
                    if (at > 0)
                    {
                        if (!item_config.ContainsKey("Name"))
                        {
                            fxLog.Error(this, "Object " + pair.Key + " doesn't contain Name property");
                            // A continue here or in any branch below skips the rest of this
                            // object, so no later push and no collector check happens for it.
                            continue;
                        }

                        fxLog.Debug(this, "Object " + item_config.GetValueOrDefault<string, object>("Name", string.Empty).ToString() + " is running");

                        PushMessage message = new PushMessage();

                        // The seconds that secondsFrom gives for the at timestamp are added to the
                        // local clock.
                        message.time_at = DateTime.Now.AddSeconds(SyncQueue.get.secondsFrom(at));

                        string key = string.Format("{0}{1}", "shop_item_", item_config.GetValueOrDefault<string, object>("class_id", string.Empty).ToString());
                        string item_name = L10N.GetLocalizedL10NInfo(key, false);

                        // State 1 yields a completion push. Class lists containing "upgrade" or
                        // "upg_ship" get the upgrade text, and all others get the construction
                        // text.
                        if (state == 1)
                        {
                            string[] classes = item_config.GetValueOrDefault<string, object>("classes", null) as string[];

                            if (classes != null && 
                                (Array.IndexOf<string>(classes, "upgrade") != -1 || Array.IndexOf<string>(classes, "upg_ship") != -1))
                            {
                                if (!item_config.ContainsKey("level"))
                                {
                                    fxLog.Error(this, "Object " + pair.Key + " does't contain level property");
                                    continue;
                                }

                                message.body     = string.Format(GlobalConstants.PushManagerMessages.UpgradeCompleted, item_name);
                                message.category = "upgrade";
                                message.data     = jsonForTypeWithId("upgrade");
                            }
                            else
                            {
                                message.body     = string.Format(GlobalConstants.PushManagerMessages.ConstructionCompleted, item_name);
                                message.category = "building";
                                message.data     = jsonForTypeWithId("building");
                            }

                            // The title duplicates the body, and processAndInstallPushes later
                            // moves it into subtitle.
                            message.title    = message.body;

                            // add all the messages about building and upgrading
                            pushes.Add(message);
                        }

                        // upgrading unit in the lab.
                        if ((int)item_config["class_id"] == 70100 && state == 3)
                        {
                            // The lab object stores which class is being upgraded, and the user's
                            // upgrades map gives the current unit code for that class.
                            int upgrade_class = ClassSingleton<LibModel>.get.Get("map", pair.Key, "upgrade_class");
                            int level = ClassSingleton<LibModel>.get.Get("user", "upgrades", upgrade_class.ToString());
                            // With no entry (0), the code is derived as the class plus one, so
                            // upgrade_class 5 gives unit code 6.
                            if (level == 0)
                                level = upgrade_class + 1;

                            Dictionary<string, object> unit_config = LibProcessor.GetConfigUnitByCode(level);
                            // The push names the unit that the current one upgrades into, so the
                            // text shows the target's name and level.
                            int upgrade_to = (int)unit_config.GetValueOrDefault<string, object>("UpgradeTo", 0);

                            Dictionary<string, object> upgrade_config = LibProcessor.GetConfigUnitByCode(upgrade_to);
                            if (!upgrade_config.ContainsKey("Name"))
                            {
                                fxLog.Error(this, "Object " + pair.Key + " doesn't contain Name property");
                                continue;
                            }

                            if (!upgrade_config.ContainsKey("level"))
                            {
                                fxLog.Error(this, "Object " + pair.Key + " does't contain level property");
                                continue;
                            }

                            string description_id = GetDescriptionKey(upgrade_config);
                            string unit_name = L10N.GetLocalizedL10NInfo(string.Concat("unit_", description_id), false);

                            // Falls back to the config Name when no localized "unit_" string is
                            // found.
                            unit_name = !string.IsNullOrEmpty(unit_name) ? unit_name : upgrade_config.GetValueOrDefault<string, object>("Name", string.Empty).ToString();

                            message = new PushMessage();
                            message.time_at = DateTime.Now.AddSeconds(SyncQueue.get.secondsFrom(at));

                            // Class ids listed in PerksClassIds use the perk text, and all others
                            // use the unit text.
                            string text = GlobalConstants.PerksClassIds.IdsList.Contains((int)upgrade_config.GetValueOrDefault<string, object>("class_id", -1)) ?
                                GlobalConstants.PushManagerMessages.PerkUpgradedToLevel :
                                GlobalConstants.PushManagerMessages.UnitUpgradedToLevel;

                            message.body = string.Format(text, unit_name, upgrade_config.GetValueOrDefault<string, object>("level", 0));
                            message.title    = message.body;
                            message.category = "lab";
                            message.data     = jsonForTypeWithId("lab");

                            pushes.Add(message);
                        }

                        // recharging ship

                        if ((int)item_config.GetValueOrDefault<string, object>("class_id", 0) == 90100 && state == 3)
                        {
                            // Executes the finish-now action only to read TotalTime, which is used
                            // as the seconds until the ship is recharged. A value of 0 or less
                            // adds no push.
                            FinishNowAction instantComplete = new FinishNowAction(code, state, int.Parse(pair.Key));
                            instantComplete.Execute(true, true, true, true);
                            fxLog.Debug(this, string.Format("Ship {0}, at: {1}, totaltime: {2}", pair.Key, at, instantComplete.TotalTime));
                            int ship_end_time = instantComplete.TotalTime;
                            if (ship_end_time > 0)
                            {
                                if (!item_config.ContainsKey("level"))
                                {
                                    fxLog.Error(this, "Object " + pair.Key + " does't contain level property");
                                    continue;
                                }

                                message = new PushMessage();
                                message.time_at = DateTime.Now.AddSeconds(ship_end_time);
                                message.body = string.Format(GlobalConstants.PushManagerMessages.ShipIsRecharged, item_name);
                                message.title = message.body;
                                message.category = "recharged";
                                message.data = jsonForTypeWithId("recharged");
                                pushes.Add(message);
                            }
                        }

                        if ((int)item_config.GetValueOrDefault<string, object>("class_id", 0) == 50100 && state == 3)
                        {
                            // Every running factory is measured, but none gets its own push. Only
                            // the largest TotalTimeLimit is kept, so factories at 600 and 1800
                            // give one army push at 1800 seconds.
                            FinishProductionNow instantComplete = new FinishProductionNow(code, state, int.Parse(pair.Key));
                            instantComplete.Execute(true, true, true, true);
                            fxLog.Debug(this, string.Format("Factory {0}, at: {1}, totaltimelimit: {2}, totaltime: {3}", pair.Key, at, instantComplete.TotalTimeLimit, instantComplete.TotalTime));
                            int fact_end = instantComplete.TotalTimeLimit;
                            if (fact_end > last_factory_end_time)
                                last_factory_end_time = fact_end;
                        }
                    }

                    //---------------RESOURCES NEED TO BE COLLECTED-----------------------------------

                    if (addCollectPush == false && configForCollectorsIsOk && Config.get.classToCode["collector"].Contains(code.ToString()))
                    {
                        // Only the first collector whose alert lies far enough ahead sets the
                        // push. Once addCollectPush turns true, other collectors are not checked.
                        int server_time = SyncQueue.get.serverTimeSec;
                        int max_time = (int)item_config.GetValueOrDefault<string, object>("ResourceTime", int.MaxValue);
                        // The alert point is 80% of ResourceTime, halved while a boost is active:
                        // ResourceTime 3600 gives 2880 seconds, or 1440 with a boost.
                        int time_for_alert_in_seconds = max_time * RESOURCES_NEED_TO_BE_COLLECTED_LEVEL_PERCENTAGE / 100;
                        int boost_till     = ClassSingleton<LibModel>.get.Get("map", pair.Key, "boost_till");
                        int collected_at   = ClassSingleton<LibModel>.get.Get("map", pair.Key, "collected_at");

                        bool boost_active = boost_till > server_time;
                        if (boost_active)
                            time_for_alert_in_seconds =  time_for_alert_in_seconds / 2;

                        int abount_to_be_collected = collected_at + time_for_alert_in_seconds;
                        // Example: collected_at 1000, alert 2880 and server time 2000 give 3880 >
                        // 3800, so collectTime = 1880 seconds. A collector whose alert falls
                        // within 30 minutes leaves the flag false, and the next collector is
                        // tried.
                        if (abount_to_be_collected > server_time + RESOURCES_NEED_TO_BE_COLLECTED_MIN_TIME)
                        {
                            collectTime = abount_to_be_collected - server_time;
                            addCollectPush = true;
                        }
                    }
                }
            });
        }

        if (addCollectPush)
            AddLocalPushCollectResources(pushes, collectTime);

        // Requires map_objects to be non-null, so no tutorial push is made before the world is
        // loaded.
        if (map_objects != null && !ClassSingleton<LibModel>.get.TutorialCompleted() && Config.isInstantinated && Config.get.ConfigLoaded)
        {
            PushMessage message = new PushMessage();
            message.time_at = DateTime.Now.AddSeconds(TUTOR_NOT_COMPLETED_NOTIFY);

            message.body     = GlobalConstants.PushManagerMessages.TutorNotCompletedMessage;
            message.title    = message.body;
            message.category = "tutorial";
            message.data     = jsonForTypeWithId("tutorial");

            pushes.Add(message);
        }

        // prepare push 'army is ready to attack'
        if (last_factory_end_time > 0)
        {
            fxLog.Debug(this, "Longest factory job: " + last_factory_end_time);
            PushMessage message = new PushMessage();
            message.time_at = DateTime.Now.AddSeconds(last_factory_end_time);

            message.body     = GlobalConstants.PushManagerMessages.ArmyIsReadyForAttack;
            message.title    = message.body;
            message.category = "units";
            message.data     = jsonForTypeWithId("units");

            pushes.Add(message);
        }

        // Always added, whatever the game state, at the fixed offsets declared above.
        AddComeBackPush(pushes, FIRST_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack1);
        AddComeBackPush(pushes, SECOND_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack2);
        AddComeBackPush(pushes, THIRD_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack3);
        AddComeBackPush(pushes, FOURTH_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack4);
        AddComeBackPush(pushes, FIFTH_NOTICE_PUSH, GlobalConstants.PushManagerMessages.ComeBack5);

        // Keys are collected during the loop and removed after it, because a Dictionary cannot be
        // changed while it is being enumerated.
        List<string> keys_to_delete = new List<string>();
        foreach(var item in _modifiers_pushes){
            // The stored objects are changed in place. Since processAndInstallPushes repeats this
            // swap for every push, these messages reach registration with both title and subtitle
            // set to the fixed name, while their text stays in body.
            item.Value.subtitle = item.Value.title;
            item.Value.title = "Galaxy Control";

			pushes.Add(item.Value);
            if (item.Value.one_time_push)
                keys_to_delete.Add(item.Key);
        }

        foreach(var k in keys_to_delete){
            _modifiers_pushes.Remove(k);
        }

        processAndInstallPushes(pushes);
    }

    private void AddComeBackPush(List<PushMessage> pushes, int time, String text)
    {
        PushMessage message = new PushMessage();
        message.time_at = DateTime.Now.AddSeconds(time);

        message.body     = text;
        message.title    = message.body;
        message.category = "return";
        message.data     = jsonForTypeWithId("return");

        pushes.Add(message);
    }

    private void AddLocalPushCollectResources(List<PushMessage> pushes, int inSeconds) 
    {
        fxLog.Debug(this, "Adding local push for resources in " + inSeconds);

        PushMessage message = new PushMessage();
        message.time_at = DateTime.Now.AddSeconds(inSeconds);

        message.body     = GlobalConstants.PushManagerMessages.ResourcesNeedToBeCollectedMessage;
        message.title    = message.body;
        message.category = "resources";
        message.data     = jsonForTypeWithId("resources");

        pushes.Add(message);		
    }

    void processAndInstallPushes(List<PushMessage> pushes)
    {
		// Moves each title into subtitle and sets a fixed app title, then all pushes go to
		// Push.get in a single call.
		for (int i = 0; i < pushes.Count; ++i) {
			pushes[i].subtitle = pushes[i].title;
			pushes[i].title = "Galaxy Control";
		}
        Push.get.registerMultiplePushes(pushes);
        debugLocalNotificationsInfo();
    }

    /// <summary>
    /// Stores a server-driven push for the next processPushes run without scheduling it now. It
    /// needs "at", "id" and "text": a missing key logs an error and returns, and an at of 0 or less
    /// returns silently.
    /// </summary>
    public void RegisterPush(Dictionary<string, object> params_)
    {
        PushMessage message = new PushMessage();

        fxLog.Debug(this, "Registering new local push with params_: " + LogUtils.ToPrettyString(params_));

        #region params checking

        if (!params_.ContainsKey(AT_KEY))
        {
            fxLog.Error(this, "params_ doesn't contain at property");
            return;
        }

        // at is parsed from its string form, so a non-numeric value throws here.
        int push_start_time = int.Parse(params_[AT_KEY].ToString());

        if (push_start_time <= 0)
        {
            return;
        }

        message.time_at = DateTime.Now.AddSeconds(SyncQueue.get.secondsFrom(push_start_time));

        if (!params_.ContainsKey(ID_KEY))
        {
            fxLog.Error(this, "params_ doesn't contain id property");
            return;
        }
        string category_id = params_[ID_KEY].ToString();

        if (!params_.ContainsKey(TEXT_KEY))
        {
            fxLog.Error(this, "params_ doesn't contain text property");
            return;
        }

        #endregion params checking

        // Defaults to one-time, so unless the params say false, the message is sent in one
        // processPushes pass and then dropped.
        message.one_time_push = (bool)params_.GetValueOrDefault(ONE_TIME_PUSH, true);

        string push_text = params_[TEXT_KEY].ToString();

        // text may be a localization key or literal text.
        string push_message = L10N.GetLocalizedOrInputValue(push_text);

        if (params_.ContainsKey(ARGS_KEY))
        {
            // Args arrive as one comma-separated string, so "3,gold" becomes two arguments for
            // pluralization.
            string[] args = params_[ARGS_KEY].ToString().Split(',');
            push_message = L10N.GetPluralized(push_message, args);
        }

        message.body     = push_message;
        message.title    = message.body; // NOTIFY: do not remove this, because unity does not support subtitle in iOS
        message.category = category_id;
        message.data     = jsonForTypeWithId(category_id);

        // Uses the indexer, so a repeated id replaces the earlier message instead of throwing.
        _modifiers_pushes[category_id] = message;
    }

    /// <summary>
    /// Drops a stored push by id so the next processPushes leaves it out; an unknown id does
    /// nothing.
    /// </summary>
    public void ResetPush(Dictionary<string, object> params_)
    {
        if (!params_.ContainsKey(ID_KEY))
        {
            fxLog.Error(this, "params_ doesn't contain id property");
            return;
        }
        string category_id = params_[ID_KEY].ToString();
        _modifiers_pushes.Remove(category_id);
    }

    // ВРЕМЕННЫЕ МЕТОДЫ ДЛЯ ТЕСТИРОВАНИЯ ФУНКЦИИ
    public void debugLocalNotificationsInfo()
    {
    }
#region Pseudo-push manager

    /// <summary>
    /// A coroutine that yields one frame at a time until config is loaded, and only then checks the
    /// feature switch.
    /// </summary>
    private System.Collections.IEnumerator webPlayerPushesGenerator() {
        while(!Config.isInstantinated || !Config.get.ConfigLoaded) yield return null;
        if (!Feature.WebplayerPushesGenerator()) {
            fxLog.Info(this, "Webplayer pushes generator is disabled");
            yield break;
        }
    }
#endregion
}

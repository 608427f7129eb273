/*
 * Loads processor test cases from the server and runs each action through the game's processor
 * against a prepared model. InitTestsRoutine fetches /get_tests, deserializes the JSON into
 * TestsData and builds one TestBase per test. Each test gets one TestAction per action, bound to
 * ExecuteAction and carrying the expected change text. ExecuteAction swaps in the test's config,
 * resets world and opponent from cloned test data on a test's first action only, executes the
 * command and returns the resulting change string. Later actions of a test start from the model
 * the earlier ones committed, so a test's actions must run in order.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using System;
using Path = System.IO.Path;

public class ProcessorTestsPack : TestsPackBase
{
    /// <summary>
    /// These fields are filled from ObjectCopy.DeepCloneJSON of the test's world and opponent at
    /// each test's first action, then handed to LibModel.
    /// </summary>
    Dictionary<string, object> _worldCopy = new Dictionary<string, object>();
    Dictionary<string, object> _opponentCopy = new Dictionary<string, object>();
    Dictionary<string, object> _actionCopy = new Dictionary<string, object>();

    //Constructor
    public ProcessorTestsPack(Tester tester) : base(tester)
    {
        LoadConfig = true;
    }

    /// <summary>
    /// Initializes the test cases for ProcessorTest
    /// </summary>
    public override IEnumerator InitTestsRoutine()
    {
        fxLog.Debug(this, "Getting tests: " + MonoSingleton<App>.get.serverUrl + "/get_tests");
        WWW www = new WWW(MonoSingleton<App>.get.serverUrl + "/get_tests");
        yield return www;
        TestsData testsData = JsonReader.Deserialize<TestsData>(www.text);

        // When deserialization yields null, no tests are added, but Initialized is still set
        // below.
        if(testsData != null)
        {
            foreach (string testName in testsData.Keys)
            {
                fxLog.Debug(this, "Initializing: " + testName);
                if(testsData[testName].actions == null || testsData[testName].actions.Count == 0)
                {
                    // An empty or missing action list skips this test; later tests are still
                    // loaded.
                    continue;
                }
                TestAction[] actions = new TestAction[testsData[testName].actions.Count];
                TestBase test = new TestBase(testName, actions, null, null);


                int actionsAdded = 0;

                foreach (TestsData.Test.ActionData actionData in testsData[testName].actions)
                {
                    // int.MinValue marks an action without a state; ExecuteAction then looks the
                    // state up in the model.
                    int state = int.MinValue;
                    if (actionData.action.ContainsKey("state"))
                    {
                        state = (int) actionData.action["state"];
                    }
                   
                    // The test's config is wrapped under "configs" because ExecuteAction installs
                    // this dictionary as the whole global config and reads that key.
                    var config = new Dictionary<string, object>();

                    config.Add("configs", testsData[testName].config);

                    // Stops filling this test's actions; the test is still registered below.
                    if (!testsData[testName].user.ContainsKey("world"))
                    {
                        fxLog.Error(this, "No world in user!");
                        break;
                    }

                    fxLog.Debug(this, "New test action: " + LogUtils.ToPrettyString(actionData.action));

                    // A nested "world" entry inside the user's world is used when present,
                    // otherwise the user's world itself. The opponent comes from the same
                    // dictionary or is null.
                    var worldOrWorldWorld = (testsData[testName].user["world"] as Dictionary<string, object>).ContainsKey("world") ? (testsData[testName].user["world"] as Dictionary<string, object>)["world"] : testsData[testName].user["world"];
                    var opponent = (testsData[testName].user["world"] as Dictionary<string, object>).ContainsKey("opponent") ? (testsData[testName].user["world"] as Dictionary<string, object>)["opponent"] : null;

                    var opponentChanges = DictionaryUtils.GetValueOrDefault(actionData.action, "opponent_changes", string.Empty).ToString();
                    // Expected text is opponent changes followed by changes. A missing changes key
                    // counts as empty, and the literal "ignore" disables the comparison.
                    var goodChanges = actionData.action.ContainsKey("changes") || !String.IsNullOrEmpty(opponentChanges) ? opponentChanges + DictionaryUtils.GetValueOrDefault(actionData.action, "changes", string.Empty).ToString() : null;

                    // ExecuteAction casts list[0] to list[6] to the types of these trailing
                    // arguments, in this order. actionsAdded > 0 is false only for the first
                    // action. The ignore flag is set only when the expected text is exactly
                    // "ignore", e.g. changes "ignore" with no opponent changes.
                    actions[actionsAdded] = new TestAction(actionData.action["cmd"].ToString(), 0f, 0f, ExecuteAction, goodChanges, null, config, actionData, state, actionsAdded > 0, worldOrWorldWorld, goodChanges != null && goodChanges == "ignore", opponent);
                    actionsAdded++;
                }
                Tests.Add(testName, test);
            }
        }
        Initialized = true;
        yield return null;
    }

    /// <summary>
    /// Runs one action with the processor test flag forced on and the app in Builder state, or
    /// Battle for a "battle" command. The flag and the config are both set back before returning.
    /// </summary>
    TestResult ExecuteAction(params object[] list)
    {
        LibProcessor.forceClientProcessorActionsForTESTS = true;
        MonoSingleton<App>.get.AppState = AppState.Builder;

        // The previous config is kept to restore at the end. Only its "actions" section is carried
        // into the test config, after the constants are rebuilt.
        Dictionary<string, object> oldConfigs = MonoSingleton<Config>.get.config;
        MonoSingleton<Config>.get.config = (Dictionary<string, object>)list[0];
        ConfigConstants.InitConstants();
        (MonoSingleton<Config>.get.config["configs"] as Dictionary<string, object>)["actions"] = (oldConfigs["configs"] as Dictionary<string, object>)["actions"];

        TestsData.Test.ActionData actionData = (TestsData.Test.ActionData)list[1];

        _actionCopy = BattleAction.PrepareSerializedParamsForBattleModifier(actionData.action);

        if(DictionaryUtils.GetValueOrDefault(_actionCopy, "cmd", string.Empty).ToString() == "battle")
        {
            MonoSingleton<App>.get.AppState = AppState.Battle;
            
        }
            bool firstAcrion = (bool)list[3];

            // True only for a test's first action, where world and opponent are reset from the
            // test data; later actions keep the model left by the previous one. Without an
            // opponent, the model gets the emptied dictionary.
            if (!firstAcrion)
            {
                Dictionary<string, object> world = (Dictionary<string, object>)list[4];
                Dictionary<string, object> opponent = (Dictionary<string, object>)list[6];

                _worldCopy.Clear();
                _opponentCopy.Clear();

                _worldCopy = ObjectCopy.DeepCloneJSON<Dictionary<string, object>>(world);

                ClassSingleton<LibModel>.get.world = _worldCopy;

                if (opponent != null)
                {
                    _opponentCopy = ObjectCopy.DeepCloneJSON<Dictionary<string, object>>(opponent);
                }

                ClassSingleton<LibModel>.get.opponent = _opponentCopy;
            }

        int state = (int)list[2];

        // With no state in the action, the state is read from the map object named by object_id,
        // which must then be present.
        if (state == int.MinValue)
        {
            state = ClassSingleton<LibModel>.get.Get("map", _actionCopy["object_id"].ToString(), "state");
        }

        string changes = DictionaryUtils.GetValueOrDefault(_actionCopy, "changes", string.Empty).ToString();
        string opponentChanges = DictionaryUtils.GetValueOrDefault(_actionCopy, "opponent_changes", string.Empty).ToString();

        fxLog.Debug(this, "Executing action: " + LogUtils.ToPrettyString(_actionCopy));

        Dictionary<string, object> err = ClassSingleton<LibProcessor>.get.Exec((int)_actionCopy["object_code"], _actionCopy["cmd"].ToString(), state, _actionCopy, false);

        // Actual output has the same shape as the expected text: opponent changes followed by the
        // model's pending changes. Both are read before the commit below.
        string opponentClientChanges = DictionaryUtils.GetValueOrDefault(_actionCopy, "opponent_changes", string.Empty).ToString();
        string outputChanges = opponentClientChanges + ClassSingleton<LibModel>.get.GetChangesForServer();

        bool shouldBeIgnored = (bool) list[5];

        ClassSingleton<LibModel>.get.Commit(true);

        LibProcessor.forceClientProcessorActionsForTESTS = false;

        fxLog.Debug(this, "err: " + LogUtils.ToPrettyString(err));
        fxLog.Debug(this, string.Format("Actual Changes: {0} \nExpected Changes: {1}" , outputChanges, opponentChanges + changes));
        fxLog.Debug(this, "Good? " + (shouldBeIgnored ? true : (outputChanges == changes)));

        MonoSingleton<Config>.get.config = oldConfigs; // restore old configs since testing ended

        // An ignored action returns "ignore", the same text as its expected value, instead of its
        // real output.
        return new TestResult(true, shouldBeIgnored ? "ignore" : outputChanges);
    }

}

/// <summary>
/// Maps each test name to its definition as served by /get_tests. An action dictionary must hold
/// "cmd" and "object_code", and may hold "state", "changes", "opponent_changes" and "object_id" as
/// read above.
/// </summary>
public class TestsData : Dictionary<string, TestsData.Test>
{
    public class Test
    {
        public Dictionary<string, object> config;
        public List<ActionData> actions;
        public Dictionary<string, object> user;


        public class ActionData
        {
            public Dictionary<string, object> action;
            public List<object> expect;
            public List<object> not_expect;
            public object errors;
        }
    }
}

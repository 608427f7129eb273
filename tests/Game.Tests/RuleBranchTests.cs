/*
 * Pins down, one rule at a time, how the game's rule engine behaves on the world that
 * RulesWorld.Start rebuilds at the start of every test. Most tests build a single step or action
 * and run it through LibModifiers.ExecuteModifier or RulesWorld.Run. They then read the result
 * back through the model, the command dictionary, the sync queue or the queue timer. Tests share
 * singletons such as LibModel.get, SyncQueue.get and Config.get, so each one restarts the world
 * before touching them.
 */
using System.Collections.Generic;
using Xunit;

/// <summary>
/// The branches and error paths the player jobs rest on: step argument resolution, the "if" skip, dry and real
/// writes, rollback, the command lookup, error formatting and the changes string, on the RulesWorld config.
/// </summary>
public class RuleBranchTests
{
    /// <summary>
    /// Shortcut for RulesWorld.Get on a class/object/name path; the expected values assume that
    /// absent keys read as 0.
    /// </summary>
    static int Get(string p1, string p2, string p3) { return RulesWorld.Get(p1, p2, p3); }

    /// <summary>An "update" step that writes 7 (or the value under test) to user/t/v, the argument under test first.</summary>
    static Dictionary<string, object> Update(string key, object value)
    {
        // The argument under test is inserted first, so a key of "class", "object" or "name" would
        // be overwritten by the lines below; only "value" and "if" are passed here.
        var step = new Dictionary<string, object> { { "modifier", "update" }, { key, value } };
        step["class"] = "user";
        step["object"] = "t";
        step["name"] = "v";
        // A non-value argument gets the fixed 7, so a test sees 7 when the step ran and 0 when it
        // was skipped.
        step["value"] = key == "value" ? value : 7;
        return step;
    }

    [Theory]
    [InlineData("$BuildCost", 100)]
    [InlineData("$Missing", 0)]
    [InlineData("@x", 3)]
    [InlineData("@missing", 0)]
    [InlineData("#out", 300)]
    [InlineData("12", 12)]
    public void StepArguments_ResolveFromItemCommandOrMapObject(string argument, int value)
    {
        RulesWorld.Start();
        // "object_id" 6 names the map object that "#" arguments read; "x" is what "@x" reads.
        var cmd = new Dictionary<string, object> { { "object_id", 6 }, { "x", 3 } };

        Assert.Null(LibModifiers.get.ExecuteModifier(Update("value", argument), cmd, LibProcessor.GetConfigItemByCode(20101)));

        // Worked cases from the rows: "$BuildCost" reads 100 from item 20101, "@x" reads 3 from
        // cmd, "#out" reads 300 from map/6, "12" is literal, and a missing "$" or "@" key resolves
        // to 0 rather than failing.
        Assert.Equal(value, Get("user", "t", "v"));
    }

    [Theory]
    [InlineData(0, 0)]
    [InlineData(false, 0)]
    [InlineData("false", 0)]
    [InlineData("@off", 0)]
    [InlineData(1, 7)]
    [InlineData(true, 7)]
    [InlineData("@on", 7)]
    [InlineData("maybe", 7)]
    public void IfArgument_SkipsTheStepOnlyOnZeroOrFalse(object condition, int value)
    {
        RulesWorld.Start();
        var cmd = new Dictionary<string, object> { { "object_id", 6 }, { "on", 1 }, { "off", 0 } };

        // The rows show that the string "false" and "@off" (cmd value 0) skip the step, while
        // "maybe" still runs it.
        Assert.Null(LibModifiers.get.ExecuteModifier(Update("if", condition), cmd, LibProcessor.GetConfigItemByCode(20101)));

        Assert.Equal(value, Get("user", "t", "v"));
    }

    [Fact]
    public void SetZero_DryShadowsTheKeyAndRealDeletesItTillRollback()
    {
        RulesWorld.Start();
        var model = LibModel.get;

        // In dry mode a Set of 0 must shadow the stored 300 so reads inside the dry run see 0.
        model.DryMode = true;
        model.Set("map", "6", "out", 0);
        Assert.Equal(0, model.Get("map", "6", "out"));
        // After DryCommit(true) the read is back to 300, so this call drops the dry writes instead
        // of keeping them.
        model.DryCommit(true);
        Assert.Equal(300, model.Get("map", "6", "out"));
        model.DryMode = false;
        Assert.Equal(300, model.Get("map", "6", "out"));

        // A real Set of 0 removes the "tutor" entry from the user node entirely, and Rollback has
        // to bring completed=1 back.
        model.Set("user", "tutor", "completed", 0);
        Assert.False((model.world["user"] as Dictionary<string, object>).ContainsKey("tutor"));
        model.Rollback();
        Assert.Equal(1, model.Get("user", "tutor", "completed"));
    }

    [Theory]
    [InlineData(50, 5, "insufficient_resource")]
    [InlineData(500, 6, "map_id_already_exists")]
    public void FailedRealRun_RollsBackAndSendsNothing(int minerals, int newId, string code)
    {
        RulesWorld.Start();
        // 50 minerals gives the resource error; 500 with id 6 gives the id error, because map/6
        // already exists.
        RulesWorld.Node("user", "resources")["minerals"] = minerals;
        var preview = new BuildAction(20101, newId, 3, 4, newId);
        preview.Execute(true);
        Assert.Equal(code, preview.GetFirstError()["code"]);

        // Run returns null when the real run fails, meaning nothing is handed to the server.
        Assert.Null(RulesWorld.Run(new BuildAction(20101, newId, 3, 4, newId)));

        Assert.Equal(minerals, Get("user", "resources", "minerals"));
        Assert.Equal(0, Get("user", "buildings", "20100"));
        // Map/6 keeps its existing x of 1 after the failed build; with id 5 no map entry may be
        // left behind at all.
        Assert.Equal(newId == 6 ? 1 : 0, Get("map", newId.ToString(), "x"));
        Assert.Equal(0, Get("map", newId.ToString(), "at"));
        Assert.Equal(newId == 6, (LibModel.get.world["map"] as Dictionary<string, object>).ContainsKey(newId.ToString()));
        Assert.Equal(0, SyncQueue.get.actionQueueCount());
    }

    [Theory]
    [InlineData(20101, 2, 2)]
    [InlineData(30101, 2, 3)]
    [InlineData(30101, 0, 1)]
    public void CommandLookup_LaterClassFirstThenExactStateBeforeAnyState(int code, int state, int soldBy)
    {
        RulesWorld.Start();

        // The expected sold_by values (2, 3, 1) tell which configured command ran for each code
        // and state pair.
        RulesWorld.Run(new SellAction(code, state, 6));

        Assert.Equal(soldBy, Get("user", "stats", "sold_by"));
    }

    [Theory]
    [InlineData(50101, "code: bad action")]
    [InlineData(99901, "exception: Object reference not set")]
    [InlineData(70101, "exception: The given key 'code' was not present")]
    public void Errors_ComeBackAsFormattedResult(int code, string result)
    {
        RulesWorld.Start();

        // Errors come back as the returned string, either "code: " plus the error code or
        // "exception: " plus the .NET exception message (here the messages of a null reference and
        // of a missing dictionary key).
        Assert.StartsWith(result, new BasicAction(code, 6, -1, null, "sell").Execute(true));
    }

    [Fact]
    public void ChangesForServer_SortedOrdinallyWithoutKeysChangedBack()
    {
        RulesWorld.Start();

        var sent = RulesWorld.Run(new BasicAction(40101, 1, -1, null, "sorted"));

        // Ordinal order puts "map/10/Y" before "map/10/x" because 'Y' (0x59) sorts below 'x'
        // (0x78), and puts "map/10" before "map/9" because '1' sorts below '9'.
        Assert.Equal("map/10/Y=1,map/10/x=1,map/9/x=1", sent["changes"]);
    }

    [Fact]
    public void GiveFame_AddsToTheFameTheGameReads()
    {
        RulesWorld.Start();

        RulesWorld.Run(new BasicAction(40101, 1, -1, new Dictionary<string, object> { { "destroyed", 31 } }, "give_fame"));

        Assert.Equal(15, LibProcessor.get.fame());
    }

    [Theory]
    [InlineData(false, true)]
    [InlineData(true, false)]
    public void RegisterPush_OnlyARealRunSchedulesItsNotificationForWhenTheAppGoesToTheBackground(bool preview, bool scheduled)
    {
        RulesWorld.Start();
        var log = new List<string>();

        // A preview is a dry run; the real tick after it releases whatever the runs queued.
        if (preview) new BasicAction(40101, 1, -1, null, "remind").Execute(true);
        // In the preview row the queued "remind" comes from a dry run, so the real "tick" must not
        // schedule its notification.
        RulesWorld.Run(new BasicAction(40101, 1, -1, null, preview ? "tick" : "remind"));
        // Log output is captured only around the pause so that only messages raised while going to
        // the background are checked.
        UnityEngine.Application.RegisterLogCallback((message, stack, type) => log.Add(message));
        UnityEngine.Host.Pause(true);
        UnityEngine.Application.RegisterLogCallback(null);

        // A scheduling message is logged in both rows; only its text tells whether the reminder
        // was included.
        Assert.Contains(log, l => l.Contains("Scheduled local notifications"));
        Assert.Equal(scheduled, log.Exists(l => l.Contains("Scheduled local notifications") && l.Contains("Your base misses you")));
    }

    [Fact]
    public void ListingAnObjectsActions_LeavesTheConfigsStateCommandsAsTheyWere()
    {
        RulesWorld.Start(AppState.Builder);
        var building = MapObjectsCreator.Create("BuilderMapObject");
        // Properties are a copy of the config item, so setting class_id 20100 does not touch the
        // shared config entry.
        building.Properties = new Dictionary<string, object>(LibProcessor.GetConfigItemByCode(20101)) { ["class_id"] = 20100 };
        building.Code = 20101;
        building.State = 2;
        // This is the live config dictionary, not a copy, so any entries GetAvailableActions added
        // to it would show up in its count.
        var stateCommands = Config.get.Value<Dictionary<string, object>>(new[] { "actions", "building", "2" });
        int before = stateCommands.Count;

        building.GetAvailableActions();

        // The "-1" commands are offered, but Exec must still find them under "-1", not under the state.
        Assert.Equal(before, stateCommands.Count);
    }

    [Fact]
    public void FactoryFinishTooEarly_FallsBackToStopProduction()
    {
        RulesWorld.Start();
        // State 3 and a finish time of 1010 set up the early finish; the expected result is
        // stopped=1, at moved to 1020 and one action queued.
        RulesWorld.Node("map", "7")["state"] = 3;

        RulesWorld.Run(new OnFinishAction(30101, 3, 7, 1010));

        Assert.Equal(1, Get("map", "7", "stopped"));
        Assert.Equal(1020, Get("map", "7", "at"));
        Assert.Equal(1, SyncQueue.get.actionQueueCount());
    }

    [Fact]
    public void OrderOnTop_PutsTheUnitAtTheHeadOfTheQueue()
    {
        RulesWorld.Start();
        var order = new OrderAction(30101, 2, 7, 10200);
        order.AddParameter("on_top", 10200);

        RulesWorld.Run(order);

        // The expected slots read: 10200 with counter 1 at the head, 10100 with counter 4 next,
        // and a_end 2 as the count of used slots.
        Assert.Equal(new[] { 10200, 1, 10100, 4, 2 }, new[] { Get("map", "7", "a_0"), Get("map", "7", "a_0counter"), Get("map", "7", "a_1"), Get("map", "7", "a_1counter"), Get("map", "7", "a_end") });
    }

    [Theory]
    [InlineData(0, 525, 4, 2)]
    [InlineData(3, 525, 3, 2)]
    [InlineData(5, 540, 4, 1)]
    [InlineData(6, 500, 4, 2)]
    public void CancelUnit_RefundsTheUnitAtTheIndexAndClosesTheQueue(int index, int minerals, int firstCount, int end)
    {
        RulesWorld.Start();
        var factory = RulesWorld.Node("map", "7");
        // Adds a second queue slot holding one unit of 10200 so that cancelling can empty a slot
        // and shrink a_end.
        factory["a_1"] = 10200;
        factory["a_1counter"] = 1;
        factory["a_end"] = 2;

        RulesWorld.Run(new CancelUnitAction(30101, 2, 7, index));

        // The index-6 row leaves minerals at 500 and changes nothing, so indexes 0 and 3 refund 25
        // and index 5 refunds 40, empties slot 1 and drops a_end to 1.
        Assert.Equal(minerals, Get("user", "resources", "minerals"));
        Assert.Equal(new[] { firstCount, end }, new[] { Get("map", "7", "a_0counter"), Get("map", "7", "a_end") });
        Assert.Equal(end == 1 ? 0 : 10200, Get("map", "7", "a_1"));
    }

    [Theory]
    [InlineData(0, "20100", 114)]
    [InlineData(1, "20100", 115)]
    [InlineData(1, "30100", 100)]
    public void BuffedCost_FollowsTheBuffClassAndTheBuffsRoundConstant(int buffsRound, string affectClass, int cost)
    {
        RulesWorld.Start();
        // The constant is replaced as a dictionary with a "value" key, the shape the constants
        // table is read in.
        Config.get.Value<Dictionary<string, object>>("constants")["buffs_round"] = new Dictionary<string, object> { { "value", buffsRound } };
        // Called after the edit so that the changed buffs_round is read by the cost calculation.
        ConfigConstants.InitConstants();
        // With affect_class "30100" the buff does not match item 20101, so the cost stays at the
        // unbuffed 100 seen for $BuildCost.
        LibProcessor.GetConfigItemByCode(90201)["affect_class"] = new[] { affectClass };
        (LibModel.get.world["buffs"] as Dictionary<string, object>)["90201"] = new Dictionary<string, object> { { "value", 15 } };
        var preview = new BuildAction(20101, 5, 3, 4, 5);

        preview.Execute(true);

        Assert.Equal(cost, preview.BuildCost.Value);
    }

    /// <summary>Runs one step made of key/value pairs (null values left out) on the collector item; returns its error or null.</summary>
    static Dictionary<string, object> RunStep(Dictionary<string, object> cmd, params object[] keysAndValues)
    {
        var step = new Dictionary<string, object>();
        // Pairs are read two at a time, so keysAndValues must have an even length.
        for (int i = 0; i < keysAndValues.Length; i += 2)
        {
            // InlineData nulls therefore mean "key absent", not a null value stored in the step.
            if (keysAndValues[i + 1] != null) step[(string)keysAndValues[i]] = keysAndValues[i + 1];
        }
        return LibModifiers.get.ExecuteModifier(step, cmd, LibProcessor.GetConfigItemByCode(20101));
    }

    [Theory]
    [InlineData(5489u, 81)]
    [InlineData(1u, 41)]
    public void RandomParam_IsTheMersenneTwisterRollForTheSeed(uint seed, int roll)
    {
        RulesWorld.Start();
        var cmd = new Dictionary<string, object> { { "object_id", 6 } };

        // MT19937's first outputs are 3499211612 (seed 5489) and 1791095845 (seed 1), scaled onto [0, 100).
        Assert.Null(RunStep(cmd, "modifier", "random_param", "seed", seed.ToString(), "min", 0, "max", 100, "name", "roll"));
        // 3499211612 × 100 / 2^32 ≈ 81.5 and 1791095845 × 100 / 2^32 ≈ 41.7, which truncate to the
        // expected 81 and 41.
        Assert.Equal(roll, cmd["roll"]);
        // A second step with the same seed must give the same roll, so the seed alone fixes the
        // result.
        Assert.Null(RunStep(cmd, "modifier", "random_param", "seed", seed.ToString(), "min", 0, "max", 100, "name", "again"));
        Assert.Equal(roll, cmd["again"]);
    }

    [Theory]
    [InlineData(null, 34)]
    [InlineData("_ceil", 34)]
    [InlineData("_floor", 33)]
    public void PercentOfTotal_RoundsUpUnlessAskedToFloor(string round, int percent)
    {
        RulesWorld.Start();
        var cmd = new Dictionary<string, object> { { "object_id", 6 }, { "part", 1 } };

        // 1 of 3 is 33.33%, which gives 34 when rounded up (the default when "round" is absent)
        // and 33 with "_floor".
        Assert.Null(RunStep(cmd, "modifier", "percent_of_total", "value", "@part", "total", 3, "round", round, "name", "p"));

        Assert.Equal(percent, cmd["p"]);
    }

    [Theory]
    [InlineData(null, "5", "5", true)]
    [InlineData("_equal", "01", "1", false)]
    [InlineData("_not_equal", "5", "5", false)]
    [InlineData("_more", "6", "5", true)]
    [InlineData("_more", "5", "5", false)]
    [InlineData("_less", "4", "5", true)]
    [InlineData("_less", "5", "5", false)]
    [InlineData("_more_equal", "5", "5", true)]
    [InlineData("_more_equal", "4", "5", false)]
    [InlineData("_less_equal", "5", "5", true)]
    [InlineData("_less_equal", "6", "5", false)]
    public void CheckParam_ComparesExpectedToActualByTheOperator(string op, string expected, string actual, bool passes)
    {
        RulesWorld.Start();
        var cmd = new Dictionary<string, object> { { "object_id", 6 }, { "actual", actual } };

        // With no operator the step behaves as equality; the "01" against "1" row failing shows
        // that the values are compared as strings there.
        var error = RunStep(cmd, "modifier", "check_param", "operator", op, "expected", expected, "actual", "@actual", "error_message", "no");

        Assert.Equal(passes, error == null);
        if (error != null)
        {
            // A failing check returns error_message as the code, the two compared values, and
            // class_id_to_fix -1.
            Assert.Equal(new object[] { "no", expected, actual, -1 }, new[] { error["code"], error["expected"], error["actual"], error["class_id_to_fix"] });
        }
    }

    [Theory]
    [InlineData("items", "30101", "BoostTime", null, null, "5400")]
    [InlineData("items", "30101", "BoostTime", null, 1, "3600")]
    [InlineData("items", "20101", "classes", "1", null, "collector")]
    [InlineData("items", "20101", "classes", "5", null, "nodata p1 items p2 20101 p3 classes p4 5")]
    [InlineData("items", "99999", "BuildCost", null, null, "nodata 99999")]
    [InlineData("items", "20101", "Missing", null, null, "nodata Missing")]
    [InlineData("nothing", "1", "x", null, null, "nodata nothing")]
    public void ReadConfig_ReadsBuffedOrRawAndNamesTheMissingKey(string p1, string p2, string p3, string p4, object raw, string result)
    {
        RulesWorld.Start();
        var cmd = new Dictionary<string, object> { { "object_id", 6 } };

        // raw_value 1 skips the buff, so BoostTime reads 3600 instead of the buffed 5400.
        var error = RunStep(cmd, "modifier", "read_config", "p1", p1, "p2", p2, "p3", p3, "p4", p4, "raw_value", raw, "name", "v");

        // Each nodata error names the first level that was not found; a missing fourth level names
        // the whole p1..p4 path.
        Assert.Equal(result, error == null ? cmd["v"].ToString() : error["code"] + " " + error["key"]);
    }

    [Fact]
    public void ReadModel_NeedsAllThreeKeysAndAName()
    {
        RulesWorld.Start();
        var cmd = new Dictionary<string, object> { { "object_id", 6 } };

        // Without p3 the step fails with nodata and must not write "v" into cmd.
        var error = RunStep(cmd, "modifier", "read_model", "p1", "map", "p2", "6", "name", "v");

        Assert.Equal("nodata", error["code"]);
        Assert.False(cmd.ContainsKey("v"));
    }

    [Theory]
    [InlineData("ship", 7, "on_finish_one_energy", "7")]
    [InlineData("ship", 2, "missing", "missing")]
    [InlineData("missing", 2, "on_finish_one_energy", "missing")]
    public void ExecuteAction_NamesTheMissingKeyAndRunsNothing(string class_, int state, string name, string missing)
    {
        RulesWorld.Start();
        var cmd = new Dictionary<string, object> { { "object_id", 21 } };

        var error = RunStep(cmd, "modifier", "execute_action", "section", "actions", "class", class_, "state", state, "name", name);

        // The key reports the missing part of the path: state 7 under ship, the action name, or
        // the class itself.
        Assert.Equal(new object[] { "nodata", missing }, new[] { error["code"], error["key"].ToString() });
        // Energy stays at 1, so no part of the action ran before the lookup failed.
        Assert.Equal(1, Get("map", "21", "energy"));
    }

    [Theory]
    [InlineData("sorted", 1, false, false, true)]
    [InlineData("sorted", 30, false, true, false)]
    [InlineData("tick", 1, false, false, false)]
    [InlineData("server_tick", 1, false, true, false)]
    [InlineData("process_url", 1, false, true, false)]
    [InlineData("process_url", 1, true, false, true)]
    public void Sending_ImmediateServerTypeOrThirtyQueuedGoAtOnceUserActionsWaitForTheTimer(string cmd, int count, bool ignoreImmediate, bool syncNow, bool timer)
    {
        RulesWorld.Start();

        for (int i = 0; i < count; i++)
        {
            var action = new BasicAction(40101, 1, -1, null, cmd);
            // The flag turns an immediate-send type such as process_url into a timed user action,
            // as the last row shows.
            if (ignoreImmediate) action.AddParameter("ignore_immediate_send", true);
            RulesWorld.Run(action);
        }

        // Every run is queued whatever the send path; only the sync and timer flags differ between
        // rows. The rows show that "sorted" starts the timer, 30 queued actions start a sync at
        // once, "server_tick" and "process_url" sync at once, and "tick" does neither.
        Assert.Equal(count, SyncQueue.get.actionQueueCount());
        Assert.Equal(syncNow, SyncQueue.get.SyncIsInProgress);
        Assert.Equal(timer, ActionsQueueTimer.get.TimerIsActive());
    }

    [Fact]
    public void QueueTimer_SendsTheQueuedUserActionsSixtySecondsAfterTheLast()
    {
        RulesWorld.Start();
        SyncQueue.get.DontSendActionsTestOnly = true;
        // The first small step starts the host clock before anything is queued.
        UnityEngine.Host.Step(0.1f);

        RulesWorld.Run(new BasicAction(40101, 1, -1, null, "sorted"));
        // Thirty seconds later a second "sorted" restarts the timer, so the deadline is counted
        // from this last action, not the first.
        UnityEngine.Host.Step(30f);
        RulesWorld.Run(new BasicAction(40101, 1, -1, null, "tick"));
        RulesWorld.Run(new BasicAction(40101, 1, -1, null, "sorted"));
        // At 59 s after the last action nothing has been sent; the next 1.5 s passes the 60 s
        // mark.
        UnityEngine.Host.Step(59f);
        Assert.False(SyncQueue.get.SyncIsInProgress);
        UnityEngine.Host.Step(1.5f);

        Assert.True(SyncQueue.get.SyncIsInProgress);
        Assert.False(ActionsQueueTimer.get.TimerIsActive());
        // The batch is built and flushed; the test-only switch drops it instead of posting it.
        Assert.True(TestHost.StepUntil(() => !SyncQueue.get.SyncIsInProgress, 10));
        Assert.Equal(0, SyncQueue.get.actionQueueCount());
    }
}

/*
 * Tests the player actions on the small rules world. Each test first calls RulesWorld.Start, which
 * loads the config and world and resets the engine's statics. A test then either calls an action's
 * Execute(true) and reads the preview fields it fills, or hands a new action to RulesWorld.Run,
 * which queues it, processes the requests and returns the action data sent to the server. Results
 * are read back through Get and the sent data, mostly in minerals (500 at the start). Where
 * quests, level-ups or an opponent's world take part, Start gets the Builder or Battle app state.
 */
using System;
using System.Collections.Generic;
using Xunit;

/// <summary>
/// One test per player job: the real Action classes on the rules config and world of RulesWorld, run dry for
/// the preview the tools show and for real through LibProcessor.ProcessRequests.
/// </summary>
public class PlayerJobTests
{
    /// <summary>
    /// Reads one int from the world by its three path keys, e.g. Get("user", "resources",
    /// "minerals").
    /// </summary>
    static int Get(string p1, string p2, string p3) { return RulesWorld.Get(p1, p2, p3); }

    [Fact]
    public void Build_PreviewsCostThenAddsTheObjectAndSendsTheChanges()
    {
        RulesWorld.Start();
        var preview = new BuildAction(20101, 5, 3, 4, 5);

        // The dry run returns an empty string on success and fills BuildCost, while minerals stay
        // at 500.
        Assert.Equal("", preview.Execute(true));
        Assert.Equal(100, preview.BuildCost.Value);
        Assert.Equal(ResourceType.minerals, preview.BuildCost.Type);
        Assert.Equal(500, Get("user", "resources", "minerals"));

        // A new action for the real run, so the preview's filled fields play no part in it.
        var sent = RulesWorld.Run(new BuildAction(20101, 5, 3, 4, 5));

        Assert.Equal(400, Get("user", "resources", "minerals"));
        // The object is written to map slot 5 as placed, in state 1, with "at" 60 s after the
        // command's time of 1000.
        Assert.Equal(new[] { 20101, 1, 3, 4, 1060 }, new[] { Get("map", "5", "code"), Get("map", "5", "state"), Get("map", "5", "x"), Get("map", "5", "y"), Get("map", "5", "at") });
        Assert.Equal("build", sent["cmd"]);
        Assert.Equal(20101, sent["object_code"]);
        Assert.Equal(1000, sent["at"]);
        // The expected string is the path=value pairs of every change, comma separated, in this
        // order; it also records the building count of class 20100 and the 500 − 100 = 400
        // minerals.
        Assert.Equal("map/5/at=1060,map/5/code=20101,map/5/state=1,map/5/x=3,map/5/y=4,user/buildings/20100=1,user/resources/minerals=400", sent["changes"]);
        Assert.True(sent.ContainsKey("action_num"));
        // The action stays counted in the sync queue after processing.
        Assert.Equal(1, SyncQueue.get.actionQueueCount());
    }

    [Fact]
    public void FinishTimer_TooEarlyIsRefusedThenOnTimeFinishes()
    {
        RulesWorld.Start();
        var early = new OnFinishAction(20101, 1, 4, 1030);

        // A non-empty result marks the refusal; the first error carries the code and the seconds
        // still to go (1060 − 1030 = 30).
        Assert.NotEqual("", early.Execute(true));
        var error = early.GetFirstError();
        Assert.Equal("too_early_to_finish", error["code"]);
        Assert.Equal(30, error["diff"]);

        // Only reads the experience that finishing this object gives (20), without running the
        // finish.
        var info = new ImmediateOnFinishToGetInfoAction(20101, true);
        info.Execute();
        Assert.Equal(20, info.Exp);

        var sent = RulesWorld.Run(new OnFinishAction(20101, 1, 4, 1060));

        Assert.Equal(2, Get("map", "4", "state"));
        // "at" is removed from the node, while the change list sends it as 0.
        Assert.False(RulesWorld.Node("map", "4").ContainsKey("at"));
        // 110 after the 20 gained, so 90 before.
        Assert.Equal(110, Get("user", "stats", "exp"));
        Assert.Equal("map/4/at=0,map/4/state=2,user/stats/exp=110", sent["changes"]);
    }

    [Theory]
    [InlineData(true, 100)]
    [InlineData(false, 300)]
    public void Collect_PreviewHonoursTheStorageLimitOnlyWhenAsked(bool checkLimit, int gain)
    {
        RulesWorld.Start();
        var action = new CollectAction(20101, 2, 6);

        // ExecuteCheckLimit caps the gain at 100 by the storage room; ExecuteNoLimit takes all 300
        // held in the object.
        Assert.Equal("", checkLimit ? action.ExecuteCheckLimit() : action.ExecuteNoLimit());

        Assert.Equal(gain, action.CollectValue.Value);
        Assert.Equal(0, action.OutValue);
        Assert.Equal(500, Get("user", "resources", "minerals"));
        // Both calls are previews, so neither minerals nor the object's "out" change in the world.
        Assert.Equal(300, Get("map", "6", "out"));
    }

    [Fact]
    public void SpeedUp_DryRunFillsTheFactoryTimesAndSpiceNeeded()
    {
        RulesWorld.Start();
        var action = new FinishProductionNow(30101, 2, 7);

        action.Execute(true);

        // 20 s left on the unit in production, then 4 queued units of 30 s; the base holds 3 more of them.
        Assert.Equal(140, action.TotalTime);
        // 20 + 3 × 30 = 110: only the units the base still has room for are counted.
        Assert.Equal(110, action.TotalTimeLimit);
        // Read from the same dry run that reported the full base.
        Assert.Equal(14, action.SpiceNeeded);
        Assert.Equal("military base is full", action.GetFirstError()["code"]);

        var real = new FinishProductionNow(30101, 2, 7);
        RulesWorld.Run(real);

        // The real run finishes the unit in production and the 4 queued ones, one on_finish_one_unit each.
        Assert.Equal(5, Get("army", "10100", "count"));
        Assert.Equal(140, real.Parameters["total_time"]);
        // The queue counter of unit slot 0 is emptied.
        Assert.Equal(0, Get("map", "7", "a_0counter"));
    }

    [Fact]
    public void OrderUnits_PushesIntoTheFactoryQueue()
    {
        RulesWorld.Start();
        var preview = new OrderAction(30101, 2, 7, 10200);
        preview.Execute(true);
        // The preview cost of one 10200 unit is 40.
        Assert.Equal(40, preview.OrderCost.Value);

        RulesWorld.Run(new OrderAction(30101, 2, 7, 10200));
        RulesWorld.Run(new OrderAction(30101, 2, 7, 10100));

        // 500 − 40 = 460 after the first order, so the 10100 order costs 25.
        Assert.Equal(435, Get("user", "resources", "minerals"));
        // UnitsInQueue lists class and count per unit class of building 7; the new 10100 joins
        // those already queued to make 6.
        Assert.Equal(new[] { new KeyValuePair<int, int>(10100, 6), new KeyValuePair<int, int>(10200, 1) }, OrderAction.UnitsInQueue(7).ToArray());
    }

    [Fact]
    public void Boost_BuffedLengthFromTheWorldBuffsAndItsSpiceCost()
    {
        RulesWorld.Start();
        var action = new BoostAction(30101, 2, 7);

        Assert.Equal("", action.Execute(true));

        // BoostTime 3600 with the +50 buff on class 30100.
        Assert.Equal(5400, action.BoostPeriod);
        // The spice price of the boosted 5400 s.
        Assert.Equal(20, action.SpiceNeeded);
        // Builds the buffs from the current world so the direct query below uses the same +50
        // buff.
        Config.InitBuffs(LibModel.get.world);
        Assert.Equal(5400, Config.GetBuffedValueForItem(30100, "BoostTime", LibProcessor.GetConfigItemByCode(30101)));
    }

    [Fact]
    public void LevelUp_FollowsAnExpChangeInTheBuilder()
    {
        // The Builder state lets the level-up follow the experience change.
        RulesWorld.Start(AppState.Builder);
        var seen = new List<ChangeValue>();
        // Collects every change the model reports while the action runs.
        LibModel.get.ModelChangedCallback = changes => seen.AddRange(changes);

        RulesWorld.Run(new OnFinishAction(20101, 1, 4, 1060));

        Assert.Equal(110, Get("user", "stats", "exp"));
        Assert.Equal(2, Get("user", "stats", "level"));
        // The callback reports the level change with both its new and old value.
        Assert.Contains(seen, c => c.Class == "user" && c.Object == "stats" && c.Name == "level" && c.Value == 2 && c.OldValue == 1);
    }

    [Fact]
    public void Quests_StartAndFinishFollowABuildInTheBuilder()
    {
        RulesWorld.Start(AppState.Builder);
        var started = new List<int>();
        var finished = new List<int>();
        LibProcessor.get.QuestStartedCallback = id => started.Add(id);
        LibProcessor.get.QuestFinishedCallback = id => finished.Add(id);

        // The build itself costs 100 minerals.
        RulesWorld.Run(new BuildAction(20101, 5, 3, 4, 5));

        // Quest 500 starts and finishes on this one build; its reward brings minerals from 400 to
        // 450.
        Assert.Equal(new[] { 500 }, started);
        Assert.Equal(new[] { 500 }, finished);
        // Status 2 is the finished quest; status 1 below is a started one.
        Assert.Equal(2, Get("quests", "500", "status"));
        Assert.Equal(450, Get("user", "resources", "minerals"));
    }

    [Fact]
    public void Quests_NotDoneStaysStarted()
    {
        RulesWorld.Start(AppState.Builder);

        // A move does not meet quest 500, and it costs nothing, so minerals stay at 500.
        RulesWorld.Run(new MoveAction(20101, 6, 1, 2));

        Assert.Equal(1, Get("quests", "500", "status"));
        Assert.Equal(500, Get("user", "resources", "minerals"));
    }

    [Theory]
    [InlineData("build", 3, "")]
    [InlineData("build", 4, "code: Wrong action parameters")]
    [InlineData("move", 3, "code: Action is not allowed now")]
    [InlineData("collect", 3, "")]
    public void Tutorial_AllowActionLetsOnlyTheAllowedCommandThrough(string cmd, int x, string result)
    {
        RulesWorld.Start();
        // The tutorial step run on the command centre (40101) records that only the build command
        // is allowed now.
        RulesWorld.Run(new BasicAction(40101, 1, -1, null, "tutor_step"));
        Assert.Equal(1, Get("user", "allowed_action", "cmd_build"));

        // Build at x = 3 passes and at x = 4 is refused as wrong parameters; move is refused as
        // not allowed; collect passes.
        ActionBase action = cmd == "build" ? new BuildAction(20101, 5, x, 4, 5)
            : cmd == "move" ? new MoveAction(20101, 6, x, 4)
            : (ActionBase)new CollectAction(20101, 2, 6);

        Assert.Equal(result, action.Execute(true));
    }

    [Theory]
    [InlineData(null, "army", true)]
    [InlineData("army", "army", true)]
    [InlineData("army", "defense", false)]
    [InlineData("None", "army", false)]
    public void Shop_CategoriesAndItemsFollowTheEnabledLists(string enabled, string asked, bool shown)
    {
        RulesWorld.Start();
        // With null no enabled lists are set, and then every category and item is shown.
        if (enabled != null)
        {
            var user = LibModel.get.world["user"] as Dictionary<string, object>;
            // Only the named key is enabled, so asking for another one, or for "None" against
            // "army", gives false.
            user["shop_categories_enabled"] = new Dictionary<string, object> { { enabled, 1 } };
            user["shop_items_enabled"] = new Dictionary<string, object> { { enabled, 1 } };
        }

        Assert.Equal(shown, LibModel.get.CategoryEnabled(asked));
        Assert.Equal(shown, LibModel.get.ItemEnabled(asked));
    }

    [Fact]
    public void PvP_DryBattlePreviewsLootAndStars()
    {
        RulesWorld.Start(AppState.Battle);
        var damage = new Dictionary<string, int> { { "1", 1000 }, { "2", 250 } };
        // A dry battle against "opponent": building 1 takes 1000 damage and building 2 takes 250.
        var battle = new BattleAction("opponent", 0, 0, damage, null, null, null, null, null, null, -1, null, true, 0);

        Assert.Equal("", battle.Execute(true, false));

        // The command centre keeps its 2000 whole; 20% of the 8000 beyond it (1600) is spread over the storage
        // (1200 of it by capacity): the destroyed centre gives 2000 and a quarter of the storage's hitpoints 600.
        Assert.Equal(2600, battle.Parameters["minerals_earned"]);
        Assert.Equal(600, battle.Parameters["minerals_available"]);
        // Stars and the damage percent come from the same damage.
        Assert.Equal(2, battle.Parameters["stars"]);
        Assert.Equal(66, battle.Parameters["damage_percent"]);
        Assert.Equal(500, Get("user", "resources", "minerals"));
        // The dry run changes neither our 500 minerals nor the opponent's 10000.
        Assert.Equal(10000, LibModel.get.GetFromOpponentWorldNoDry("user", "resources", "minerals"));
    }

    /// <summary>
    /// The rules world in a battle where a win gives us 12 fame and costs the opponent opponentLoses; the battle
    /// command that destroys the command centre (1) and damages the storage (2).
    /// </summary>
    static Dictionary<string, object> PvPBattle(int opponentLoses)
    {
        // A fresh Battle world for each call, so the two real-battle tests do not share state.
        RulesWorld.Start(AppState.Battle);
        // The trophy table the battle reads: 12 fame for our win, opponentLoses taken off the
        // opponent.
        LibModel.get.battle_trophies = new Dictionary<string, int> { { "win_2", 12 }, { "win_opponent_lose_2", opponentLoses } };
        // The recorded battle command as Exec takes it; no units were deployed.
        return new Dictionary<string, object> {
            { "object_id", 1 }, { "at", 1000 }, { "battle_started_at", 1000000L },
            { "damage_done", new Dictionary<string, int> { { "1", 1000 }, { "2", 250 } } },
            { "deployed_units", new Dictionary<string, List<SyncData.DeployAction>>() } };
    }

    [Fact]
    public void PvP_RealBattleTakesTheLootFromTheOpponentAndMovesFame()
    {
        // The opponent loses 8 of its 20 fame.
        var cmd = PvPBattle(8);

        // The way the in-game processor tests run a recorded battle: Exec without sending, then the changes.
        Assert.Empty(LibProcessor.get.Exec(40101, "battle", -1, cmd, false));

        // The opponent's changes are written back into the command: 10000 − 2600 = 7400 minerals
        // left and 20 − 8 = 12 fame.
        Assert.Equal("map/1/capacity=2000,map/1/minerals=2000,map/2/capacity=3000,map/2/resource_count=1200,map/2/resource_type=1,"
            + "user/resources/minerals=7400,user/stats/fame=12", cmd["opponent_changes"]);
        // Our side gains the 2600 minerals (500 + 2600 = 3100), 12 fame on our 5, and one
        // destroyed 40100.
        Assert.Equal("user/resources/minerals=3100,user/stats/destroyed_40100=1,user/stats/fame=17", LibModel.get.GetChangesForServer());
        // After the battle the model is back on our own world.
        Assert.Same(LibModel.get.our_world, LibModel.get.world);
        Assert.Equal(7400, LibModel.get.GetFromOpponentWorldNoDry("user", "resources", "minerals"));
    }

    [Fact]
    public void PvP_RealBattleThatFailsOnTheOpponentsFameLeavesTheModelOnOurWorld()
    {
        // The opponent has 20 fame and would lose 30.
        var cmd = PvPBattle(30);

        // Exec returns its errors keyed by index; "0" is the first.
        var error = LibProcessor.get.Exec(40101, "battle", -1, cmd, false)["0"] as Dictionary<string, object>;

        // The opponent's 20 fame cannot cover a loss of 30.
        Assert.Equal("insufficient_resource", error["code"]);
        // The model is back on our world after the failure too.
        Assert.Same(LibModel.get.our_world, LibModel.get.world);
    }

    [Fact]
    public void Recharge_PreviewsCostAndEnergyThenFinishesTheRechargesDueFirst()
    {
        RulesWorld.Start();
        // Recharges ship 21 with a cost of 10 minerals.
        var preview = new RechargeAction(80101, 2, 21);

        Assert.Equal("", preview.Execute(true));
        Assert.Equal(10, preview.RechargeCost.Value);
        Assert.Equal(1, preview.Energy);
        // A preview: the ship's energy stays 1.
        Assert.Equal(1, Get("map", "21", "energy"));

        // At 1090 both queued recharges (due 1030 and 1090) are done; the ship is idle, then one more is queued.
        RulesWorld.Node("user", "other")["last_at"] = 1090;
        // 1 + 2 finished recharges = 3 energy, one new one queued, 500 − 10 = 490 minerals.
        RulesWorld.Run(new RechargeAction(80101, 2, 21));

        Assert.Equal(new[] { 3, 1, 0, 490 }, new[] { Get("map", "21", "energy"), Get("map", "21", "recharges"), Get("map", "21", "at"), Get("user", "resources", "minerals") });
    }

    [Fact]
    public void RechargeAll_FinishesEveryRechargeNowAndPaysForTheTimeSkipped()
    {
        RulesWorld.Start();
        var preview = new RechargeAllAction(80101, 2, 21);

        Assert.Equal("", preview.Execute(true));
        // 30 s left on the first recharge, 60 s on the second: 90 s at 6 s a mineral.
        Assert.Equal(90, preview.Parameters["total_time"]);
        // 90 / 6 = 15 minerals.
        Assert.Equal(15, preview.Cost);

        RulesWorld.Run(new RechargeAllAction(80101, 2, 21));

        // 500 − 15 = 485; all recharges are finished and none stays queued.
        Assert.Equal(new[] { 3, 0, 0, 485 }, new[] { Get("map", "21", "energy"), Get("map", "21", "recharges"), Get("map", "21", "at"), Get("user", "resources", "minerals") });
        // With nothing left to recharge the preview is refused.
        var idle = new RechargeAllAction(80101, 2, 21);
        idle.Execute(true);
        Assert.Equal("ship is not in recharging state", idle.GetFirstError()["code"]);
    }

    [Fact]
    public void Defences_RepairRearmAndReloadPreviewTheirCosts()
    {
        RulesWorld.Start();
        // Repairs object 22 of code 85001 into 85101.
        var repair = new RepairAction(85001, 0, 22, 85101);
        var rearm = new RearmAction(85101, 2, 23);
        var reload = new ReloadAction(85101, 2, 23);

        Assert.Equal("", repair.Execute(true));
        Assert.Equal("", rearm.Execute(true));
        // Its result is not checked: the reload preview fails yet still fills ResourceNeeded.
        reload.Execute(true);

        Assert.Equal(200, repair.RepairCost.Value);
        Assert.Equal(30, rearm.RearmCost.Value);
        // 3 missing shots at 15 uranium; the 40 held are not enough, and the tools still read the amount.
        Assert.Equal(45, reload.ResourceNeeded);
        // ErrorCode reads the code out of the first error.
        Assert.Equal("insufficient_resource", reload.ErrorCode(reload.GetFirstError()));

        RulesWorld.Run(new RepairAction(85001, 0, 22, 85101));
        // The object takes the target code 85101 and state 2, and minerals drop by 200.
        Assert.Equal(new[] { 85101, 2, 300 }, new[] { Get("map", "22", "code"), Get("map", "22", "state"), Get("user", "resources", "minerals") });
    }

    [Theory]
    [InlineData(30101, 6, 3, 0, 1110)]
    [InlineData(30101, 4, 2, 1, 1080)]
    [InlineData(31101, 4, 3, 0, 1110)]
    public void FactoryFinish_BuildsTheUnitsDueTillTheCommandAndStopsAtTheUnitLimit(int code, int unitsLimit, int built, int stopped, int nextAt)
    {
        RulesWorld.Start();
        // Code 30101 checks the housing limit; 31101 does not.
        RulesWorld.Node("map", "7")["code"] = code;
        // With limit 6, three units of 2 fit; with limit 4 only two, then the factory stops and
        // keeps the third unit's due time 1080 as "at".
        RulesWorld.Node("user", "limits")["units"] = unitsLimit;

        // Units of 30 s finish at 1020, 1050, 1080 and 1110; each takes 2 housing. The new factory has no limit check.
        var sent = RulesWorld.Run(new OnFinishAction(code, 2, 7, 1100));

        Assert.Equal(built, Get("army", "10100", "count"));
        // The four queued units less those built.
        Assert.Equal(4 - built, Get("map", "7", "a_0counter"));
        Assert.Equal(stopped, Get("map", "7", "stopped"));
        Assert.Equal(nextAt, Get("map", "7", "at"));
        // The sent action keeps the command's own time.
        Assert.Equal(1100, sent["at"]);
    }

    [Theory]
    [InlineData(1, 1, 1, 7)]
    [InlineData(2, 2, 0, 5)]
    public void Reinforce_TakesUnitsRoundRobinOrFromTheFullestFactory(int mode, int from11, int from7, int total11)
    {
        RulesWorld.Start();
        // Factory 7 holds 2 units of 10100 and factory 11 holds 3; "total" is each factory's
        // housing.
        LibModel.get.world["factory_units"] = new Dictionary<string, object> {
            { "7", new Dictionary<string, object> { { "10100", 2 }, { "total", 4 } } },
            { "11", new Dictionary<string, object> { { "10100", 3 }, { "total", 9 } } } };
        var parameters = new Dictionary<string, object> { { "unit_class", 10100 }, { "unit_count", 2 }, { "smooth_units_distribution", mode } };

        // Two units of 10100 are taken; smooth_units_distribution 1 takes one from each factory, 2
        // takes both from factory 11 with the larger total.
        RulesWorld.Run(new BasicAction(40101, 1, -1, parameters, "reinforce"));

        // Each 10100 taken lowers factory 11's total by 2: 9 → 7 for one unit, 9 → 5 for two.
        Assert.Equal(new[] { from11, from7, total11 }, new[] { Get("reinforce", "11", "10100"), Get("reinforce", "7", "10100"), Get("factory_units", "11", "total") });
    }

    [Fact]
    public void CollectGraves_PaysPerGraveOfEveryUnitClass()
    {
        RulesWorld.Start();
        var graves = new Dictionary<string, List<Int2>> {
            { "10100", new List<Int2> { new Int2(1, 2), new Int2(3, 4) } }, { "10200", new List<Int2> { new Int2(5, 6) } } };

        // Three graves over two unit classes.
        var sent = RulesWorld.Run(new CollectGravesAction(graves));

        // 500 + 15 = 515.
        Assert.Equal("user/resources/minerals=515", sent["changes"]);
    }

    [Fact]
    public void ResearchUnit_PreviewsCostStartsAndCancelRefunds()
    {
        RulesWorld.Start();
        var preview = new UpgradeUnitAction(36101, 2, 24, 10100);
        preview.Execute(true);
        // The research of 10100 costs 60 minerals.
        Assert.Equal(60, preview.UpgradeCost.Value);

        RulesWorld.Run(new UpgradeUnitAction(36101, 2, 24, 10100));
        // Research starts: 500 − 60 = 440, and it is due at 1120.
        Assert.Equal(new[] { 440, 10100, 1120 }, new[] { Get("user", "resources", "minerals"), Get("map", "24", "upgrade_class"), Get("map", "24", "at") });

        RulesWorld.Run(new CancelUpgradeUnitAction(36101, 2, 24));
        // The cancel refunds the whole 60 and clears the class and the due time.
        Assert.Equal(new[] { 500, 0, 0 }, new[] { Get("user", "resources", "minerals"), Get("map", "24", "upgrade_class"), Get("map", "24", "at") });
    }

    [Fact]
    public void Sell_PreviewsTheIncomeThenRemovesTheObject()
    {
        RulesWorld.Start();
        var preview = new SellAction(20101, 2, 6);
        // The selection panel's plain Execute() is a preview (SelectObjectTool): nothing is queued.
        Assert.Equal("", preview.Execute());
        // Selling object 6 brings 50 minerals.
        Assert.Equal(50, preview.SellCost.Value);
        Assert.Equal(ResourceType.minerals, preview.SellCost.Type);

        RulesWorld.Run(new SellAction(20101, 2, 6));

        Assert.Equal(550, Get("user", "resources", "minerals"));
        // The sold object is removed from the map.
        Assert.False((LibModel.get.world["map"] as Dictionary<string, object>).ContainsKey("6"));
    }

    [Fact]
    public void Move_SendsTheNewPlaceAndBaseEditLeavesTheChangesToTheServer()
    {
        RulesWorld.Start();

        var moved = RulesWorld.Run(new MoveAction(20101, 6, 7, 8));
        // A move sends only the changed coordinates.
        Assert.Equal("map/6/x=7,map/6/y=8", moved["changes"]);

        var coords = new Dictionary<int, Dictionary<string, int>> { { 6, new Dictionary<string, int> { { "x", 2 }, { "y", 3 } } } };
        // Coordinates of several objects applied at once, with the command time 1000.
        var edited = RulesWorld.Run(new ApplyBaseEditAction(coords, 1000));
        // The change list is the literal "ignore"; the coordinates go in obj_coords, the very
        // dictionary passed in.
        Assert.Equal("ignore", edited["changes"]);
        Assert.Same(coords, edited["obj_coords"]);
        // The local world keeps the x the earlier move gave.
        Assert.Equal(7, Get("map", "6", "x"));
    }

    [Fact]
    public void Statue_CreatePreviewsCrystalCostAndBuildTime()
    {
        RulesWorld.Start();
        var preview = new CreateAction(37101, 2, 25, 95101);

        Assert.Equal("", preview.Execute(true));

        // A statue costs 3 crystals of type entity_fr and takes 300 s.
        Assert.Equal(3, preview.Cost.Cost);
        Assert.Equal(CrystalType.entity_fr, preview.Cost.Type);
        Assert.Equal(300, preview.BuildTime);
    }

    [Theory]
    [InlineData("shield", 30, "shield", "till", 87400)]
    [InlineData("resource", 20, "resources", "minerals", 600)]
    [InlineData("for_spice", 13, "resources", "uranium", 165)]
    public void Shop_SpiceBuysShieldsAndResources(string kind, int spice, string p2, string p3, int value)
    {
        RulesWorld.Start();
        // Each call makes a new action, once for the preview and once for the real run.
        Func<ActionBase> make = () => kind == "shield" ? new BuyShieldAction(96101)
            : kind == "resource" ? new BuyResourceAction(97101)
            : (ActionBase)new BuyResourceForSpiceAction(ResourceType.uranium, 125);
        var preview = make();

        Assert.Equal("", preview.Execute(true));
        // Each action type has its own SpiceNeeded, so the preview is cast to its type.
        Assert.Equal(spice, preview is BuyShieldAction ? ((BuyShieldAction)preview).SpiceNeeded
            : preview is BuyResourceAction ? ((BuyResourceAction)preview).SpiceNeeded : ((BuyResourceForSpiceAction)preview).SpiceNeeded);

        RulesWorld.Run(make());

        // Spice starts at 100.
        Assert.Equal(100 - spice, Get("user", "resources", "spice"));
        // The shield lasts till 87400; minerals go 500 → 600; 125 uranium bought on 40 gives 165.
        Assert.Equal(value, Get("user", p2, p3));
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using PureGUI;
using UnityEngine;
using Xunit;

/// <summary>
/// The builder's jobs: the start's first sync and the debug panel's preview worlds as the program reaches them (the
/// start program's scene, the test key, the test server), the intro fly-by, and the builder's screens driven through
/// their tools on the rules config and world in Data/.
/// </summary>
public class BuilderToolsTests : IDisposable
{
    GameServer server;

    public void Dispose()
    {
        if (server != null) server.Dispose();
        // The mission label the locale gives (a static text of the code's).
        GlobalConstants.TaskNames.MissionIdFormat = null;
        // The tutorial's version a config gave (a static of the code's).
        ConfigConstants.tutor_version = 1;
        // Saving the editor's state, which a config allowed (a static of the code's).
        ConfigConstants.allow_save_editor_state = 0;
    }

    /// <summary>The start program's scene with the test key and the game server's world, in the builder.</summary>
    App Start(string world)
    {
        server = GameServer.Start(world);
        return App.get;
    }

    static string Resource(string name)
    {
        return File.ReadAllText(Path.Combine(TestHost.RepoRoot, "src", "Resources", name + ".json"));
    }

    #region Start, debug panel, fly-by

    /// <summary>The first sync's reply names the config and locale, which load, and its world goes into the builder,
    /// whose view finishes its set-up: App's preloader is gone and the view listens to touches.</summary>
    [Fact]
    public void FirstSync_LoadsTheConfigAndLocaleItsReplyNamesAndTakesTheWorldIntoTheBuilder()
    {
        App app = Start("{\"user\":{\"tutor\":{\"completed\":1},\"resources\":{\"minerals\":7}},\"map\":{}}");

        Assert.True(Config.get.ConfigLoaded);
        Assert.Equal("c1", Config.get.ConfigHash);
        Assert.Equal("l-en", Config.get.LocaleHash);
        Assert.Equal(7, LibModel.get.Get("user", "resources", "minerals"));
        Assert.Same(LibModel.get.world, app.LastResponse.world);
        Assert.True(TestServer.Pump(() => app.CityMapView != null && app.CityMapView.Initialized, 0.1f, 100));
        Assert.Null(UnityEngine.Object.FindObjectOfType(typeof(FormPreloader)));
        Assert.Contains(app.CityMapView, GameCamera.get.dragControl.OnAnyTouchCallback.GetInvocationList().Select(d => d.Target));
    }

    /// <summary>Debug panel, misc group, "Show PreviewN": the Resources world replaces the last reply's world and
    /// is taken in again as the builder's, with sending switched off.</summary>
    [Theory]
    [InlineData("Show Preview1", "Preview")]
    [InlineData("Show Preview2", "Preview2")]
    public void DebugPanel_PreviewWorldIsReReceivedAsTheBuildersWorld(string entry, string file)
    {
        App app = Start("{\"user\":{\"tutor\":{\"completed\":1}},\"map\":{}}");
        var preview = JsonReader.Deserialize<Dictionary<string, object>>(Resource(file));
        FormDebugPanel panel = OpenPanel();
        Pick(panel, "#G[MISC]##");
        Pick(panel, entry);

        Assert.True(SyncQueue.get.DontSendActionsTestOnly);
        Assert.True(TestHost.StepUntil(() => LibModel.get.world != null && LibModel.get.world.ContainsKey("army"), 30));
        Assert.Equal(AppState.Builder, app.AppState);
        var user = (Dictionary<string, object>)preview["user"];
        Assert.Equal(((Dictionary<string, object>)user["resources"])["minerals"], LibModel.get.Get("user", "resources", "minerals"));
        Assert.Equal(((Dictionary<string, object>)preview["map"]).Keys, ((Dictionary<string, object>)LibModel.get.world["map"]).Keys);
        Assert.True(LibModel.get.TutorialCompleted());
        Assert.True(TestHost.StepUntil(() => app.CityMapView != null && app.CityMapView.ActiveTool is MainBuilderTool, 60));
    }

    /// <summary>The debug panel's back button returns to the group it came from, home to the root (where both hide),
    /// and its close button hides the panel.</summary>
    [Fact]
    public void DebugPanel_BackAndHomeButtonsLeaveTheGroupAndCloseHidesThePanel()
    {
        Start("{\"user\":{\"tutor\":{\"completed\":1}},\"map\":{}}");
        FormDebugPanel panel = OpenPanel();
        Pick(panel, "#G[MISC]##");
        Pick(panel, "#G[REVIEW]##");

        GuiTests.Click(panel.BackButton);
        Assert.Contains(panel.Scroll.ItemsData.Cast<DebugPanelElement>(), e => e.Title == "#G[REVIEW]##");
        Assert.True(panel.HomeButton.Active);
        GuiTests.Click(panel.HomeButton);
        Assert.Contains(panel.Scroll.ItemsData.Cast<DebugPanelElement>(), e => e.Title == "#G[MISC]##");
        Assert.False(panel.BackButton.Active);
        GuiTests.Click(GuiTests.Button(panel, "CloseDebugPanel"));
        Assert.False(panel.Widget.Active);
    }

    /// <summary>
    /// The intro fly-by: FlyBy takes its camera path from Resources "Waypoints" (nine curves, times in ms) and puts
    /// the game camera on it; its cutscene (Resources "Cutscenes/FlyBy") initializes and plays.
    /// </summary>
    [Fact]
    public void FlyBy_PutsTheCameraOnTheWaypointPathAndPlaysItsCutscene()
    {
        TestHost.NewScene();
        Program.BuildScene();
        GameCamera camera = GameCamera.get;
        FlyBy flyBy = FlyBy.get;

        Assert.Equal(10000, flyBy.EndTime);
        Assert.Equal(120, camera.dragControl.Position.y, 1);
        flyBy.ToTime(5);
        Assert.Equal(new Vector3(0, 90, -90), camera.dragControl.Position);
        Assert.Equal(0.5f, camera.heightControl.Percent, 3);

        flyBy.Init();
        Assert.True(TestHost.StepUntil(flyBy.Initialized, 30));
        flyBy.Play();
        Assert.True(flyBy.Playing);
    }

    /// <summary>The debug panel as the edge swipe opens it: the root's seven groups, four rows in view.</summary>
    internal static FormDebugPanel OpenPanel()
    {
        FormDebugPanel panel = GUIBehaviour.get.FindForm<FormDebugPanel>();
        panel.Widget.Active = true;
        panel.Init();
        Assert.True(TestHost.StepUntil(() => panel.Scroll.ElementsList.Count(r => r.Index >= 0) == 4, 10));
        return panel;
    }

    /// <summary>A row of the panel's current level, as its item calls it.</summary>
    internal static void Pick(FormDebugPanel panel, string title)
    {
        DebugPanelElement element = panel.Scroll.ItemsData.Cast<DebugPanelElement>().Single(e => e.Title == title);
        if (element.Argument == null) element.Subscription();
        else element.SubscriptionWithArgument(element.Argument);
    }

    #endregion

    #region Builder screens on the rules config and world

    /// <summary>The start program's scene with the test key and the test server giving the rules config and world
    /// (Data/), each with the test's additions, and a locale with the campaign's mission label: the builder's view as App
    /// makes it, initialized.</summary>
    BuilderMapView Started(Action<Dictionary<string, object>> config = null, Action<Dictionary<string, object>> world = null)
    {
        var data = JsonReader.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(GameServer.Data, "rules_world.json")));
        world?.Invoke((Dictionary<string, object>)data["world"]);
        server = GameServer.StartBuilder(JsonWriter.Serialize(data["world"]), "rules_config.json", s =>
        {
            var configs = JsonReader.Deserialize<Dictionary<string, object>>(s.Config);
            config?.Invoke((Dictionary<string, object>)configs["configs"]);
            s.Config = JsonWriter.Serialize(configs);
            s.Locales["en"] = "{\"l10n\":{\"tn_mission_id_format\":{\"EN\":\"Mission {0}\"},\"fbu_counter_level_text\":{\"EN\":\"Level {0}\"},\"fbu_experience_counter_format\":{\"EN\":\"{0}\"},\"fbu_upgrade_to_title\":{\"EN\":\"Upgrade to {0}\"},\"shop_string_level_format\":{\"EN\":\"Level {0}\"}}}";
        });
        return (BuilderMapView)App.get.CityMapView;
    }

    /// <summary>The node at the path under a config or world.</summary>
    static Dictionary<string, object> At(Dictionary<string, object> node, params string[] path)
    {
        foreach (string key in path) node = (Dictionary<string, object>)node[key];
        return node;
    }

    /// <summary>A tap on the ground under the map object, as the camera's raycast reports it: its panel shows.</summary>
    static void Tap(BuilderMapView view, int id)
    {
        MapObject obj = view.FindObjectById(id);
        GameCamera.get.raycastControl.OnTouch(new Vector3(obj.Position.x, 0, obj.Position.y));
        Assert.True(TestHost.StepUntil(() => GUIBehaviour.get.FindForm<FormSelectedObject>().Widget.Active, 10));
    }

    /// <summary>The selected object's panel button of the action, pressed and released as PureCamera sends them.</summary>
    static void Press(string action)
    {
        FormSelectedObject form = GUIBehaviour.get.FindForm<FormSelectedObject>();
        GuiTests.Click(form.Buttons[form.AvailableActions.IndexOf(action)]);
    }

    /// <summary>The commands of the actions the server received.</summary>
    List<string> Sent()
    {
        return server.Actions.Select(a => (string)a["cmd"]).ToList();
    }

    /// <summary>The collector (map object 6) upgrades to a level 2 in config: the cost, then a check.</summary>
    static void CollectorUpgrade(Dictionary<string, object> config, int cost, string checkActual, string checkError)
    {
        var collector = At(config, "items", "20101");
        collector["UpgradeTo"] = 20102;
        collector["level"] = 1;
        At(config, "items")["20102"] = Step("code", 20102, "class_id", 20100, "classes", new[] { "building", "collector" }, "level", 2,
            "Name", "Collector", "BuildCost", 150, "BuildResource", "minerals");
        At(config, "actions", "collector", "2")["upgrade"] = new[]
        {
            Step("modifier", "subtract", "class", "user", "object", "resources", "name", "minerals", "value", cost),
            Step("modifier", "check_param", "expected", "1", "actual", checkActual, "error_message", checkError),
        };
    }

    /// <summary>
    /// The collector's upgrade (config: the cost, then a check) previewed on the info-and-upgrade screen that its
    /// panel's upgrade button opens: only the three blocking reasons gray the button and show the reason, one of
    /// them wins over a resource shortage, and the preview's cost is what the dry run takes, not the next level's
    /// BuildCost.
    /// </summary>
    [Theory]
    [InlineData("command center upgrade level mismatch", false, 100, true)]
    [InlineData("command center upgrade level mismatch", false, 900, true)]
    [InlineData("not yet", false, 100, false)]
    [InlineData("not yet", true, 900, false)]
    public void UpgradeScreen_BlockingReasonsGrayTheButtonAndTheCostIsTheDryRuns(string check, bool checkPasses, int cost, bool blocked)
    {
        BuilderMapView view = Started(c => CollectorUpgrade(c, cost, checkPasses ? "1" : "0", check));
        Tap(view, 6);
        Press("upgrade");
        FormInfoAndUpgrade form = GUIBehaviour.get.FindForm<FormInfoAndUpgrade>();

        Assert.True(TestHost.StepUntil(() => form.Widget.Active, 10));
        Assert.Equal("Upgrade to Collector", form.TitleTextSprite.Text);
        Assert.Equal(blocked ? new UpgradeAction(20101, 2, 6).Execute() : string.Empty, form.ReasonText);
        Assert.Equal(cost, form.Cost.Value);
        Assert.Equal(ResourceType.minerals, form.Cost.Type);
        TestServer.Pump(() => false, 0.1f, 10);
        Assert.Equal(500, RulesWorld.Get("user", "resources", "minerals"));
        Assert.DoesNotContain("upgrade", Sent());
    }

    /// <summary>
    /// The collector's upgrade screen, with fewer minerals than the upgrade costs (800 with the collector's own, collected
    /// first; 900): its upgrade button asks to buy the missing 100 for spice, the box's button buys them and the upgrade
    /// runs; both reach the server.
    /// </summary>
    [Fact]
    public void UpgradeScreen_TheUpgradeButtonBuysTheMissingMineralsForSpiceAndUpgrades()
    {
        BuilderMapView view = Started(c => CollectorUpgrade(c, 900, "1", "no"));
        Tap(view, 6);
        Press("upgrade");
        FormInfoAndUpgrade form = GUIBehaviour.get.FindForm<FormInfoAndUpgrade>();
        Assert.True(TestHost.StepUntil(() => form.Widget.Active, 10));
        GuiTests.Click(form.UpgradeButton);
        FormBuyForSpice buy = GUIBehaviour.get.FindForm<FormBuyForSpice>();
        Assert.True(TestHost.StepUntil(() => buy.Widget.Active, 10));
        GuiTests.Click(buy.ButtonEnter);

        Assert.True(TestServer.Pump(() => Sent().Contains("upgrade"), 1f, 90));
        Assert.Contains("buy_resource_for_spice", Sent());
        Assert.Equal(0, RulesWorld.Get("user", "resources", "minerals"));
        Assert.Equal(90, RulesWorld.Get("user", "resources", "spice"));
        Assert.False(form.Widget.Active);
    }

    /// <summary>The military base's info screen lists the units its factory holds, a row per unit.</summary>
    [Fact]
    public void InfoScreen_ListsTheUnitsTheMilitaryBasesFactoryHolds()
    {
        BuilderMapView view = Started(null, w => w["factory_units"] = Step("7", Step("10100", 3)));
        Tap(view, 8);
        Press("info");
        FormInfoAndUpgrade form = GUIBehaviour.get.FindForm<FormInfoAndUpgrade>();

        Assert.True(TestHost.StepUntil(() => form.Widget.Active, 10));
        var unit = (AvailableTechnologyItem)Assert.Single(form.AvailableTechnologyScroll.ItemsData);
        Assert.Equal(10101, unit.code);
        Assert.Equal("3", unit.Text);
        Assert.True(TestHost.StepUntil(() => form.AvailableTechnologyScroll.ElementsList.Any(r => r.ScrollItemData == unit), 10));
    }

    /// <summary>
    /// Tapping the collector selects it: the panel lists the config's actions for its class and state, and its cost
    /// previews (the upgrade's, the sale's) are dry runs: nothing is taken or sent.
    /// </summary>
    [Fact]
    public void Selection_ListsTheObjectsActionsAndPreviewsTheirCostsWithoutARealAction()
    {
        BuilderMapView view = Started(c => CollectorUpgrade(c, 250, "1", "no"));
        Tap(view, 6);
        FormSelectedObject form = GUIBehaviour.get.FindForm<FormSelectedObject>();

        Assert.Equal(new[] { "info", "sell", "move", "upgrade" }, form.AvailableActions);
        Assert.Equal("250", form.ButtonCostCounters[form.AvailableActions.IndexOf("upgrade")].ValueCounter.Text);
        TestServer.Pump(() => false, 0.1f, 10);
        Assert.Equal(500, RulesWorld.Get("user", "resources", "minerals"));
        Assert.Equal(2, RulesWorld.Get("map", "6", "state"));
        Assert.Equal(0, RulesWorld.Get("user", "stats", "sold_by"));
        Assert.DoesNotContain("upgrade", Sent());
        Assert.DoesNotContain("sell", Sent());
    }

    /// <summary>
    /// The command centre's panel opens the base editor (edit_base, then Yes); the collector tapped is picked up, put
    /// down on another cell and accepted. Return without saving (Yes) comes home with the server's world and sends no
    /// edit; save (Yes) sends apply_base_edit with the collector's new cell and comes home.
    /// </summary>
    [Fact]
    public void BaseEditor_OpensFromTheCommandCentresPanelAndSavesOrDropsAMove()
    {
        BuilderMapView view = Started();
        FormBaseEditor editor = GUIBehaviour.get.FindForm<FormBaseEditor>();
        FormMessageBoxYesNo ask = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
        foreach (bool save in new[] { false, true })
        {
            Tap(view, 1);
            Press("edit_base");
            GuiTests.Click(ask.YesButton);
            Assert.True(TestHost.StepUntil(() => view.ActiveTool is BaseEditorTool && editor.Widget.Active, 10));
            Assert.Equal(AppState.BaseEditor, App.get.AppState);
            Tap(view, 6);
            Assert.True(TestHost.StepUntil(() => GUIBehaviour.get.FindForm<FormSelectedObject>().AvailableActions.Contains("accept"), 10));
            GameCamera.get.raycastControl.OnTouch(new Vector3(-10, 0, -10));
            Press("accept");
            if (!save)
            {
                // Remove all (Yes): the pieces taken off the map, a row per kind and level.
                GuiTests.Click(editor.RemoveAllButton);
                GuiTests.Click(ask.YesButton);
                Assert.NotEmpty(editor.Scroll.ItemsData);
                Assert.True(TestHost.StepUntil(() => editor.Scroll.ElementsList.Any(r => r.Index >= 0), 10));
            }
            GuiTests.Click(save ? editor.SaveButton : editor.ReturnButton);
            GuiTests.Click(ask.YesButton);
            Assert.True(TestServer.Pump(() => App.get.CityMapView != view && App.get.CityMapView.ActiveTool is MainBuilderTool, 0.1f, 100));
            view = (BuilderMapView)App.get.CityMapView;
            Assert.Equal(save, Sent().Contains("apply_base_edit"));
        }
        var coords = (Dictionary<string, object>)server.Sent("apply_base_edit").Single()["obj_coords"];
        Assert.Equal("{\"6\":{\"x\":-10,\"y\":-10}}", JsonWriter.Serialize(coords));
    }

    /// <summary>
    /// With saving the editor's state allowed: the collector erased in the base editor, return later (Yes) keeps the
    /// edit; the command centre's panel then offers the saved edit (edit_base, Yes, Yes), which comes back with the
    /// collector taken off the map and every other piece still on it.
    /// </summary>
    [Fact]
    public void BaseEditor_ReturnLaterKeepsTheEditAndResumingItTakesOffOnlyTheErasedPiece()
    {
        BuilderMapView view = Started(c => At(c, "constants")["allow_save_editor_state"] = Step("value", 1));
        FormBaseEditor editor = GUIBehaviour.get.FindForm<FormBaseEditor>();
        Tap(view, 1);
        Press("edit_base");
        GuiTests.Confirm();
        Assert.True(TestHost.StepUntil(() => view.ActiveTool is BaseEditorTool && editor.Widget.Active, 10));
        GuiTests.Click(editor.EraseModeButton);
        GameCamera.get.raycastControl.OnTouch(new Vector3(1, 0, 1));
        Assert.True(view.FindObjectById(6).Deleted);
        GuiTests.Click(editor.SaveButton);
        GuiTests.Confirm();
        Assert.True(TestServer.Pump(() => App.get.CityMapView != view && App.get.CityMapView.ActiveTool is MainBuilderTool, 0.1f, 100));

        view = (BuilderMapView)App.get.CityMapView;
        Tap(view, 1);
        Press("edit_base");
        GuiTests.Confirm();
        GuiTests.Confirm();
        Assert.True(TestHost.StepUntil(() => view.ActiveTool is BaseEditorTool && editor.Scroll.ItemsData.Count > 0, 10));
        Assert.True(view.FindObjectById(6).Deleted);
        Assert.False(view.FindObjectById(1).Deleted);
        Assert.False(view.FindObjectById(7).Deleted);
    }

    /// <summary>A row of three walls: the middle one's panel selects the row (select_row); the row tool turns it about
    /// the middle wall (rotate_row) and accept sends a move for each outer wall, which stand across the middle one.</summary>
    [Fact]
    public void RowOfWalls_SelectRowRotatesTheRowAboutItsMiddleWallAndAcceptMovesTheOuterWalls()
    {
        BuilderMapView view = Started(c => At(c, "items")["20201"] = Step("code", 20201, "class_id", 20200, "classes", new[] { "building", "wall" }, "level", 1,
            "builder_class_name", "WallMapObject", "battle_class_name", "WallMapObject", "Width", 1, "Height", 1, "Name", "Wall"),
            w => { for (int x = -1; x <= 1; x++) At(w, "map")[(31 + x).ToString()] = Step("code", 20201, "state", 2, "x", x, "y", -5); });
        Tap(view, 31);
        Press("select_row");
        Assert.True(TestHost.StepUntil(() => GUIBehaviour.get.FindForm<FormSelectedObject>().AvailableActions.Contains("rotate_row"), 10));
        Press("rotate_row");
        Press("accept");

        Assert.True(TestServer.Pump(() => server.Sent("move").Count == 2, 1f, 90));
        Assert.Equal(new[] { 30, 32 }, server.Sent("move").Select(a => Convert.ToInt32(a["object_id"])).OrderBy(id => id));
        // Walls 30, 31 and 32 at (0,-6), (0,-5), (0,-4), in the model and on the map.
        foreach (int id in new[] { 30, 31, 32 })
        {
            Assert.Equal(new[] { 0, id - 36 }, new[] { RulesWorld.Get("map", id.ToString(), "x"), RulesWorld.Get("map", id.ToString(), "y") });
            Assert.Equal(new Int2(0, id - 36), view.FindObjectById(id).Position);
        }
    }

    /// <summary>The collector's panel: sell, then Yes. The tool only queues the sale; the builder's frame sends it on
    /// (SendActions) and the sync queue's batching timer (a minute) takes it to the server.</summary>
    [Fact]
    public void Sell_FromThePanelReachesTheServerByTheBuildersOwnSend()
    {
        BuilderMapView view = Started();
        Tap(view, 6);
        Press("sell");
        GuiTests.Confirm();

        Assert.True(TestServer.Pump(() => Sent().Contains("sell"), 1f, 90));
        Assert.Equal(550, RulesWorld.Get("user", "resources", "minerals"));
    }

    /// <summary>A deployed statue's panel: reclaim, then Yes, takes it off the map by the rules (its crystals given) and
    /// drops its crystal's effect; the builder's own send takes the reclaim to the server.</summary>
    [Fact]
    public void StatueReclaim_FromThePanelTakesTheStatueOffAndDropsItsCrystal()
    {
        BuilderMapView view = Started(c =>
        {
            var statue = At(c, "items", "95101");
            statue["builder_class_name"] = "Statue";
            statue["ReclaimCrystal"] = "entity_fr";
            statue["ReclaimValue"] = 2;
            At(c, "actions")["statue"] = Step("2", Step("statue_reclaim", new[]
            {
                Step("modifier", "add", "class", "user", "object", "resources", "name", "entity_fr", "value", 2),
                Step("modifier", "remove_object", "id", "@object_id"),
            }));
        }, w => At(w, "map")["30"] = Step("code", 95101, "state", 2, "x", 20, "y", 20));
        Tap(view, 30);
        Press("statue_reclaim");
        GuiTests.Confirm();

        Assert.True(TestServer.Pump(() => view.FindObjectById(30) == null, 0.1f, 300));
        Assert.Equal(7, RulesWorld.Get("user", "resources", "entity_fr"));
        Assert.NotNull(UnityEngine.Object.FindObjectOfType(typeof(CrystalDropEffectViewController)));
        Assert.True(TestServer.Pump(() => Sent().Contains("statue_reclaim"), 1f, 90));
    }

    /// <summary>The factory's panel: order opens the order form, whose unit button queues the unit by the rules (its
    /// cost taken) and whose queue slot's remove button cancels one (its cost given back); the form closes, and the
    /// builder's own send takes the order and the cancel to the server.</summary>
    [Fact]
    public void OrderUnits_FromTheFactorysPanelQueuesTheUnitAndReachesTheServer()
    {
        // Room for units, all of it taken: the factory takes orders, and none of its queue finishes meanwhile.
        BuilderMapView view = Started(null, w =>
        {
            At(w, "user", "limits")["units"] = 8;
            At(w, "user", "stats")["units"] = 8;
        });
        Tap(view, 7);
        Press("order");
        FormOrderUnits form = GUIBehaviour.get.FindForm<FormOrderUnits>();
        Assert.True(TestHost.StepUntil(() => form.Widget.Active, 10));
        GuiTests.Click(form.ArticlesItems.GetComponentsInChildren<UnitOrderItemWidget_Normal>()[0].OrderButton);

        Assert.True(TestHost.StepUntil(() => RulesWorld.Get("user", "resources", "minerals") == 475, 10));
        Assert.Equal(5, RulesWorld.Get("map", "7", "a_0counter"));
        // The queue slot's remove button cancels one of the units (its cost given back).
        GuiTests.Click(form.QueueItems.GetComponentsInChildren<OrderQueueItemWidget>().Single(q => q.Active).RemoveButton);
        Assert.True(TestHost.StepUntil(() => RulesWorld.Get("user", "resources", "minerals") == 500, 10));
        Assert.Equal(4, RulesWorld.Get("map", "7", "a_0counter"));
        GuiTests.Click(form.GetComponentsInChildren<PureButton>().Single(b => b.name == "Close"));
        Assert.True(TestServer.Pump(() => Sent().Contains("order") && Sent().Contains("cancel_unit"), 1f, 90));
        Assert.False(form.Widget.Active);
    }

    /// <summary>
    /// The laboratory's panel: research opens its order list, where the unit's row (its next level researchable, the
    /// factory's class able to build it) opens the unit's upgrade screen; its upgrade button starts the research by the
    /// rules (its cost taken), and the builder's own send takes it to the server.
    /// </summary>
    [Fact]
    public void Research_TheLaboratoryListsRowOpensTheUnitsUpgradeWhichStartsTheResearch()
    {
        BuilderMapView view = Started(c =>
        {
            At(c, "items", "36101")["builder_class_name"] = "LaboratoryBuilderMapObject";
            At(c, "items", "50101")["CanBuildClasses"] = new[] { "10100" };
            var unit = At(c, "units", "10101");
            unit["UpgradeTo"] = 10102;
            unit["level"] = 1;
            unit["Name"] = "Marine";
            At(c, "units")["10102"] = Step("code", 10102, "class_id", 10100, "classes", new[] { "unit", "units" }, "level", 2, "Name", "Marine");
        }, w => At(w, "user", "upgrades")["50100"] = 50101);
        Tap(view, 24);
        Press("upgrade_unit");
        FormLaboratoryResearch lab = GUIBehaviour.get.FindForm<FormLaboratoryResearch>();
        Assert.True(TestHost.StepUntil(() => lab.Widget.Active, 10));
        GuiTests.Click(lab.Items.GetComponentsInChildren<LaboratoryOrderItem>().Single(i => i.Class == 10100).OrderButton);
        FormInfoAndUpgrade form = GUIBehaviour.get.FindForm<FormInfoAndUpgrade>();
        Assert.True(TestHost.StepUntil(() => form.Widget.Active, 10));
        GuiTests.Click(form.UpgradeButton);

        Assert.True(TestServer.Pump(() => Sent().Contains("upgrade_unit"), 1f, 90));
        Assert.Equal(440, RulesWorld.Get("user", "resources", "minerals"));
        Assert.Equal(10100, RulesWorld.Get("map", "24", "upgrade_class"));
    }

    /// <summary>
    /// The laboratory's research list when the researched unit upgrade's config has no CanBuildClasses: the list is
    /// still made, its unit row locked.
    /// </summary>
    [Fact]
    public void Research_AUnitUpgradeWithoutBuildClassesListsTheUnitsRowLocked()
    {
        BuilderMapView view = Started(c =>
        {
            At(c, "items", "36101")["builder_class_name"] = "LaboratoryBuilderMapObject";
            At(c, "items", "50101").Remove("CanBuildClasses");
        }, w => At(w, "user", "upgrades")["50100"] = 50101);
        Tap(view, 24);
        Press("upgrade_unit");
        FormLaboratoryResearch lab = GUIBehaviour.get.FindForm<FormLaboratoryResearch>();
        Assert.True(TestHost.StepUntil(() => lab.Widget.Active, 10));

        LaboratoryOrderItem row = lab.Items.GetComponentsInChildren<LaboratoryOrderItem>().Single(i => i.Class == 10100);
        Assert.True(row.LockedGroup.Active);
        Assert.False(row.ActiveGroup.Active);
    }

    static Dictionary<string, object> Step(params object[] pairs)
    {
        var step = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2) step[(string)pairs[i]] = pairs[i + 1];
        return step;
    }

    /// <summary>
    /// The earn button (feature earn_redmine) opens the earn-redmins screen with the world's quest; its reward button
    /// runs get_quest_reward through the rules (Data/): a finished quest pays and is marked rewarded, an unfinished one
    /// changes nothing.
    /// </summary>
    [Theory]
    [InlineData(2, 105, 1)]
    [InlineData(1, 100, 0)]
    public void EarnRedmins_RewardButtonTakesTheRewardOnlyForAFinishedQuest(int status, int spice, int rewarded)
    {
        BuilderMapView view = Started(c =>
        {
            At(c, "features")["earn_redmine"] = Step("NONE_prod", 1);
            At(c, "quests")["501"] = Step("type", "earn_redmin", "name", "Like us");
        }, w => w["quests"] = Step("501", Step("status", status)));

        GuiTests.Click(GUIBehaviour.get.FindForm<FormEarnRedminsButton>().Button);
        Assert.True(TestHost.StepUntil(() => view.ActiveTool.ChildTool is EarnRedminsTool, 10));
        FormEarnRedmins form = GUIBehaviour.get.FindForm<FormEarnRedmins>();
        Assert.True(form.Widget.Active);
        TaskItemWidget row = QuestRow(form.AllQuestsScrollList, 501);
        var quest = (QuestDetails)row.ScrollItemData;
        Assert.Equal(status == 2, row.AchievementClaimRewardButton.Active);
        GuiTests.Click(row.AchievementClaimRewardButton);

        Assert.Equal(spice, RulesWorld.Get("user", "resources", "spice"));
        Assert.Equal(rewarded, RulesWorld.Get("quests", "501", "rewarded"));
        Assert.Equal(rewarded == 1, quest.Rewarded);
    }

    /// <summary>A quest list's one quest, which has the id, and its row once the list has made it.</summary>
    static TaskItemWidget QuestRow(PureScrollList list, int id)
    {
        var quest = (QuestDetails)Assert.Single(list.ItemsData);
        Assert.Equal(id, quest.Id);
        Assert.True(TestHost.StepUntil(() => list.ElementsList.Cast<TaskItemWidget>().Any(r => r.ScrollItemData == quest), 10));
        return Assert.Single(list.ElementsList.Cast<TaskItemWidget>(), r => r.ScrollItemData == quest);
    }

    /// <summary>
    /// The tasks button opens the task manager on the world's finished achievement: its star plays, then its reward
    /// button shows; the reward pays through the rules, the achievement's next step takes the row, and Close closes
    /// the manager.
    /// </summary>
    [Fact]
    public void Tasks_ButtonOpensTheTaskManagerWhoseRewardButtonPaysAndShowsTheNextStep()
    {
        BuilderMapView view = Started(c =>
        {
            At(c, "quests", "500")["stars"] = 1;
            At(c, "quests")["502"] = Step("type", "achievement", "name", "Build", "min_level", 1, "stars", 2);
        }, w => w["quests"] = Step("500", Step("status", 2), "502", Step("status", 1)));

        GuiTests.Click(GUIBehaviour.get.FindForm<FormTasksButton>().Button);
        Assert.True(TestHost.StepUntil(() => view.ActiveTool.ChildTool is TaskManagerTool, 10));
        FormTaskManager form = GUIBehaviour.get.FindForm<FormTaskManager>();
        Assert.True(form.Widget.Active);
        TaskItemWidget row = QuestRow(form.AllQuestsScrollList, 500);
        Assert.True(TestHost.StepUntil(() => row.AchievementClaimRewardButton.Active, 30));
        GuiTests.Click(row.AchievementClaimRewardButton);

        Assert.Equal(105, RulesWorld.Get("user", "resources", "spice"));
        QuestRow(form.AllQuestsScrollList, 502);
        GuiTests.Click(GuiTests.Button(form, "Close"));
        Assert.Null(view.ActiveTool.ChildTool);
        Assert.False(form.Widget.Active);
    }

    /// <summary>Two campaign missions in config, and execute_quest: a started or finished mission runs.</summary>
    static void CampaignMissions(Dictionary<string, object> config)
    {
        config["quests"] = Step(
            "601", Step("type", "campaign", "name", "M1", "mission", 1, "minerals", 300, "uranium", 40, "has_crystal", true, "crystal", "entity_fr", "min_level", 1),
            "602", Step("type", "campaign", "name", "M2", "mission", 2, "minerals", 200, "uranium", 0, "has_crystal", true, "crystal", "entity_fr", "min_level", 1));
        At(config, "actions", "command_center", "-1")["execute_quest"] = new[]
        {
            Step("modifier", "read_model", "p1", "quests", "p2", "@quest_id", "p3", "status", "name", "status"),
            Step("modifier", "check_param", "operator", "_less_equal", "expected", 1, "actual", "@status", "error_message", "mission locked"),
            Step("modifier", "update", "class", "user", "object", "campaign", "name", "mission", "value", "@quest_id"),
        };
    }

    /// <summary>
    /// The campaign button with the last mission done opens the mission list: the missions from the config's
    /// campaign quests, the loot still to take (config loot less what PvE took; a crystal per mission not yet
    /// earned), the current mission selected; its attack button runs execute_quest, which the builder sends.
    /// </summary>
    [Fact]
    public void Campaign_ButtonOpensTheMissionListWithTheLootLeftAndAttackRunsTheMission()
    {
        BuilderMapView view = Started(CampaignMissions, w =>
        {
            w["quests"] = Step("601", Step("status", 2), "602", Step("status", 2));
            w["pve"] = Step("1", Step("minerals", 100, "stars", 3), "601", Step("crystal_earned", 1));
        });

        GuiTests.Click(GUIBehaviour.get.FindForm<FormCampaignButton>().Button);
        Assert.True(TestHost.StepUntil(() => view.ActiveTool.ChildTool is CampaignTool, 10));
        FormCampaign form = GUIBehaviour.get.FindForm<FormCampaign>();
        Assert.True(form.Widget.Active);
        Assert.Equal(new[] { 601, 602 }, form.Campaign.Select(q => q.Id));
        Assert.Equal(new[] { "400", "40", "1" }, new[] { form.TotalMineralsCounter.Text, form.TotalUraniumsCounter.Text, form.TotalCrystalsCounter.Text });
        Assert.True(CampaignTool.CampaignClicked);

        Assert.True(TestHost.StepUntil(() => form.CampaignScrollList.ElementsList.Count(r => r.Index >= 0) == 2, 10));
        Assert.Equal(new[] { "601", "602" }, form.CampaignScrollList.ElementsList.Where(r => r.Index >= 0).OrderBy(r => r.Index)
            .Select(r => ((MissionItemWidget)r).SelectMissionButton.Content.ContentString));
        Assert.Equal("602", form.SelectedMission.CampaignStartButton.Content.ContentString);
        GuiTests.Click(form.SelectedMission.CampaignStartButton);

        Assert.True(TestServer.Pump(() => Sent().Contains("execute_quest"), 1f, 90));
        Assert.False(CampaignTool.CampaignClicked);
        Assert.Equal(602, RulesWorld.Get("user", "campaign", "mission"));
    }

    /// <summary>The campaign button with the current mission (the last one in the world) started opens its briefing;
    /// Ok runs the mission.</summary>
    [Fact]
    public void Campaign_ButtonOpensTheStartedMissionsBriefingAndOkRunsIt()
    {
        BuilderMapView view = Started(CampaignMissions, w => w["quests"] = Step("601", Step("status", 2), "602", Step("status", 1)));

        GuiTests.Click(GUIBehaviour.get.FindForm<FormCampaignButton>().Button);
        Assert.IsType<CampaignDialogsTool>(view.ActiveTool.ChildTool);
        FormTutorial form = GUIBehaviour.get.FindForm<FormTutorial>();
        Assert.True(TestHost.StepUntil(() => form.Widget.Active, 10));
        GuiTests.Click(form.ContinueButton);

        Assert.True(TestServer.Pump(() => Sent().Contains("execute_quest"), 1f, 90));
        Assert.False(CampaignTool.CampaignClicked);
        Assert.Equal(602, RulesWorld.Get("user", "campaign", "mission"));
    }

    /// <summary>
    /// The battle button with the asteroid campaign on enters the asteroid map. An asteroid's bubble runs the command
    /// its GUI params (get_gui_params, a dry run) name in on_click, for real. The fight button tries the scan
    /// (pvp = asteroids) dry; an active shield asks first, and Yes runs it without the shield check.
    /// </summary>
    [Fact]
    public void AsteroidCampaign_TheBubbleRunsItsOnClickCommandAndFightAsksBeforeLosingTheShield()
    {
        BuilderMapView view = Started(c =>
        {
            At(c, "features")["asteroid_campaign"] = Step("NONE_prod", 1);
            At(c, "items")["95001"] = Step("code", 95001, "class_id", 95000, "classes", new[] { "asteroid" }, "level", 1, "Name", "Rock",
                "builder_class_name", "Asteroid", "click", "land", "blur", "false");
            At(c, "actions")["asteroid"] = Step("-1", Step(
                "get_gui_params", new[]
                {
                    Step("modifier", "read_config", "p1", "items", "p2", "95001", "p3", "click", "name", "on_click", "raw_value", 1),
                    Step("modifier", "read_config", "p1", "items", "p2", "95001", "p3", "blur", "name", "show_blurscreen", "raw_value", 1),
                    Step("modifier", "read_config", "p1", "items", "p2", "95001", "p3", "Name", "name", "avatar_icon.name", "raw_value", 1),
                },
                "land", new[] { Step("modifier", "update", "class", "user", "object", "campaign", "name", "asteroid", "value", "@object_id") }));
            var commands = At(c, "actions", "command_center", "-1");
            commands["check_cc_lvl"] = new Dictionary<string, object>[0];
            commands["scan"] = new[]
            {
                Step("modifier", "read_model", "p1", "user", "p2", "other", "p3", "shield", "name", "shield"),
                Step("modifier", "check_param", "if", "@check_shield", "expected", 0, "actual", "@shield", "error_message", "you have active shield"),
                Step("modifier", "subtract", "class", "user", "object", "resources", "name", "minerals", "value", 50),
                Step("modifier", "update", "class", "user", "object", "scan", "name", "pvp", "value", "@pvp"),
            };
        }, w =>
        {
            At(w, "user", "other")["shield"] = 5000;
            At(w, "map")["40"] = Step("code", 95001, "state", 2, "x", 30, "y", 30);
        });

        GuiTests.Click(GUIBehaviour.get.FindForm<FormBattleButton>().BattleButton);
        Assert.True(TestHost.StepUntil(() => view.ActiveTool is AsteroidsCampaignTool, 30));
        var bubble = (AsteroidBubble)UnityEngine.Object.FindObjectOfType(typeof(AsteroidBubble));
        GuiTests.Click(bubble.AvatarBubbleGroup.GetComponentInChildren<PureButton>());
        Assert.True(TestHost.StepUntil(() => RulesWorld.Get("user", "campaign", "asteroid") == 40, 10));

        FormCampaignAsteroidsButtons buttons = GUIBehaviour.get.FindForm<FormCampaignAsteroidsButtons>();
        Assert.True(buttons.Widget.Active);
        GuiTests.Click(buttons.FightButton);
        FormMessageBoxYesNo ask = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
        Assert.True(TestHost.StepUntil(() => ask.Widget.Active, 10));
        Assert.Equal(500, RulesWorld.Get("user", "resources", "minerals"));

        GuiTests.Click(ask.YesButton);
        Assert.True(TestServer.Pump(() => Sent().Contains("scan"), 1f, 90));
        Assert.False(ask.Widget.Active);
        Assert.Equal(450, RulesWorld.Get("user", "resources", "minerals"));
        Assert.Equal(CampaignActionType.asteroids, RulesWorld.Get("user", "scan", "pvp"));
    }

    /// <summary>
    /// A started achievement with a recommendation dialog (config recommended_ach_dialogs) brings the recommendation
    /// button; it opens the dialog with its text, and Ok points the beginner's arrow at the class and action the
    /// dialog names and closes; its close button closes it pointing at nothing.
    /// </summary>
    [Theory]
    [InlineData("Ok", 20100, "upgrade")]
    [InlineData("Close", -1, "")]
    public void RecommendedAchievement_OkPointsTheArrowAtTheDialogsClassAndActionAndCloseDoesNot(string pressed, int classId, string action)
    {
        BuilderMapView view = Started(c =>
        {
            c["quests"] = Step("701", Step("type", "achievement", "name", "Collector", "description", "Upgrade it", "min_level", 1));
            c["recommended_ach_dialogs"] = Step("701",
                Step("description", "Try this: {0}", "avatar", "ally", "arrow_class_id", 20100, "arrow_action", "upgrade", "move_to_obj", false,
                    "close_button", true));
        }, w => w["quests"] = Step("701", Step("status", 1)));
        FormRecommendAchButton button = GUIBehaviour.get.FindForm<FormRecommendAchButton>();
        Assert.True(TestServer.Pump(() => button.Widget.Active, 0.5f, 30));

        GuiTests.Click(button.Button);
        Assert.IsType<RecommendedAchDialogsTool>(view.ActiveTool.ChildTool);
        FormTutorial form = GUIBehaviour.get.FindForm<FormTutorial>();
        Assert.True(TestHost.StepUntil(() => form.Widget.Active, 10));
        GuiTests.Click(GuiTests.Button(form, pressed));

        Assert.Equal(classId, view.HighlightClassId);
        Assert.Equal(action, view.HighlightAction);
        Assert.Null(view.ActiveTool.ChildTool);
    }

    #endregion

    #region After the first sync: the restart on a server error, a new player's tutorial

    /// <summary>
    /// The server refuses a batch's changes (changes_does_not_match, not notify-only): the queue is dropped and the
    /// client restarts with one need_world request, takes in the server's world and builds the builder again.
    /// </summary>
    [Fact]
    public void AnErrorReplyRestartsTheBuilderWithTheServersWorld()
    {
        App app = Start("{\"user\":{\"tutor\":{\"completed\":1},\"resources\":{\"minerals\":7}},\"map\":{}}");
        server.OnSync = request =>
        {
            server.OnSync = null;
            server.World = server.World.Replace("7", "9");
            return server.Reply(request).Replace("\"system\":{", "\"system\":{\"errors\":[{\"code\":\"changes_does_not_match\",\"notify_only\":false}],");
        };
        SyncQueue.get.SendAction(new SyncData.SystemRequest
        {
            actions = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "cmd", "build" }, { "object_code", 40101 } } },
        }, ActionType.server);

        Assert.True(TestServer.Pump(() => LibModel.get.Get("user", "resources", "minerals") == 9 && app.CityMapView != null, 0.1f, 300));
        Assert.False(app.IsSyncInProgress);
        Assert.Equal(AppState.Builder, app.AppState);
        Assert.Equal(new object[] { -1, 0, -1 }, server.Syncs.Select(s => s["request_num"]));
        Assert.Equal(1, server.Syncs[2]["need_world"]);
        Assert.Equal(0, SyncQueue.get.actionQueueCount());
    }

    /// <summary>
    /// A new player's world names the quest to run on start (user/execute_quest_on_start) and the config's
    /// execute_quest shows the first dialog: the builder's main tool runs it as its finish_quest is refused, the
    /// tutorial dialog tool shows it, and execute_quest goes to the server.
    /// </summary>
    [Fact]
    public void ANewPlayersWorldStartsTheTutorialsFirstDialog()
    {
        server = GameServer.Start("{\"user\":{\"tutor\":{\"completed\":0},\"execute_quest_on_start\":{\"quest_id\":1}},\"map\":{}}",
            "tutorial_config.json");
        App app = App.get;
        FormTutorial form = GUIBehaviour.get.FindForm<FormTutorial>();

        Assert.True(TestServer.Pump(() => form.Widget.Active, 0.1f, 100));
        Assert.IsType<TutorialDialogsTool>(app.CityMapView.ActiveTool.ChildTool);
        Assert.Equal("Welcome, commander", form.Message);
        Assert.Equal(FormTutorial.Avatars.ally, form.Avatar);
        Assert.True(TestServer.Pump(() => Sent().Contains("execute_quest"), 0.1f, 700));
        Assert.Equal(1, server.Sent("execute_quest").Single()["quest_id"]);
    }

    /// <summary>
    /// A new player's tutorial of version 2, with the forms the world allows: the skip prompt shows after its delay; its
    /// skip button asks, and Yes sends skip_tutorial.
    /// </summary>
    [Fact]
    public void TheTutorialsSkipButtonAsksAndYesSkipsIt()
    {
        server = GameServer.Start("{\"user\":{\"tutor\":{\"completed\":0},\"allowed_forms\":{\"FormSkipTutorial\":1,\"FormMessageBoxYesNo\":1}},\"map\":{}}",
            "tutorial_config.json", s => s.Config = s.Config.Replace("\"breadcrumb\"", "\"constants\":{\"tutor_version\":{\"value\":2}},\"breadcrumb\""));
        FormSkipTutorial skip = GUIBehaviour.get.FindForm<FormSkipTutorial>();
        Assert.True(TestServer.Pump(() => skip.Widget.Active, 0.5f, 60));

        GuiTests.Click(GuiTests.Button(skip, "onSkipClicked"));
        GuiTests.Confirm();
        Assert.True(TestServer.Pump(() => Sent().Contains("skip_tutorial"), 0.1f, 300));
    }

    #endregion
}

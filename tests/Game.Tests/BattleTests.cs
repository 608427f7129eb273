using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using Xunit;

/// <summary>
/// Battles and replays as the game runs them: App.SimulateBattle makes the BattleMapView from its prefab, the view
/// builds the opponent's base (CreateMapObjects), its units and the tool, and every frame the AI runs the queued
/// object actions up to server time. The text battle log (key:time/code/...;) shows what the simulation did.
/// </summary>
public class BattleTests
{
    static Dictionary<string, object> BaseWithCannon()
    {
        return BattleScene.World(2000, 0, BattleScene.Building(BattleScene.CC, 0, 0), BattleScene.Building(BattleScene.Cannon, 8, 8));
    }

    static List<long> Times(string log, string key, string code)
    {
        return Regex.Matches(log, "(?:^|;)" + key + ":(\\d+)/" + code + "(?=[/;])").Select(m => long.Parse(m.Groups[1].Value)).ToList();
    }

    static void AssertEvery(List<long> times, long period)
    {
        for (int i = 1; i < times.Count; i++)
        {
            Assert.Equal(period, times[i] - times[i - 1]);
        }
    }

    [Fact]
    public void TappedMarineDestroysTheCommandCentreAndTheBattleResultIsApplied()
    {
        App app = BattleScene.Start();
        BattleMapView view = BattleScene.Simulate(app, BattleScene.Battle(BattleScene.World(100, 1), BaseWithCannon()));
        Assert.True(view.Initialized);
        Assert.IsType<DeployTool>(view.ActiveTool);
        Assert.Single(view.Units[BattleScene.Marine]);
        Assert.False(view.BattleBegan);

        // A tap on the ground deploys the selected unit and starts the battle.
        GameCamera.get.raycastControl.OnTouch(new Vector3(-10, 0, -10));
        Host.Step(0.1f);
        Assert.True(view.BattleBegan);
        Assert.True(((Unit)view.Units[BattleScene.Marine][0]).IsDeployed);
        List<LogEntry> battle = BattleLogBuilder.Instance().BattleLog["battle"];
        Assert.Equal(view.BattleStartedTime + "/S", battle[0].ToString());

        // The minerals the command centre loses to the hits rise over it in its count bubble.
        Assert.True(TestHost.StepUntil(() => Resources.FindObjectsOfTypeAll<ResourceHintBubble>().Any(b => b.gameObject.activeInHierarchy
            && b.HintSprite.Text == "#M+100##"), 100, 0.1f));

        string log;
        Assert.True(BattleScene.RunToEnd(view, out log));
        Assert.StartsWith("101i0:", log);
        Assert.Contains("/D/-10.-10;", log);
        // A diagonal step at MoveSpeed 200 takes 1000 * 141 / 200 ms.
        AssertEvery(Times(log, "101i0", "M").Take(8).ToList(), 705);
        // 500 hit points at 25 a hit, one hit a second; the command centre (object 1) dies with the 20th.
        List<long> hits = Times(log, "101i0", "A/1");
        Assert.Equal(20, hits.Count);
        AssertEvery(hits, 1000);
        Assert.Contains("1:" + hits.Last() + "/De;", log);
        // Then it walks on into the cannon's range (4 cells) and is shot every 1.5 s, 20 a shot: 5 shots.
        List<long> shots = Times(log, "2", "A");
        Assert.Equal(5, shots.Count);
        AssertEvery(shots, 1500);
        Assert.Matches("101i0:" + shots.Last() + "/De/[0-9.]+;$", log);
        // The next frame finishes the battle: the end entry is at the last action.
        Host.Step(0.1f);
        Assert.Equal(view.BattleStartedTime + shots.Last() + "/E", battle.Last().ToString());

        // The dry run of the battle action gives the result: the centre is 500 of 900 hit points.
        Assert.Equal(2, view.Stars);
        Assert.Equal(55, view.TotalDamage);
        Assert.Equal(1000, view.MineralsEarned);
        Assert.Equal(20, view.Fame);

        // The real battle action applies it: half the opponent's 2000 minerals, win_2 fame.
        TestHost.StepUntil(() => LibModel.instance.Get("user", "stats", "fame") != 100, 10);
        Assert.Equal(120, LibModel.instance.Get("user", "stats", "fame"));
        Assert.Equal(1100, LibModel.instance.Get("user", "resources", "minerals"));
        Assert.Equal(0, LibModel.instance.Get("user", "units", "count"));
        LibModel.instance.ExecuteOnWorld(LibModel.instance.opponent, () =>
        {
            Assert.Equal(1000, LibModel.instance.Get("user", "resources", "minerals"));
            Assert.Equal(90, LibModel.instance.Get("user", "stats", "fame"));
        });
    }

    /// <summary>A base walled off on two sides: the marine's way to the command centre goes through a wall, whose 100 hit
    /// points its four hits (25 each) take before it walks on and takes the centre.</summary>
    [Fact]
    public void MarineBreaksThroughAWallOnItsWayToTheCommandCentre()
    {
        App app = BattleScene.Start();
        var buildings = new List<Dictionary<string, object>> { BattleScene.Building(BattleScene.CC, 0, 0) };
        for (int i = -6; i <= 6; i++)
        {
            buildings.Add(BattleScene.Building(BattleScene.Wall, -4, i));
            if (i > -4) buildings.Add(BattleScene.Building(BattleScene.Wall, i, -4));
        }
        var log = new List<string>();
        Application.RegisterLogCallback((message, stack, type) => log.Add(message));
        BattleMapView view = BattleScene.Simulate(app, BattleScene.Battle(BattleScene.World(100, 1), BattleScene.World(2000, 0, buildings.ToArray())));
        Application.RegisterLogCallback(null);
        Assert.True(view.Initialized);
        // Each wall's model has its tower and wall pieces, which its neighbours turn on and off.
        Assert.DoesNotContain(log, l => l.Contains("Wall prefab has null references"));
        GameCamera.get.raycastControl.OnTouch(new Vector3(-10, 0, -10));
        Host.Step(0.1f);

        string battle;
        Assert.True(BattleScene.RunToEnd(view, out battle));
        string wall = Regex.Match(battle, "101i0:\\d+/A/(\\d+);").Groups[1].Value;
        Assert.Equal(BattleScene.Wall, buildings[int.Parse(wall) - 1]["code"]);
        List<long> hits = Times(battle, "101i0", "A/" + wall);
        Assert.Equal(4, hits.Count);
        string wallDies = ";" + wall + ":" + hits.Last() + "/De;";
        Assert.Contains(wallDies, battle);
        Assert.Contains(";1:", battle.Substring(battle.IndexOf(wallDies)));
    }

    [Fact]
    public void UnitPickedFromTheDeployBarIsTheOneATapDeploys()
    {
        App app = BattleScene.Start();
        Dictionary<string, object> world = BattleScene.World(100, 1);
        ((Dictionary<string, object>)world["army"])["701"] = new Dictionary<string, object> { { "count", 1 } };
        BattleMapView view = BattleScene.Simulate(app, BattleScene.Battle(world, BaseWithCannon()));
        FormDeployUnits bar = GUIBehaviour.get.FindForm<FormDeployUnits>();
        // The bar lists unit classes; the lowest, the marines', is picked first.
        Assert.Equal(100, bar.SelectedUnitClass);

        // The list gives its rows their data as it updates.
        DeployUnitWidget ghosts = null;
        Assert.True(TestHost.StepUntil(() => (ghosts = bar.Scroll.ElementsList.Cast<DeployUnitWidget>().FirstOrDefault(w => w.UnitClass == 700)) != null, 10));
        GuiTests.Click(ghosts.GetComponentInChildren<PureGUI.PureButton>());
        Assert.Equal(700, bar.SelectedUnitClass);
        GameCamera.get.raycastControl.OnTouch(new Vector3(-10, 0, -10));
        Host.Step(0.1f);
        Assert.True(((Unit)view.Units[701][0]).IsDeployed);
        Assert.False(((Unit)view.Units[BattleScene.Marine][0]).IsDeployed);
    }

    [Fact]
    public void ReplayRefillsTheArmyFromTheDeployLogAndPlaysTheSameBattleAtAnyFrameRate()
    {
        string first = null;
        foreach (float deltaTime in new[] { 0.1f, 1f / 45f })
        {
            App app = BattleScene.Start();
            SyncData.DeployAction ignored = BattleScene.Deploy(900, 10, -10);
            ignored["ignore"] = 1;
            var limits = new SyncData.DeployAction { { "resources", new Dictionary<string, object> { { "minerals", 777 } } } };
            var deploys = new Dictionary<string, SyncData.DeployAction[]>
            {
                { "attacker_limits", new[] { limits } },
                // An ignored entry ends its unit's list: the third marine is not in the army either.
                { "101", new[] { BattleScene.Deploy(500, -10, -10), ignored, BattleScene.Deploy(1200, -10, 10) } },
            };
            BattleMapView view = BattleScene.Simulate(app, BattleScene.Battle(BattleScene.World(100, 0), BaseWithCannon(), deploys));
            Assert.Equal(AppState.Replay, app.AppState);
            Assert.IsType<ReplayTool>(view.ActiveTool);
            Assert.Single(view.Units[BattleScene.Marine]);
            Assert.Equal(777, UserInfo.instance.minerals);

            string log;
            Assert.True(BattleScene.RunToEnd(view, out log, deltaTime));
            Assert.StartsWith("101i0:500/D/-10.-10;", log);
            Assert.Contains("1:", log);
            if (first == null)
            {
                first = log;
            }
            Assert.Equal(first, log);
        }
    }

    /// <summary>A replay watched before the tutorial is done pools its units up front; a squad unit (a thor) whose code is
    /// not in the army is pooled by its squad count, and the view starts and plays the replay.</summary>
    [Fact]
    public void ReplayBeforeTheTutorialStartsWithASquadUnitThatIsNotInTheArmy()
    {
        App app = BattleScene.Start();
        Dictionary<string, object> world = BattleScene.World(100, 0);
        ((Dictionary<string, object>)world["user"])["tutor"] = new Dictionary<string, object> { { "completed", 0 } };
        SyncData.DeployAction thor = BattleScene.Deploy(700, -10, -10);
        thor["squad"] = 1;
        var deploys = new Dictionary<string, SyncData.DeployAction[]>
        {
            { "101", new[] { BattleScene.Deploy(500, -10, -10) } },
            { "401", new[] { thor } },
        };
        BattleMapView view = BattleScene.Simulate(app, BattleScene.Battle(world, BaseWithCannon(), deploys));
        Assert.NotNull(view);
        Assert.True(view.Initialized);
        Assert.Equal(AppState.Replay, app.AppState);
        Assert.False(LibModel.get.TutorialCompleted());
        Assert.Single(view.SquadUnits[401]);
        Assert.IsType<ReplayTool>(view.ActiveTool);

        string log;
        Assert.True(BattleScene.RunToEnd(view, out log));
        Assert.StartsWith("101i0:500/D/-10.-10;", log);
    }

    [Fact]
    public void ReplayFormDrivesSpeedPauseAndReturnHome()
    {
        App app = BattleScene.Start();
        var deploys = new Dictionary<string, SyncData.DeployAction[]> { { "101", new[] { BattleScene.Deploy(0, -10, -10) } } };
        BattleMapView view = BattleScene.Simulate(app, BattleScene.Battle(BattleScene.World(100, 0), BaseWithCannon(), deploys));
        FormPlayingReplay form = GUIBehaviour.get.FindForm<FormPlayingReplay>();
        TestHost.StepUntil(() => BattleScene.Log.Contains("/M/"), 100, 0.1f);

        // Speed steps 1, 2, 4 and back to 1, and the game clock follows it.
        GuiTests.Click(form.SpeedChangeButton);
        Assert.Equal(2, app.Speed);
        Assert.Equal(2f, Time.timeScale);
        GuiTests.Click(form.SpeedChangeButton);
        GuiTests.Click(form.SpeedChangeButton);
        Assert.Equal(1, app.Speed);

        // While paused the battle does not advance and the speed button does nothing.
        GuiTests.Click(form.PauseReplayButton);
        Assert.True(view.ReplayPausedByUser);
        long pausedAt = SyncQueue.instance.serverTime;
        string log = BattleScene.Log;
        for (int i = 0; i < 20; i++) Host.Step(0.1f);
        Assert.Equal(pausedAt, SyncQueue.instance.serverTime);
        Assert.Equal(log, BattleScene.Log);
        GuiTests.Click(form.SpeedChangeButton);
        Assert.Equal(0, app.Speed);
        GuiTests.Click(form.PauseReplayButton);
        Assert.False(view.ReplayPausedByUser);
        Host.Step(0.1f);
        Assert.True(SyncQueue.instance.serverTime > pausedAt);

        // Exit, at speed 2, leaves for home at normal speed; the tool lets go of the form.
        GuiTests.Click(form.SpeedChangeButton);
        GuiTests.Click(form.ReturnHomeButton);
        Assert.Equal(1, app.Speed);
        Assert.Null(form.OnExitClicked);
        Assert.Null(form.OnSpeedClicked);
    }

    [Fact]
    public void RetreatBeforeAnyDamageEndsTheBattleAsALoss()
    {
        App app = BattleScene.Start();
        BattleMapView view = BattleScene.Simulate(app, BattleScene.Battle(BattleScene.World(100, 1), BaseWithCannon()));
        Assert.True(view.DeployUnit(100, new Int2(-10, -10)));
        TestHost.StepUntil(() => BattleScene.Log.Contains("/M/"), 50, 0.1f);

        // The retreat button and its box's "yes": the deployed marine walks off for the retreat time, then the battle
        // ends.
        GuiTests.Click(GUIBehaviour.get.FindForm<FormBattleButtons>().RetreatButton);
        GuiTests.Confirm();
        string log;
        Assert.True(BattleScene.RunToEnd(view, out log, 0.1f, 200));
        Assert.DoesNotContain("/A/", log);
        Assert.Equal(0, view.Stars);
        Assert.Equal(0, view.TotalDamage);

        // A loss costs on_lose_attacker_lose fame and brings no loot.
        TestHost.StepUntil(() => LibModel.instance.Get("user", "stats", "fame") != 100, 10);
        Assert.Equal(95, LibModel.instance.Get("user", "stats", "fame"));
        Assert.Equal(100, LibModel.instance.Get("user", "resources", "minerals"));
    }

    [Fact]
    public void ResultScreensExitTakesThePlayerBackToTheBuildersWorld()
    {
        using (GameServer server = GameServer.Start(JsonWriter.Serialize(BattleScene.World(100, 1, BattleScene.Building(BattleScene.CC, 0, 0)))))
        {
            BattleMapView view = BattleScene.Simulate(App.get, BattleScene.Battle(null, BaseWithCannon()));
            Assert.True(view.DeployUnit(100, new Int2(-10, -10)));
            // Once the command centre falls (a star: the battle string with a format that the locale would give), the end
            // button and its box's "yes".
            GlobalConstants.BattleString.OpponentShiledActivatedForHours = "Shield {0} h";
            App.get.Speed = 10;
            Assert.True(TestServer.Pump(() => view.Stars > 0, 0.1f, 100));
            GuiTests.Click(GUIBehaviour.get.FindForm<FormBattleButtons>().EndBattleButton);
            GuiTests.Confirm();
            FormBattleResult result = GUIBehaviour.get.FindForm<FormBattleResult>();
            Assert.True(TestServer.Pump(() => result.gameObject.activeSelf, 0.1f, 300));
            int sent = server.Syncs.Count;

            GuiTests.Click(result.ContinueButton);
            Assert.True(TestServer.Pump(() => App.get.AppState == AppState.Builder && App.get.CityMapView != null, 0.1f, 300));
            Assert.Contains(server.Syncs.Skip(sent), s => s.ContainsKey("need_world") && Convert.ToInt32(s["need_world"]) != 0);
            Assert.False(result.gameObject.activeSelf);
        }
    }

    /// <summary>The attack history's Scan asks the server for an opponent and the battle starts on its base; before it
    /// begins, the battle's own Scan asks for the next one.</summary>
    [Fact]
    public void ScanStartsABattleOnTheServersOpponentAndTheBattlesScanOnTheNext()
    {
        Dictionary<string, object>[] opponents = { BattleScene.World(300, 0, BattleScene.Building(BattleScene.CC, 0, 0)), BaseWithCannon() };
        int scans = 0;
        // The command centre's history and scan commands (no rules of their own) beside its battle; a scan's reply
        // carries the next opponent.
        using (GameServer.StartBuilder(JsonWriter.Serialize(BattleScene.World(100, 0, BattleScene.Building(BattleScene.CC, 0, 0))), "builder_config.json", s =>
        {
            s.Config = s.Config.Replace("{\"configs\":{", "{\"configs\":{\"action_types\":{\"server\":[\"load_replays\",\"scan\"]},")
                .Replace("{\"-1\":{\"battle\":", "{\"-1\":{\"check_cc_lvl\":[],\"load_replays\":[],\"scan\":[],\"battle\":");
            s.OnSync = r => s.Reply(r, GameServer.Asks(r, "scan") ? ",\"opponent\":" + JsonWriter.Serialize(opponents[scans++]) : "", "\"name\":\"Me\",");
        }))
        {
            GuiTests.Click(GUIBehaviour.get.FindForm<FormBattleButton>().BattleButton);
            FormScanAndHistory history = GUIBehaviour.get.FindForm<FormScanAndHistory>();
            Assert.True(TestServer.Pump(() => history.Widget.Active, 0.1f, 30));

            GuiTests.Click(GuiTests.Button(history, "Scan"));
            Assert.True(TestServer.Pump(() => App.get.BattleMapView != null && App.get.BattleMapView.Initialized, 0.1f, 300));
            Assert.Equal(AppState.Battle, App.get.AppState);
            Assert.Single(App.get.BattleMapView.MapObjects);

            BattleMapView first = App.get.BattleMapView;
            GuiTests.Click(GUIBehaviour.get.FindForm<FormBattleButtons>().ScanButton);
            Assert.True(TestServer.Pump(() => App.get.BattleMapView != null && App.get.BattleMapView != first && App.get.BattleMapView.Initialized, 0.1f, 300));
            Assert.Equal(2, App.get.BattleMapView.MapObjects.Count);
            Assert.Equal(2, scans);
        }
    }

    /// <summary>The debug panel's fake battle HUD lists the replays of Resources Tests/replays by name; a press on
    /// one plays it.</summary>
    [Fact]
    public void FakeBattleHudStartsAStoredReplayByItsButton()
    {
        using (GameServer server = GameServer.Start(JsonWriter.Serialize(BattleScene.World(100, 0, BattleScene.Building(BattleScene.CC, 0, 0)))))
        {
            FormDebugPanel panel = BuilderToolsTests.OpenPanel();
            BuilderToolsTests.Pick(panel, "#G[GRAPHICS]##");
            BuilderToolsTests.Pick(panel, "Show/Hide Fake battle HUD");
            BattleMapView view = null;
            App.get.OnBattleInstantiated += v => view = v;
            Host.Step(0.1f);

            Host.PressButton("Marine");
            bool started = TestServer.Pump(() => view != null, 0.1f, 100);
            // The HUD's test switch for the server clock.
            SyncQueue.DontUpdateServerTimeTESTONLY = false;
            Assert.True(started);
            Assert.Equal(AppState.Replay, App.get.AppState);
            Assert.IsType<ReplayTool>(view.ActiveTool);
            Assert.True(TestHost.StepUntil(() => ((Unit)view.Units[BattleScene.Marine].Single()).IsDeployed, 100, 0.1f));
        }
    }

    [Theory]
    [InlineData(true, 1)]   // the only unit died: units used up
    [InlineData(false, 1)]  // the only building fell: base destroyed
    [InlineData(true, 2)]   // one unit kept back: the 180 s run out
    public void BattleEndsWhenUnitsAreUsedUpOrTheBaseIsDestroyedOrTimeRunsOut(bool cannon, int marines)
    {
        App app = BattleScene.Start();
        Dictionary<string, object> opponent = cannon ? BaseWithCannon()
            : BattleScene.World(2000, 0, BattleScene.Building(BattleScene.CC, 0, 0));
        BattleMapView view = BattleScene.Simulate(app, BattleScene.Battle(BattleScene.World(100, marines), opponent));
        Assert.True(view.DeployUnit(100, new Int2(-10, -10)));
        app.Speed = 10;

        string log;
        Assert.True(BattleScene.RunToEnd(view, out log, 0.1f, 400));
        long length = SyncQueue.instance.serverTime - view.BattleStartedTime;
        if (marines == 2)
        {
            Assert.Equal(view.TimeForBattle, length);
            Assert.False(((Unit)view.Units[BattleScene.Marine].Single()).IsDeployed);
        }
        else
        {
            Assert.True(length < 60000);
            Assert.Equal(cannon ? 55 : 100, view.TotalDamage);
            Assert.Equal(cannon ? 2 : 5, view.Stars);
        }
    }
}

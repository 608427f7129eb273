using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The in-game test packs, each started from a Tester in the start program's scene with the local game server: the
/// runner runs the pack's tests in order, each on a fresh map, polls every action until it completes, checks its
/// value and logs the outcome. The failures left are the packs' stale expectations (see the per-pack notes).
/// </summary>
public class TesterTests
{
    // ProcessorTestsPack's tests as the server's /get_tests gives them: a collect whose expected changes are wrong and
    // one whose changes are right, on the rules config's collector.
    const string ProcessorTest = "{\"config\":{\"items\":{\"20101\":{\"code\":20101,\"class_id\":\"20100\",\"classes\":[\"collector\"]}}},\"user\":{\"world\":{\"user\":{\"resources\":{\"minerals\":500},\"limits\":{\"minerals\":6000}},"
        + "\"map\":{\"6\":{\"code\":20101,\"state\":2,\"out\":300}}}},\"actions\":[{\"action\":{\"cmd\":\"collect\",\"at\":1000,\"object_id\":6,\"object_code\":20101,"
        + "\"changes\":\"CHANGES\"}}]}";
    static readonly string ProcessorTests = "{\"wrong\":" + ProcessorTest.Replace("CHANGES", "map/6/out=0,user/resources/minerals=900")
        + ",\"collect\":" + ProcessorTest.Replace("CHANGES", "map/6/out=0,user/resources/minerals=800") + "}";

    [Theory]
    // Every test passes and the wrong expectation fails.
    [InlineData("ProcessorTestsPack", 1, 1)]
    // AI: paths and targets from beyond the wave depth (400, ten cells; the A* fallback map has the same depth) go
    // straight to the priority point, a unit with no favourite target takes the nearest object, a wall costs at most
    // 300 so two walls beat a detour, the pack's actions run one after another on one map (a unit finds what an
    // earlier one left), a turret targets a unit by its cell, not its path end, and the battles' winners are the test
    // config's made-up values. The devastator's splash is centred on its target (a unit's splash is on its own cell
    // unless the config says so).
    [InlineData("AITestsPack", 8, 15)]
    [InlineData("FPSIndependencyTestsPack", 14, 0)]
    // Sync: the offline flag is read the frame the mock reply ends, before the queue's coroutine handles it (an
    // order Unity does not promise); the canned reply has no request_num, so the queue resends its batch, and names
    // another config's hash, so the app restarts for it and the last post is the restart's world request.
    [InlineData("SyncQueueTestsPack", 2, 3)]
    [InlineData("BattleResultsCompareTestsPack", 1, 0)]
    public void PackRunsToItsEndFromATesterInTheProgramsScene(string pack, int passed, int failed)
    {
        string world = "{\"user\":{\"tutor\":{\"completed\":1}},\"map\":{}}";
        using (GameServer server = GameServer.Start(world, pack == "ProcessorTestsPack" ? "rules_config.json" : "builder_config.json"))
        {
            server.OnOther = r => Tuple.Create(200, r.PathAndQuery == "/get_tests" ? System.Text.Encoding.UTF8.GetBytes(ProcessorTests) : TestCipher.Seal("{}"));
            List<string> log = new List<string>();
            Application.RegisterLogCallback((message, stack, type) => log.Add(message));

            // The Tester joins the scene once its builder view is set up, as a user would place it.
            Assert.True(TestServer.Pump(() => App.get.CityMapView != null && App.get.CityMapView.Initialized, 0.05f, 600));
            new GameObject("Tester").AddComponent<Tester>().TestsPackName = pack;
            bool ended = TestServer.Pump(() => log.Any(l => l.Contains("Tests pack")), 0.05f, 3000);
            // The sync pack leaves its faulty network manager in the static slot.
            NetworkManager.TestInstanceSet(null);
            Assert.True(ended);
            Assert.Contains(string.Format("Tests pack {0} finished: {1} passed, {2} failed", pack, passed, failed), string.Join("\n", log));
        }
    }

    [Fact]
    public void UnknownPackIsReported()
    {
        BattleScene.Start();
        List<string> log = new List<string>();
        Application.RegisterLogCallback((message, stack, type) => log.Add(message));
        new GameObject("Tester").AddComponent<Tester>().TestsPackName = "NoSuchPack";
        Host.Step(0.1f);
        Assert.Contains(log, l => l.Contains("Unknown tests pack: NoSuchPack"));
    }
}

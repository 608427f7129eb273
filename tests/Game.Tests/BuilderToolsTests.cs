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
    static readonly string Data = Path.Combine(TestHost.RepoRoot, "tests", "Game.Tests", "Data");

    TestServer server;

    public void Dispose()
    {
        if (server != null) server.Dispose();
        App.customServerUrlFromURLSCHEME = null;
        StatUtils.DisableStats = false;
        TestCipher.Clear();
    }

    /// <summary>
    /// The start program's scene with the test key. The test server answers the first sync with the world and serves
    /// the config and the locale its reply names. Steps until App has taken the reply in as the builder's world.
    /// </summary>
    App Start(string world)
    {
        TestHost.NewScene();
        TestCipher.Use();
        StatUtils.DisableStats = true;
        string config = File.ReadAllText(Path.Combine(Data, "builder_config.json"));
        server = new TestServer(r =>
        {
            if (r.PathAndQuery.StartsWith("/config")) return Tuple.Create(200, TestCipher.Seal(config));
            if (r.PathAndQuery.StartsWith("/en")) return Tuple.Create(200, TestCipher.Seal("{\"l10n\":{}}"));
            var request = JsonReader.Deserialize<Dictionary<string, object>>(TestCipher.Open(r.Body));
            return Tuple.Create(200, TestCipher.Seal("{\"system\":{\"request_num\":" + request["request_num"]
                + ",\"download_time\":1700000000000,\"files\":{\"config\":{\"/config.json\":\"c1\"}},"
                + "\"locale_files\":{\"en\":{\"url\":\"/en.json\",\"md5\":\"l1\"}}},\"world\":" + world + "}"));
        });
        App.customServerUrlFromURLSCHEME = server.Url;
        Program.BuildScene();
        Assert.True(TestServer.Pump(() => App.get.AppState == AppState.Builder, 0.1f, 600));
        return App.get;
    }

    static string Resource(string name)
    {
        return File.ReadAllText(Path.Combine(TestHost.RepoRoot, "src", "Resources", name + ".json"));
    }

    static Dictionary<string, object> User()
    {
        return LibModel.get.world["user"] as Dictionary<string, object>;
    }

    #region Start, debug panel, fly-by

    [Fact]
    public void FirstSync_LoadsTheConfigAndLocaleItsReplyNamesAndTakesTheWorldIntoTheBuilder()
    {
        App app = Start("{\"user\":{\"tutor\":{\"completed\":1},\"resources\":{\"minerals\":7}},\"map\":{}}");

        Assert.True(Config.get.ConfigLoaded);
        Assert.Equal("c1", Config.get.ConfigHash);
        Assert.Equal("l1", Config.get.LocaleHash);
        Assert.Equal(7, LibModel.get.Get("user", "resources", "minerals"));
        Assert.Same(LibModel.get.world, app.LastResponse.world);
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
        FormDebugPanel panel = GUIBehaviour.get.FindForm<FormDebugPanel>();
        panel.Init();
        Pick(panel, "#G[MISC]##");
        Pick(panel, entry);

        Assert.True(SyncQueue.get.DontSendActionsTestOnly);
        Assert.True(TestHost.StepUntil(() => LibModel.get.world != null && LibModel.get.world.ContainsKey("army"), 30));
        Assert.Equal(AppState.Builder, app.AppState);
        var user = (Dictionary<string, object>)preview["user"];
        Assert.Equal(((Dictionary<string, object>)user["resources"])["minerals"], LibModel.get.Get("user", "resources", "minerals"));
        Assert.Equal(((Dictionary<string, object>)preview["map"]).Keys, ((Dictionary<string, object>)LibModel.get.world["map"]).Keys);
        Assert.True(LibModel.get.TutorialCompleted());
    }

    /// <summary>A row of the panel's current level, as its item calls it.</summary>
    static void Pick(FormDebugPanel panel, string title)
    {
        DebugPanelElement element = panel.Scroll.ItemsData.Cast<DebugPanelElement>().Single(e => e.Title == title);
        if (element.Argument == null) element.Subscription();
        else element.SubscriptionWithArgument(element.Argument);
    }

    #endregion
}

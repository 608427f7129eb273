using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Pathfinding.Serialization.JsonFx;
using Xunit;

/// <summary>
/// The game as its user runs it: the start program's scene (<c>Program.BuildScene()</c>) with the test key, and a
/// local server playing the game server. It serves the config and the locales its sync replies name, answers a sync
/// that asks for the world with the world, and any other sync with the clock; it keeps what each sync sent.
/// </summary>
public sealed class GameServer : IDisposable
{
    public static readonly string Data = Path.Combine(TestHost.RepoRoot, "tests", "Game.Tests", "Data");

    public readonly TestServer Http;
    /// <summary>The world a reply to need_world carries (JSON); a test may change it between syncs.</summary>
    public string World;
    public string Config;
    /// <summary>Locale code to its file's JSON; every reply names them all. English gives the texts the tests' jobs
    /// need: formats, and the names they compare or pick by.</summary>
    public readonly Dictionary<string, string> Locales = new Dictionary<string, string> { { "en", "{\"l10n\":{" + string.Join(",", new[]
    {
        "ds_change_locale_prompt:{0}?", "fbu_experience_counter_format:{0}", "fsjcs_search_sheet_message_panel_searching:Searching", "fsjcs_search_sheet_message_panel_not_found:NotFound",
        "fsqc_accept_menu:AcceptMenu", "fsqc_reject_menu:RejectMenu", "fsqc_join_request_button:SquadJoinRequestButton",
        "fsqc_join_button:SquadInfoJoinButton", "fsqc_promote_to_commander:PromoteToCommander", "fsqc_promote_to_sergeant:PromoteToSergeant",
        "fsqc_demote_to_recruit:DemoteToRecruit", "fsqc_kick_from_squad:KickFromSquad", "fsqc_kick_out_dialog_text:{0}", "fsqc_visit_command:Visit",
        "shop_string_build_more_com_cen_lev_format:{0}", "shop_string_level_format:Level {0}", "shop_string_unlock_com_cen_lev_format:{0}", "shop_string_rise_user_level_format:{0}",
        "ftech_statue_placed_counter_text:{0}/{1}", "ftech_statue_widget_error_description:{0}", "sim_invite_to_squad:InviteToSquad",
    }.Select(t => "\"" + t.Substring(0, t.IndexOf(':')) + "\":{\"EN\":\"" + t.Substring(t.IndexOf(':') + 1) + "\"}")) + "}}" } };
    /// <summary>Gives the whole reply to a sync request instead of the default one; null: the default.</summary>
    public Func<Dictionary<string, object>, string> OnSync;
    /// <summary>Answers a request to another route (top lists, replays, ...); null: an empty sealed object.</summary>
    public Func<TestServer.Received, Tuple<int, byte[]>> OnOther;

    readonly List<Dictionary<string, object>> syncs = new List<Dictionary<string, object>>();
    readonly string localization = L10N.Localization;

    GameServer(string world, string config)
    {
        TestCipher.Start();
        World = world;
        Config = config;
        Http = new TestServer(Answer);
        App.customServerUrlFromURLSCHEME = Http.Url;
    }

    /// <summary>The start program's scene with the test key and this server (set up first by setUp); steps until the
    /// state is Builder.</summary>
    public static GameServer Start(string world, string configFile = "builder_config.json", Action<GameServer> setUp = null)
    {
        GameServer server = new GameServer(world, File.ReadAllText(Path.Combine(Data, configFile)));
        if (setUp != null) setUp(server);
        Program.BuildScene();
        Assert.True(TestServer.Pump(() => App.get.AppState == AppState.Builder, 0.1f, 600));
        return server;
    }

    /// <summary>Start, then steps until the builder's view is set up. The replies give the player's registered name, "Me"
    /// (a nameless player is asked to log in), unless setUp gives an OnSync of its own.</summary>
    public static GameServer StartBuilder(string world, string configFile, Action<GameServer> setUp)
    {
        GameServer server = Start(world, configFile, s =>
        {
            s.OnSync = r => s.Reply(r, "", "\"name\":\"Me\",");
            setUp(s);
        });
        Assert.True(TestServer.Pump(() => App.get.CityMapView != null && App.get.CityMapView.Initialized, 0.1f, 100));
        return server;
    }

    /// <summary>Whether the request carries an action of that command.</summary>
    public static bool Asks(Dictionary<string, object> request, string cmd)
    {
        return request.ContainsKey("actions") && ((IEnumerable<object>)request["actions"]).Cast<Dictionary<string, object>>().Any(a => (string)a["cmd"] == cmd);
    }

    /// <summary>The actions of that command received so far.</summary>
    public List<Dictionary<string, object>> Sent(string cmd)
    {
        return Actions.Where(a => (string)a["cmd"] == cmd).ToList();
    }

    /// <summary>The sync requests received so far, decrypted.</summary>
    public List<Dictionary<string, object>> Syncs
    {
        get { lock (syncs) return new List<Dictionary<string, object>>(syncs); }
    }

    /// <summary>The actions of every sync received so far, in order.</summary>
    public List<Dictionary<string, object>> Actions
    {
        get { return Syncs.Where(s => s.ContainsKey("actions")).SelectMany(s => ((System.Collections.IEnumerable)s["actions"]).Cast<Dictionary<string, object>>()).ToList(); }
    }

    /// <summary>The default reply: the request's number, the clock, the files; the world when the request asks for it;
    /// extra members of the reply and of its system part.</summary>
    public string Reply(Dictionary<string, object> request, string extra = "", string system = "")
    {
        bool needWorld = request.ContainsKey("need_world") && Convert.ToInt32(request["need_world"]) != 0;
        string locales = string.Join(",", Locales.Keys.Select(l => "\"" + l + "\":{\"url\":\"/" + l + ".json\",\"md5\":\"l-" + l + "\"}"));
        return "{\"system\":{" + system + "\"request_num\":" + request["request_num"] + ",\"download_time\":1700000000000,"
            + "\"files\":{\"config\":{\"/config.json\":\"c1\"}},\"locale_files\":{" + locales + "}}"
            + (needWorld ? ",\"world\":" + World : "") + extra + "}";
    }

    Tuple<int, byte[]> Answer(TestServer.Received r)
    {
        if (r.PathAndQuery.StartsWith("/config")) return Tuple.Create(200, TestCipher.Seal(Config));
        foreach (KeyValuePair<string, string> locale in Locales)
        {
            if (r.PathAndQuery.StartsWith("/" + locale.Key + ".json")) return Tuple.Create(200, TestCipher.Seal(locale.Value));
        }
        if (!r.PathAndQuery.StartsWith("/v1"))
            return OnOther != null ? OnOther(r) : Tuple.Create(200, TestCipher.Seal("{}"));
        Dictionary<string, object> request = JsonReader.Deserialize<Dictionary<string, object>>(TestCipher.Open(r.Body));
        lock (syncs) syncs.Add(request);
        return Tuple.Create(200, TestCipher.Seal(OnSync != null ? OnSync(request) : Reply(request)));
    }

    public void Dispose()
    {
        Http.Dispose();
        TestCipher.End();
        // The code tables the start's localization fills are static: emptied for other tests.
        L10N.Localization = localization;
        foreach (Type type in typeof(GlobalConstants).GetNestedTypes())
        {
            var codes = type.GetField("LocalizationCodes");
            if (codes != null && codes.GetValue(null) is Dictionary<string, string> table) table.Clear();
        }
    }
}

using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// What a battle needs around it on the stand-in: the start program's entry scene and the small battle config
/// (tests/Game.Tests/Data/battle_config.json).
/// </summary>
public static class BattleScene
{
    public const int CC = 40101, Cannon = 10101, Wall = 20101, Mine = 30301, Marine = 101;

    public static string ConfigJson
    {
        get { return File.ReadAllText(Path.Combine(GameServer.Data, "battle_config.json")); }
    }

    /// <summary>A fresh entry scene and the config; the text log is kept as on a stage build.</summary>
    public static App Start()
    {
        TestHost.NewScene();
        Config.instance.LoadFromJSON(ConfigJson);
        ConfigConstants.InitConstants();
        DeviceFeatures.SendFullBattleLog = true;
        // What the locale gives the one battle string with a format.
        GlobalConstants.BattleString.OpponentShiledActivatedForHours = "Shield {0} h";
        LibModel.instance.TestBattle = false;

        Program.BuildScene();
        App result = App.get;
        // App's Start makes the resources manager and the forms.
        Host.Step(1f / 30f);
        return result;
    }

    public static Dictionary<string, object> Building(int code, int x, int y, int minerals = 0)
    {
        Dictionary<string, object> data = new Dictionary<string, object> { { "code", code }, { "x", x }, { "y", y }, { "state", 2 } };
        if (minerals > 0)
        {
            data["minerals"] = minerals;
        }
        return data;
    }

    /// <summary>A world: the command centre upgrade, resources, an army of marines and the map (object id to
    /// building).</summary>
    public static Dictionary<string, object> World(int minerals, int marines, params Dictionary<string, object>[] buildings)
    {
        Dictionary<string, object> map = new Dictionary<string, object>();
        for (int i = 0; i < buildings.Length; i++)
        {
            map[(i + 1).ToString()] = buildings[i];
        }
        Dictionary<string, object> user = new Dictionary<string, object>
        {
            { "upgrades", new Dictionary<string, object> { { "40100", CC } } },
            { "resources", new Dictionary<string, object> { { "minerals", minerals } } },
            { "limits", new Dictionary<string, object> { { "minerals", 100000 } } },
            { "tutor", new Dictionary<string, object> { { "completed", 1 } } },
            { "stats", new Dictionary<string, object> { { "fame", 100 }, { "level", 1 } } },
        };
        Dictionary<string, object> world = new Dictionary<string, object> { { "user", user }, { "map", map } };
        if (marines > 0)
        {
            world["army"] = new Dictionary<string, object> { { Marine.ToString(), new Dictionary<string, object> { { "count", marines } } } };
            user["units"] = new Dictionary<string, object> { { "count", marines } };
        }
        return world;
    }

    /// <summary>A battle against the opponent's world; with deploys it is a replay of them.</summary>
    public static SyncData Battle(Dictionary<string, object> world, Dictionary<string, object> opponent, Dictionary<string, SyncData.DeployAction[]> deploys = null)
    {
        SyncData response = new SyncData();
        response.system = new SyncData.SystemResponse();
        response.world = world;
        response.opponent = opponent;
        response.battle_trophies = new Dictionary<string, int> { { "on_lose_attacker_lose", 5 }, { "on_lose_opponent_gain", 3 } };
        for (int stars = 1; stars <= 5; stars++)
        {
            response.battle_trophies["win_" + stars] = 10 * stars;
            response.battle_trophies["win_opponent_lose_" + stars] = 5 * stars;
        }
        if (deploys != null)
        {
            response.system.has_replay = 1;
            response.system.replay_length = 60000;
            response.deployed_units = deploys;
        }
        return response;
    }

    public static SyncData.DeployAction Deploy(int at, int x, int y)
    {
        return new SyncData.DeployAction { { "at", at }, { "x", x }, { "y", y } };
    }

    /// <summary>Starts the battle through App.SimulateBattle and steps until the view is initialized.</summary>
    public static BattleMapView Simulate(App app, SyncData response)
    {
        BattleMapView view = null;
        app.OnBattleInstantiated += v => view = v;
        app.SimulateBattle(response);
        TestHost.StepUntil(() => view != null, 100);
        return view;
    }

    /// <summary>
    /// Steps frames of the given length until the battle ended (false when maxFrames ran out first) and gives the
    /// text battle log as it stood last, as the end of a battle clears it.
    /// </summary>
    public static bool RunToEnd(BattleMapView view, out string log, float deltaTime = 0.1f, int maxFrames = 5000)
    {
        string last = Log;
        bool ended = TestHost.StepUntil(() =>
        {
            if (Log.Length > 0)
            {
                last = Log;
            }
            return view.BattleEnded;
        }, maxFrames, deltaTime);
        log = last;
        return ended;
    }

    public static string Log
    {
        get { return BattleLogBuilder.Instance().ToString(); }
    }
}

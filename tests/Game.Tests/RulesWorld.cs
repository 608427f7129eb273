using System.Collections.Generic;
using System.IO;
using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Sets up the rules engine for one test: a fresh stand-in scene, the small rules config in Data/ loaded through
/// Config.LoadFromJSON, and the small world in Data/ put on LibModel the way App.FillModel puts a response's world.
/// Every static the rules keep between runs is set back here.
/// </summary>
public static class RulesWorld
{
    public static void Start(AppState state = AppState.Loading)
    {
        TestHost.NewScene();
        Load(state);
    }

    /// <summary>The config and world on the scene as it is (e.g. the start program's).</summary>
    public static void Load(AppState state)
    {
        LibProcessor.forceClientProcessorActionsForTESTS = false;
        LibModel.TESTING_FOR_CHANGES = false;
        ConfigConstants.buffs_round = 0;
        Config.get.LoadFromJSON(File.ReadAllText(Path.Combine(GameServer.Data, "rules_config.json")));
        Config.InitBuffs(null);

        LibModel model = LibModel.get;
        LibProcessor processor = LibProcessor.get;
        model.DryMode = false;
        model.ModelChangedCallback = null;
        model.RaiseModelChangedEvent = true;
        processor.ProcessRequests(true);
        model.ClearLogTEST();
        model.DryCommit(true);
        model.LogGets = false;

        var data = JsonReader.Deserialize<Dictionary<string, object>>(File.ReadAllText(Path.Combine(GameServer.Data, "rules_world.json")));
        model.world = data["world"] as Dictionary<string, object>;
        model.our_world = model.world;
        model.opponent = data["opponent"] as Dictionary<string, object>;
        model.battle_trophies = null;

        processor.ClearQuestsHash();
        processor.UpdateFilterAction();
        processor.SetFilters(false);
        processor.SetShowMessage(false, null);
        processor.LastScanMission = -1;
        processor.QuestStartedCallback = null;
        processor.QuestFinishedCallback = null;
        processor.QuestCheckedCallback = null;
        LibModifiers.get.Callback = null;
        App.get.AppState = state;
    }

    public static int Get(string p1, string p2, string p3)
    {
        return LibModel.get.Get(p1, p2, p3);
    }

    /// <summary>
    /// The real run as the tools do it: Execute(false) queues the action, ProcessRequests applies it and sends
    /// the request on. Returns the action data of the request that went to the server, or null when none did.
    /// </summary>
    public static Dictionary<string, object> Run(ActionBase action)
    {
        action.Execute(false);
        LibProcessor.get.ProcessRequests(true);
        var request = action.RequestAfterProcessing;
        return request == null || request.actions == null ? null : request.actions[0];
    }

    /// <summary>The world's p1/p2 map itself, for a test to set its starting values.</summary>
    public static Dictionary<string, object> Node(string p1, string p2)
    {
        return (LibModel.get.world[p1] as Dictionary<string, object>)[p2] as Dictionary<string, object>;
    }
}

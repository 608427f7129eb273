using System;
using UnityEngine;

/// <summary>
/// What the game's prefabs hold besides the script of their own name, in one place: the components a prefab also
/// carries, and the content its code looks up, binds or reads (named children, components on nested children, item
/// prefabs, serialized values). The Resources stand-in applies it to a prefab's blank placeholder when it is made.
/// Entries are in the order of the prefab names.
/// </summary>
public static partial class Program
{
    public static void RegisterPrefabComponents()
    {
        Host.PrefabComponents["BackLayerHelper.1"] = new[] { "BackLayerCustomPlateProp" };
        Host.PrefabComponents["BattleMapView"] = new[] { "MeshFilter", "MeshRenderer" };
        Host.PrefabComponents["BuilderMapView"] = new[] { "MeshFilter", "MeshRenderer" };
        Host.PrefabComponents["FormDonateUnits"] = new[] { "BorderedWindowSizeManager" };
        Host.PrefabComponents["FormPlayingReplay"] = new[] { "ResourcesLootAnimation" };
        Host.PrefabComponents["FlyBy"] = new[] { "CutsceneController", "CinemaDirector.Cutscene" };
    }

    static void Prefab(string name, Action<GameObject> content)
    {
        Host.PrefabContent[name] = content;
    }
}

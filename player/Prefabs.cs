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
        Host.PrefabComponents["800001.1"] = new[] { "BubblesRotation", "ProgressBubble" };
        Host.PrefabComponents["800006.1"] = new[] { "UpgradeArrowView" };
        Host.PrefabComponents["BackLayerHelper.1"] = new[] { "BackLayerCustomPlateProp" };
        Host.PrefabComponents["BattleMapView"] = new[] { "MeshFilter", "MeshRenderer" };
        Host.PrefabComponents["BuilderMapView"] = new[] { "MeshFilter", "MeshRenderer" };
        Host.PrefabComponents["FormDonateUnits"] = new[] { "BorderedWindowSizeManager" };
        Host.PrefabComponents["FormPlayingReplay"] = new[] { "ResourcesLootAnimation" };
        Host.PrefabComponents["FlyBy"] = new[] { "CutsceneController", "CinemaDirector.Cutscene" };
        Prefab("FormBlurScreen", go => go.GetComponent<FormBlurScreen>().PureRenderer3DSetupWidget.gameObject.AddComponent<PureGUI.PureTransform>());
        Prefab("FormCampaignButton", go => go.GetComponent<FormCampaignButton>().Pulse.AlphaCurve = Curve(0, 1, 0.5f, 0.3f, 1, 1));
        Prefab("FormCursorMarker", go => go.GetComponent<FormCursorMarker>().AlphaCurve = Curve(0, 0, 0.5f, 1));
        Prefab("FormRecommendAchButton", go => go.GetComponent<FormRecommendAchButton>().Pulse.AlphaCurve = Curve(0, 1, 0.5f, 0.3f, 1, 1));
        Prefab("FormTasksButton", go => go.GetComponent<FormTasksButton>().Pulse.AlphaCurve = Curve(0, 1, 0.5f, 0.3f, 1, 1));
    }

    /// <summary>A curve through the given (time, value) pairs.</summary>
    static AnimationCurve Curve(params float[] timeValue)
    {
        AnimationCurve curve = new AnimationCurve();
        for (int i = 0; i < timeValue.Length; i += 2)
            curve.AddKey(timeValue[i], timeValue[i + 1]);
        return curve;
    }

    static void Prefab(string name, Action<GameObject> content)
    {
        Host.PrefabContent[name] = content;
    }
}

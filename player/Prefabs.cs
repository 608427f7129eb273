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
        Host.PrefabComponents["FormOrderUnits"] = new[] { "PureMotionBehaviour" };
        Host.PrefabComponents["FormPlayingReplay"] = new[] { "ResourcesLootAnimation" };
        Host.PrefabComponents["FlyBy"] = new[] { "CutsceneController", "CinemaDirector.Cutscene" };
        Prefab("FormBlurScreen", go => go.GetComponent<FormBlurScreen>().PureRenderer3DSetupWidget.gameObject.AddComponent<PureGUI.PureTransform>());
        Prefab("FormCampaignButton", go => go.GetComponent<FormCampaignButton>().Pulse.AlphaCurve = Curve(0, 1, 0.5f, 0.3f, 1, 1));
        Prefab("FormCursorMarker", go => go.GetComponent<FormCursorMarker>().AlphaCurve = Curve(0, 0, 0.5f, 1));
        Prefab("FormDonateUnits", go => go.GetComponent<FormDonateUnits>().UnitsCountInTheRow = 5);
        // The ship model's widget beside its 3D setup.
        Prefab("FormInfoAndUpgrade", go => go.GetComponent<FormInfoAndUpgrade>().Model.gameObject.AddComponent<PureGUI.PureWidget>());
        // The order row's button carries the unit code it orders.
        Prefab("FormLaboratoryResearch", go => go.GetComponent<FormLaboratoryResearch>().OrderItem.OrderButton.gameObject.AddComponent<PureGUI.PureContent>());
        Prefab("FormRecommendAchButton", go => go.GetComponent<FormRecommendAchButton>().Pulse.AlphaCurve = Curve(0, 1, 0.5f, 0.3f, 1, 1));
        // The row of action buttons under the selected object, each with its label and cost; a button sends
        // ActionButton with its action as content.
        Prefab("FormSelectedObject", go =>
        {
            T Child<T>(Component parent, string name) where T : Component
            {
                GameObject child = Host.NewAsset(name);
                child.transform.parent = parent.transform;
                return child.AddComponent<T>();
            }
            FormSelectedObject form = go.GetComponent<FormSelectedObject>();
            for (int i = 0; i < 6; i++)
            {
                PureGUI.PureButton button = Child<PureGUI.PureButton>(form, "Button" + i);
                button.IsTriggerEnable = true;
                button.ClickedMessage = "ActionButton";
                button.InitContent();
                form.Buttons.Add(button);
                form.ButtonTexts.Add(Child<PureGUI.PureFXFLabelWidget>(button, "Text"));
                IconValueCostCounter cost = Child<IconValueCostCounter>(button, "Cost");
                cost.ValueCounter = Child<PureGUI.PureFXFLabelWidget>(cost, "Value");
                form.ButtonCostCounters.Add(cost);
            }
        });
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

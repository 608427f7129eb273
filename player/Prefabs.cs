using System;
using System.Reflection;
using PureGUI;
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

        // A deploy bar's row: its width is the horizontal list's row size; its button picks the row's unit.
        Prefab("DeployUnitWidget", go =>
        {
            go.GetComponent<PureTransform>().Width = 100;
            Child(go, "Button").AddComponent<PureButton>().ClickedMessage = "ItemClicked";
        });
        Prefab("FormBattleResult", go =>
        {
            FormBattleResult form = go.GetComponent<FormBattleResult>();
            form.ContinueButton.ClickedMessage = "Exit";
            // Each counter's label, with the text child the editor saved: the counter reads it in its Awake.
            foreach (SmoothTextCounter counter in new[] { form.overallDamageSprite, form.mineralsSprite, form.uraniumSprite, form.goldOreSprite, form.fameSprite, form.crystalSprite })
            {
                PureFXFLabelWidget label = counter.gameObject.AddComponent<PureFXFLabelWidget>();
                typeof(PureFXFLabelWidget).GetField("m_FXFTextLabel", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(label, Child(counter.gameObject, "_fxf_Label").AddComponent<FXF_Text>());
            }
            Stars(form.StarsAnimator);
        });
        Prefab("FormDeployUnits", go =>
        {
            FormDeployUnits form = go.GetComponent<FormDeployUnits>();
            form.Scroll.Item = Resources.Load<GameObject>("DeployUnitWidget").GetComponent<DeployUnitWidget>();
            form.PerkWidgetPrefab = form.Scroll.Item;
        });
        Prefab("FormPlayingReplay", go => Stars(go.GetComponent<FormPlayingReplay>().starsAnimator));
        Prefab("FormResourcesInBattle", go => Stars(go.GetComponent<FormResourcesInBattle>().StarsAnimator));
    }

    static void Prefab(string name, Action<GameObject> content)
    {
        Host.PrefabContent[name] = content;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = Host.NewAsset(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>A star row: five star sprites under the animator, and a zoom curve whose last key ends a star's
    /// animation.</summary>
    static void Stars(StarsAnimator animator)
    {
        animator.Stars = new PureSprite[5];
        for (int i = 0; i < animator.Stars.Length; i++)
        {
            animator.Stars[i] = Child(animator.gameObject, "Star" + i).AddComponent<PureSprite>();
        }
        animator.ZoomCurve.AddKey(0, 1);
    }
}

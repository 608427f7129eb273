using System;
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

        // The selected mission's start button carries the mission's id and sends Attack.
        Prefab("FormCampaign", go =>
        {
            PureButton start = go.GetComponent<FormCampaign>().SelectedMission.CampaignStartButton;
            start.gameObject.AddComponent<PureContent>();
            start.ClickedMessage = "Attack";
        });
        Prefab("FormCampaignAsteroidsButtons", go => go.GetComponent<FormCampaignAsteroidsButtons>().FightButton.ClickedMessage = "FightClicked");
        Prefab("FormCampaignButton", go => go.GetComponent<FormCampaignButton>().Button.ClickedMessage = "Campaign");
        Prefab("FormEarnRedmins", go => go.GetComponent<FormEarnRedmins>().AllQuestsScrollList.Item =
            Resources.Load<GameObject>("TaskItemWidget").GetComponent<TaskItemWidget>());
        Prefab("FormMessageBoxYesNo", go => go.GetComponent<FormMessageBoxYesNo>().YesButton.ClickedMessage = "ButtonYesClicked");
        // The message text sits in a box in the text group (its shown copy is placed by that grandparent); the NPC
        // portrait's four effects each move a sprite of their own, the icon's taking the avatar.
        Prefab("FormTutorial", go =>
        {
            T Child<T>(Component parent, string name) where T : Component
            {
                GameObject child = Host.NewAsset(name);
                child.transform.parent = parent.transform;
                return child.AddComponent<T>();
            }
            FormTutorial form = go.GetComponent<FormTutorial>();
            form.ContinueButton.ClickedMessage = "Ok";
            form.MessageSprite.transform.parent = Child<PureWidget>(form.TextGroup, "Box").transform;
            // The shown text fades in where it sits.
            form.TextPositionCurve.AddKey(0.3f, 0);
            form.TextAlphaCurve.AddKey(0, 0);
            form.TextAlphaCurve.AddKey(0.3f, 1);
            NPCEffect effect = form.NPCEffect;
            effect.LinesEffect = new NPCEffect.LinesEffectConfig { Lines = Child<PureResourceSprite>(effect, "Lines") };
            effect.LinesNoiseEffect = new NPCEffect.LinesNoiseEffectConfig { LinesNoise = Child<PureResourceSprite>(effect, "LinesNoise") };
            effect.IconEffect = new NPCEffect.IconEffectConfig { Icon = Child<PureResourceSprite>(effect, "Icon") };
            effect.NoiseEffect = new NPCEffect.NoiseEffectConfig { Noise = Child<PureResourceSprite>(effect, "Noise") };
        });
        // A quest row: its reward button carries the quest's id and sends GetReward.
        Prefab("TaskItemWidget", go =>
        {
            TaskItemWidget row = go.GetComponent<TaskItemWidget>();
            row.Transform.Height = 100;
            row.AchievementClaimRewardButton.gameObject.AddComponent<PureContent>();
            row.AchievementClaimRewardButton.ClickedMessage = "GetReward";
        });
    }

    static void Prefab(string name, Action<GameObject> content)
    {
        Host.PrefabContent[name] = content;
    }
}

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
        Host.PrefabComponents["800000.1"] = new[] { "BubblesRotation", "HitpointsBubble" };
        Host.PrefabComponents["800001.1"] = new[] { "BubblesRotation", "ProgressBubble" };
        Host.PrefabComponents["800002.1"] = new[] { "BubblesRotation", "HintBubble" };
        Host.PrefabComponents["800003.1"] = new[] { "BubblesRotation", "NameLevelBubble" };
        Host.PrefabComponents["800004.1"] = new[] { "BubblesRotation", "ObjectPropertiesCommon" };
        // The count's sprite is the bubble's first (its hint's, before the properties' children).
        foreach (string count in ResourceCountBubbles)
            Host.PrefabComponents[count] = new[] { "BubblesRotation", "ResourceHintBubble", "ObjectPropertiesCommon" };
        Host.PrefabComponents["800006.1"] = new[] { "UpgradeArrowView" };
        Host.PrefabComponents["800100.1"] = new[] { "AsteroidBubble", "BubblesRotation", "PureWidget" };
        Host.PrefabComponents["BackLayerHelper.1"] = new[] { "BackLayerCustomPlateProp" };
        Host.PrefabComponents["BattleMapView"] = new[] { "MeshFilter", "MeshRenderer" };
        Host.PrefabComponents["BuilderMapView"] = new[] { "MeshFilter", "MeshRenderer" };
        Host.PrefabComponents["FieldInfoWidget"] = new[] { "PureWidget" };
        Host.PrefabComponents["FormDonateUnits"] = new[] { "BorderedWindowSizeManager" };
        Host.PrefabComponents["FormInfoAndUpgrade"] = new[] { "InfoUpgradeSetup" };
        Host.PrefabComponents["FormOrderUnits"] = new[] { "PureMotionBehaviour" };
        Host.PrefabComponents["FormPlayingReplay"] = new[] { "ResourcesLootAnimation" };
        Host.PrefabComponents["FlyBy"] = new[] { "CutsceneController", "CinemaDirector.Cutscene" };
        Host.PrefabComponents["LineScaleWidget"] = new[] { "PureWidget" };
        // A map object's model, <code>.<asset_version> by the config's codes (a building's under MapObjects/, a unit's
        // under Units/): its properties, which the object's view, animations and bubbles read.
        Host.PrefabFamily = path => path.StartsWith(ResourcesManager.MAPOBJECTS_FOLDER_NAME) || path.StartsWith(ResourcesManager.UNITS_FOLDER_NAME) ? "MapObjectModel" : null;
        Host.PrefabComponents["MapObjectModel"] = new[] { "ObjectPropertiesCommon" };
        Host.PrefabComponents["MasterAudio - PlaylistController"] = new[] { "PlaylistController" };

        // A bar's full width: the part left (hit points, progress) scales it.
        Prefab("800000.1", go => go.GetComponent<HitpointsBubble>().ProgressSprite.Transform.Width = RowSize);
        Prefab("800001.1", go => go.GetComponent<ProgressBubble>().ProgressSprite.Transform.Width = RowSize);
        // A target marker's scale pulse while its object is attacked.
        Prefab("800004.1", go => go.GetComponent<ObjectPropertiesCommon>().AttackMarkerScaleCurve = Curve(0, 1, 0.5f, 1.2f, 1, 1));
        // A count of resources (or crystals) taken, the text of its hint sprite's font: it rises to its curve's last
        // key's height and fades out.
        foreach (string count in ResourceCountBubbles)
            Prefab(count, go =>
            {
                Child<PureState>(go.GetComponent<ResourceHintBubble>().HintSprite.gameObject, "HintSprite_NormalState").gameObject.AddComponent<exSpriteFont>();
                ObjectPropertiesCommon properties = go.GetComponent<ObjectPropertiesCommon>();
                properties.ResourceCountDisappearCurve = Curve(0, 0, 1, 1);
                properties.ResourceCountAlphaDisappearCurve = Curve(0, 1, 1, 0);
            });
        // An asteroid's bubble: the avatar group's button.
        Prefab("800100.1", go => Button(go.GetComponent<AsteroidBubble>().AvatarBubbleGroup.gameObject, "AvatarButtonClicked"));
        Prefab("AccountItemWidget", go => Button(go, "AccountItem"));
        Prefab("AttackHistoryItemWidget", go =>
        {
            var row = go.GetComponent<AttackHistoryItemWidget>();
            Message(row.ReplayButton, "Replay");
            Message(row.RevengeButton, "Revenge");
            // The lost units' panel holds a few unit cells.
            row.LostUnitItemPrefab.Transform.Width = RowSize;
            row.LostUnitsPanel.Transform.Width = ListSize;
        });
        // A technology's cell: its info button opens the unit's info, its remove button marks one for removal.
        Prefab("AvailableTechnologyWidget", go =>
        {
            AvailableTechnologyWidget row = go.GetComponent<AvailableTechnologyWidget>();
            Message(row.InfoButton, "ItemInfoClicked");
            Message(row.RemoveButton, "RemoveAvailableTechnologyItem");
        });
        Prefab("ChatMessageWidget", go =>
        {
            var row = go.GetComponent<ChatMessageWidget>();
            row.Background.gameObject.AddComponent<ChatHeightControllableWidget>();
            Message(row.DonateBtn, "ChatDonate");
            Message(row.MenuBtn, "ChatItemMenu");
            Message(row.ReplayButton, "ChatReplay");
        });
        // A debug menu row: a button or a checkbox, each sending the panel its handler.
        Prefab("DebugPanelElementItem", go =>
        {
            DebugPanelElementItem row = go.GetComponent<DebugPanelElementItem>();
            Message(row.ElemButton, "DebugPanelElementClicked");
            Message(row.ElemCheckBox, "DebugPanelToggleElementClicked");
        });
        // A deploy bar's row: its width is the horizontal list's row size; its button picks the row's unit.
        Prefab("DeployUnitWidget", go =>
        {
            go.GetComponent<PureTransform>().Width = RowSize;
            Button(go, "ItemClicked");
        });
        Prefab("EditBaseItemWidget", go => Button(go, "EditItemClicked"));
        Prefab("FormAccountSelect", go =>
        {
            var form = go.GetComponent<FormAccountSelect>();
            form.Scroll.gameObject.AddComponent<PureContent>();
            Rows(form.Scroll, "AccountItemWidget");
            Button(go, "Change");
        });
        Prefab("FormBaseEditor", go =>
        {
            var form = go.GetComponent<FormBaseEditor>();
            Message(form.SaveButton, "SaveAndReturn");
            Message(form.ReturnButton, "ReturnWithoutSaving");
            Message(form.RemoveAllButton, "RemoveAll");
            Rows(form.Scroll, "EditBaseItemWidget");
        });
        Prefab("FormBattleButton", go => Message(go.GetComponent<FormBattleButton>().BattleButton, "Battle"));
        Prefab("FormBattleResult", go =>
        {
            FormBattleResult form = go.GetComponent<FormBattleResult>();
            Message(form.ContinueButton, "Exit");
            // Each counter's label, with the text child the editor saved: the counter reads it in its Awake.
            foreach (SmoothTextCounter counter in new[] { form.overallDamageSprite, form.mineralsSprite, form.uraniumSprite, form.goldOreSprite, form.fameSprite, form.crystalSprite })
            {
                PureFXFLabelWidget label = counter.gameObject.AddComponent<PureFXFLabelWidget>();
                typeof(PureFXFLabelWidget).GetField("m_FXFTextLabel", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(label, Child<FXF_Text>(counter.gameObject, "_fxf_Label"));
            }
            Stars(form.StarsAnimator);
            Rows(form.DeployedUnitsList, "LostUnitWidget");
        });
        Prefab("FormBlurScreen", go => go.GetComponent<FormBlurScreen>().PureRenderer3DSetupWidget.gameObject.AddComponent<PureTransform>());
        // The selected mission's start button carries the mission's id and sends Attack.
        Prefab("FormCampaign", go =>
        {
            FormCampaign form = go.GetComponent<FormCampaign>();
            PureButton start = form.SelectedMission.CampaignStartButton;
            start.gameObject.AddComponent<PureContent>();
            Message(start, "Attack");
            Rows(form.CampaignScrollList, "MissionItemWidget");
        });
        Prefab("FormCampaignAsteroidsButtons", go => Message(go.GetComponent<FormCampaignAsteroidsButtons>().FightButton, "FightClicked"));
        Prefab("FormCampaignButton", go =>
        {
            FormCampaignButton button = go.GetComponent<FormCampaignButton>();
            PulsingButton(button.Button, button.Pulse, "Campaign");
        });
        Prefab("FormCursorMarker", go => go.GetComponent<FormCursorMarker>().AlphaCurve = Curve(0, 0, 0.5f, 1));
        Prefab("FormCustomWindow", go =>
        {
            var form = go.GetComponent<FormCustomWindow>();
            for (int i = 0; i < 2; i++)
            {
                form.Buttons.Add(Button(go, "Button"));
                form.ButtonTexts.Add(Child<PureFXFLabelWidget>(form.Buttons[i].gameObject, "Text"));
            }
        });
        Prefab("FormDebugPanel", go => Rows(go.GetComponent<FormDebugPanel>().Scroll, "DebugPanelElementItem"));
        Prefab("FormDeployUnits", go =>
        {
            FormDeployUnits form = go.GetComponent<FormDeployUnits>();
            form.Scroll.Item = Resources.Load<GameObject>("DeployUnitWidget").GetComponent<DeployUnitWidget>();
            form.PerkWidgetPrefab = form.Scroll.Item;
        });
        Prefab("FormDonateUnits", go =>
        {
            var form = go.GetComponent<FormDonateUnits>();
            form.UnitsCountInTheRow = 4;
            Message(form.DonateUnitsPrefab.OrderButton, "OnDonateUnitClicked");
        });
        Prefab("FormEarnRedmins", go => Rows(go.GetComponent<FormEarnRedmins>().AllQuestsScrollList, "TaskItemWidget"));
        Prefab("FormEarnRedminsButton", go =>
        {
            FormEarnRedminsButton button = go.GetComponent<FormEarnRedminsButton>();
            PulsingButton(button.Button, button.Pulse, "Tasks");
        });
        Prefab("FormFriends", go =>
        {
            var form = go.GetComponent<FormFriends>();
            Rows(form.Scroll, "FriendsWidget");
            Menu(form.SelectedItemMenu, 5);
            Button(go, "Close");
        });
        Prefab("FormFriendsButton", go => Message(go.GetComponent<FormFriendsButton>().Button, "Friends"));
        Prefab("FormInbox", go =>
        {
            var form = go.GetComponent<FormInbox>();
            Rows(form.InboxMessagesScrollList, "InboxItemWidget");
            Rows(form.ChatScrollList, "ChatMessageWidget");
            Button(go, "ChatInput");
            Button(go, "Close");
            Button(go, "Send");
        });
        Prefab("FormInboxButton", go => Message(go.GetComponent<FormInboxButton>().InboxButton, "Inbox"));
        // The ship model's widget beside its 3D setup; the pools of field and scale lines (as many as a class shows);
        // the technologies' list and the units' or perks' list.
        Prefab("FormInfoAndUpgrade", go =>
        {
            FormInfoAndUpgrade form = go.GetComponent<FormInfoAndUpgrade>();
            form.Model.gameObject.AddComponent<PureWidget>();
            for (int i = 0; i < 4; i++)
            {
                form.FieldsWidgetsPool.Add(Instance<FieldInfoWidget>(go));
                form.LineScaleWidgetsPool.Add(Instance<LineScaleWidget>(go));
            }
            Rows(form.AvailableTechnologyScroll, "AvailableTechnologyWidget");
            Rows(form.LabUnitsAndPerksScroll, "UnitOrderItemWidget_Normal");
        });
        // The order row's button carries the unit code it orders.
        Prefab("FormLaboratoryResearch", go => go.GetComponent<FormLaboratoryResearch>().OrderItem.OrderButton.gameObject.AddComponent<PureContent>());
        Prefab("FormLanguageSelect", go =>
        {
            var form = go.GetComponent<FormLanguageSelect>();
            form.Scroll.gameObject.AddComponent<PureContent>();
            Rows(form.Scroll, "LanguageSelectItemWidget");
            Button(go, "LanguageSelectBackClicked");
        });
        Prefab("FormLastAttacks", go => Rows(go.GetComponent<FormLastAttacks>().Scroll, "LastAttackItem"));
        Prefab("FormMessageBox", go => Button(go, "Ok"));
        Prefab("FormMessageBoxYesNo", go =>
        {
            var form = go.GetComponent<FormMessageBoxYesNo>();
            Message(form.YesButton, "ButtonYesClicked");
            Button(go, "ButtonNoClicked");
        });
        // A unit's order and info buttons carry its class id (the order button sends ItemClicked); a queue slot's remove
        // button, its place in the queue.
        Prefab("FormOrderUnits", go =>
        {
            FormOrderUnits form = go.GetComponent<FormOrderUnits>();
            Message(form.OrderItem_Normal.OrderButton, "ItemClicked").gameObject.AddComponent<PureContent>();
            form.OrderItem_Normal.InfoButton.gameObject.AddComponent<PureContent>();
            form.OrderQueueItem.RemoveButton.gameObject.AddComponent<PureContent>();
            Button(go, "Close");
        });
        Prefab("FormPlayingReplay", go => Stars(go.GetComponent<FormPlayingReplay>().starsAnimator));
        Prefab("FormPopup", go => Message(go.GetComponent<FormPopup>().ButtonBottomSprite, "BottomButtonClicked"));
        Prefab("FormRanksButton", go => Message(go.GetComponent<FormRanksButton>().Button, "RanksClicked"));
        Prefab("FormRecommendAchButton", go =>
        {
            FormRecommendAchButton button = go.GetComponent<FormRecommendAchButton>();
            PulsingButton(button.Button, button.Pulse, "Clicked");
        });
        Prefab("FormReinforceConfirmation", go => Rows(go.GetComponent<FormReinforceConfirmation>().ReinforceUnitsScroll, "ReinforceItemWidget"));
        Prefab("FormResourcesInBattle", go => Stars(go.GetComponent<FormResourcesInBattle>().StarsAnimator));
        Prefab("FormScanAndHistory", go =>
        {
            Rows(go.GetComponent<FormScanAndHistory>().Scroll, "AttackHistoryItemWidget");
            Button(go, "Close");
        });
        Prefab("FormSearchJoinCreateSquad", go =>
        {
            var form = go.GetComponent<FormSearchJoinCreateSquad>();
            Rows(form.FindToJoinScroll, null);
            Rows(form.SearchResultsScroll, null);
            Button(form.FindToJoinScroll.Item.gameObject, "SquadItem");
            Button(form.SearchResultsScroll.Item.gameObject, "SquadItem");
            Button(go, "Search");
        });
        // The row of action buttons under the selected object, each with its label and cost; a button sends
        // ActionButton with its action as content.
        Prefab("FormSelectedObject", go =>
        {
            FormSelectedObject form = go.GetComponent<FormSelectedObject>();
            for (int i = 0; i < 6; i++)
            {
                PureButton button = Button(go, "ActionButton");
                form.Buttons.Add(button);
                form.ButtonTexts.Add(Child<PureFXFLabelWidget>(button.gameObject, "Text"));
                IconValueCostCounter cost = Child<IconValueCostCounter>(button.gameObject, "Cost");
                cost.ValueCounter = Child<PureFXFLabelWidget>(cost.gameObject, "Value");
                form.ButtonCostCounters.Add(cost);
            }
        });
        Prefab("FormSettings", go =>
        {
            var form = go.GetComponent<FormSettings>();
            Host.NewAsset("Music_Brd").transform.parent = form.musicSlider.transform;
            Host.NewAsset("SFX_Brd").transform.parent = form.sfxSlider.transform;
            Button(go, "OnCloseClicked");
            Button(go, "SelectLanguageClicked");
        });
        Prefab("FormSettingsButton", go => Message(go.GetComponent<FormSettingsButton>().Button, "OnSettingsButtonClicked"));
        Prefab("FormShop", go =>
        {
            // One tile and icon per ShopCategory, in the enum's order, each naming its category.
            var form = go.GetComponent<FormShop>();
            string[] categories = Enum.GetNames(typeof(ShopCategory));
            form.Categories = new PureWidget[categories.Length];
            form.CategoriesIcons = new PureSprite[categories.Length];
            for (int i = 0; i < categories.Length; i++)
            {
                form.Categories[i] = Button(form.MainCategories.gameObject, "OpenShopCategory");
                form.Categories[i].gameObject.AddComponent<PureContent>().ContentString = categories[i];
                form.CategoriesIcons[i] = Child<PureSprite>(form.Categories[i].gameObject, "Icon");
            }
            Rows(form.SubCategoryScroll, "ShopItemWidget");
            Message(form.BackButton, "BackDialog");
            Button(go, "CloseDialog");
        });
        Prefab("FormShopButton", go => Message(go.GetComponent<FormShopButton>().Button, "OpenDialog"));
        Prefab("FormSquadButton", go => Message(go.GetComponent<FormSquadButton>().SquadButton, "Squad"));
        Prefab("FormSquadControl", go =>
        {
            var form = go.GetComponent<FormSquadControl>();
            Rows(form.ChatScrollList, "ChatMessageWidget");
            Rows(form.MembersScrollList, null);
            Button(form.MembersScrollList.Item.gameObject, "MemberItemMenu");
            Menu(form.SelectedItemMenu, 5);
            Button(go, "Send");
        });
        Prefab("FormSquadInfo", go =>
        {
            var form = go.GetComponent<FormSquadInfo>();
            Rows(form.MembersScroll, null);
            Button(form.MembersScroll.Item.gameObject, "MemberItem");
            Message(form.JoinButton, "Join");
            Button(go, "Back");
        });
        // The quests' list, at its full height when no recommended quest leads it.
        Prefab("FormTaskManager", go =>
        {
            FormTaskManager form = go.GetComponent<FormTaskManager>();
            Rows(form.AllQuestsScrollList, "TaskItemWidget");
            form.AllQuestsScrollListDefaultHeight = ListSize;
        });
        Prefab("FormTasksButton", go =>
        {
            FormTasksButton button = go.GetComponent<FormTasksButton>();
            PulsingButton(button.Button, button.Pulse, "Tasks");
        });
        Prefab("FormTechLab", go =>
        {
            var form = go.GetComponent<FormTechLab>();
            Rows(form.StatueScroll, "StatueWidget");
        });
        Prefab("FormTop", go =>
        {
            var form = go.GetComponent<FormTop>();
            Rows(form.TopPlayersScroll, null);
            Rows(form.TopSquadsScroll, null);
            Rows(form.TopFriendsScroll, null);
            Button(form.TopPlayersScroll.Item.gameObject, "PlayerItem");
            Button(form.TopSquadsScroll.Item.gameObject, "SquadItem");
            Button(form.TopFriendsScroll.Item.gameObject, "PlayerItem");
            Menu(form.SelectedItemMenu, 4);
            Button(go, "Close");
        });
        // The message text sits in a box in the text group (its shown copy is placed by that grandparent); the NPC
        // portrait's four effects each move a sprite of their own, the icon's taking the avatar.
        Prefab("FormTutorial", go =>
        {
            FormTutorial form = go.GetComponent<FormTutorial>();
            Message(form.ContinueButton, "Ok");
            form.MessageSprite.transform.parent = Child<PureWidget>(form.TextGroup.gameObject, "Box").transform;
            // The shown text fades in where it sits.
            form.TextPositionCurve.AddKey(0.3f, 0);
            form.TextAlphaCurve = Curve(0, 0, 0.3f, 1);
            NPCEffect effect = form.NPCEffect;
            effect.LinesEffect = new NPCEffect.LinesEffectConfig { Lines = Child<PureResourceSprite>(effect.gameObject, "Lines") };
            effect.LinesNoiseEffect = new NPCEffect.LinesNoiseEffectConfig { LinesNoise = Child<PureResourceSprite>(effect.gameObject, "LinesNoise") };
            effect.IconEffect = new NPCEffect.IconEffectConfig { Icon = Child<PureResourceSprite>(effect.gameObject, "Icon") };
            effect.NoiseEffect = new NPCEffect.NoiseEffectConfig { Noise = Child<PureResourceSprite>(effect.gameObject, "Noise") };
        });
        Prefab("FriendsWidget", go => Button(go, "Friend1MenuClicked"));
        Prefab("LanguageSelectItemWidget", go => Button(go, "LanguageItemClicked"));
        // A map object's model: the idle animation a unit standing in the builder plays, with its length.
        Prefab("MapObjectModel", go =>
        {
            ObjectPropertiesCommon properties = go.GetComponent<ObjectPropertiesCommon>();
            properties.IdleAnimationsList = new[] { "idle" };
            AnimationClip idle = new AnimationClip();
            idle.SetCurve("", typeof(Transform), "localPosition.y", Curve(0, 0, 2, 0));
            properties.BasicTransform.gameObject.AddComponent<Animation>().AddClip(idle, "idle");
        });
        // A mission on the campaign map: its attack and select buttons carry the mission's id.
        Prefab("MissionItemWidget", go =>
        {
            MissionItemWidget row = go.GetComponent<MissionItemWidget>();
            Message(row.AttackButton, "Attack").gameObject.AddComponent<PureContent>();
            Message(row.SelectMissionButton, "SelectMissionClicked").gameObject.AddComponent<PureContent>();
        });
        // A shop row: its buy and info buttons carry the item code.
        Prefab("ShopItemWidget", go =>
        {
            var row = go.GetComponent<ShopItemWidget>();
            Message(row.ShopButton, "ItemClicked").gameObject.AddComponent<PureContent>();
            row.InfoButton.gameObject.AddComponent<PureContent>();
            row.InfoBackButton.gameObject.AddComponent<PureContent>();
        });
        Prefab("StatueWidget", go => Button(go, "StatueItemClicked"));
        // A quest row: its reward button carries the quest's id and sends GetReward.
        Prefab("TaskItemWidget", go =>
        {
            TaskItemWidget row = go.GetComponent<TaskItemWidget>();
            row.Transform.Height = RowSize;
            row.AchievementClaimRewardButton.gameObject.AddComponent<PureContent>();
            Message(row.AchievementClaimRewardButton, "GetReward");
        });
        Prefab("UnitOrderItemWidget_Normal", go => Message(go.GetComponent<UnitOrderItemWidget_Normal>().InfoButton, "ItemInfoClicked"));
    }

    /// <summary>The resources count bubble and the crystals' (a statue's reclaim), alike.</summary>
    static readonly string[] ResourceCountBubbles = { "800005.1", "800007.1", "800008.1", "800009.1", "800010.1" };

    /// <summary>The size of a list's row, and the list's own (a few rows).</summary>
    const float RowSize = 100f, ListSize = 400f;

    /// <summary>A button the prefab holds, named after the form's handler it sends (its ClickedMessage).</summary>
    static PureButton Button(GameObject parent, string message)
    {
        return Message(Child<PureButton>(parent, message), message);
    }

    /// <summary>A clickable switch widget sending the form's handler of that name, as the prefab sets it.</summary>
    static T Message<T>(T button, string message) where T : PureSwitchWidget
    {
        button.IsTriggerEnable = true;
        button.ClickedMessage = message;
        button.InitContent();
        return button;
    }

    /// <summary>A scroll list's row prefab (none: the list's own row), the row's size and the list's.</summary>
    static void Rows(PureScrollList list, string itemPrefab)
    {
        if (itemPrefab != null) list.Item = Resources.Load<GameObject>(itemPrefab).GetComponent<PureScrollItem>();
        list.Item.Transform.Height = list.Item.Transform.Width = RowSize;
        list.Transform.Height = list.Transform.Width = ListSize;
    }

    /// <summary>A named child carrying the component.</summary>
    static T Child<T>(GameObject parent, string name) where T : Component
    {
        GameObject go = Host.NewAsset(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }

    /// <summary>A copy of the prefab of the component's name, under the parent.</summary>
    static T Instance<T>(GameObject parent) where T : Component
    {
        var copy = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>(typeof(T).Name));
        copy.transform.parent = parent.transform;
        return copy.GetComponent<T>();
    }

    /// <summary>A row's drop-down menu: its buttons, each sending the form the menu's handler.</summary>
    static void Menu(SquadItemWidgetMenu menu, int buttons)
    {
        for (int i = 0; i < buttons; i++) menu.Buttons.Add(Button(menu.gameObject, "SquadItemMenuButtonClicked"));
    }

    /// <summary>A HUD button sending its handler's message, and the pulse that draws the eye to it: its alpha dips and
    /// comes back over a second.</summary>
    static void PulsingButton(PureButton button, SpritePulse pulse, string message)
    {
        Message(button, message);
        pulse.AlphaCurve = Curve(0, 1, 0.5f, 0.3f, 1, 1);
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

    /// <summary>A star row: five star sprites under the animator, and a zoom curve whose last key ends a star's
    /// animation.</summary>
    static void Stars(StarsAnimator animator)
    {
        animator.Stars = new PureSprite[5];
        for (int i = 0; i < animator.Stars.Length; i++)
        {
            animator.Stars[i] = Child<PureSprite>(animator.gameObject, "Star" + i);
        }
        animator.ZoomCurve.AddKey(0, 1);
    }
}

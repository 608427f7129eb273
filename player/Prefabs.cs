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
        // The count's sprite is the bubble's first (its hint's, before the properties' children).
        foreach (string count in ResourceCountBubbles)
            Host.PrefabComponents[count] = new[] { "BubblesRotation", "ResourceHintBubble", "ObjectPropertiesCommon" };
        Host.PrefabComponents["800006.1"] = new[] { "UpgradeArrowView" };
        Host.PrefabComponents["800100.1"] = new[] { "AsteroidBubble", "BubblesRotation", "PureWidget" };
        Host.PrefabComponents["90101.1"] = new[] { "HyperionAnimationController" };
        Host.PrefabComponents["BackLayerHelper.1"] = new[] { "BackLayerCustomPlateProp" };
        Host.PrefabComponents["BattleMapView"] = new[] { "MeshFilter", "MeshRenderer" };
        Host.PrefabComponents["BuilderMapView"] = new[] { "MeshFilter", "MeshRenderer" };
        Host.PrefabComponents["crystal_drop.1"] = new[] { "CrystalDropEffectViewController" };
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
        Host.PrefabComponents["TaskItemWidget"] = new[] { "StarsAnimator" };

        // A bar's full width: the part left (hit points, progress) scales it.
        Prefab("800000.1", go => go.GetComponent<HitpointsBubble>().ProgressSprite.Transform.Width = RowSize);
        Prefab("800001.1", go => go.GetComponent<ProgressBubble>().ProgressSprite.Transform.Width = RowSize);
        // A count of resources (or crystals) taken, the text of its hint sprite's font: it rises to its curve's last
        // key's height.
        foreach (string count in ResourceCountBubbles)
            Prefab(count, go =>
            {
                Child<PureState>(go.GetComponent<ResourceHintBubble>().HintSprite.gameObject, "HintSprite_NormalState").gameObject.AddComponent<exSpriteFont>();
                go.GetComponent<ObjectPropertiesCommon>().ResourceCountDisappearCurve = Curve(0, 0, 1, 1);
            });
        // An asteroid's bubble: the avatar group's button.
        Prefab("800100.1", go => Button(go.GetComponent<AsteroidBubble>().AvatarBubbleGroup.gameObject, "AvatarButtonClicked"));
        // The ship model (the blur screen's): its animated root under the model, each looping its default clip.
        Prefab("90101.1", go =>
        {
            GameObject root = Child<Animation>(go, "RootAnimation").gameObject;
            go.GetComponent<HyperionAnimationController>().RootAnimation = root;
            root.animation.clip = go.AddComponent<Animation>().clip = new AnimationClip();
        });
        Prefab("AccountItemWidget", go => Button(go, "AccountItem"));
        Prefab("AttackHistoryItemWidget", go =>
        {
            var row = go.GetComponent<AttackHistoryItemWidget>();
            Message(row.ReplayButton, "Replay");
            Message(row.RevengeButton, "Revenge");
            Message(row.ScrollLeftButton, "ScrollLeft");
            Message(row.ScrollRightButton, "ScrollRight");
            Button(go, "ItemMenu");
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
            // A join request's answers, and a visit to its sender (the squad chat's handlers).
            Buttons(go, "ChatNo", "ChatVisit", "ChatYes");
        });
        // A statue's reclaim effect: the holder of its tuning, its god rays' particles and the parts it colours and shows.
        Prefab("crystal_drop.1", go =>
        {
            CrystalDropEffectViewController effect = go.GetComponent<CrystalDropEffectViewController>();
            effect.TechLabViewPropHolderPref = Child<TechLabViewPropHolder>(go, "TechLabViewPropHolderPref").gameObject;
            effect.GodRays = Child<ParticleSystem>(go, "GodRays").gameObject;
            foreach (string part in new[] { "EffectGroup", "ExplosionGlow", "ExplosionSmoke", "ParticleAlienSymbols", "Glow", "RadiusWave", "CrystalCircleIn", "CrystalCircleOut" })
                typeof(CrystalDropEffectViewController).GetField(part).SetValue(effect, Child<MeshRenderer>(go, part).gameObject);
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
            Message(form.CloseButton, "Close");
        });
        Prefab("FormBaseEditor", go =>
        {
            var form = go.GetComponent<FormBaseEditor>();
            Message(form.SaveButton, "SaveAndReturn");
            Message(form.ReturnButton, "ReturnWithoutSaving");
            Message(form.RemoveAllButton, "RemoveAll");
            Message(form.EraseModeButton, "EraseMode");
            Rows(form.Scroll, "EditBaseItemWidget");
        });
        Prefab("FormBattleButton", go => Message(go.GetComponent<FormBattleButton>().BattleButton, "Battle"));
        Prefab("FormBattleButtons", go =>
        {
            FormBattleButtons form = go.GetComponent<FormBattleButtons>();
            Message(form.ScanButton, "Scan");
            Message(form.RetreatButton, "Retreat");
            Message(form.EndBattleButton, "EndBattle");
        });
        Prefab("FormBattleResult", go =>
        {
            FormBattleResult form = go.GetComponent<FormBattleResult>();
            Message(form.ContinueButton, "Exit");
            Message(form.ShareFBButton, "Share");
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
        Prefab("FormBlurScreen", go =>
        {
            FormBlurScreen form = go.GetComponent<FormBlurScreen>();
            form.PureRenderer3DSetupWidget.gameObject.AddComponent<PureTransform>();
            Message(form.ReturnHomeButton, "ReturnHomeClicked");
        });
        Prefab("FormBuyForSpice", go =>
        {
            Message(go.GetComponent<FormBuyForSpice>().ButtonEnter, "BuyForSpice");
            Button(go, "Close");
        });
        // The selected mission's start button carries the mission's id and sends Attack.
        Prefab("FormCampaign", go =>
        {
            FormCampaign form = go.GetComponent<FormCampaign>();
            PureButton start = form.SelectedMission.CampaignStartButton;
            start.gameObject.AddComponent<PureContent>();
            Message(start, "Attack");
            Rows(form.CampaignScrollList, "MissionItemWidget");
            Button(go, "Close");
        });
        Prefab("FormCampaignAsteroidsButtons", go =>
        {
            FormCampaignAsteroidsButtons form = go.GetComponent<FormCampaignAsteroidsButtons>();
            Message(form.FightButton, "FightClicked");
            Message(form.HomeButton, "HomeClicked");
            Message(form.BattleLogButton, "BattleLogClicked");
        });
        PulsingButton("FormCampaignButton", "Campaign");
        Prefab("FormConnectMessage", go => Button(go, "Ok"));
        Prefab("FormCursorMarker", go =>
        {
            go.GetComponent<FormCursorMarker>().AlphaCurve = Curve(0.5f, 1);
            Button(go, "ArrowClicked");
        });
        Prefab("FormCustomWindow", go =>
        {
            var form = go.GetComponent<FormCustomWindow>();
            for (int i = 0; i < 2; i++)
            {
                form.Buttons.Add(Button(go, "Button"));
                form.ButtonTexts.Add(Child<PureFXFLabelWidget>(form.Buttons[i].gameObject, "Text"));
            }
            Message(form.ButtonCloseSprite, "CloseClicked");
        });
        // The label test's two switches (each handler reads its own box) and its buttons.
        Prefab("FormDebugFormatTable", go =>
        {
            var form = go.GetComponent<FormDebugFormatTable>();
            Message(form.EnableCheckBox, "EnableClicked");
            Message(form.AnimateCheckBox, "AnimateClicked");
            Buttons(go, "AddSpriteFonts", "RemoveSpriteFonts", "CloseDialog");
        });
        Prefab("FormDebugInfo", go =>
        {
            Message(go.GetComponent<FormDebugInfo>().TestNoConsumeCheckBox, "TestNoConsume");
            Button(go, "Close");
        });
        Prefab("FormDebugPanel", go =>
        {
            var form = go.GetComponent<FormDebugPanel>();
            Rows(form.Scroll, "DebugPanelElementItem");
            Message(form.BackButton, "DebugPanelBackButtonClicked");
            Message(form.HomeButton, "DebugPanelHomeButtonClicked");
            Button(go, "CloseDebugPanel");
        });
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
            Button(go, "CloseClicked");
        });
        Prefab("FormDron", go => Button(go, "MoreDrones"));
        Prefab("FormEarnRedmins", go =>
        {
            Rows(go.GetComponent<FormEarnRedmins>().AllQuestsScrollList, "TaskItemWidget");
            Buttons(go, "Close", "ShowAchievements");
        });
        PulsingButton("FormEarnRedminsButton", "Tasks");
        Prefab("FormFbPermissions", go =>
        {
            var form = go.GetComponent<FormFbPermissions>();
            Message(form.yesButton, "ButtonYesClicked");
            Message(form.noButton, "ButtonNoClicked");
        });
        Prefab("FormFriends", go =>
        {
            var form = go.GetComponent<FormFriends>();
            Rows(form.Scroll, "FriendsWidget");
            Menu(form.SelectedItemMenu, 3);
            Buttons(go, "Achievments", "Close", "FBInviteClicked", "OnGooglePlusClicked");
        });
        Prefab("FormFriendsButton", go => Message(go.GetComponent<FormFriendsButton>().Button, "Friends"));
        Prefab("FormGameCenterConnect", go =>
        {
            Buttons(go, "Apply", "Close");
        });
        Prefab("FormGameCircleConnectError", go => Button(go, "ButtonYesClicked"));
        Prefab("FormInbox", go =>
        {
            var form = go.GetComponent<FormInbox>();
            Rows(form.InboxMessagesScrollList, "InboxItemWidget");
            Rows(form.ChatScrollList, "ChatMessageWidget");
            Menu(form.SelectedItemMenu, 4);
            Buttons(go, "ChatInput", "Close", "Send");
        });
        Prefab("FormInboxButton", go => Message(go.GetComponent<FormInboxButton>().InboxButton, "Inbox"));
        Prefab("FormInfo", go =>
        {
            Buttons(go, "Close", "Ok");
        });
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
            Message(form.BackButton, "BackButtonClicked");
            Message(form.UnderFieldsInfoButton, "UnderFieldsInfoButtonClicked");
            Message(form.UpgradeButton, "UpgradeButtonClicked");
            Buttons(go, "CancelButtonClicked", "CloseDialog", "ReasonTextClicked", "YesButtonClicked");
        });
        Prefab("FormInfoAndUpgradeTest", go => Button(go, "Close"));
        // The order row's button (a button in the row's order widget) carries the unit code it orders.
        Prefab("FormLaboratoryResearch", go =>
        {
            FormLaboratoryResearch form = go.GetComponent<FormLaboratoryResearch>();
            LaboratoryOrderItem item = form.OrderItem;
            item.OrderButton = Button(item.OrderButton.gameObject, "LaboratoryOrderClicked");
            item.OrderButton.gameObject.AddComponent<PureContent>();
            Message(form.ButtonSpeedUp, "LaboratoryUpgradeFinishNowClicked");
            Button(go, "CloseDialog");
        });
        Prefab("FormLanguageSelect", go =>
        {
            var form = go.GetComponent<FormLanguageSelect>();
            form.Scroll.gameObject.AddComponent<PureContent>();
            Rows(form.Scroll, "LanguageSelectItemWidget");
            Buttons(go, "LanguageSelectBackClicked", "LanguageSelectCloseClicked");
        });
        Prefab("FormLastAttacks", go =>
        {
            Rows(go.GetComponent<FormLastAttacks>().Scroll, "LastAttackItem");
            Button(go, "Close");
        });
        Prefab("FormLoginInput", go =>
        {
            var form = go.GetComponent<FormLoginInput>();
            Message(form.OkButton, "Ok");
            Message(form.LaterButton, "Later");
        });
        Prefab("FormMessageBox", go =>
        {
            Buttons(go, "Ok", "Close");
        });
        Prefab("FormMessageBoxYesNo", go =>
        {
            var form = go.GetComponent<FormMessageBoxYesNo>();
            Message(form.YesButton, "ButtonYesClicked");
            Button(go, "ButtonNoClicked");
        });
        Prefab("FormMessageForBeginners", go =>
        {
            Buttons(go, "Close", "Ok");
        });
        // The input box sits in the input group, shown only when the dialog asks for text.
        Prefab("FormMessageInputYesNo", go =>
        {
            var form = go.GetComponent<FormMessageInputYesNo>();
            Message(form.ApplyButton, "Apply");
            Button(go, "Cancel");
            Button(form.InputGroup.gameObject, "InputBox");
        });
        // A unit's order and info buttons carry its class id (the order button sends ItemClicked); a queue slot's remove
        // button, its place in the queue.
        Prefab("FormOrderUnits", go =>
        {
            FormOrderUnits form = go.GetComponent<FormOrderUnits>();
            Message(form.OrderItem_Normal.OrderButton, "ItemClicked").gameObject.AddComponent<PureContent>();
            Message(form.OrderItem_Normal.InfoButton, "ItemInfoClicked").gameObject.AddComponent<PureContent>();
            Message(form.OrderQueueItem.RemoveButton, "RemoveQueueItem").gameObject.AddComponent<PureContent>();
            Message(form.FinishNowButton, "FinishNow");
            Buttons(go, "Close", "ShowSpaceport", "SwitchNext", "SwitchPrev");
        });
        Prefab("FormPerkTest", go => Button(go, "Close"));
        Prefab("FormPlayAgain", go =>
        {
            FormPlayAgain form = go.GetComponent<FormPlayAgain>();
            Message(form.ReturnHomeButton, "ReturnHomeButtonClicked");
            Message(form.ShareReplayButton, "Share");
            Button(go, "ReplayButtonClicked");
        });
        Prefab("FormPlayingReplay", go =>
        {
            FormPlayingReplay form = go.GetComponent<FormPlayingReplay>();
            Stars(form.starsAnimator);
            Message(form.SpeedChangeButton, "SpeedChangeButtonClicked");
            Message(form.PauseReplayButton, "Pause");
            Message(form.ReturnHomeButton, "ReturnHomeButtonClicked");
            Message(form.ShareReplayButton, "Share");
            Buttons(go, "SaveTime", "LoadTime", "RunInChecker");
        });
        Prefab("FormPopup", go =>
        {
            var form = go.GetComponent<FormPopup>();
            Message(form.ButtonBottomSprite, "BottomButtonClicked");
            Message(form.ButtonCloseSprite, "CloseClicked");
        });
        Prefab("FormPopupWarning", go => Message(go.GetComponent<FormPopupWarning>().ButtonBottomSprite, "BottomButtonClicked"));
        Prefab("FormProblemReportRefresh", go =>
        {
            var form = go.GetComponent<FormProblemReportRefresh>();
            Message(form.ReportButton, "ButtonReportClicked");
            Message(form.RefreshButton, "ButtonRefreshClicked");
        });
        Prefab("FormQuit", go =>
        {
            Buttons(go, "ButtonYesClicked", "ButtonNoClicked");
        });
        Prefab("FormRanksButton", go => Message(go.GetComponent<FormRanksButton>().Button, "RanksClicked"));
        PulsingButton("FormRecommendAchButton", "Clicked");
        Prefab("FormReinforceConfirmation", go =>
        {
            FormReinforceConfirmation form = go.GetComponent<FormReinforceConfirmation>();
            Rows(form.ReinforceUnitsScroll, "ReinforceItemWidget");
            Message(form.ReinforceButton, "ReinforceButtonClicked");
            Message(form.ChangeButton, "ChangeButtonClicked");
            Button(go, "CloseClicked");
        });
        // The spice button; each resource's bar, a sprite whose full width its scale fills.
        Prefab("FormResources", go =>
        {
            FormResources form = go.GetComponent<FormResources>();
            foreach (SmoothScale scale in new[] { form.MineralsScale, form.UraniumScale, form.GoldOreScale })
                scale.gameObject.AddComponent<PureSprite>().Transform.Width = RowSize;
            Button(go, "BuySpice");
        });
        Prefab("FormResourcesInBattle", go => Stars(go.GetComponent<FormResourcesInBattle>().StarsAnimator));
        Prefab("FormRestartApp", go => Button(go, "Restart"));
        Prefab("FormScanAndHistory", go =>
        {
            FormScanAndHistory form = go.GetComponent<FormScanAndHistory>();
            Rows(form.Scroll, "AttackHistoryItemWidget");
            Message(form.DefenceLogButton, "DefenceLog");
            Message(form.AttackLogButton, "AttackLog");
            Menu(form.SelectedItemMenu, 3);
            Buttons(go, "Close", "Scan");
        });
        Prefab("FormSearchJoinCreateSquad", go =>
        {
            var form = go.GetComponent<FormSearchJoinCreateSquad>();
            Rows(form.FindToJoinScroll, null);
            Rows(form.SearchResultsScroll, null);
            Button(form.FindToJoinScroll.Item.gameObject, "SquadItem");
            Button(form.SearchResultsScroll.Item.gameObject, "SquadItem");
            // The sheets' tabs; the join sheet's search, the create sheet's inputs and settings.
            Message(form.JoinSquadButton, "JoinSquadSheet");
            Message(form.CreateSquadButton, "CreateSquadSheet");
            Buttons(go, "ClearSearch", "Close", "CreateSquad", "NameInput", "Search", "SearchInput");
            Buttons(go, SquadSettingsButtons);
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
            Buttons(go, "OnCloseClicked", "SelectLanguageClicked", "OnFacebookClicked", "OnFacebookDisconnectClicked", "OnGooglePlusClicked",
                "OnGoogleDisconnectClicked", "OnSupportClicked", "OnFAQClicked");
        });
        Prefab("FormSettingsButton", go => Message(go.GetComponent<FormSettingsButton>().Button, "OnSettingsButtonClicked"));
        Prefab("FormSharingReplay", go =>
        {
            FormSharingReplay form = go.GetComponent<FormSharingReplay>();
            Message(form.SquadButton, "ShareToSquadClicked");
            Message(form.FacebookButton, "ShareToFacebookClicked");
            Message(form.GoogleButton, "ShareToGoogleClicked");
            Message(form.TwitterButton, "ShareToTwitterClicked");
            Button(go, "CloseShareReplayForm");
        });
        Prefab("FormShield", go => Button(go, "OpenShield"));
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
        Prefab("FormSkipTutorial", go =>
        {
            Buttons(go, "onFacebookClicked", "onSkipClicked");
        });
        Prefab("FormSocialConnect", go =>
        {
            var form = go.GetComponent<FormSocialConnect>();
            Message(form.yesButton, "ButtonYesClicked");
            Message(form.noButton, "ButtonNoClicked");
        });
        Prefab("FormSquadButton", go => Message(go.GetComponent<FormSquadButton>().SquadButton, "Squad"));
        Prefab("FormSquadControl", go =>
        {
            var form = go.GetComponent<FormSquadControl>();
            Rows(form.ChatScrollList, "ChatMessageWidget");
            Rows(form.MembersScrollList, null);
            Button(form.MembersScrollList.Item.gameObject, "MemberItemMenu");
            Menu(form.SelectedItemMenu, 4);
            Message(form.RequestButton, "Request");
            Buttons(go, "AcceptAll", "Close", "Leave", "RejectAll", "Send", "SquadInfo");
        });
        Prefab("FormSquadInfo", go =>
        {
            var form = go.GetComponent<FormSquadInfo>();
            Rows(form.MembersScroll, null);
            Button(form.MembersScroll.Item.gameObject, "MemberItem");
            Message(form.JoinButton, "Join");
            Message(form.SaveButton, "Save");
            Buttons(go, "Back", "Close");
            Buttons(go, SquadSettingsButtons);
        });
        // The quests' list, at its full height when no recommended quest leads it; the reward's counter, placed as a
        // widget.
        Prefab("FormTaskManager", go =>
        {
            FormTaskManager form = go.GetComponent<FormTaskManager>();
            Rows(form.AllQuestsScrollList, "TaskItemWidget");
            form.AllQuestsScrollListDefaultHeight = ListSize;
            form.RewardAnimationPrefab.gameObject.AddComponent<PureWidget>();
            Buttons(go, "Close", "ShowAchievements");
        });
        PulsingButton("FormTasksButton", "Tasks");
        // Its four content tabs each send ContentButtonClicked.
        Prefab("FormTechLab", go =>
        {
            var form = go.GetComponent<FormTechLab>();
            Rows(form.StatueScroll, "StatueWidget");
            Message(form.BackButton, "BackButtonClicked");
            Message(form.CreateFinishButton, "CreateFinishButtonClicked");
            Message(form.DeployStatueButton, "DeployStatueButtonClicked");
            Message(form.ReclaimStatueButton, "ReclaimStatueButtonClicked");
            foreach (PureButton tab in new[] { form.EntityButton, form.ShadowButton, form.SpiritButton, form.ImpulseButton })
                Message(tab, "ContentButtonClicked");
            Button(go, "CloseButtonClicked");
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
            Menu(form.SelectedItemMenu, 3);
            // The sheets' tabs.
            Message(form.TopPlayersButton, "TopPlayers");
            Message(form.TopSquadsButton, "TopSquads");
            Message(form.TopFriendsButton, "TopFriends");
            Buttons(go, "Close", "FindMe", "LeaderBoard", "MySquad");
        });
        // The message text sits in a box in the text group (its shown copy is placed by that grandparent); the NPC
        // portrait's four effects each move a sprite of their own, the icon's taking the avatar.
        Prefab("FormTutorial", go =>
        {
            FormTutorial form = go.GetComponent<FormTutorial>();
            ParamsButtons(form);
            form.MessageSprite.transform.parent = Child<PureWidget>(form.TextGroup.gameObject, "Box").transform;
            // The shown text fades in where it sits.
            form.TextPositionCurve.AddKey(0.3f, 0);
            NPCEffect effect = form.NPCEffect;
            effect.LinesEffect = new NPCEffect.LinesEffectConfig { Lines = Child<PureResourceSprite>(effect.gameObject, "Lines") };
            effect.LinesNoiseEffect = new NPCEffect.LinesNoiseEffectConfig { LinesNoise = Child<PureResourceSprite>(effect.gameObject, "LinesNoise") };
            effect.IconEffect = new NPCEffect.IconEffectConfig { Icon = Child<PureResourceSprite>(effect.gameObject, "Icon") };
            effect.NoiseEffect = new NPCEffect.NoiseEffectConfig { Noise = Child<PureResourceSprite>(effect.gameObject, "Noise") };
        });
        Prefab("FormUnitsLimit", go =>
        {
            FormUnitsLimit form = go.GetComponent<FormUnitsLimit>();
            Message(form.ReinforcementButton, "ReinforceAllClicked");
            Message(form.EnergyReinforcementButton, "EnergyReinforceAllClicked");
            Buttons(go, "ShipClicked", "UnitsLimitBorderClicked");
        });
        Prefab("FormVisit", go => Message(go.GetComponent<FormVisit>().ReturnHomeButton, "ReturnHomeButtonClicked"));
        // The sound button shows on or off; either sends the switch.
        Prefab("FormWebSettingsButton", go =>
        {
            var form = go.GetComponent<FormWebSettingsButton>();
            Message(form.FullscreenButton, "OnFullScreenButtonClicked");
            Message(form.SoundOnButton, "OnSoundButtonControlClicked");
            Message(form.SoundOffButton, "OnSoundButtonControlClicked");
            Buttons(go, "ZoomInClicked", "ZoomOutClicked");
        });
        Prefab("FormWithParams", go => ParamsButtons(go.GetComponent<FormWithParams>()));
        // A row of two friends, each with its menu button.
        Prefab("FriendsWidget", go =>
        {
            Buttons(go, "Friend1MenuClicked", "Friend2MenuClicked");
        });
        // An inbox row's button takes what the message offers.
        Prefab("InboxItemWidget", go => Message(go.GetComponent<InboxItemWidget>().Button, "InboxMessageButton"));
        Prefab("LanguageSelectItemWidget", go => Button(go, "LanguageItemClicked"));
        // A map object's model: the idle animation a unit standing in the builder plays, with its length; a wall's
        // tower and wall pieces under the object (every model has them, a wall's code alone uses them), each with the
        // mesh the wall renderer joins.
        Prefab("MapObjectModel", go =>
        {
            ObjectPropertiesCommon properties = go.GetComponent<ObjectPropertiesCommon>();
            properties.IdleAnimationsList = new[] { "idle" };
            AnimationClip idle = new AnimationClip();
            idle.SetCurve("", typeof(Transform), "localPosition.y", Curve(0, 0, 2, 0));
            properties.BasicTransform.gameObject.AddComponent<Animation>().AddClip(idle, "idle");
            Func<string, Transform> part = name =>
            {
                MeshFilter mesh = Child<MeshFilter>(properties.ObjectTransform.gameObject, name);
                mesh.sharedMesh = new Mesh();
                return mesh.transform;
            };
            WallProperties wall = go.AddComponent<WallProperties>();
            wall.Tower = part("tower");
            wall.WallX = part("wall_x");
            wall.WallZ = part("wall_z");
            wall.LongWallX = part("long_wall_x");
            wall.LongWallZ = part("long_wall_z");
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
            Message(row.InfoButton, "InfoClicked").gameObject.AddComponent<PureContent>();
            Message(row.InfoBackButton, "InfoBackClicked").gameObject.AddComponent<PureContent>();
        });
        Prefab("StatueWidget", go => Button(go, "StatueItemClicked"));
        // A quest row: its reward, challenge and optional step buttons carry the quest's (or challenge's) id; its stars.
        Prefab("TaskItemWidget", go =>
        {
            TaskItemWidget row = go.GetComponent<TaskItemWidget>();
            Message(row.AchievementClaimRewardButton, "GetReward").gameObject.AddComponent<PureContent>();
            Message(row.ButtonOfferChallenge, "OfferChallenge").gameObject.AddComponent<PureContent>();
            Message(row.AchievementOptionalStepButton, "OptionalStep").gameObject.AddComponent<PureContent>();
            Stars(go.GetComponent<StarsAnimator>());
        });
        Prefab("UnitOrderItemWidget_Normal", go => Message(go.GetComponent<UnitOrderItemWidget_Normal>().InfoButton, "ItemInfoClicked"));
    }

    /// <summary>The resources count bubble and the crystals' (a statue's reclaim), alike.</summary>
    static readonly string[] ResourceCountBubbles = { "800005.1", "800007.1", "800008.1", "800009.1", "800010.1" };

    /// <summary>The buttons of a squad's settings, alike on the create sheet and the squad's edit: description, type,
    /// minimum fame and badge.</summary>
    static readonly string[] SquadSettingsButtons = { "DecreaseMinFame", "DescriptionInput", "IncreaseMinFame", "NextBadge", "NextSquadType", "PreviousBadge" };

    /// <summary>The size of a list's row, and the list's own (a few rows).</summary>
    const float RowSize = 100f, ListSize = 400f;

    /// <summary>A button the prefab holds, named after the form's handler it sends (its ClickedMessage).</summary>
    static PureButton Button(GameObject parent, string message)
    {
        return Message(Child<PureButton>(parent, message), message);
    }

    /// <summary>Buttons the prefab holds, each named after the form's handler it sends.</summary>
    static void Buttons(GameObject parent, params string[] messages)
    {
        foreach (string message in messages) Button(parent, message);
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

    /// <summary>A HUD button form: its one button sends its handler's message, and its pulse that draws the eye to it
    /// lasts a second.</summary>
    static void PulsingButton(string prefab, string message)
    {
        Prefab(prefab, go =>
        {
            Message(go.GetComponentInChildren<PureButton>(), message);
            go.GetComponentInChildren<SpritePulse>().AlphaCurve = Curve(1, 1);
        });
    }

    /// <summary>A message form's buttons (the tutorial's too): continue, second, close, and the force close.</summary>
    static void ParamsButtons(FormWithParams form)
    {
        Message(form.ContinueButton, "Ok");
        Message(form.SecondButton, "SecondButton");
        Message(form.CloseButton, "Close");
        Button(form.gameObject, "ForceClose");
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

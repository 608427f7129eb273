/*
 * Runs the builder map's base screen: it wires the heads-up forms, keeps their counters current,
 * and opens child tools when the player taps buttons or map objects. Initialize subscribes to
 * view, camera, quest, inbox, server and chat events, and UnsubscribeToEvents detaches them again.
 * AddForm attaches handlers to each form and RemoveAllForms detaches them. SetupTool builds the
 * shop cache, counters and quest-driven state. Several kinds of state are shared between these
 * paths: the shopItems cache, which InitShopForm fills only while it is empty; the quest lists,
 * which InitTasks builds once and the quest callbacks keep current; and _clickAllowed, which
 * blocks a second tool from opening while forms load asynchronously. BuilderTimerHandler drives
 * the periodic work on each builder timer tick.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PureGUI;

/// <summary>
/// Acts as the parent of transient tools such as the shop, the squad screen and object selection;
/// ChildTool, AddChildTool and RemoveChildTool come from ToolBase.
/// </summary>
public class MainBuilderTool : ToolBase
{
    /// <summary>
    /// Used as the default building limit when a class is missing from command-center config, so a
    /// missing entry reads as 999 allowed. Also used as the player-level bound in
    /// BuilderTimerHandler.
    /// </summary>
    private const int MAX_ITEMS = 999; //use instead 999 hardcode
    /// <summary>
    /// BuilderTimerHandler clears _kickedFromSquadProcessed once its counter goes above this value,
    /// which is on the 11th tick after a kick.
    /// </summary>
    private const int RESET_KICKED_FLAG_FREQUENCY = 10;
    /// <summary>
    /// Collector bubbles are rechecked when the tick counter exceeds 5, which is every 6th builder
    /// timer tick.
    /// </summary>
    private const int UPDATE_COLLECT_BUBBLE_FREQUENCY = 5;
    /// <summary>
    /// UpdateRequestNow resets request costs and buttons when its counter exceeds this value, which
    /// is every 6th tick while the player is in a squad.
    /// </summary>
    private const int REQUEST_CHECK_FREQ = 5;
    /// <summary>
    /// Key in ExecuteData.Params that CheckAndExecuteData reads as a float; a positive value defers
    /// the invocation by that many real-time seconds.
    /// </summary>
    public const string DELAY_PARAM_NAME = "delay";
    public const float DEFAULT_DELAY = 0.5f;
    /// <summary>
    /// Method name meant for InvokeMethod through ExecuteData; the target takes a parameter
    /// dictionary, as the invoke-with-params path needs.
    /// </summary>
    public const string OPEN_ARMY_SHOP_METHOD = "OpenArmyShopCategory";
    /// <summary>
    /// Names BuySpiceHandlerWithParams at the bottom of this class, which accepts the params
    /// dictionary and ignores it.
    /// </summary>
    public const string OPEN_BUY_SPICE_SHOP_METHOD = "BuySpiceHandlerWithParams";

    /// <summary>
    /// Pending command consumed by CheckAndExecuteData. That method clears it after dispatching, so
    /// each assignment runs at most once.
    /// </summary>
    public static ExecuteData Data = null;

    /// <summary>
    /// Set by ShowGPConnectionForm and cleared by CloseGPConnectionForm when any child tool is
    /// added. OnChildRemoved re-shows the dialog only while this is still true.
    /// </summary>
    private bool _shouldRestoreGPConnectionForm = false;
    /// <summary>
    /// Set only when an AccountSelectTool is opened while the last-attacks form is visible, so
    /// OnChildRemoved can bring the form back afterwards.
    /// </summary>
    private bool _shouldRestoreFormLastAttacks = false;
    /// <summary>
    /// True while FormLastAttacks is shown by this tool. AddChildTool reads it to decide whether
    /// the form must be closed first.
    /// </summary>
    private bool _lastAttacksShown = false;

    /// <summary>
    /// Free building slots summed over _categoriesWithCounters and shown on the shop button.
    /// CheckNewShopBuildingsCount recomputes it, and Increment/DecrementShopCounter adjust it by
    /// one.
    /// </summary>
    private int _totalNumberOfAvailableShopBuildings = 0;
    /// <summary>
    /// Shop cache keyed by category. InitShopForm fills it only when it is empty, so callers clear
    /// it to force a rebuild. The same dictionary instance is handed to ShopTool.
    /// </summary>
    private Dictionary<ShopCategory, List<ShopItemDetails>> shopItems = new Dictionary<ShopCategory, List<ShopItemDetails>>();
    /// <summary>
    /// Per-category free-slot counts, filled by CheckNewShopBuildingsCount and passed to ShopTool.
    /// CategoryNewItemsUpdate compares last-seen limits only for categories present here.
    /// </summary>
    private Dictionary<ShopCategory, int> _numberOfAvailableBuildingsPerCategory = new Dictionary<ShopCategory, int>();
    /// <summary>
    /// Only these four categories feed the shop-button total; other categories such as Supply,
    /// Shield or Decorations are not counted.
    /// </summary>
    private ShopCategory[] _categoriesWithCounters = new ShopCategory[]{ShopCategory.Resources, ShopCategory.Army, ShopCategory.Defences, ShopCategory.Specials};

    /// <summary>
    /// Coroutine that waits before showing the recommendation button. JimCall reuses it while it
    /// runs, and Destroy and the button click kill it.
    /// </summary>
    private Job _jimCallingJob = null;
    /// <summary>
    /// Coroutine started by AddForm that shows the skip-tutorial form after a fixed wait.
    /// </summary>
    private Job _showSkipTutorialJob = null;
    /// <summary>
    /// Id of the recommended achievement the player last opened, or -1 if none. JimCall's checks
    /// refuse to offer that same id again.
    /// </summary>
    private int _lastRecommendedIdClicked = -1;

    /// <summary>
    /// Becomes true once the last-attacks form has been closed by its button or by the first map
    /// tap. OnRaycastHit closes the form only while this is false, and OnChildRemoved resets it
    /// when the form is restored.
    /// </summary>
    private bool _formLastAttacksClosed = false;

    /// <summary>
    /// Debounce for buttons that load forms with FindFormsAsync: it is set false before the request
    /// and true again inside the completion callback. While it is false, further button presses are
    /// ignored.
    /// </summary>
    private bool _clickAllowed = true;

    /// <summary>
    /// Makes KickedFromSquadHandler show the kicked-out message once; BuilderTimerHandler clears it
    /// after RESET_KICKED_FLAG_FREQUENCY ticks.
    /// </summary>
    private bool _kickedFromSquadProcessed = false;

    /// <summary>
    /// Invoked after a donated unit has been received and its action executed without error; other
    /// tools may subscribe.
    /// </summary>
    public Callback UnitReceivedCallback;
    /// <summary>
    /// Invoked with the unit code after this player's donation action succeeds.
    /// </summary>
    public CallbackS DonatedCallback;

    /// <summary>
    /// Coroutine that drains the DonateData queue one action per frame; RunSendUnitsJob starts it
    /// only if it is not already running.
    /// </summary>
    private Job _sendingUnitsJob;

    /// <summary>
    /// Count of unread squad chat messages shown on the squad button. It is reset to 0 and rebuilt
    /// by GetNewMessages, and incremented by NewChatMessageHandler.
    /// </summary>
    private int _newMessages = 0;
    /// <summary>
    /// Finished but unrewarded regular achievements, as shown on the tasks button.
    /// </summary>
    private int _achievementsWaitingForReward = 0;
    /// <summary>
    /// Finished but unrewarded earn_redmin quests, as shown on the earn-redmins button.
    /// </summary>
    private int _socialAchievementsWaitingForReward = 0;

    private bool _showMainGUI = true;

    /// <summary>
    /// Every non-tutorial quest that passed FilterQuest in InitTasks; the quest callbacks look
    /// quests up here by id.
    /// </summary>
    private List<QuestDetails> _allQuests = new List<QuestDetails>();
    /// <summary>
    /// List shown by TaskManagerTool: started quests plus the current tier of each achievement
    /// group. SortAchievements keeps the recommended achievement at index 0.
    /// </summary>
    private List<QuestDetails> _quests = new List<QuestDetails>();
    /// <summary>
    /// All campaign quests in config iteration order; _campaignQuestIndex points into this list.
    /// </summary>
    private List<QuestDetails> _campaignQuests = new List<QuestDetails>();

    /// <summary>
    /// Visible earn_redmin quests, one per name group, passed to EarnRedminsTool and
    /// FormEarnRedmins.
    /// </summary>
    private List<QuestDetails> _socialAchievementQuests = new List<QuestDetails>();
    /// <summary>
    /// Achievement and earn_redmin quests grouped by Name, each list holding the tiers of one
    /// achievement. GetActiveAchievement picks the tier to show from each group.
    /// </summary>
    private Dictionary<string, List<QuestDetails>> _achievementsByName = new Dictionary<string, List<QuestDetails>>();
    /// <summary>
    /// Index of the current campaign mission in _campaignQuests, or -1 when none is known;
    /// OnCampaignHandler does nothing while it is -1.
    /// </summary>
    private int _campaignQuestIndex = -1;

    /// <summary>
    /// Ticks since a squad kick, compared against RESET_KICKED_FLAG_FREQUENCY.
    /// </summary>
    private int _resetKickedFlagCounter = 0;
    /// <summary>
    /// Ticks since the last collector bubble check, compared against
    /// UPDATE_COLLECT_BUBBLE_FREQUENCY.
    /// </summary>
    private int _updateCollectBubbleCounter = 0;
    /// <summary>
    /// Ticks since the last request cost and button reset, compared against REQUEST_CHECK_FREQ.
    /// </summary>
    private int _requestLastCheckCounter = 0;
    /// <summary>
    /// Coroutine that checks one collector per frame; CheckCollectBubbles starts a new one only
    /// after the previous one has finished.
    /// </summary>
    private Job _checkCollectBubbles;

    /// <summary>
    /// One-shot action run by CloseMessageBoxHandler and then cleared. ObjTouchedHandler sets it so
    /// the ship is selected after the activation message closes.
    /// </summary>
    private Callback _onMessageBox = null;

    /// <summary>
    /// Set when a tap has already been handled as an object touch or bubble hit. The next
    /// OnRaycastHit sees it, clears it and ignores that raycast, so one tap is not handled twice.
    /// </summary>
    private bool doNotProcessNext = false;

    /// <summary>
    /// Pooled plane drawn under the object being pressed. ReturnObjectSelectionPlaneToPool releases
    /// it and sets this to null.
    /// </summary>
    private GameObject _objectSelectionPlane = null;
    /// <summary>
    /// Deferred ExecuteData invocation; Destroy kills it so it does not run after teardown.
    /// </summary>
    private Job _executeDataWithDelayJob = null;

    public MainBuilderTool(MapView view) : base(view, true)
    {
    }

    /// <summary>
    /// Shows 1 on the campaign button only when the campaign has not been clicked and at least one
    /// campaign quest is Started; otherwise it shows 0.
    /// </summary>
    public void UpdateCampaignCounter()
    {
        FormCampaignButton form = FindForm<FormCampaignButton>();
        // Returns when the campaign button form is not loaded; in that case no counter is changed.
        if (form == null || _campaignQuests == null)
        {
            return;
        }

        // CampaignTool.CampaignClicked is static, so clicking the campaign once hides the counter
        // for every later call until that flag is reset elsewhere.
        bool campaignEvent = CampaignTool.CampaignClicked == false && _campaignQuests.Find(el => el.Type == QuestType.campaign && el.Status == QuestStatus.Started) != null;
        form.UpdateMessagesCounter(campaignEvent ? 1 : 0);
    }

    /// <summary>
    /// Joins the squad chat room only if SmartFox exists and the player is in a squad; otherwise it
    /// does nothing.
    /// </summary>
    private void ConnectToSquad()
    {
        if (SmartFoxManager.isInstantinated && LibModel.get.IsInSquad)
        {
            SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(LibModel.get.squadId);
        }
    }

    /// <summary>
    /// Fills FormLastAttacks with attacks that are unseen and not yet listed, and shows the form
    /// only when at least one qualifies.
    /// </summary>
    private void InitLastAttacksForm()
    {
        FormLastAttacks formLastAttacks = FindForm<FormLastAttacks>();
        if (formLastAttacks != null && LibModel.get.Attacks != null)
        {
            System.Collections.Generic.List<SyncData.Attack> lastAtteckList = new System.Collections.Generic.List<SyncData.Attack>();
            for (int i = 0; i < LibModel.get.Attacks.Length; i++)
            {
                SyncData.Attack atteck = LibModel.get.Attacks[i];
                // Example: for attacks [seen], [unseen, not shown] and [unseen, shown], only the
                // second is listed. The first_shown flag set next keeps later calls from listing
                // it again.
                if(!atteck.seen && !atteck.first_shown)
                {
                    lastAtteckList.Add(atteck);
                    // The flag is written on the shared model entry, so the attack stays excluded
                    // for the rest of the session even if the form is closed unread.
                    atteck.first_shown = true;
                }
            }
            formLastAttacks.LastAttacks = lastAtteckList.ToArray();
            // An empty list leaves the form hidden and _lastAttacksShown unchanged.
            if (formLastAttacks.LastAttacks.Length > 0)
            {
                _lastAttacksShown = true;
                ShowForm(formLastAttacks);
            }
        }
    }
    
    /// <summary>
    /// Tries to highlight the shop, tasks and campaign buttons in that order, stopping at the first
    /// form for which EnableHighlight returns a non-empty type. The final call with a null form and
    /// true runs whichever button matched.
    /// </summary>
    public override void CheckMarker()
    {
        // After Destroy has started, no highlight is applied.
        if(_isDestroying)
        {
            return;
        }
        string highlightType = this.EnableHighlight(this.FindForm<FormShopButton>());
        
        if (string.IsNullOrEmpty(highlightType))
        {
            highlightType = this.EnableHighlight(this.FindForm<FormTasksButton>());
        }

        if (string.IsNullOrEmpty(highlightType))
        {
            highlightType = this.EnableHighlight(this.FindForm<FormCampaignButton>());
        }

        this.EnableHighlight(null, true);
    }
    
    /// <summary>
    /// Prepares for a child tool: it drops the pending message-box action and closes transient
    /// dialogs. It also hides last attacks, marking them for restore only when the child is an
    /// AccountSelectTool. After base.AddChildTool it closes the marker and lets the new tool set
    /// its own markers.
    /// </summary>
    public override void AddChildTool(ToolBase nextTool)
    {
        // Cleared before CloseMessageBoxHandler runs, so any pending action such as selecting the
        // ship is discarded instead of executed.
        _onMessageBox = null;
        ResetWebSettingsButtons();
        CloseBuyForSpiceHandler();
        CloseMessageBoxHandler(null);
        CloseForm(FindForm<FormMessageForBeginners>());
        
        if (_lastAttacksShown)
        {
            if (nextTool is AccountSelectTool)
            {
                _shouldRestoreFormLastAttacks = true;
            }
            // Closing also resets _lastAttacksShown, so a later AddChildTool does not try to close
            // the form again.
            CloseLastAttacks();
        }
        base.AddChildTool(nextTool);
        CloseMarkerForm();
        // Runs after base.AddChildTool so the new tool is attached when it sets its own highlight
        // markers.
        nextTool.CheckMarker();
        // Clears _shouldRestoreGPConnectionForm, so OnChildRemoved will not bring the dialog back
        // unless ShowGPConnectionForm is called again.
        CloseGPConnectionForm();
    }
    
    private void ResetWebSettingsButtons()
    {
        FormWebSettingsButton form = FindForm<FormWebSettingsButton>();
        if (form != null)
        {
            form.ResetZoomButtons();
        }
    }

    /// <summary>
    /// Hides FormLastAttacks if it is loaded and records that it is no longer shown.
    /// </summary>
    private void CloseLastAttacks()
    {
        _lastAttacksShown = false;
        FormLastAttacks formLastAttack = FindForm<FormLastAttacks>();
        if (formLastAttack != null)
        {
            CloseForm(formLastAttack);
        }
    }

    /// <summary>
    /// Runs when the child tool goes away. It closes dialogs the child may have left open, then
    /// restores last attacks and the GP dialog if they were flagged. CheckMarker runs before
    /// base.OnChildRemoved.
    /// </summary>
    protected override void OnChildRemoved()
    {
        CloseBuyForSpiceHandler();
        // Besides closing the input form, this refreshes the request buttons on any
        // SelectObjectTool or SquadTool still reachable.
        MessageInputCancelHandler();
        CloseMessageBoxHandler(null);
        // The restore flag is cleared before showing, so the form comes back once per
        // AccountSelectTool visit.
        if (_shouldRestoreFormLastAttacks)
        {
            _shouldRestoreFormLastAttacks = false;
            FormLastAttacks formLastAttack = FindForm<FormLastAttacks>();
            if (formLastAttack != null)
            {
                // Resetting this lets the next map tap in OnRaycastHit close the restored form
                // again.
                _formLastAttacksClosed = false;
                _lastAttacksShown = true;
                
                ShowForm(formLastAttack);
            }
        }
        if (_shouldRestoreGPConnectionForm)
        {
            ShowGPConnectionForm();
        }
        CheckMarker();
        base.OnChildRemoved();
    }

    /// <summary>
    /// Does nothing once the "GPShowed" preference key exists. Otherwise it flags the dialog for
    /// restoring after child tools, checks the gc_invite connection and asks the helper to show its
    /// dialog if needed.
    /// </summary>
    public void ShowGPConnectionForm()
    {
        if (PlayerPrefsManager.HasKey("GPShowed"))
        {
            return;
        }
        _shouldRestoreGPConnectionForm = true;
        SocialConnectionHelper.get.CheckConnection(SocialType.gc_invite);
        SocialConnectionHelper.get.ShowConnectionDialogIfNeeded();
    }

    /// <summary>
    /// Clears the restore flag and resets the social connection helper state.
    /// </summary>
    private void CloseGPConnectionForm()
    {
        _shouldRestoreGPConnectionForm = false;
        SocialConnectionHelper.get.Reset();
    }

    /// <summary>
    /// Tears down in this order: highlights, the four coroutines, social helper state, own
    /// messages, marker, map object hit subscriptions and the pooled selection plane, then
    /// base.Destroy. The _isDestroying guard makes repeated calls no-ops.
    /// </summary>
    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
        {
            return;
        }
        View.ResetHighlightClassAndAction();
        JobHelper.kill_job(_jimCallingJob);
        JobHelper.kill_job(_checkCollectBubbles);
        JobHelper.kill_job(_sendingUnitsJob);
        JobHelper.kill_job(_executeDataWithDelayJob);
        // The helper may already be gone during teardown, so it is reset only if it still exists.
        if (SocialConnectionHelper.isInstantinated)
        {
            SocialConnectionHelper.get.Reset();
        }
        ClearAllMessagesSelf();
        CloseMarkerForm();
        UnsubscribeToHitsEvents();

        ReturnObjectSelectionPlaneToPool();

        base.Destroy(stopAllJobs);
    }

    /// <summary>
    /// Static helper that asks FormLaboratoryResearch, if it is loaded, to build its order items.
    /// </summary>
    public static void PrepareLaboratoryResearchForm()
    {
        FormLaboratoryResearch formLaboratoryResearch = GUIBehaviour.get.FindForm<FormLaboratoryResearch>();
        if (formLaboratoryResearch != null)
        {
            formLaboratoryResearch.InstantiateOrderItems();
        }
    }

    /// <summary>
    /// Gives FormOrderUnits every config unit whose Classes include "units", then builds its order
    /// and queue items in that order.
    /// </summary>
    public static void PrepareOrderUnitsForm()
    {
        Dictionary<string, UnitDetails> availableUnits = AllUnits.GetAllUnits();
        FormOrderUnits formOrderUnits = GUIBehaviour.get.FindForm<FormOrderUnits>();
        if (formOrderUnits != null)
        {
            System.Collections.Generic.List<UnitDetails> units = new System.Collections.Generic.List<UnitDetails>();

            foreach (System.Collections.Generic.KeyValuePair<string, UnitDetails> child in availableUnits)
            {
                // Every UnitDetails from AllUnits has Available cleared, including entries not
                // passed to the form, because the flag is written before the class filter.
                child.Value.Available = false;
                if (Array.IndexOf(child.Value.Classes, "units") != -1)
                {
                    units.Add(child.Value);
                }
            }
            
            // AvailableUnits must be set before InstantiateOrderItems and InstantiateQueueItems,
            // which run right after.
            formOrderUnits.AvailableUnits = units;
            formOrderUnits.InstantiateOrderItems();
            formOrderUnits.InstantiateQueueItems();
        }
    }
    
    /// <summary>
    /// Fills FormPlayer with the experience range of the current level: the target is the current
    /// level's "exp" and the done mark is the previous level's. Example: at level 5, target comes
    /// from level 5 config and done from level 4 config; a missing config leaves its value at 0.
    /// </summary>
    private void UpdateFormPlayer()
    {
        FormPlayer formPlayer = this.FindForm<FormPlayer>();
        if (formPlayer != null)
        {
            Dictionary<string, object> configLvlValues = LibProcessor.GetConfigLevelsByCode(UserInfo.get.level);
            Dictionary<string, object> configLastLvlValues = LibProcessor.GetConfigLevelsByCode(UserInfo.get.level - 1);

            int exp = 0;
            int expDone = 0;

            if (configLastLvlValues != null)
            {
                expDone = (int)configLastLvlValues["exp"];
            }

            if (configLvlValues != null)
            {
                exp = (int)configLvlValues["exp"];
            }

            formPlayer.SetupFormValues(FormPlayer.Mode.Normal, exp, expDone, UserInfo.get.experience, UserInfo.get.level, UserInfo.get.fame, UserInfo.get.userName);
            formPlayer.UpdateWidgets();
        }
    }

    /// <summary>
    /// Builds the shop cache from config items in one pass, choosing how each item is priced by
    /// category. Currency-priced supply uses store prices, other supply and shields take their cost
    /// from an executed action, and buildings compute limits, the next unlocking level and cost. It
    /// returns at once if the cache is not empty, so callers clear shopItems to rebuild.
    /// </summary>
    public void InitShopForm()
    {
        if (shopItems.Count > 0)
        {
            return;
        }

        Dictionary<string, object> configItems = Config.get.Value<Dictionary<string, object>>(ConfigStrings.items);        	
        // Highest-level command center code in config; its per-class counts become each building's
        // limit at max level.
        int maxItemCode = GetCommandCenterMaxCode();
        Dictionary<string, object> configCurrentCommandCenter = LibProcessor.GetConfigItemByCode(maxItemCode);

        // A sale is active when DeviceFeatures.SaleType is non-empty. Example: SaleType "A" gives
        // storageSale "SupplySale_A", which is matched against each item's SaleShopCategory.
        bool isThereSale = !string.IsNullOrEmpty(DeviceFeatures.SaleType);
        string storageSale = string.Format("SupplySale_{0}", DeviceFeatures.SaleType);
        
        foreach (string itemCode in configItems.Keys)
        {
            Dictionary<string, object> shopItem = configItems[itemCode] as Dictionary<string, object>;
            CostUpdateDelegate costUpdate = null;
            bool isThisItemFromSale = isThereSale && DictionaryUtils.GetValueOrDefault (shopItem, ConfigStrings.SaleShopCategory, string.Empty).ToString() == storageSale;

            string shopCategoryStr = DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.ShopCategory, string.Empty).ToString();
            // An empty ShopCategory maps to None; a non-empty value must be a ShopCategory name,
            // or Enum.Parse throws.
            ShopCategory shopCategory = string.IsNullOrEmpty(shopCategoryStr) ? ShopCategory.None : (ShopCategory)Enum.Parse(typeof(ShopCategory), shopCategoryStr);

            // Items that have no shop category and are not part of the current sale are left out
            // of the shop.
            if (isThisItemFromSale || shopCategory != ShopCategory.None)
            {
                // While a sale runs, regular Supply items are dropped and sale items take their
                // place in Supply.
                if (isThereSale && shopCategory == ShopCategory.Supply)   // skip regular supply items if there are today sales
                {
                    continue;
                }

                if (isThisItemFromSale)
                {
                    shopCategory = ShopCategory.Supply;
                }
                // Config item keys must be integer strings; int.Parse throws on anything else.
                int itemCodeInt = int.Parse(itemCode);
                int classId = (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.class_id, -1);
                string itemName = DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.Name, string.Empty).ToString();

                // Each category's list is created the first time an item of that category appears.
                if (!shopItems.ContainsKey(shopCategory))
                {
                    shopItems.Add(shopCategory, new List<ShopItemDetails>());
                }

                if (shopCategory == ShopCategory.Supply){
                    
                    // BuyForResource defaults to none; currency-priced items take the branch
                    // below, and all other supply items are priced through BuyResourceAction.
                    ResourceType buyForResource = (ResourceType)Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.BuyForResource, ResourceType.none).ToString());
                    if (buyForResource == ResourceType.currency) {    // treasure

                        // HasLocalizedCost becomes true only when the store returns a product for
                        // IapItemCode; otherwise TextCost stays empty and the numeric Cost is
                        // used.
                        bool hasLocalizedCost = false;
                        int itemCost = (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.Cost, 0);
                        string textCost = string.Empty;
                        if (shopItem.ContainsKey(ConfigStrings.IapItemCode)) {
                            IAPProduct productById = Payments.get.fetchIAPProduct(shopItem[ConfigStrings.IapItemCode] as string);
                            if (productById != null) {
                                textCost = productById.formatedPriceOrPrice();
                                hasLocalizedCost = true;
                            }
                        }

                        int itemCurrency = (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.spice_amount, 0);;
                        int oldAmount = (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.old_amount, 0);
                        
                        // Using the argument order of the building branch below, this passes 0
                        // built, limits of 1, cooldown 0, sort id 0 and oldAmount last. With equal
                        // sort ids these items end up ordered by item code.
                        ShopItemDetails detailsTreasure = new ShopItemDetails (itemCodeInt, classId, itemName, itemCost, buyForResource, 
                            shopCategory, itemCurrency, 0, 1, 1, 0, 1, 1, 1, string.Empty, string.Empty, 0, 1, 0, 0, oldAmount);

                        detailsTreasure.TextCost = textCost;
                        detailsTreasure.HasLocalizedCost = hasLocalizedCost;
                        // Lets the shop refresh the store price later through UpdateTreasureCost.
                        detailsTreasure.CostUpdate = UpdateTreasureCost;
                        shopItems[shopCategory].Add (detailsTreasure);
                        // Supply and shield items do not go through CategoryNewItemsUpdate, so
                        // their last-seen limit simply equals the current one.
                        detailsTreasure.LastSeenMaxBuildings = detailsTreasure.MaxBuildingsCurrentLevel;
                    } else {
                        // The action is executed only so its SpiceNeeded and Amount can be read as
                        // this item's price and quantity.
                        BuyResourceAction action = new BuyResourceAction(itemCodeInt);
                        action.Execute(true, true, true, true);
                        int spiceCost = action.SpiceNeeded;
                        int itemAmount = action.Amount;
                        
                        ShopItemDetails detailsResources = new ShopItemDetails (itemCodeInt, classId, itemName, spiceCost, buyForResource, 
                            shopCategory, itemAmount, 0, 1, 1, 0, 1, 1, 1, string.Empty, string.Empty, 0, 1, 0, 0, 0);

                        // The shop calls this to decide whether the item is disabled;
                        // UpdateBuyResourceItem returns true for blocked items.
                        detailsResources.DisableAction = UpdateBuyResourceItem;
                        shopItems[shopCategory].Add (detailsResources);
                        detailsResources.LastSeenMaxBuildings = detailsResources.MaxBuildingsCurrentLevel;
                    }
                } else if (shopCategory == ShopCategory.Shield) {
                    // Executed only to read the spice price; the cooldown comes from config and
                    // goes into the cooldown slot of the constructor.
                    BuyShieldAction action = new BuyShieldAction(itemCodeInt);
                    action.Execute(true, true, true, true);
                    int shieldCost = action.SpiceNeeded;
                    int cooldown = (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.cooldown, 0);

                    ShopItemDetails details = new ShopItemDetails (itemCodeInt, classId, itemName, shieldCost, ResourceType.spice, shopCategory, 0, 
                        0, 1, 1, 0, 1, 1, 1, string.Empty, string.Empty, cooldown, 1, 0, 0, 0);
                    // UpdateShieldAvailability disables the item only for the "shield is not
                    // available now" error.
                    details.DisableAction = UpdateShieldAvailability;
                    shopItems[shopCategory].Add (details);
                    details.LastSeenMaxBuildings = details.MaxBuildingsCurrentLevel;
                } else {
                    // Number of buildings of this class the user already owns, read from the user
                    // buildings model.
                    int buildingsCount = LibModel.get.Get(ConfigStrings.user, ConfigStrings.buildings, DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.class_id, 0).ToString());
                    int commandCenterLevel = LibModel.get.Get(ConfigStrings.user, ConfigStrings.upgrades , 40100.ToString());

                    // Config of the player's current command center; its per-class entries give
                    // the current building limits.
                    Dictionary<string, object> configCommandCenterCodes = GetCurrentCommandCenterConfig();

                    // The limit defaults to MAX_ITEMS when the current command-center config has
                    // no entry for this class.
                    int maxBuildings = (int)DictionaryUtils.GetValueOrDefault(configCommandCenterCodes, DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.class_id, 0).ToString(), MAX_ITEMS);
                    int maxBuildingsMaxLevel = (int)DictionaryUtils.GetValueOrDefault(configCurrentCommandCenter, DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.class_id, 0).ToString(), MAX_ITEMS);
                    // Command-center level required to build the item, 1 if not configured.
                    int minCommandCenterLevel = (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.CommandCenterLevel, 1);

                    int commandCenterPlayerLevel = 0;
                    // A player-level requirement applies only when check_lvl equals 1; otherwise
                    // it stays 0.
                    if (shopItem.ContainsKey(ConfigStrings.check_lvl) && (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.check_lvl, 0) == 1) {
                        commandCenterPlayerLevel = (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.player_lvl, 0);
                    }

                    // Start of the UpgradeTo chain used to find the first command-center level
                    // that raises this class's limit.
                    int commandCenterUpgradeCode = (int)DictionaryUtils.GetValueOrDefault(configCommandCenterCodes, ConfigStrings.UpgradeTo, 0);
                    
                    Dictionary<string, object> commandCenterConfigQuery = LibProcessor.GetConfigItemByCode(commandCenterUpgradeCode);
                    int currentLevel = (int)DictionaryUtils.GetValueOrDefault(configCommandCenterCodes, ConfigStrings.level, 0);
                    int commandCenterNextLevel = currentLevel;
                    
                    // Follows UpgradeTo links until a level allows more than the current limit, or
                    // until a code has no config. Example: current limit 2; next level allows 2,
                    // the one after allows 3, so commandCenterNextLevel becomes that later level.
                    // If no level raises it, the value stays at currentLevel.
                    while (commandCenterConfigQuery != null)
                    {
                        // A level whose config lacks this class reads as MAX_ITEMS, which counts
                        // as an increase unless the current limit is itself MAX_ITEMS.
                        if ((int)DictionaryUtils.GetValueOrDefault(commandCenterConfigQuery, shopItem[ConfigStrings.class_id].ToString(), MAX_ITEMS) > maxBuildings)
                        {
                            commandCenterNextLevel = (int)DictionaryUtils.GetValueOrDefault(commandCenterConfigQuery, ConfigStrings.level, 0);
                            break;
                        }
                        commandCenterUpgradeCode = (int)DictionaryUtils.GetValueOrDefault(commandCenterConfigQuery, ConfigStrings.UpgradeTo, 0);
                        commandCenterConfigQuery = LibProcessor.GetConfigItemByCode(commandCenterUpgradeCode);
                    }

                    int cost = 0;
                    ResourceType resource = ResourceType.none;
                    // Class 80100 is priced from the CostProgressive array, indexed by how many of
                    // that class are already built. Example: ["100","250","500"] with 1 built
                    // costs 250; with 3 built the index is out of range, so cost is 0. Reaching
                    // the max-level limit or having no array also gives 0.
                    if (classId == 80100)    // 80100 is DroneBay class. It's CostProgressive is different.
                    {
                        int dronesCount = LibModel.get.Get(ConfigStrings.user, ConfigStrings.buildings, 80100.ToString());
                        string[] costProgressive = DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.CostProgressive, null) as string[];
                        if (dronesCount >= maxBuildingsMaxLevel || costProgressive == null || costProgressive.Length == 0 || costProgressive.Length <= dronesCount)
                        {
                            cost = 0;
                        } else {
                            // Both branches read costProgressive[dronesCount]; at 0 built this is
                            // the first entry.
                            if (dronesCount == 0)
                            {
                                cost = int.Parse(costProgressive[0]);
                            } else {
                                cost = int.Parse(costProgressive[dronesCount]);
                            }
                        }
                        // Makes the shop refresh this price through UpdateDroneBayCost as more are
                        // built.
                        costUpdate = UpdateDroneBayCost;
                    } else {
                        // All other buildings use a fixed BuildCost, 0 when it is missing.
                        cost = (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.BuildCost, 0);
                    }
                    // BuildResource must name a ResourceType; Enum.Parse throws on an empty or
                    // unknown value.
                    resource = (ResourceType)Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.BuildResource, string.Empty).ToString());
                    // Executed to read Exp, the experience this build would give, which is stored
                    // on the item.
                    ImmediateOnFinishToGetInfoAction infoAction = new ImmediateOnFinishToGetInfoAction(itemCodeInt, true, 1, 0);
                    infoAction.Execute(true, true, true, true);
                    ShopItemDetails shopItemDetails = new ShopItemDetails (itemCodeInt, classId, itemName, cost, resource, shopCategory, 0, 
                        buildingsCount, maxBuildings, maxBuildingsMaxLevel, (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.BuildTime, 0), 
                        minCommandCenterLevel, currentLevel, commandCenterNextLevel, string.Empty, string.Empty, 0, commandCenterPlayerLevel, infoAction.Exp, (int)DictionaryUtils.GetValueOrDefault(shopItem, ConfigStrings.shop_sort_id, 0), 0);
                    // Class 50200 gets UnitsLabAvailability as its disable check.
                    if (classId == 50200)    // it's unit lab
                    {
                        shopItemDetails.DisableAction = UnitsLabAvailability;
                    }
                    // Runs before CheckNewShopBuildingsCount in SetupTool, so on the first build
                    // _numberOfAvailableBuildingsPerCategory is empty and the last-seen limit
                    // equals the current one.
                    CategoryNewItemsUpdate(shopItemDetails);
                    shopItemDetails.CostUpdate = costUpdate;
                    shopItems[shopCategory].Add (shopItemDetails);
                }
            }
        }
        // Sorting happens once after all categories are filled.
        SortShopItems();
    }

    /// <summary>
    /// Disables the item when the count stored under class 50100 in user buildings is not greater
    /// than the number of class 50200 buildings. Example: 2 and 2 disables it; 3 and 2 enables it.
    /// Locked reasons are set or cleared to match.
    /// </summary>
    private bool UnitsLabAvailability(ShopItemDetails item)
    {
        int cmdCenterLevel = LibModel.get.Get(ConfigStrings.user, ConfigStrings.buildings, 50100.ToString());
        int buildingsCount = LibModel.get.Get(ConfigStrings.user, ConfigStrings.buildings, 50200.ToString());
        bool disabled = cmdCenterLevel <= buildingsCount;
        if (disabled)
        {
            item.LockedReason1 = GlobalConstants.ShopStrings.NeedMoreFactories;
            item.LockedReason2 = GlobalConstants.ShopStrings.NeedMoreFactoriesText;
        } else {
            item.LockedReason1 = string.Empty;
            item.LockedReason2 = string.Empty;
        }
        return disabled;
    }

    /// <summary>
    /// Shows the earn-redmins button unless a command center exists and its level is below
    /// min_cc_level_to_view_earn_redmin_button. With no command center object, the button is shown.
    /// </summary>
    public void CheckEarnRedminGUIButton()
    {
        bool show = true;
        if (this.View.CommandCenter != null) {
            int level = (int)DictionaryUtils.GetValueOrDefault(this.View.CommandCenter.Properties, ConfigStrings.level, 0);
            if (level < ConfigConstants.min_cc_level_to_view_earn_redmin_button) {
                show = false;
            }
        }

        FormEarnRedminsButton form = this.FindForm<FormEarnRedminsButton>();
        if (form != null)
        {
            if(show)
            {
                this.ShowForm(form);
            }else{
                this.CloseForm(form);
            }
        }
    }

    /// <summary>
    /// Orders each category by SortId, then by ItemCode when SortIds are equal.
    /// </summary>
    private void SortShopItems()
    {
        foreach (ShopCategory item in shopItems.Keys)
        {
            shopItems[item].Sort((ShopItemDetails l, ShopItemDetails r) =>
            {
                if (l.SortId != r.SortId)
                {
                    return l.SortId.CompareTo(r.SortId);
                }
                return l.ItemCode.CompareTo(r.ItemCode);
            });
        }
    }

    /// <summary>
    /// Sets LastSeenMaxBuildings to the limit this class had under the command-center code last
    /// seen for the item's category. If no code is stored, or it matches the current one, or the
    /// category has no counter entry, the current limit is used.
    /// </summary>
    public void CategoryNewItemsUpdate(ShopItemDetails item)
    {
        int cc_next_level = LibModel.get.Get(ConfigStrings.user, ConfigStrings.upgrades, 40100.ToString());
        int last_seen =  LibModel.get.Get(ConfigStrings.user, ConfigStrings.limit_seen_for_cc, item.OpenedShopCategory.ToString());
        // A stored 0 means nothing has been recorded yet, so the current upgrade code is used
        // instead.
        if(last_seen == 0){
            last_seen = cc_next_level;
        }

        item.LastSeenMaxBuildings = item.MaxBuildingsCurrentLevel;
        if(cc_next_level != 0 && cc_next_level != last_seen && _numberOfAvailableBuildingsPerCategory.ContainsKey(item.OpenedShopCategory))
        {
            string className = item.ItemClass.ToString();
            // Example: current upgrade code A and last-seen code B differ, so the limit is read
            // from B's config entry for this class name, or 0 if that entry is missing.
            Dictionary<string, object> configItem = LibProcessor.GetConfigItemByCode(last_seen);
            if(configItem != null)
            {
                item.LastSeenMaxBuildings = (int)DictionaryUtils.GetValueOrDefault(configItem, className, 0);
            }
        }
    }

    /// <summary>
    /// Re-runs CategoryNewItemsUpdate on every cached item, for example after last-seen codes
    /// change.
    /// </summary>
    public void UpdateShopCategoriesSeen()
    {
        if(shopItems == null){
            return;
        }

        foreach(List<ShopItemDetails> itemList in shopItems.Values)
        {
            foreach (ShopItemDetails child in itemList)
            {
                CategoryNewItemsUpdate(child);
            }
        }
    }

    /// <summary>
    /// Refreshes the store-formatted price when the store knows the IAP code; otherwise the
    /// existing text stays. The item code must have config, since ContainsKey is called on the
    /// result.
    /// </summary>
    public static void UpdateTreasureCost(ShopItemDetails item) {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(item.ItemCode);
        if (config.ContainsKey(ConfigStrings.IapItemCode)) {
            IAPProduct productById = Payments.get.fetchIAPProduct(config[ConfigStrings.IapItemCode] as string);
            if (productById != null) {
                item.TextCost = productById.formatedPriceOrPrice();
                item.HasLocalizedCost = true;
            }
        }
    }

    /// <summary>
    /// Recomputes the class 80100 price from config CostProgressive and the current count: 0 once
    /// the max-level limit is reached, otherwise the entry at the built count. The config array
    /// must exist and be long enough, because this path indexes it without checks.
    /// </summary>
    public static void UpdateDroneBayCost (ShopItemDetails item)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(item.ItemCode);
        int dronesCount = LibModel.get.Get(ConfigStrings.user, ConfigStrings.buildings, 80100.ToString());

        if (dronesCount >= item.MaxBuildingsMaxLevel)
        {
            item.ItemCost.Value = 0;
        } else {
            if (dronesCount == 0)
            {
                item.ItemCost.Value = int.Parse((config [ConfigStrings.CostProgressive] as string [])[0]);

            } else {
                item.ItemCost.Value = int.Parse((config [ConfigStrings.CostProgressive] as string[])[dronesCount]);
            }
        }
    }

    /// <summary>
    /// Returns true, meaning disabled, only when an error from the shield action has code "shield
    /// is not available now"; any other error or no error leaves it enabled.
    /// </summary>
    public static bool UpdateShieldAvailability (ShopItemDetails item)
    {
        BuyShieldAction action = new BuyShieldAction(item.ItemCode);
        string error = action.Execute (true, true, true, true);
        if (!string.IsNullOrEmpty (error)) {
            foreach (KeyValuePair<string, object> obj in action.errors) {

                Dictionary<string, object> errorCode = obj.Value as Dictionary<string, object>;
                if (errorCode != null && DictionaryUtils.GetValueOrDefault(errorCode, ConfigStrings.code, string.Empty).ToString()
                    == "shield is not available now") 
                {
                    return true;
                }
            }
            return false;//returns false if action.errors do not contain an error with code "shield is not available now"

        } else {
            return false;//returns false if action.Execute not return error
        }

    }

    /// <summary>
    /// Returns true to disable a resource purchase when gold ore is not yet allowed at the current
    /// command-center level, or when the purchase would exceed a storage or collector limit. It
    /// also refreshes the spice price as a side effect.
    /// </summary>
    public static bool UpdateBuyResourceItem(ShopItemDetails item)
    {
        Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(item.ItemCode);
        
        int commandCenterLevel = LibProcessor.get.current_view_cc_level();
        if (config == null)
        {
            // Returns before the ItemCost refresh, so an item without config keeps its old price
            // and stays enabled.
            return false;
        }
        bool isGoldOre = DictionaryUtils.GetValueOrDefault(config, ConfigStrings.Resource, string.Empty).ToString() == ResourceType.gold_ore.ToString();
        // The gold ore check comes first, so below the required level the item is disabled and its
        // price is not refreshed.
        if (isGoldOre && commandCenterLevel < ConfigConstants.gold_ore_storage_cc_level)
        {
            return true;
        }
        
        BuyResourceAction action = new BuyResourceAction (item.ItemCode);
        string error = action.Execute (true, true, true, true);
        item.ItemCost = new CostValueType(action.SpiceNeeded, ResourceType.spice);
        // Takes the first error that is not about insufficient resources, so lacking spice alone
        // does not disable the item.
        Dictionary <string, object> errorCode = action.GetFirstNonInsufficientResourceErrorOrFirst ();
        string errorCodeStr = action.ErrorCode (errorCode);
        if (!string.IsNullOrEmpty (error)) {
            return errorCodeStr == "storage or collector limit reached" 
            || errorCodeStr == "can't get more than limit";
            
        } else {
            return false;
        }
    }
    /// <summary>
    /// Get the max code of command center
    /// </summary>
    /// <returns></returns>
    private int GetCommandCenterMaxCode()
    {
        // Scans every config item; ones without a dictionary, class_id or classes, or tagged
        // "pirates", are skipped. Among class 40100 entries it keeps the code with the highest
        // level; on equal levels the first one seen wins, and 0 is returned when none match.
        Dictionary<string, object> configItems = Config.get.Value<Dictionary<string, object>>(ConfigStrings.items);

        int level = 0;
        int code = 0;
        foreach (KeyValuePair<string, object> child in configItems)
        {
            Dictionary<string, object> childDic = child.Value as Dictionary<string, object>;
            string[] classes = DictionaryUtils.GetValueOrDefault(childDic, ConfigStrings.classes, null) as string[];
            if (childDic == null || !childDic.ContainsKey(ConfigStrings.class_id) || classes == null || Array.IndexOf(classes, "pirates") != -1)
            {
                continue;
            }
            else
            {
                if ((int)DictionaryUtils.GetValueOrDefault(childDic, ConfigStrings.class_id, 0) != 40100)
                {
                    continue;
                }

                int newLevel = (int)DictionaryUtils.GetValueOrDefault(childDic, ConfigStrings.level, 0);
                if (newLevel > level)
                {
                    level = newLevel;
                    code = int.Parse(child.Key);
                }
            }
        }
        return code;
    }

    public void CheckNewShopBuildingsCount()
    {
        // Hack: if at loading has been NETWORK_LOST error, just update shop counter, leave this function without side effect from
        // LibModel.get.Get(ConfigStrings.user, ConfigStrings.upgrades , ConfigStrings.command_center_code.ToString()) function. 
        if (!LibModel.get.TutorialCompleted())
        {
            // Pushes the current total to the button without recounting.
            UpdateShopCounter();
            return;
        }

        // The total and each per-category count are rebuilt from scratch from shopItems on every
        // call.
        _totalNumberOfAvailableShopBuildings = 0;
        int ccNextLevel = LibModel.get.Get(ConfigStrings.user, ConfigStrings.upgrades, 40100.ToString());
        
        for (int i = 0; i < _categoriesWithCounters.Length; i++){
            ShopCategory category = _categoriesWithCounters[i];

            // Categories not in the cache, for example before InitShopForm runs, contribute
            // nothing and get no entry.
            if (!shopItems.ContainsKey(category))
            {
                continue;
            }

            if(!_numberOfAvailableBuildingsPerCategory.ContainsKey(category)){
                _numberOfAvailableBuildingsPerCategory.Add(category, 0);
            }
            int categoryCount = 0;

            _numberOfAvailableBuildingsPerCategory[category] = 0;

            foreach(ShopItemDetails child in shopItems[category]){
                
                // Free slots are limit minus built count per item and are not clamped, so a class
                // built beyond its current limit lowers the total.
                categoryCount = child.MaxBuildingsCurrentLevel - child.BuildingsCount;
                // Class 20100 adds at most 1, however many slots are free.
                if(categoryCount > 0 && child.ItemClass == 20100){
                    categoryCount = 1;
                }
                _totalNumberOfAvailableShopBuildings += categoryCount;
                _numberOfAvailableBuildingsPerCategory[category] += categoryCount;
            }
        }
        UpdateShopCounter();
    }

    /// <summary>
    /// Copies the cached total onto the shop button if the form is loaded.
    /// </summary>
    private void UpdateShopCounter()
    {
        FormShopButton formShopButton = this.FindForm<FormShopButton>();
        if (formShopButton != null)
        {
            formShopButton.SetNumberOfAvailableShopBuildings(_totalNumberOfAvailableShopBuildings);
        }
    }
    
    /// <summary>
    /// Adjusts by one without recounting; the next CheckNewShopBuildingsCount replaces the value.
    /// </summary>
    public void DecrementShopCounter()
    {
        --_totalNumberOfAvailableShopBuildings;
        UpdateShopCounter();
    }

    public void IncrementShopCounter()
    {
        ++_totalNumberOfAvailableShopBuildings;
        UpdateShopCounter();
    }

    /// <summary>
    /// Order matters here. Collectors get staggered counters before the bubble check, and the shop
    /// cache is built before the counter that reads it. UpdateCampaignCounter and JimCall read
    /// quest lists that InitTasks fills when task-related forms are added.
    /// </summary>
    public override void SetupTool()
    {
        base.SetupTool();
        InitCollectors();
        CheckCollectBubbles();
        InitShopForm();
        CheckNewShopBuildingsCount();
        PrepareOrderUnitsForm();
        PrepareLaboratoryResearchForm();
        ExecuteQuestOnStart();
        ConnectToSquad();
        HistoryLoadedHandler();
        UpdateUnitsReinforceIndicatorAndButton();
        UpdateShipReinforceIndicatorAndButton();
        UpdateCampaignCounter();
        // Runs last so the recommendation check sees quests and the shop cache in their set-up
        // state.
        JimCall();
    }
    //check if recommendation jim should be called
    public void JimCall()
    {
        // Only one delayed recommendation timer runs at a time.
        if (_jimCallingJob != null && _jimCallingJob.running)
        {
            return;
        }

        FormRecommendAchButton achievementsRecommended = FindForm<FormRecommendAchButton>();
        // No recommendation before the tutorial ends, with a zero delay, without the button form,
        // or while the button is already shown.
        if (!LibModel.get.TutorialCompleted() || ConfigConstants.jim_call_delay == 0 || 
            achievementsRecommended == null || achievementsRecommended.Widget.Active)
        {
            return;
        }

        // Without a started recommended quest, the button is hidden and no timer starts.
        if(GetRecommendedAchievement() == null)
        {
            CloseForm(achievementsRecommended);
            return;
        }

        _jimCallingJob = new Job(JohnCallingRoutine());
    }

    /// <summary>
    /// Hides a visible recommendation button for players at level 4 or below when the offer is no
    /// longer valid. It is invalid when there is no recommended quest, no dialog config, the quest
    /// was already opened, or RecommendedActionCanBeDone fails.
    /// </summary>
    internal void CheckJimCall()
    {
        if(!UserInfo.isInstantinated || UserInfo.get.level > 4 || !LibModel.isInstantinated || !LibModel.get.TutorialCompleted())
        {
            return;
        }
        FormRecommendAchButton achievementsRecommended = FindForm<FormRecommendAchButton>();
        if (achievementsRecommended == null || !achievementsRecommended.Widget.Active)
        {
            return;
        }

        QuestDetails currentRecommendedAchievement = GetRecommendedAchievement();
        if(currentRecommendedAchievement == null || LibProcessor.GetConfigRecAchDialogByCode(currentRecommendedAchievement.Id) == null || 
            _lastRecommendedIdClicked == currentRecommendedAchievement.Id || !RecommendedActionCanBeDone(currentRecommendedAchievement.Id))
        {
            CloseForm(achievementsRecommended);
        }
    }

    /// <summary>
    /// Returns the first quest in _quests that is both recommended and Started, or null.
    /// </summary>
    private QuestDetails GetRecommendedAchievement()
    {
        return _quests.Find(q => q.IsRecommended && q.Status == QuestStatus.Started);
    }

    /// <summary>
    /// Waits jim_call_delay seconds of real time, so time scale does not affect it, then repeats
    /// the CheckJimCall conditions before showing the button.
    /// </summary>
    private IEnumerator JohnCallingRoutine()
    {
        float startedAt = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startedAt < ConfigConstants.jim_call_delay)
        {
            yield return null;
        }
        //checking if recommended achievements could be called
        QuestDetails currentRecommendedAchievement = GetRecommendedAchievement();
        if(currentRecommendedAchievement == null || LibProcessor.GetConfigRecAchDialogByCode(currentRecommendedAchievement.Id) == null || 
            _lastRecommendedIdClicked == currentRecommendedAchievement.Id || !RecommendedActionCanBeDone(currentRecommendedAchievement.Id))
        {
            CloseForm(FindForm<FormRecommendAchButton>());
            yield break;
        }

        ShowForm(FindForm<FormRecommendAchButton>());
    }
    // check if recommendation can be done, if not - jim should not visit
    private bool RecommendedActionCanBeDone(int recommendedId)
    {
        // Reads the arrow target from the recommendation dialog config; a missing class id reads
        // -1, and move_to_obj defaults to true.
        Dictionary<string, object> recAchPhrase = LibProcessor.GetConfigRecAchDialogByCode(recommendedId);
        int arrowClassId = (int)DictionaryUtils.GetValueOrDefault(recAchPhrase, ConfigStrings.arrow_class_id, -1);
        string arrowAction = DictionaryUtils.GetValueOrDefault(recAchPhrase, ConfigStrings.arrow_action, string.Empty).ToString();
        bool moveToObj = (bool)DictionaryUtils.GetValueOrDefault(recAchPhrase, ConfigStrings.move_to_obj, true);

        View.ResetHighlightClassAndAction();
        // The view highlight is set before the checks, and every exit path below resets it.
        View.SetHighlightClassAndAction(arrowClassId, arrowAction);
        
        // Build recommendations are tested by executing a BuildAction on the next free object id
        // for the first shop item of the target class; class 51100 is excluded from this test.
        if (arrowClassId != 51100 && arrowAction == "build")   // not Komandosh ship 
        {
            
            if (shopItems != null)
            {
                ShopItemDetails shopItem = null;
                foreach (KeyValuePair<ShopCategory, List<ShopItemDetails>> child in shopItems)
                {
                    shopItem = child.Value.Find(delegate (ShopItemDetails i)
                    {
                        return i.ItemClass == arrowClassId;
                    });

                    if (shopItem != null)
                    {
                        break;
                    }
                }

                // When no shop item has the target class, for example with an empty cache, nothing
                // is tested and the method falls through to return true.
                if (shopItem != null)
                {
                    BuildAction action = new BuildAction(shopItem.ItemCode, View.LastObjectId + 1, 0, 0, View.LastObjectId + 1, 0, false);
                    string error = action.Execute(true, true, true, true);
                    View.ResetHighlightClassAndAction();
                    return string.IsNullOrEmpty(error);
                }
            }
        } else if (moveToObj && arrowAction == "upgrade")
        {
            // Searches for an object of the highlighted class. The max_level flag from the dialog
            // config is passed on, and the result lands in View.TargetMapObj.
            View.SearchObjectToHighlight(true, (bool)DictionaryUtils.GetValueOrDefault(recAchPhrase, ConfigStrings.max_level, false));
            if (View.TargetMapObj != null)
            {
                FactoryBuilderMapObject tmp = View.TargetMapObj as FactoryBuilderMapObject;
                UpgradeAction action;
                // For a factory that has a research center, the upgrade is checked on the research
                // center rather than on the factory itself.
                if (tmp != null && tmp.ResearchCenter != null)
                {
                    action = new UpgradeAction(tmp.ResearchCenter.Code, tmp.ResearchCenter.State, tmp.ResearchCenter.ObjectId);
                } else {
                    action = new UpgradeAction(View.TargetMapObj.Code, View.TargetMapObj.State, View.TargetMapObj.ObjectId);
                }
                string error = action.Execute(true, true, true, true);
                View.ResetHighlightClassAndAction();
                return string.IsNullOrEmpty(error);
            }
        }
        View.ResetHighlightClassAndAction();
        // Recommendations of other kinds are treated as doable.
        return true;
    }
    
    public override void AddForm(string type)
    {
        // While the tutorial flies the camera at start, forms are registered hidden;
        // CutSceneCompletedHandler shows them later.
        bool isFlyOn = !LibModel.get.TutorialCompleted() && LibModel.get.FlyOnStart();
        // Each branch registers one form type: it subscribes handlers, adds the form to Forms,
        // shows it unless isFlyOn, and refreshes its state. Every handler added here has a
        // matching removal in RemoveAllForms, and both must be changed together.
        if (type == typeof(FormResources).Name)
        {
            FormResources formResources = GUIBehaviour.get.FindForm<FormResources>();
            // Most branches use FindForm's result without a null check, so the form must already
            // be loaded when AddForm is called for it.
            formResources.OnBuySpiceCallback += BuySpiceHandler;

            formResources.OnIconMineralsClicked += OnClickedForPopupHandler;
            formResources.OnIconUraniumClicked += OnClickedForPopupHandler;
            formResources.OnIconGoldOreClicked += OnClickedForPopupHandler;
            formResources.OnIconGemsClicked += OnClickedForPopupHandler;

            Forms.Add(formResources);
            if (!isFlyOn)
            {
                ShowForm(formResources);
            }
            formResources.UpdateWidgets();
        }
        else if (type == typeof(FormShopButton).Name)
        {
            FormShopButton formShopButton = GUIBehaviour.get.FindForm<FormShopButton>();
            formShopButton.ShopHandler += OnShop;
            Forms.Add(formShopButton);
            if (!isFlyOn)
            {
                ShowForm(formShopButton);
            }
            // The counter is computed after the button is shown, from whatever shopItems holds at
            // this point.
            CheckNewShopBuildingsCount();
        }
        else if (type == typeof(FormBattleButton).Name)
        {
            FormBattleButton formBattleButton = GUIBehaviour.get.FindForm<FormBattleButton>();
            formBattleButton.BattleCallback += OnBattle;
            Forms.Add(formBattleButton);
            // Unseen attacks are counted before the button is shown; the grey state follows from
            // the PvP check.
            CheckNewAttacks();
            UpdateBattleButton();
            if (!isFlyOn)
            {
                ShowForm(formBattleButton);
            }
        }
        else if (type == typeof(FormMessages).Name)
        {
            FormMessages formMessages = GUIBehaviour.get.FindForm<FormMessages>();            
            Forms.Add(formMessages);
            if (!isFlyOn)
            {
                ShowForm(formMessages);
            }
            
        }
        else if (type == typeof(FormDron).Name)
        {
            FormDron formDrons = GUIBehaviour.get.FindForm<FormDron>();
            formDrons.OnMoreDronesCallback += OpenDronesCategoryHandler;
            formDrons.OnIconDronClicked += OnClickedForPopupHandler;
            Forms.Add(formDrons);
            if (!isFlyOn)
            {
                ShowForm(formDrons);
            }
            formDrons.UpdateWidgets();
        }
        else if (type == typeof(FormPlayer).Name)
        {
            FormPlayer formPlayer = GUIBehaviour.get.FindForm<FormPlayer>();
            formPlayer.OnIconLvlClicked += OnClickedForPopupHandler;
            formPlayer.OnIconFameClicked += OnClickedForPopupHandler;

            Forms.Add(formPlayer);
            if (!isFlyOn)
            {
                ShowForm(formPlayer);
            }
            formPlayer.Reset();
            UpdateFormPlayer();
        }
        else if (type == typeof(FormFriendsButton).Name)
        {
            FormFriendsButton formFriendsButton = GUIBehaviour.get.FindForm<FormFriendsButton>();
            formFriendsButton.FriendsCallback += OnFriendsHandler;
            Forms.Add(formFriendsButton);
            if (!isFlyOn)
            {
                ShowForm(formFriendsButton);
            }
        }
        else if (type == typeof(FormTasksButton).Name)
        {
            FormTasksButton formTasksButton = GUIBehaviour.get.FindForm<FormTasksButton>();
            formTasksButton.TasksCallback += OnTasksHandler;
            Forms.Add(formTasksButton);
            if(!isFlyOn)
            {
                ShowForm(formTasksButton);
            }

            // The counter is set to -1 first, then InitTasks builds the quest lists that
            // CheckUnrewardedAchievements counts.
            formTasksButton.SetAchievementsCounter(-1);
            InitTasks();
            CheckUnrewardedAchievements();
        }
        else if (type == typeof(FormCampaignButton).Name)
        {
            // With the asteroid campaign feature on, the campaign button is not registered at all.
            if (Feature.AsteroidCampaign() == true)
                return;

            FormCampaignButton formCampaignButton = GUIBehaviour.get.FindForm<FormCampaignButton>();
            formCampaignButton.CampaignCallback += OnCampaignHandler;
            Forms.Add(formCampaignButton);
            if(!isFlyOn)
                ShowForm(formCampaignButton);

            // InitTasks runs only once however many forms call it, thanks to _tasksInited.
            InitTasks();
        }
        else if(type == typeof(FormShield).Name)
        {
            FormShield formShield = GUIBehaviour.get.FindForm<FormShield>();
            formShield.OpenShieldCallback += OpenShieldHandler;
            formShield.OnIconShieldClicked += OnClickedForPopupHandler;
            Forms.Add(formShield);
            if(!isFlyOn)
            {
                ShowForm(formShield);
            }
            CheckShieldTime();
        }
        else if(type == typeof(FormRanksButton).Name)
        {
            FormRanksButton formRanksButton = GUIBehaviour.get.FindForm<FormRanksButton>();
            formRanksButton.RanksButtonCallback += OnRanks;
            Forms.Add(formRanksButton);
            if(!isFlyOn)
            {
                ShowForm(formRanksButton);
            }
        }
        else if(type == typeof(FormBuyForSpice).Name)
        {
            FormBuyForSpice formBuyForSpice = GUIBehaviour.get.FindForm<FormBuyForSpice>();
            formBuyForSpice.OnCloseClickedCallback += CloseBuyForSpiceHandler;
            formBuyForSpice.OnBuySpiceCallback += BuyForSpiceHandler;
            Forms.Add(formBuyForSpice);
        }
        else if(type == typeof(FormLastAttacks).Name)
        {
            FormLastAttacks formLastAttacks = GUIBehaviour.get.FindForm<FormLastAttacks>();
            formLastAttacks.OnCloseClickedCallback += CloseLastAttacksFormHandler;            
            Forms.Add(formLastAttacks);
            // The form is shown here only if unseen, unlisted attacks exist.
            InitLastAttacksForm();
        }
        else if(type == typeof(FormSettingsButton).Name)
        {
            FormSettingsButton formSettingsButton = GUIBehaviour.get.FindForm<FormSettingsButton>();
            formSettingsButton.SettingButtonClickedCallback += OnSettings;
            Forms.Add(formSettingsButton);
            if(!isFlyOn)
            {
                ShowForm(formSettingsButton);
            }
        }
        else if(type == typeof(FormUnitsLimit).Name)
        {
            FormUnitsLimit formUnitsLimit = GUIBehaviour.get.FindForm<FormUnitsLimit>();
            formUnitsLimit.ReinforceAllClickedCallback += ReinforceAllClickHandler;
            formUnitsLimit.OnIconShipClicked += OnClickedForPopupHandler;
            formUnitsLimit.OnIconArmyClicked += OnClickedForPopupHandler;
            formUnitsLimit.EnergyReinforceAllClickedCallback += EnergyReinforceAllClickHandler;
            Forms.Add(formUnitsLimit);
            if(!isFlyOn)
            {
                ShowForm(formUnitsLimit);
            }
            // Units built and max energy are set before UpdateWidgets redraws the form.
            formUnitsLimit.UnitsBuilt = GetUnitsBuilt();
            formUnitsLimit.MaxEnergy = GetMaxEnergy();
            formUnitsLimit.UpdateWidgets();
        }
        else if (type == typeof(FormEarnRedmins).Name)
        {
            // Both earn-redmins forms are skipped entirely when the feature is off.
            if (Feature.EarnRedmine() == false)
                return;

            FormEarnRedmins formEarnRedmins = GUIBehaviour.get.FindForm<FormEarnRedmins>();
            Forms.Add(formEarnRedmins);
            InitTasks();
        }
        else if (type == typeof(FormEarnRedminsButton).Name)
        {
            if (Feature.EarnRedmine() == false)
                return;

            FormEarnRedminsButton formEarnRedminsButton = GUIBehaviour.get.FindForm<FormEarnRedminsButton>();
            formEarnRedminsButton.EarnRedminsCallback += OnEarnRedminsHandler;
            Forms.Add(formEarnRedminsButton);

            if(!isFlyOn)
            {
                // Visibility is decided by the command-center level check rather than shown
                // directly.
                CheckEarnRedminGUIButton();
            }

            formEarnRedminsButton.SetAchievementsCounter(-1);
            InitTasks();
            CheckUnrewardedSocialAchievements();
        }
        else if (type == typeof(FormRecommendAchButton).Name)
        {
            FormRecommendAchButton formRecommendAchButton = GUIBehaviour.get.FindForm<FormRecommendAchButton>();
            formRecommendAchButton.Clicked += OnRecommendAchButtonClickedHandler;
            Forms.Add(formRecommendAchButton);
        }
        else if (type == typeof(FormSquadButton).Name)
        {
            FormSquadButton formSquadButton = GUIBehaviour.get.FindForm<FormSquadButton>();
            formSquadButton.SquadCallback += OnSquadHandler;
            formSquadButton.UpdateMessagesCounter(0);
            Forms.Add(formSquadButton);
            UpdateSquadButton();
            if (!isFlyOn)
            {
                ShowForm(formSquadButton);
            }
        }
        else if (type == typeof(FormCutScene).Name)
        {
            // The in-builder cut scene is not used with tutor_version 1 or when the Intro feature
            // is on.
            if (ConfigConstants.tutor_version == 1 || Feature.Intro())
            {
                return;
            }
            FormCutScene formCutScene = GUIBehaviour.get.FindForm<FormCutScene>();
            Forms.Add(formCutScene);
            if (LibModel.get.CutSceneInBuilder())
            {
                ShowForm(formCutScene);
            }
            formCutScene.CutScene = LibModel.get.ShowCutScene();
            // Touch and GUI are locked before the completion handler is attached;
            // CutSceneCompletedHandler unlocks them and shows the main forms.
            CutSceneStarted();
            formCutScene.AnimationCompleted += CutSceneCompletedHandler;
        }
        else if (type == typeof(FormMessageForBeginners).Name)
        {
            if(!Feature.BeginnersHelpLimitMessage())
                return;
            FormMessageForBeginners formMessageForBeginners = GUIBehaviour.get.FindForm<FormMessageForBeginners>();
            formMessageForBeginners.OnClose += FormBeginnersHelpClose;
            formMessageForBeginners.OnOk += FormBeginnersHelpOk;
            Forms.Add(formMessageForBeginners);
        }
        else if (type == typeof(FormWebSettingsButton).Name)
        {
            FormWebSettingsButton formWebSettingsButton = GUIBehaviour.get.FindForm<FormWebSettingsButton>();

            if (formWebSettingsButton != null)
            {
                formWebSettingsButton.FullScreenButtonClickedCallback += FullScreenHandler;
                formWebSettingsButton.OnSoundControlButtonClickedCallback += OnSoundControlButtonClickedHandler;                
                Forms.Add(formWebSettingsButton);
                if (!isFlyOn)
                {
                    ShowForm(formWebSettingsButton);
                }
            }
        }
        else if (type == typeof(FormMessageInputYesNo).Name)
        {
            FormMessageInputYesNo formMessageInputYesNo = GUIBehaviour.get.FindForm<FormMessageInputYesNo>();
            formMessageInputYesNo.OnApplyCallback += MessageInputApplyHandler;
            formMessageInputYesNo.OnCancelCallback += MessageInputCancelHandler;
            Forms.Add(formMessageInputYesNo);
        }
        else if (type == typeof(FormMessageBox).Name)
        {
            FormMessageBox formMessageBox = GUIBehaviour.get.FindForm<FormMessageBox>();
            formMessageBox.OnClose += CloseMessageBoxHandler;
            formMessageBox.OnOk += OnOkMessageBoxHandler;
            Forms.Add(formMessageBox);
        }
        else if (type == typeof(FormInboxButton).Name) {
            FormInboxButton formInboxButton = GUIBehaviour.get.FindForm<FormInboxButton>();
            formInboxButton.InboxCallback += OnInboxHandler;
            Forms.Add(formInboxButton);
            UpdateInboxCounter();
            if (!isFlyOn) {
                ShowForm(formInboxButton);
            }
        }
        else if (type == typeof(FormSkipTutorial).Name) {
            // The skip-tutorial form is registered only during an unfinished tutorial and not for
            // tutor_version 1.
            if (ConfigConstants.tutor_version == 1 || LibModel.get.TutorialCompleted()) {
                return;
            }
            FormSkipTutorial formSkipTutorial = GUIBehaviour.get.FindForm<FormSkipTutorial>();
            formSkipTutorial.SkipClickedCallback += SkipTutorialClickedHandler;
            Forms.Add(formSkipTutorial);

            if (!Feature.Intro())
            {
                // Without the Intro feature, the form appears after a fixed wait; with it,
                // IntroCompletedHandler shows it.
                _showSkipTutorialJob = new Job(ShowSkipTutorialForm());
            }
        }
        else if (type == typeof(FormMessageBoxYesNo).Name) {
            // The yes/no box is registered only while the tutorial is unfinished; it carries the
            // skip-tutorial question.
            if (LibModel.get.TutorialCompleted()) {
                return;
            }
            FormMessageBoxYesNo formMessageBoxYesNo = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
            formMessageBoxYesNo.YesCallback += YesHandler;
            formMessageBoxYesNo.NoCallback += CloseMessageBoxYesNo;
            Forms.Add(formMessageBoxYesNo);
        }
    }

    /// <summary>
    /// Requests the standard set of forms in a fixed order. FormCutScene, FormSkipTutorial,
    /// FormMessageBoxYesNo and FormWebSettingsButton are not in this list and are registered only
    /// through direct AddForm calls.
    /// </summary>
    public override void AddAllForms()
    {
        AddForm(typeof(FormResources).Name);
        AddForm(typeof(FormShopButton).Name);
        AddForm(typeof(FormBattleButton).Name);
        AddForm(typeof(FormMessages).Name);
        AddForm(typeof(FormDron).Name);
        AddForm(typeof(FormPlayer).Name);
        AddForm(typeof(FormFriendsButton).Name);
        AddForm(typeof(FormTasksButton).Name);
        AddForm(typeof(FormCampaignButton).Name);
        AddForm(typeof(FormShield).Name);
        AddForm(typeof(FormRanksButton).Name);
        AddForm(typeof(FormRecommendAchButton).Name);
        AddForm(typeof(FormBuyForSpice).Name);
        AddForm(typeof(FormLastAttacks).Name);
        AddForm(typeof(FormSettingsButton).Name);
        AddForm(typeof(FormUnitsLimit).Name);
        AddForm(typeof(FormEarnRedmins).Name);
        AddForm(typeof(FormEarnRedminsButton).Name);
        AddForm(typeof(FormSquadButton).Name);
        AddForm(typeof(FormMessageForBeginners).Name);
        AddForm(typeof(FormMessageInputYesNo).Name);
        AddForm(typeof(FormMessageBox).Name);
        AddForm(typeof(FormInboxButton).Name);
    }

    private void FullScreenHandler()
    {
        // Toggles fullscreen when the web settings button is pressed.
        FullScreenManager.get.ToggleFullscreen();
    }

    /// <summary>
    /// Detaches every handler that AddForm attached, for each form that is still loaded.
    /// </summary>
    public override void RemoveAllForms()
    {
        PureForm form = FindForm<FormBattleButton>();
        if (form != null)
        {
            (form as FormBattleButton).BattleCallback -= OnBattle;
        }

        form = FindForm<FormResources>();
        if (form != null)
        {
            FormResources formResources = form as FormResources;
            formResources.OnBuySpiceCallback -= BuySpiceHandler;

            formResources.OnIconMineralsClicked -= OnClickedForPopupHandler;
            formResources.OnIconUraniumClicked -= OnClickedForPopupHandler;
            formResources.OnIconGoldOreClicked -= OnClickedForPopupHandler;
            formResources.OnIconGemsClicked -= OnClickedForPopupHandler;
        }
        form = FindForm<FormShopButton>();
        if (form != null)
        {
            (form as FormShopButton).ShopHandler -= OnShop;
        }

        form = FindForm<FormSettingsButton>();
        if(form != null)
        {
            (form as FormSettingsButton).SettingButtonClickedCallback -= OnSettings;
        }
        form = FindForm<FormDron>();
        if (form != null)
        {
            FormDron formDrons = form as FormDron;
            formDrons.OnMoreDronesCallback -= OpenDronesCategoryHandler;

            formDrons.OnIconDronClicked -= OnClickedForPopupHandler;
        }

        form = FindForm<FormPlayer>();
        if (form != null)
        {
            (form as FormPlayer).OnIconLvlClicked -= OnClickedForPopupHandler;
            (form as FormPlayer).OnIconFameClicked -= OnClickedForPopupHandler;
        }
        form = FindForm<FormBuyForSpice>();
        if (form != null)
        {
            (form as FormBuyForSpice).OnCloseClickedCallback -= CloseBuyForSpiceHandler;
            (form as FormBuyForSpice).OnBuySpiceCallback -= BuyForSpiceHandler;
        }        
        form = FindForm<FormFriendsButton>();
        if (form != null)
        {
            (form as FormFriendsButton).FriendsCallback -= OnFriendsHandler;
        }
        form = FindForm<FormTasksButton>();
        if(form != null)
        {
            (form as FormTasksButton).TasksCallback -= OnTasksHandler;
        }
        
        form = FindForm<FormCampaignButton>();
        if(form != null)
        {
            (form as FormCampaignButton).CampaignCallback -= OnCampaignHandler;
        }
        form = FindForm<FormRanksButton>();
        if(form != null)
        {
            (form as FormRanksButton).RanksButtonCallback -= OnRanks;
        }
        form = FindForm<FormRecommendAchButton>();
        if(form != null)
        {
            (form as FormRecommendAchButton).Clicked -= OnRecommendAchButtonClickedHandler;
        }
        form = FindForm<FormShield>();
        if(form != null)
        {
            FormShield formShield = form as FormShield;
            formShield.OpenShieldCallback -= OpenShieldHandler;
            formShield.OnIconShieldClicked -= OnClickedForPopupHandler;
        }
        form = FindForm<FormLastAttacks>();
        if(form != null)
        {
            (form as FormLastAttacks).OnCloseClickedCallback -= CloseLastAttacksFormHandler;
        }        
        form = FindForm<FormUnitsLimit>();
        if(form != null)
        {
            FormUnitsLimit formUnitsLimit = form as FormUnitsLimit;
            formUnitsLimit.OnIconShipClicked -= OnClickedForPopupHandler;
            formUnitsLimit.OnIconArmyClicked -= OnClickedForPopupHandler;
            formUnitsLimit.ReinforceAllClickedCallback -= ReinforceAllClickHandler;
            formUnitsLimit.EnergyReinforceAllClickedCallback -= EnergyReinforceAllClickHandler;
        }
        form = FindForm<FormSquadButton>();
        if(form != null)
        {
            (form as FormSquadButton).SquadCallback -= OnSquadHandler;
        }
        form = FindForm<FormEarnRedminsButton>();
        if (form != null)
        {
            (form as FormEarnRedminsButton).EarnRedminsCallback -= OnEarnRedminsHandler;
        }
        form = FindForm<FormMessageForBeginners>();
        if (form != null)
        {
            (form as FormMessageForBeginners).OnClose -= FormBeginnersHelpClose;
            (form as FormMessageForBeginners).OnOk -= FormBeginnersHelpOk;
        }
        form = FindForm<FormWebSettingsButton>();
        if (form != null)
        {
            (form as FormWebSettingsButton).FullScreenButtonClickedCallback -= FullScreenHandler;
            (form as FormWebSettingsButton).OnSoundControlButtonClickedCallback -= OnSoundControlButtonClickedHandler;
        }
        FormMessageBox formMessageBox = FindForm<FormMessageBox>();
        if (formMessageBox != null)
        {
            formMessageBox.OnOk -= OnOkMessageBoxHandler;
            formMessageBox.OnClose -= CloseMessageBoxHandler;
        }
        FormMessageInputYesNo formMessageInputYesNo = FindForm<FormMessageInputYesNo>();
        if (formMessageInputYesNo != null)
        {
            formMessageInputYesNo.OnApplyCallback -= MessageInputApplyHandler;
            formMessageInputYesNo.OnCancelCallback -= MessageInputCancelHandler;
        }
        form = FindForm<FormInboxButton>();
        if (form != null)
        {
            (form as FormInboxButton).InboxCallback -= OnInboxHandler;
        }
        FormCutScene formCutScene = FindForm<FormCutScene>();
        if (formCutScene != null)
        {
            formCutScene.AnimationCompleted -= CutSceneCompletedHandler;
        }
        FormSkipTutorial formSkipTutorial = FindForm<FormSkipTutorial>();
        if (formSkipTutorial != null)
        {
            formSkipTutorial.SkipClickedCallback -= SkipTutorialClickedHandler;
            // Also stops the skip form's animation, which ShowSkipTutorial started.
            formSkipTutorial.StopAnimation();
        }
        FormMessageBoxYesNo formMessageBoxYesNo = FindForm<FormMessageBoxYesNo>();
        if (formMessageBoxYesNo != null)
        {
            formMessageBoxYesNo.YesCallback -= YesHandler;
            formMessageBoxYesNo.NoCallback -= CloseMessageBoxYesNo;
        }
    }
    
    /// <summary>
    /// Hides the button and kills the pending timer, then opens the dialog tool for the current
    /// recommendation. Its id is recorded first so the same recommendation is not offered again.
    /// </summary>
    private void OnRecommendAchButtonClickedHandler()
    {
        CloseForm(FindForm<FormRecommendAchButton>());
        JobHelper.kill_job(_jimCallingJob);

        QuestDetails recommendedAchievement = GetRecommendedAchievement();
        if (recommendedAchievement == null)
        {
            return;
        }
        
        _lastRecommendedIdClicked = recommendedAchievement.Id;
        
        RecommendedAchDialogsTool recAchTool = new RecommendedAchDialogsTool(View, recommendedAchievement);
        recAchTool.SetupTool();
        AddChildTool(recAchTool);
    }

    /// <summary>
    /// Waits 13 seconds of scaled game time, so a paused time scale delays it, then shows the skip
    /// form.
    /// </summary>
    private IEnumerator ShowSkipTutorialForm()
    {
        float startTime = Time.time;
        float targetTime = startTime + 13f;
        while (Time.time < targetTime)
        {
            yield return null;
        }
        ShowSkipTutorial();
    }

    /// <summary>
    /// Shows the skip form if it is loaded and starts its animation.
    /// </summary>
    private void ShowSkipTutorial() {
        FormSkipTutorial form = FindForm<FormSkipTutorial>();
        if (form != null) {
            ShowForm(form);
            form.StartAnimation();
        }
    }

    /// <summary>
    /// Reuses the yes/no box with YesParam.SkipTutorial as its parameter, so YesHandler can tell
    /// this question apart from others.
    /// </summary>
    private void SkipTutorialClickedHandler() {
        FormMessageBoxYesNo tmp = FindForm<FormMessageBoxYesNo>();
        if (tmp != null) {
            tmp.SetMessage(
                GlobalConstants.DialogStrings.SkipTutorialTitle, 
                GlobalConstants.DialogStrings.SkipTutorialQuestion, 
                YesParam.SkipTutorial, false, ResourceType.none
            );
            ShowForm(tmp);
        }
    }

    /// <summary>
    /// Only a parameter whose text equals YesParam.SkipTutorial triggers the skip; any other
    /// parameter is ignored.
    /// </summary>
    private void YesHandler(object param) {
        if (param != null && param.ToString() == YesParam.SkipTutorial.ToString()) {
            OnSkipTutorial();
        }
    }
    
    private void CloseMessageBoxYesNo()
    {
        CloseForm(FindForm<FormMessageBoxYesNo>());
    }

    private void OnSkipTutorial() {
        CloseMessageBoxYesNo();
        SkipTutorial();
    }

    /// <summary>
    /// Executes the skip action with false as its first flag, unlike the checks elsewhere that pass
    /// true. The returned error is not inspected; a GP connection check is flagged and the loading
    /// blur is shown.
    /// </summary>
    private void SkipTutorial() {
        SkipTutorialAction action = new SkipTutorialAction();
        
        string error = action.Execute(false, true, true, true);
        
        MapView.CheckGPConnection = true;
        App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, false);
    }

    /// <summary>
    /// The battle button is grey when the PvP availability check returns a non-empty Result; with
    /// the asteroid campaign feature it stays in its default state.
    /// </summary>
    public void UpdateBattleButton()
    {
        FormBattleButton formBattleButton = FindForm<FormBattleButton>();
        if(formBattleButton == null)
        {
            return;
        }

        if (Feature.AsteroidCampaign() == true)
        {
            formBattleButton.SetBattleButtonColor(BTN_VISUAL_GREY_STATE_ENUM.DEFAULT_STATE);
        }else{
            ActionBase action = CheckPVPAvailable();
            if (!string.IsNullOrEmpty(action.Result))
            {
                formBattleButton.SetBattleButtonColor(BTN_VISUAL_GREY_STATE_ENUM.GREY_STATE);
            }else{
                formBattleButton.SetBattleButtonColor(BTN_VISUAL_GREY_STATE_ENUM.DEFAULT_STATE);
            }
        }        
    }

    public void UpdateResourcesForm()
    {
        FormResources formResources = FindForm<FormResources>();
        if(formResources != null)
        {
            formResources.UpdateWidgets();
        }
    }

    /// <summary>
    /// With a squad building present the button stays in its default state. Without one, it turns
    /// grey only for the "command center upgrade level mismatch" error from the build check; other
    /// errors, such as missing resources, leave it in its default state.
    /// </summary>
    public void UpdateSquadButton()
    {
        FormSquadButton formSquadButton = FindForm<FormSquadButton>();
        if(formSquadButton == null)
        {
            return;
        }

        if(View.FindSquad() != null)
        {
            formSquadButton.SetSquadButtonColor(BTN_VISUAL_GREY_STATE_ENUM.DEFAULT_STATE);
        }else{
            ActionBase action = CheckSquadAvailability();
            if (!string.IsNullOrEmpty(action.Result) && 
                action.ErrorCode(action.GetFirstError()) == "command center upgrade level mismatch")
            {
                formSquadButton.SetSquadButtonColor(BTN_VISUAL_GREY_STATE_ENUM.GREY_STATE);
            }else{
                formSquadButton.SetSquadButtonColor(BTN_VISUAL_GREY_STATE_ENUM.DEFAULT_STATE);
            }
        }
    }

    /// <summary>
    /// Locks touch and GUI during a camera-controlled cut scene; the argument is true unless
    /// tutor_version is 1.
    /// </summary>
    private void CutSceneStarted()
    {
        if (LibModel.isInstantinated && LibModel.get.CameraCutSceneControl())
        {
            TouchControl.LockTouchControlAndGUI(ConfigConstants.tutor_version != 1);
        }
    }

    /// <summary>
    /// Unlocks input if the cut scene controlled the camera, then shows all main forms that AddForm
    /// kept hidden.
    /// </summary>
    private void CutSceneCompletedHandler()
    {
        if (LibModel.isInstantinated && LibModel.get.CameraCutSceneControl())
        {
            TouchControl.UnlockTouchControlAndGUI();
        }

        ShowForm(FindForm<FormResources>());
        ShowForm(FindForm<FormShopButton>());
        ShowForm(FindForm<FormBattleButton>());
        ShowForm(FindForm<FormMessages>());
        ShowForm(FindForm<FormDron>());
        ShowForm(FindForm<FormPlayer>());
        ShowForm(FindForm<FormFriendsButton>());
        ShowForm(FindForm<FormTasksButton>());
        ShowForm(FindForm<FormCampaignButton>());
        ShowForm(FindForm<FormShield>());
        ShowForm(FindForm<FormRanksButton>());
        ShowForm(FindForm<FormSettingsButton>());
        ShowForm(FindForm<FormUnitsLimit>());
        ShowForm(FindForm<FormEarnRedminsButton>());
        ShowForm(FindForm<FormSquadButton>());
        ShowForm(FindForm<FormInboxButton>());
    }
    
    /// <summary>
    /// Opens the reinforcement request prompt. The object parameter is ignored; the signature lets
    /// it serve as the after-purchase callback in ReinforcementRequest.
    /// </summary>
    public void SendRequestDonate(object obj)
    {   
        FormMessageInputYesNo formMessageInputYesNo = FindForm<FormMessageInputYesNo>();
        if (formMessageInputYesNo != null)
        {   
            formMessageInputYesNo.SetupForm(GlobalConstants.FormSelectedObjectConstants.RequestNowTitle, 
                GlobalConstants.DialogStrings.Ok, GlobalConstants.DialogStrings.Cancel, 
                GlobalConstants.DialogStrings.NeedsReinforcementUnits, null, true, true, false, false, 0, false);
            ShowForm(formMessageInputYesNo);
        }
    }

    /// <summary>
    /// Starts a reinforcement request when the squad chat is reachable and the squad building is
    /// not full. If a previous request time is recorded, the player is first asked to pay through
    /// RequestNowAction and the prompt opens afterwards; otherwise the prompt opens directly.
    /// </summary>
    public void ReinforcementRequest(MapObject squad)
    {
        bool canConnect = SmartFoxManager.isInstantinated && SmartFoxManager.get.isSquadChatAvailable();
        if (squad is SquadBuilderMapObject && canConnect && LibModel.get.squadId != 0)
        {
            SquadBuilderMapObject squadActual = squad as SquadBuilderMapObject;
            if (squadActual != null && !squadActual.Full())
            {   
                int requestLastTime = squadActual.GetLastRequestTime();
                if (requestLastTime > 0)
                {
                    RequestNowAction action = new RequestNowAction(squadActual.Code, squadActual.State, squadActual.ObjectId);
                    ExecuteRequestNowWithPrompt(action, SendRequestDonate, null);
                } else {
                    SendRequestDonate(null);
                }
            }
        } else if (!canConnect)
        {
            ShowMessage(GlobalConstants.DialogStrings.ConnectingFail, MessageDetailsType.Normal);
        }
    }

    /// <summary>
    /// Refreshes the request buttons on a selection tool or squad tool before closing the prompt,
    /// so their state reflects the cancelled request.
    /// </summary>
    public void MessageInputCancelHandler()
    {
        if (ChildTool is SelectObjectTool)
        {
            (ChildTool as SelectObjectTool).UpdateRequestNowAction("request");
        }
        SquadTool squadTool = GetSquadTool();
        if (squadTool != null)
        {
            squadTool.UpdateRequestsButton();
        }
        CloseForm(FindForm<FormMessageInputYesNo>());
    }

    public void RefreshSoundButton()
    {
        
    }

    /// <summary>
    /// Closes the prompt first through the cancel handler, then sends the request with the entered
    /// text and shows the returned text as a message. The buttons are refreshed again so they
    /// reflect the sent request.
    /// </summary>
    private void MessageInputApplyHandler(string msg)
    {
        MessageInputCancelHandler();

        SquadBuilderMapObject squad = View.FindSquad() as SquadBuilderMapObject;
        // A request is sent only when a squad building exists and at least one is level 1 or
        // higher.
        if (squad != null && SquadBuilderMapObject.AtLeastSquadLevelOneBuilt())
        {
            string error = squad.SendDonateRequest(msg);
            ShowMessage(error, MessageDetailsType.Normal);
        }
        
        if (ChildTool is SelectObjectTool)
        {
            (ChildTool as SelectObjectTool).UpdateRequestNowAction("request");
        }

        SquadTool squadTool = GetSquadTool();
        if (squadTool != null)
        {
            squadTool.UpdateRequestsButton();
        }
    }

    /// <summary>
    /// Finds a SquadTool as the direct child or one level deeper; deeper tools are not searched.
    /// </summary>
    private SquadTool GetSquadTool()
    {
        if (ChildTool is SquadTool)
        {
            return ChildTool as SquadTool;
        }
        if (ChildTool != null && ChildTool.ChildTool is SquadTool)
        {
            return ChildTool.ChildTool as SquadTool;
        }
        return null;
    }
    /// <summary>
    /// Counts inbox messages applied after the timestamp saved under "inbox_last_msg". A missing or
    /// empty value reads as 0, so every message counts.
    /// </summary>
    public void UpdateInboxCounter()
    {
        int newMessageCount = 0;
        if (LibModel.get.InboxActions.Count > 0)
        {
            string lastTimestampStr = PlayerPrefsManager.HasKey("inbox_last_msg") ? PlayerPrefsManager.GetString("inbox_last_msg") : "0";
            long lastTimeStamp = long.Parse(string.IsNullOrEmpty(lastTimestampStr) ? "0" : lastTimestampStr);

            List<SyncData.InboxMessage> newMessages = LibModel.get.InboxActions.FindAll(delegate(SyncData.InboxMessage m){
                return m.applied_at > lastTimeStamp;
            });
            if (newMessages != null)
            {
                newMessageCount = newMessages.Count;
            }
        }

        FormInboxButton formInboxBtn = FindForm<FormInboxButton>();
        if (formInboxBtn != null)
        {
            formInboxBtn.UpdateMessagesCounter(newMessageCount);
        }
    }    

    /// <summary>
    /// Saves the applied_at of InboxActions[0] as the read mark and zeroes the counter. This
    /// matches UpdateInboxCounter only if the first entry carries the latest timestamp.
    /// </summary>
    public void ResetInboxCounterAndSave()
    {
        if (LibModel.get.InboxActions.Count > 0)
        {
            long timestamp = LibModel.get.InboxActions[0].applied_at;
            PlayerPrefsManager.SetString("inbox_last_msg", timestamp.ToString());
        }

        FormInboxButton formInboxBtn = FindForm<FormInboxButton>();
        if (formInboxBtn != null)
        {
            formInboxBtn.UpdateMessagesCounter(0);
        }
    }

    private void OnSoundControlButtonClickedHandler(bool soundOn)
    {
        WebSoundController.SoundOn = soundOn;
    }

    /// <summary>
    /// Returns true for an upgrade highlight when the current command-center limit for the
    /// highlighted class exceeds the number built. Example: limit 3 with 2 built gives true.
    /// Classes 60100 and 50200, widget highlights and non-upgrade actions give false.
    /// </summary>
    protected override bool CanBuildMoreHighlightObjects()
    {
        if (View.HighlightClassId > 0 && View.HighlightAction == "upgrade" && 
            View.HighlightFormsWidgets == null && View.HighlightClassId != 60100 && View.HighlightClassId != 50200)
        {
            Dictionary<string, object> configCommandCenter = GetCurrentCommandCenterConfig();
            int actualCountBuilding = LibModel.get.Get(ConfigStrings.user, ConfigStrings.buildings, View.HighlightClassId.ToString());
            int maxNumberOfBuildings = configCommandCenter != null ? (int) DictionaryUtils.GetValueOrDefault(configCommandCenter, View.HighlightClassId.ToString(), 0) : 0;

            return maxNumberOfBuildings > actualCountBuilding && shopItems != null;

        } else {
            return false;
        }

    }
    
    /// <summary>
    /// When more of the highlighted class can be built, opens the shop category containing it,
    /// scrolled to that class. Otherwise the camera moves to the beginners-help object; the form is
    /// closed in both cases.
    /// </summary>
    private void FormBeginnersHelpOk()
    {
        FormMessageForBeginners tmp = FindForm<FormMessageForBeginners>();
        if (tmp != null)
        {
            View.ResetHighglightFormsAndWidgets();
            if (CanBuildMoreHighlightObjects())
            {
                foreach (KeyValuePair<ShopCategory, List<ShopItemDetails>> item in shopItems)
                {
                    foreach (ShopItemDetails child in item.Value)
                    {
                        if (child.ItemClass == View.HighlightClassId)
                        {
                            // The first category holding an item of that class wins, and the
                            // method returns right after opening it.
                            OpenShopCategory(item.Key, View.HighlightClassId); 
                            View.ResetHighlightClassAndAction();
                            CloseForm(tmp);
                            return;
                        }
                    }
                }
            }
            View.MoveCameraToBeginnersHelpObject();
            CloseForm(tmp);
        }
    }

    /// <summary>
    /// Dismisses beginners help along with its marker and highlight.
    /// </summary>
    private void FormBeginnersHelpClose()
    {
        CloseMarkerForm();
        View.ResetHighlightClassAndAction();
        CloseForm(FindForm<FormMessageForBeginners>());
    }
    public void MoveCameraToShip()
    {
        if (View.Ship != null)
        {
            // Centres the camera on the ship's position; nothing happens without a ship.
            TargetWatcher.get.SetTarget(View.Ship.Position.ToVector3_XZ(), true, false, 1.5f);
        }
    }

    public void MoveCameraToMilitaryBase()
    {
        View.MoveCameraToMilitaryBase();
    }

    /// <summary>
    /// An activatable ship of class 90200 is handled as a tap on the ship, which runs the
    /// activation in ObjTouchedHandler. Otherwise the energy recharge data opens the reinforcement
    /// flow.
    /// </summary>
    private void EnergyReinforceAllClickHandler()
    {
        if (View.Ship != null && View.Ship.ClassId == 90200 && View.Ship.CanBeActivated())
        {
            MoveCameraToShip();
            ObjTouchedHandler(View.Ship);
        } else {
            ReinforceData reinforceData = GetEnergyData();
            ShowReinforcementTool(reinforceData, GetEnergyInQueue(), GetSpiceForFinishEnergyRecharging(), true);
        }
    }

    /// <summary>
    /// Gathers reinforcement needs from all unit factories and opens the matching tool.
    /// </summary>
    private void ReinforceAllClickHandler()
    {
        ReinforceData reinforceData = GetAllReinforceUnits();
        ShowReinforcementTool(reinforceData, GetAllUnitsInQueues(), GetSpiceForFinishUnitsProduction(), false);
    }

    /// <summary>
    /// Chooses between three outcomes. With nothing to reinforce and nothing queued, a message is
    /// shown. With nothing to reinforce but a queue, InstantFinishUnitsTool is offered for
    /// spiceNeeded. Otherwise ReinforcementTool opens. The two tool paths go through _clickAllowed
    /// and async form loading.
    /// </summary>
    private void ShowReinforcementTool(ReinforceData reinforceData, List<DeployedUnits> unitsInQueue, int spiceNeeded, bool ship)
    {
        // Because && binds tighter than ||, this reads: no cost data, or no units and no energy
        // recharge.
        if (reinforceData.ReinforceCost == null || reinforceData.ReinforceUnits.Count == 0 && !reinforceData.Energy)
        {
            if (unitsInQueue == null || unitsInQueue.Count == 0)
            {
                ShowMessage(GlobalConstants.DialogStrings.NothingToReinforce, MessageDetailsType.Normal);
            } else {
                
                if (!GUIBehaviour.isInstantinated)
                {
                    return;
                }
                if (!_clickAllowed)
                {
                    return;
                }
                _clickAllowed = false;
                GUIBehaviour.get.FindFormsAsync(InstantFinishUnitsTool.ToolForms, delegate (){
                    _clickAllowed = true;
                    RemoveChildTool();
                    InstantFinishUnitsTool instantFinishTool = new InstantFinishUnitsTool(View, unitsInQueue, spiceNeeded, ship);
                    instantFinishTool.SetupTool();
                    AddChildTool(instantFinishTool);
                });
            }
            
        } else {
            
            if (!GUIBehaviour.isInstantinated)
            {
                return;
            }
            if (!_clickAllowed)
            {
                return;
            }
            _clickAllowed = false;

            GUIBehaviour.get.FindFormsAsync(ReinforcementTool.ToolForms, delegate (){
                _clickAllowed = true;
                RemoveChildTool();
                ReinforcementTool reinforcementTool = new ReinforcementTool(View, reinforceData, ship);
                reinforcementTool.SetupTool();
                AddChildTool(reinforcementTool);
            });
        }
    }

    /// <summary>
    /// Sums the spice needed to finish production in each factory currently in WorkingProcessState.
    /// The actions are executed only to read SpiceNeeded, and their errors are ignored.
    /// </summary>
    private int GetSpiceForFinishUnitsProduction()
    {
        int result = 0;
        for (int i = 0; i < View.Factories.Count; i++)
        {
            if (View.Factories[i].GetObjStateBasedOnState() is WorkingProcessState)
            {
                FinishProductionNow finishProductionNowAction = new FinishProductionNow(View.Factories[i].Code, View.Factories[i].State, View.Factories[i].ObjectId);
                string error = finishProductionNowAction.Execute(true, true, true, true);
                result += finishProductionNowAction.SpiceNeeded;
            }
        }
        return result;
    }

    /// <summary>
    /// Spice needed to finish the ship's running recharge, or 0 when the ship is missing or idle.
    /// </summary>
    private int GetSpiceForFinishEnergyRecharging()
    {
        int result = 0;        
        if (View.Ship != null && View.Ship.GetObjStateBasedOnState() is WorkingProcessState)
        {
            FinishNowAction finishNow = new FinishNowAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId);
            string error = finishNow.Execute(true, true, true, true);
            result += finishNow.SpiceNeeded;
        }
        return result;
    }

    /// <summary>
    /// Closes the form and marks it closed so OnRaycastHit stops trying to close it.
    /// </summary>
    private void CloseLastAttacksFormHandler()
    {
        FormLastAttacks formLastAttacks = FindForm<FormLastAttacks>();
        if (formLastAttacks != null)
        {
            CloseForm(formLastAttacks);
        }
        _formLastAttacksClosed = true;
    }

    /// <summary>
    /// Makes sure a TutorialDialogsTool is the direct child, replacing any other child tool, then
    /// forwards the request and returns its result.
    /// </summary>
    public override bool ShowGUIHandler(string className, Dictionary<string, object> params_)
    {
        if (ChildTool == null)
        {
            AddTutorialDialogsTool();
        } else {
            if (!(ChildTool is TutorialDialogsTool))
            {
                RemoveChildTool();
                AddTutorialDialogsTool();
            }
        }
        return (ChildTool as TutorialDialogsTool).ShowGUIHandler(className, params_);
    }

    private void AddTutorialDialogsTool()
    {
        TutorialDialogsTool tutorialDialogsTool = new TutorialDialogsTool(View);
        tutorialDialogsTool.SetupTool();
        AddChildTool(tutorialDialogsTool);
    }
    
    protected override void Initialize()
    {
        // Every subscription here has a matching removal in UnsubscribeToEvents; a new event must
        // be added to both.
        SubscribeToOnArrow();
        View.ResourcesChanged += ResourcesChangedHandler;
        View.StatsChanged += StatsChangedHandler;
        (View as BuilderMapView).BuilderTimer += BuilderTimerHandler;
        View.ResearchCompleted += ResearchCompletedHandler;
        GameCamera.get.raycastControl.OnRaycastHitCallback += OnRaycastHit;
        GameCamera.get.raycastControl.OnStationaryCallback += OnStationaryHandler;
        GameCamera.get.raycastControl.OnTouchEndedCallback += OnTouchEndedHandler;
        GameCamera.get.raycastControl.OnPreIdleCallback += OnPreIdleHandler;
        // The mouse-move highlight is attached only with this feature. Removing it unconditionally
        // later is harmless, since removing an absent delegate does nothing.
        if (Feature.MapObjectHighlightUnderMouse())
        {
            GameCamera.get.dragControl.OnMouseMoveCallback += ControlHighlightOnMouseMove;
        }
        LibProcessor.get.QuestStartedCallback += OnQuestStarted;
        LibProcessor.get.QuestFinishedCallback += OnQuestFinished;
        LibProcessor.get.QuestCheckedCallback += OnQuestChecked;
        LibProcessor.get.ShowGUI += ShowGUIHandler;
        LibModel.get.InboxMessageAdded += InboxMessageAddedHandler;
        App.get.ServerResponseErrorCallback += ServerResponseErrorHandler;
        App.get.IntroCompletedCallback += IntroCompletedHandler;
        SmartFoxManager.onNewPublicMessage += NewChatMessageHandler;
        SmartFoxManager.onHistoryLoaded += HistoryLoadedHandler;
        SmartFoxManager.onSquadChanged += SquadChangedHandler;
        SmartFoxManager.onDonateRequest += DonateRequestHandler;
        SmartFoxManager.onDonateUnit += DonateUnitHandler;
        SmartFoxManager.onUnitDonated += UnitDonated;
        SmartFoxManager.onInfoUnitDonated += InfoUnitDonatedHandler;
        SmartFoxManager.onDonateRequestDeleted += DonateRequestDeletedhandler;
        SmartFoxManager.onKickedFromSquad += KickedFromSquadHandler;
        SmartFoxManager.onDisconnect += SmartFoxDisconnectHandler;
        if (SocialAPI.isInstantinated)
        {
            SocialAPI.accountListReceivedEvent += SocialAPIOnAccountSelect;
        }
        // Touch and bubble handlers go onto every map object present now; objects created later
        // need SubscribeToHitEvent or SubscribeToBubbleHitRaycast.
        SubscribeToHitsEvents();
    }

    protected override void UnsubscribeToEvents()
    {
        UnsubscribeToOnArrow();
        // Singletons may already be gone during teardown, so each one is checked before handlers
        // are removed from it.
        if (GameCamera.isInstantinated)
        {
            GameCamera.get.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
            GameCamera.get.raycastControl.OnStationaryCallback -= OnStationaryHandler;
            GameCamera.get.raycastControl.OnTouchEndedCallback -= OnTouchEndedHandler;
            GameCamera.get.raycastControl.OnPreIdleCallback -= OnPreIdleHandler;
            GameCamera.get.dragControl.OnMouseMoveCallback -= ControlHighlightOnMouseMove;
        }
        View.ResourcesChanged -= ResourcesChangedHandler;
        View.StatsChanged -= StatsChangedHandler;
        View.ResearchCompleted -= ResearchCompletedHandler;
        (View as BuilderMapView).BuilderTimer -= BuilderTimerHandler;
        if (LibProcessor.isInstantinated)
        {
            LibProcessor.get.QuestStartedCallback -= OnQuestStarted;
            LibProcessor.get.QuestFinishedCallback -= OnQuestFinished;
            LibProcessor.get.QuestCheckedCallback -= OnQuestChecked;
            LibProcessor.get.ShowGUI -= ShowGUIHandler;
        }
        if (LibModel.isInstantinated)
        {
            LibModel.get.InboxMessageAdded -= InboxMessageAddedHandler;
        }
        if (App.isInstantinated)
        {
            App.get.ServerResponseErrorCallback -= ServerResponseErrorHandler;
            App.get.IntroCompletedCallback -= IntroCompletedHandler;
        }
        SmartFoxManager.onNewPublicMessage -= NewChatMessageHandler;
        SmartFoxManager.onHistoryLoaded -= HistoryLoadedHandler;
        SmartFoxManager.onSquadChanged -= SquadChangedHandler;
        SmartFoxManager.onDonateRequest -= DonateRequestHandler;
        SmartFoxManager.onDonateUnit -= DonateUnitHandler;
        SmartFoxManager.onUnitDonated -= UnitDonated;
        SmartFoxManager.onInfoUnitDonated -= InfoUnitDonatedHandler;
        SmartFoxManager.onDonateRequestDeleted -= DonateRequestDeletedhandler;
        SmartFoxManager.onKickedFromSquad -= KickedFromSquadHandler;
        SmartFoxManager.onDisconnect -= SmartFoxDisconnectHandler;
        if (SocialAPI.isInstantinated)
        {
            SocialAPI.accountListReceivedEvent -= SocialAPIOnAccountSelect;
        }
    }

    /// <summary>
    /// After the intro, shows the skip-tutorial form and runs the same code as the end of a cut
    /// scene.
    /// </summary>
    private void IntroCompletedHandler()
    {
        ShowSkipTutorial();
        CutSceneCompletedHandler();
    }

    private void InboxMessageAddedHandler()
    {
        UpdateInboxCounter();
    }

    /// <summary>
    /// After a chat disconnect, resets the sent queue and starts the draining job again if it is
    /// not running.
    /// </summary>
    private void SmartFoxDisconnectHandler()
    {
        DonateData.ResetSentQueue();
        RunSendUnitsJob();
    }

    /// <summary>
    /// Clears squad membership locally, closes any child tool and shows the kicked-out message once
    /// per reset window. It then disconnects chat, zeroes unread counts and flushes queued requests
    /// to the server.
    /// </summary>
    private void KickedFromSquadHandler()
    {
        LibModel.get.ResetOurSquadInfo();
        LibModel.get.squadId = 0;
        RemoveChildTool();
        if (!_kickedFromSquadProcessed)
        {
            ShowMessage(GlobalConstants.FormSearchJoinCreateSquadConstants.KickedOut, MessageDetailsType.Normal);
        }
        _kickedFromSquadProcessed = true;
        SFDisconnect();
        ResetNewSquadMessages();
        App.ResetLastChatMessageTimestamp();
        SyncQueue.get.SendAllRequestsImmediately();
    }

    public void SFDisconnect()
    {
        if (SmartFoxManager.isInstantinated)
        {
            SmartFoxManager.get.Disconnect();
        }
    }

    /// <summary>
    /// Recounts unread messages when someone else's request is deleted, unless a squad tool is
    /// open.
    /// </summary>
    private void DonateRequestDeletedhandler(string userUid)
    {
        if (!HasSquadTool() && userUid != UserInfo.get.uniqueIdentifier)
        {
            UpdateAllMessages();
        }
    }

    /// <summary>
    /// Adds the donated unit's housing space to the donor's weekly donation total, then refreshes
    /// the member list of a SquadTool found one or two levels down. It stops if the player is not
    /// in a squad, the donor is not a member, or the unit has no config.
    /// </summary>
    private void InfoUnitDonatedHandler(string donorUid, string recipientUid, string unitCode)
    {
        if (LibModel.get.squadId == 0 || LibModel.get.OurSquadInfo == null || LibModel.get.OurSquadInfo.members == null)
        {
            return;
        }
        
        SyncData.SquadMember member = Array.Find(LibModel.get.OurSquadInfo.members, delegate(SyncData.SquadMember m){
            return m.uid == donorUid;
        });
        if (member == null)
        {
            return;
        }

        // unitCode must be an integer string; int.Parse throws otherwise.
        int unitCodeInt = int.Parse(unitCode);
        Dictionary <string, object> config = LibProcessor.GetConfigUnitByCode(unitCodeInt);
        if (config == null)
        {
            return;
        }

        int housingSpace = (int)DictionaryUtils.GetValueOrDefault(config, ConfigStrings.HousingSpace, 0);
        member.squad_units_donated_weekly += housingSpace;

        SquadTool squadTool = ChildTool as SquadTool;
        if (squadTool == null && ChildTool != null)
        {
            squadTool = ChildTool.ChildTool as SquadTool;
        }
        if (squadTool != null)
        {
            squadTool.RefreshMembers();
        }
    }

    /// <summary>
    /// Receives a unit donated to this player. The action id is checked first so repeated
    /// notifications are applied once. A message names the unit and donor, and ReceiveUnitAction is
    /// executed. On success the actions are sent and the id is recorded; on failure request dialogs
    /// close and the error is shown.
    /// </summary>
    private void UnitDonated(SmartFoxManager.onUnitDonatedStruct input)
    {   
        // Ids are recorded only after a successful receive, so a failed receive can be processed
        // again by a later notification.
        if (LibModel.isInstantinated && LibModel.get.ProcessedDelayedActions.Contains(input.action_id)){
            return;
        }
        int unitCodeInt = int.Parse(input.unit_code);
        Dictionary <string, object> config = LibProcessor.GetConfigUnitByCode(unitCodeInt);
        
        if (config == null)
        {
            return;
        }

        string localizedUnitName = L10N.GetLocalizedL10NInfo("unit_" + config["class_id"].ToString());
        // The localized "unit_<class_id>" text is used when present, otherwise the config Name.
        string unitName = !string.IsNullOrEmpty(localizedUnitName) ? localizedUnitName : config["Name"].ToString();
        int unitLevel = (int)config["level"];
        ShowMessage(string.Format(GlobalConstants.DialogStrings.UnitDonatedFormat, unitName, unitLevel, input.donor_name), 
            MessageDetailsType.Normal);


        ReceiveUnitAction action = new ReceiveUnitAction(unitCodeInt, input.action_id);

        string error = action.Execute(false, true, true, true);
        if (string.IsNullOrEmpty(error))
        {
            View.SendActions(true);

            if (LibModel.isInstantinated)
            {
                // Recording the id before UpdateActualLimit keeps a repeat notification from being
                // applied twice.
                LibModel.get.ProcessedDelayedActions.Add(input.action_id);
                LibModel.get.UpdateActualLimit();
            }

           
            SquadBuilderMapObject squad = View.FindSquad() as SquadBuilderMapObject;
            // With the squad building now full, the purchase and request prompts are closed since
            // no more units can be requested.
            if (SquadBuilderMapObject.AtLeastSquadLevelOneBuilt() && squad != null && squad.Full())
            {
                CloseBuyForSpiceHandler();
                MessageInputCancelHandler();
            }

            if (UnitReceivedCallback != null)
            {
                UnitReceivedCallback();
            }
        }else{
            CloseBuyForSpiceHandler();
            MessageInputCancelHandler();
            ShowMessage(error, MessageDetailsType.Critical);
        }
    }

    /// <summary>
    /// Confirms the donation to the queue first, even when no squad building exists, then executes
    /// and sends the donate action only when a squad building of level 1 or higher is present.
    /// </summary>
    private void DonateUnitHandler(string recipient_uid, string unit_code, int action_id)
    {
        DonateData.ConfirmDonate(recipient_uid, action_id);

        MapObject squad = View.FindSquad();
        if(!SquadBuilderMapObject.AtLeastSquadLevelOneBuilt() || squad == null)
        {
            //do nothing if squad is destroyed or not created
            return;
        }
        DonateUnitAction action = new DonateUnitAction(squad.Code, squad.State, squad.ObjectId, 
            int.Parse(unit_code), recipient_uid, action_id);
        if (ExecuteAction(action))
        {
            View.SendActions(true);
            if (DonatedCallback != null)
            {
                DonatedCallback(unit_code);
            }
        }
    }

    /// <summary>
    /// Starts the draining coroutine only if none is running; killing the previous, finished job
    /// first is a harmless cleanup.
    /// </summary>
    public void RunSendUnitsJob()
    {
        if (_sendingUnitsJob == null || !_sendingUnitsJob.running)
        {
            JobHelper.kill_job(_sendingUnitsJob);
            _sendingUnitsJob = new Job(SendingUnitsRoutine()); 
        }
    }

    public void ResetDonateQueue()
    {
        DonateData.ResetDonateQueue();
    }

    /// <summary>
    /// Sends one queued donate action per frame until the queue reports none left.
    /// </summary>
    private IEnumerator SendingUnitsRoutine()
    {
        while (DonateData.HasDonateActions())
        {
            DonateData.SendActionToSF();
            yield return null;
        }
    }

    /// <summary>
    /// A request from this player updates the saved chat timestamp so it is not counted as unread.
    /// Requests from others trigger a recount when no squad tool is open. The help sound plays in
    /// every case.
    /// </summary>
    private void DonateRequestHandler(SyncData.ChatMessage obj)
    {
        bool notOur = !obj.IsItOurs();
        bool hasSquadTool = HasSquadTool();
        
        if (!hasSquadTool && !notOur)
        {
            SaveLastChatMessageTimestamp(obj);
        }
        if(!hasSquadTool && notOur)
        {
            UpdateAllMessages();
        }
        MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "message_help"));
    }

    /// <summary>
    /// Only a SquadTool two levels down counts here, unlike HasSquadTool, which also accepts the
    /// direct child. Without one, the detailed squad info is reset.
    /// </summary>
    private void SquadChangedHandler()
    {
        bool hasSquadTool = ChildTool != null && ChildTool.ChildTool is SquadTool;

        if (!hasSquadTool)
        {
            LibModel.get.ResetOurSquadDetailedInfo();
        }
    }

    private void HistoryLoadedHandler()
    {
        UpdateAllMessages();
    }

    /// <summary>
    /// Recounts unread squad messages from the chat history when the chat is available and the
    /// player is in a squad.
    /// </summary>
    private void UpdateAllMessages()
    {
        if (!SmartFoxManager.isInstantinated || !SmartFoxManager.get.isSquadChatAvailable())
        {
            return;
        }
        if (!LibModel.get.IsInSquad)
        {
            ResetNewSquadMessages();
            return;
        }
        System.Collections.Generic.List<SyncData.ChatMessage> history = SmartFoxManager.get.SquadMessages();
        if (history == null || history.Count == 0)
        {
            return;
        }
        // Sorts newest first, which GetNewMessages needs to stop at the first already-read
        // message.
        history.Sort(delegate (SyncData.ChatMessage l, SyncData.ChatMessage r)
        {
            return r.timestamp.CompareTo(l.timestamp);
        });

        GetNewMessages(history);
    }

    /// <summary>
    /// Counts messages newer than the saved "chat_last_msg" timestamp, skipping donate requests
    /// with nothing left to fill. Without a saved value the mark is int.MaxValue, so nothing
    /// counts. Example: saved 100, timestamps [130, 120, 100, 90] gives 2.
    /// </summary>
    private void GetNewMessages(System.Collections.Generic.List<SyncData.ChatMessage> history)
    {
        ResetNewSquadMessages();
        int lastTimestamp = PlayerPrefsManager.HasKey("chat_last_msg") ? PlayerPrefsManager.GetInt("chat_last_msg") : int.MaxValue;
        
        if (history == null || history.Count == 0)
        {
            return;
        }
        
        for (int i = 0; i < history.Count; i++)
        {
            if (history[i].timestamp <= lastTimestamp)
            {
                break;
            }
            if (history[i].type == ChatMessageMode.DonateMessage && history[i].MinLimitLeftWithAllRequests() == 0)
            {
                continue;
            }
            ++_newMessages;   
        }
        UpdateNewMessagesCounter();
    }

    /// <summary>
    /// Outside a squad the count is reset; while a squad tool is open the button is left unchanged.
    /// </summary>
    public void UpdateNewMessagesCounter()
    {
        if(!LibModel.get.IsInSquad)
        {
            ResetNewSquadMessages();
            return;
        }

        if (HasSquadTool())
        {
            return;
        }
        UpdateSquadMessagesCounter();
    }

    private void UpdateSquadMessagesCounter()
    {
        FormSquadButton formSquadButton = FindForm<FormSquadButton>();
        if (formSquadButton != null)
        {
            formSquadButton.UpdateMessagesCounter(_newMessages);
        }
    }
    
    /// <summary>
    /// Messages from others raise the unread count only while no squad tool is open; the receive
    /// sound plays for them either way.
    /// </summary>
    private void NewChatMessageHandler(SyncData.ChatMessage message)
    {
        if (!HasSquadTool() && !message.IsItOurs())
        {
            ++_newMessages;
            UpdateNewMessagesCounter();
        }
        if (!message.IsItOurs())
        {
            MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "message_recd"));
        }
    }
    
    /// <summary>
    /// True when a SquadTool is the direct child or one level below it.
    /// </summary>
    private bool HasSquadTool()
    {
        if (ChildTool == null)
        {
            return false;
        }
        return ChildTool is SquadTool || ChildTool.ChildTool is SquadTool;
    }

    public void ResetNewSquadMessages()
    {
        _newMessages = 0;
        UpdateSquadMessagesCounter();
    }

    public void SaveLastChatMessageTimestamp(SyncData.ChatMessage message)
    {
        PlayerPrefsManager.SetInt("chat_last_msg", message.timestamp);
    }

    /// <summary>
    /// Opens AccountSelectTool for the received accounts unless the list is empty or an account is
    /// already chosen.
    /// </summary>
    private void SocialAPIOnAccountSelect(SocialAPI.SendSocialStatusResponse.UserData[] user_data)
    {
        if(user_data == null || user_data.Length == 0)
        {
            fxLog.Warn(this, "No user data for account select");
            return;
        }
        if(SocialAPI.get.IsAccountChosen())
        {
            fxLog.Debug(this, "Account already chosen");
            return;
        }
        RemoveChildTool();
        AccountSelectTool accountSelectTool = new AccountSelectTool(View, user_data);
        accountSelectTool.SetupTool();
        AddChildTool(accountSelectTool);
        CheckMarker();
    }
    
    
    /// <summary>
    /// Shows the count of unseen attacks on the battle button when it is non-zero. A count of zero
    /// leaves the button's counter as it was.
    /// </summary>
    private void CheckNewAttacks()
    {
        FormBattleButton formBattleButton = FindForm<FormBattleButton>();
        if (formBattleButton == null)
        {
            return;
        }
        
        int newAttacksCount = 0;
        if (LibModel.get.Attacks != null)
        {
            for (int i = 0; i < LibModel.get.Attacks.Length; i++)
            {
                if (!LibModel.get.Attacks[i].seen)
                {
                    ++newAttacksCount;
                }

            }
        }

        if (newAttacksCount != 0)
        {
            formBattleButton.EnableCounterAttacks(newAttacksCount);
        }
    }
    
    /// <summary>
    /// Recounts finished, unrewarded achievements across _allQuests and shows or hides the tasks
    /// button counter to match.
    /// </summary>
    public void CheckUnrewardedAchievements()
    {
        FormTasksButton formTasksButton = FindForm<FormTasksButton>();
        if(formTasksButton == null)
        {
            return;
        }
        
        if(_allQuests == null)
        {
            return;
        }
        _achievementsWaitingForReward = 0;
        foreach(QuestDetails q in _allQuests)
        {
            if(q.Type == QuestType.achievement)
            {
                if(q.Status == QuestStatus.Finished && !q.Rewarded)
                {
                    ++_achievementsWaitingForReward;
                    continue;
                }
            }
        }
        if(_achievementsWaitingForReward > 0)
        {
            formTasksButton.EnableAchievementsCounter(_achievementsWaitingForReward);
        }else{
            formTasksButton.DisableAchievementsCounter();
        }
        
    }

    /// <summary>
    /// Adds one without recounting and refreshes the tasks button.
    /// </summary>
    private void IncrementUnrewardedAchievements()
    {
        ++_achievementsWaitingForReward;
        UpdateUnrewardedAchievements();
    }

    private void UpdateUnrewardedAchievements()
    {
        FormTasksButton formTasksButton = FindForm<FormTasksButton>();
        if(formTasksButton == null)
        {
            return;
        }
        
        if(_achievementsWaitingForReward > 0)
        {
            formTasksButton.EnableAchievementsCounter(_achievementsWaitingForReward);
        }else{
            formTasksButton.DisableAchievementsCounter();
        }
    }

    /// <summary>
    /// Recounts finished, unrewarded quests in _socialAchievementQuests and updates the
    /// earn-redmins button counter.
    /// </summary>
    public void CheckUnrewardedSocialAchievements()
    {
        FormEarnRedminsButton formEarnRedminsButton = this.FindForm<FormEarnRedminsButton>();
        if (formEarnRedminsButton == null)
        {
            return;
        }

        if (_socialAchievementQuests == null)
        {
            return;
        }
        _socialAchievementsWaitingForReward = 0;
        foreach (QuestDetails q in _socialAchievementQuests)
        {
            if (q.Status == QuestStatus.Finished && !q.Rewarded)
            {
                ++_socialAchievementsWaitingForReward;
                continue;
            }
        }
        if (_socialAchievementsWaitingForReward > 0)
        {
            formEarnRedminsButton.EnableAchievementsCounter(_socialAchievementsWaitingForReward);
        }
        else
        {
            formEarnRedminsButton.DisableAchievementsCounter();
        }

    }

    /// <summary>
    /// Adds one without recounting and refreshes the earn-redmins button.
    /// </summary>
    private void IncrementUnrewardedSocialAchievements()
    {
        ++_socialAchievementsWaitingForReward;
        UpdateUnrewardedSocialAchievements();
    }

    private void UpdateUnrewardedSocialAchievements()
    {
        FormEarnRedminsButton formEarnRedminsButton = FindForm<FormEarnRedminsButton>();
        if (formEarnRedminsButton == null)
        {
            return;
        }

        if (_socialAchievementsWaitingForReward > 0)
        {
            formEarnRedminsButton.EnableAchievementsCounter(_socialAchievementsWaitingForReward);
        }
        else
        {
            formEarnRedminsButton.DisableAchievementsCounter();
        }
    }

    /// <summary>
    /// Destroys an open OrderUnitsTool when a research completes.
    /// </summary>
    private void ResearchCompletedHandler()
    {
        if (ChildTool is OrderUnitsTool)
        {
            ChildTool.Destroy();
        }
    }

    /// <summary>
    /// Opens the rankings tool after the login check passes, guarded by _clickAllowed; the child
    /// tool is replaced inside the async callback.
    /// </summary>
    private void OnRanks()
    {
        if(!OpenLoginCheck())
        {
            return;
        }
        
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(TopTool.ToolForms, delegate (){
            _clickAllowed = true;
            RemoveChildTool();        
            TopTool topTool = new TopTool(View);
            topTool.SetupTool();
            AddChildTool(topTool);
        });
    }

    /// <summary>
    /// Opens TaskManagerTool on the shared _quests list, so the tool sees later re-sorting of that
    /// list.
    /// </summary>
    private void OnTasksHandler()
    {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(TaskManagerTool.ToolForms, delegate (){
            _clickAllowed = true;
            RemoveChildTool();        
            TaskManagerTool taskManagerTool = new TaskManagerTool(View, _quests);
            taskManagerTool.SetupTool();
            AddChildTool(taskManagerTool);
        });
        
    }

    /// <summary>
    /// The first click clears the campaign counter. With a known mission, a Started mission opens
    /// the mission dialog. Otherwise the dialog opens when a higher mission number exists, and the
    /// full mission list opens when none does.
    /// </summary>
    private void OnCampaignHandler()
    {
        if (CampaignTool.CampaignClicked == false)
        {
            CampaignTool.CampaignClicked = true;
            UpdateCampaignCounter();
        }

        if (_campaignQuestIndex >= 0)
        {
            QuestDetails currentMission = _campaignQuests[_campaignQuestIndex];
            if (currentMission.Status == QuestStatus.Started)
                OpenMissionDialog();
            else {
                // Looks for the first quest with a higher Mission number than the current one.
                QuestDetails toCompleteQuest = _campaignQuests.Find(q => q.Mission > currentMission.Mission);
                if (toCompleteQuest == null)
                    OpenAllMissions();
                else
                    OpenMissionDialog();
            }
        }
    }

    /// <summary>
    /// Opens the mission dialog highlighting the current campaign quest, or none when the index is
    /// -1.
    /// </summary>
    private void OpenMissionDialog() {
        View.ResetHighlightClassAndAction();
        RemoveChildTool();
        QuestDetails highlightQuest = _campaignQuestIndex >= 0 ? _campaignQuests[_campaignQuestIndex] : null;
        CampaignDialogsTool campaignDialogsTool = new CampaignDialogsTool(View, highlightQuest);
        campaignDialogsTool.SetupTool();
        AddChildTool(campaignDialogsTool);
    }

    /// <summary>
    /// Opens CampaignTool with all campaign quests, highlighting the current one; guarded by
    /// _clickAllowed.
    /// </summary>
    public void OpenAllMissions()    {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;

        View.ResetHighlightClassAndAction();
        GUIBehaviour.get.FindFormsAsync(CampaignTool.ToolForms, delegate (){
            _clickAllowed = true;
            RemoveChildTool();
            QuestDetails highlightQuest = _campaignQuestIndex >= 0 ? _campaignQuests[_campaignQuestIndex] : null;
            CampaignTool campaignTool = new CampaignTool(View, _campaignQuests, highlightQuest);
            campaignTool.SetupTool();
            AddChildTool(campaignTool);
        });
    }

    /// <summary>
    /// Opens EarnRedminsTool on the shared social quest list; guarded by _clickAllowed.
    /// </summary>
    private void OnEarnRedminsHandler()
    {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(EarnRedminsTool.ToolForms, delegate (){
            _clickAllowed = true;
            RemoveChildTool();
            EarnRedminsTool earnRedminsTool = new EarnRedminsTool(View, _socialAchievementQuests);
            earnRedminsTool.SetupTool();
            AddChildTool(earnRedminsTool);
        });
    }

    /// <summary>
    /// Executes a squad building BuildAction on the next free object id so callers can inspect
    /// Result and its errors; the returned error string itself is not used here.
    /// </summary>
    private ActionBase CheckSquadAvailability()
    {
        BuildAction action = new BuildAction(ConfigConstants.squad_build_code, View.LastObjectId + 1, 0, 0, View.LastObjectId + 1, 1, false);
        
        string error = action.Execute(true, true, true, true);
        return action;
    }

    /// <summary>
    /// Without a squad building of level 1 or higher, explains instead of opening the squad screen.
    /// An existing but unfinished building shows a wait message; otherwise the build check decides
    /// between a build prompt and a highlight dialog. With a usable building, SquadTool opens after
    /// the login check.
    /// </summary>
    private void OnSquadHandler()
    {   
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        RemoveChildTool();

        bool atLeastLvl1Built = SquadBuilderMapObject.AtLeastSquadLevelOneBuilt();
        MapObject squad = View.FindSquad();
        if (squad == null || !atLeastLvl1Built)
        {
            CloseMarkerForm();
            View.ResetHighlightClassAndAction();

            if (squad != null)
            {
                CloseMarkerForm();
                View.ResetHighlightClassAndAction();
                WaitForSquadBaseMessage();
                return;
            }

            ActionBase action = CheckSquadAvailability();

            // An empty result, missing resources, or a reached storage limit all count as "can
            // build", so the build prompt is shown; any other error is explained with a highlight
            // dialog.
            if (string.IsNullOrEmpty(action.Result) || action.ErrorCode(action.GetFirstError()) == "insufficient_resource" || action.ErrorCode(action.GetFirstError()) == "storage or collector limit reached")
            {
                BuildSquadBaseMessage();
            } else {
                HighlightWithDialog(action, GlobalConstants.FormSearchJoinCreateSquadConstants.SquadInformation, false);
            }
            // Applies the new highlight state immediately instead of waiting for the next tick.
            BuilderTimerHandler();
            return;
        }

        if (!OpenLoginCheck())
        {
            return;
        }

        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(SquadTool.ToolForms, delegate (){
            _clickAllowed = true;
            if (squad == null)
            {
                //To prevent incorrect clicking behind form.
                return;
            }
            // Unread squad messages are cleared as the squad screen opens.
            ResetNewSquadMessages();
            SquadTool tool = new SquadTool(View, squad);
            tool.SetupTool();
            AddChildTool(tool);
        });
    }

    /// <summary>
    /// Opens InboxTool after the login check; unlike the other buttons, the current child tool is
    /// not removed first.
    /// </summary>
    private void OnInboxHandler() {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (OpenLoginCheck())
        {
            if (!_clickAllowed)
            {
                return;
            }
            _clickAllowed = false;
            GUIBehaviour.get.FindFormsAsync(InboxTool.ToolForms, delegate (){
                _clickAllowed = true;
                InboxTool tool = new InboxTool(View);
                tool.SetupTool();
                AddChildTool(tool);
            });
        }
    }

    /// <summary>
    /// Refreshes the player form and triggers its level icon as if clicked.
    /// </summary>
    public void ShowExperienceHelpMessage()
    {
        UpdateFormPlayer();
        FormPlayer formPlayer = this.FindForm<FormPlayer>();
        if (formPlayer != null)
        {
            formPlayer.IconLvlClicked(null);
        }
    }

    /// <summary>
    /// Closes the message box and runs the pending action once, clearing it afterwards; _showShop
    /// is cleared too.
    /// </summary>
    public void CloseMessageBoxHandler(object obj)
    {
        _showShop = false;
        CloseForm(FindForm<FormMessageBox>());

        if (_onMessageBox != null)
        {
            _onMessageBox();
            _onMessageBox = null;
        }
    }
    
    /// <summary>
    /// Looks for a SquadInfoTool up to three levels down the child chain.
    /// </summary>
    private SquadInfoTool GetSquadInfoTool()
    {
        if (ChildTool is SquadInfoTool)
        {
            return ChildTool as SquadInfoTool;
        }

        if (ChildTool != null && ChildTool.ChildTool is SquadInfoTool)
        {
            return ChildTool.ChildTool as SquadInfoTool;
        }

        if (ChildTool != null && ChildTool.ChildTool != null && ChildTool.ChildTool.ChildTool is SquadInfoTool)
        {
            return ChildTool.ChildTool.ChildTool as SquadInfoTool;
        }

        return null;
    }

    /// <summary>
    /// Opens the army shop only when _showShop is set and there is no child tool or a squad info
    /// tool is open. The box is closed in every case, which also runs any pending action.
    /// </summary>
    private void OnOkMessageBoxHandler(object obj)
    {
        SquadInfoTool squadInfoTool = GetSquadInfoTool();

        if (ChildTool == null || squadInfoTool != null)
        {
            if (_showShop)
            {
                _showShop = false;
                RemoveChildTool();
                OpenArmyShopCategory(null);
            }
        }

        CloseMessageBoxHandler(null);
    }

    /// <summary>
    /// The params argument is ignored; it matches the name in OPEN_ARMY_SHOP_METHOD for invocation
    /// through ExecuteData.
    /// </summary>
    private void OpenArmyShopCategory(Dictionary<string, object> params_)
    {
        OpenShopCategory(ShopCategory.Army);        
    }

    /// <summary>
    /// Opens FriendsTool, replacing the current child; guarded by _clickAllowed.
    /// </summary>
    private void OnFriendsHandler()
    {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(FriendsTool.ToolForms, delegate (){
            _clickAllowed = true;
            RemoveChildTool();        
            FriendsTool friendsTool = new FriendsTool(View);
            friendsTool.SetupTool();
            AddChildTool(friendsTool);
        });
    }

    /// <summary>
    /// Switches the category inside an open ShopTool, or opens a new shop at that category.
    /// Disabled categories stop here with a message.
    /// </summary>
    private void OpenShopCategoryInternal(ShopCategory category)
    {
        if (!CategoryEnabled(category)) {
            return;
        }

        if (ChildTool != null && ChildTool is ShopTool)
        {
            (ChildTool as ShopTool).OpenCategory(category);
        } else {
            OpenShopCategory(category);
        }
    }

    public void OpenArmyHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Army);
    }

    public void OpenDecorationsHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Decorations);        
    }

    public void OpenDefencesHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Defences);        
    }

    public void OpenResourcesHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Resources);
    }

    public void OpenSpecialsHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Specials);        
    }

    public void OpenShieldHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Shield);        
    }

    protected override void OpenBuySpice(object obj)
    {
        BuySpiceHandler();
    }

    public void BuySpiceHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Supply);        
    }

    public void AskForReviewForce()
    {
        AskForReviewSupport.ShowRateMeDialogIfNeed (true);
    }
    
    public void OpenDronesCategoryHandler()
    {
        OpenShopCategoryInternal(ShopCategory.Drones);        
    }

    public void OpenFriendsForm()
    {
        OnFriendsHandler();        
    }
    
    /// <summary>
    /// Rebuilds the shop cache and opens ShopTool at the given category, optionally scrolled to a
    /// class id (-1 for none). Unlike OnShop, this path does not recount the shop button.
    /// </summary>
    public void OpenShopCategory(ShopCategory shopCategory, int scrollToRecomendedObjClassId = -1)
    {   
        if (!CategoryEnabled(shopCategory)) {
            return;
        }

        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(ShopTool.ToolForms, delegate (){
            _clickAllowed = true;
            // Checked again inside the callback because the category may be disabled while the
            // forms load.
            if (!CategoryEnabled(shopCategory)) {
                return;
            }
            RemoveChildTool();
            shopItems.Clear();
            InitShopForm();
            ShopTool shopTool = new ShopTool(View, true, shopItems, _numberOfAvailableBuildingsPerCategory);
            shopTool.SetupTool();
            AddChildTool(shopTool);
            shopTool.OpenCategory(shopCategory, scrollToRecomendedObjClassId);
        });
    }

    /// <summary>
    /// Turns an icon click into a popup, after the tutorial only. It adds "message" and "localized"
    /// keys to the caller's dictionary, and Dictionary.Add throws if either key is already present.
    /// </summary>
    public void OnClickedForPopupHandler(Dictionary<string, object> params_)
    {
        if (!LibModel.get.TutorialCompleted())
        {
            return;
        }
        if (!params_.ContainsKey("message_code"))
        {
            return; // Nothing to show
        }

        string message = params_["message_code"].ToString();
        string probablyMessage = message;
        if (string.IsNullOrEmpty(probablyMessage))
            return;

        params_.Add("message", probablyMessage);
        params_.Add("localized", true);

        open_popup(params_);
    }

    /// <summary>
    /// Defaults to enabled when LibModel does not exist; a disabled category shows its localized
    /// name in a message.
    /// </summary>
    public bool CategoryEnabled(ShopCategory shopCategory)
    {
        bool categoryEnabled = true;
        if (LibModel.isInstantinated) {
            categoryEnabled = LibModel.get.CategoryEnabled(shopCategory.ToString());
            if (!categoryEnabled) {
                ShowMessage(String.Format(GlobalConstants.ShopStrings.ShopCategoryDisabledFormat, L10N.GetLocalizedEnumTypeValueShopCategory(shopCategory)), MessageDetailsType.Normal);
            }
        }
        return categoryEnabled;
    }

    /// <summary>
    /// Runs on every builder timer tick. It updates request timers and expires the kicked flag,
    /// rechecks collector bubbles every 6th tick and updates the shield time. It then drives the
    /// beginners-help highlight depending on which tool is open.
    /// </summary>
    protected override void BuilderTimerHandler()
    {
        UpdateRequestNow();
        
        if (_kickedFromSquadProcessed)
        {
            ++_resetKickedFlagCounter;
            if (_resetKickedFlagCounter > RESET_KICKED_FLAG_FREQUENCY)
            {
                _kickedFromSquadProcessed = false;
                _resetKickedFlagCounter = 0;
            }
        }
        
        ++_updateCollectBubbleCounter;
        if (_updateCollectBubbleCounter > UPDATE_COLLECT_BUBBLE_FREQUENCY)
        {
            CheckCollectBubbles();
            _updateCollectBubbleCounter = 0;
        }
        CheckShieldTime();
        // True when no child is open, or when the only child is a SelectObjectTool whose object's
        // class differs from the highlighted class.
        bool otherToolActive = ChildTool == null || (ChildTool.ChildTool == null && ChildTool is SelectObjectTool && !((ChildTool as SelectObjectTool).SelectedObject.ClassId == View.HighlightClassId));
        bool tutorialCompleted = LibModel.get.TutorialCompleted();
        // Beginners help runs only after the tutorial, with no blocking tool open, and for player
        // levels up to MAX_ITEMS.
        if (otherToolActive && tutorialCompleted && UserInfo.get.level <= MAX_ITEMS)
        {   
            CheckBeginnersHelpHighlight();
        }
        // Any other tool open after the tutorial clears the highlighted map object.
        if (tutorialCompleted && !otherToolActive)
        {
            View.ResetHighlightObject();
        }
    }

    /// <summary>
    /// In a squad, updates request timers on the squad or selection tool each tick; every 6th tick
    /// it also resets request costs and refreshes the request buttons.
    /// </summary>
    private void UpdateRequestNow()
    {
        if (!LibModel.get.IsInSquad){
            return;
        }
        ++_requestLastCheckCounter;
        SquadTool squadTool = GetSquadTool();
        if (squadTool != null)
        {
            squadTool.UpdateRequestReinforcementTime();
        }

        if (ChildTool is SelectObjectTool)
        {
            (ChildTool as SelectObjectTool).UpdateRequestReinforcementTimeCounter();
        }

        if (_requestLastCheckCounter > REQUEST_CHECK_FREQ)
        {
            _requestLastCheckCounter = 0;
            if (squadTool != null)
            {
                squadTool.ResetRequestCost();
                squadTool.UpdateRequestsButton();
            }
            if (ChildTool is SelectObjectTool)
            {
                (ChildTool as SelectObjectTool).ResetRequestCost();
                (ChildTool as SelectObjectTool).UpdateRequestNowAction("request");
            }
        }
    }

    /// <summary>
    /// Remaining shield seconds are the stored shield end time minus server time, floored at 0.
    /// Example: end 1000, server time 940 gives 60.
    /// </summary>
    private void CheckShieldTime()
    {
        FormShield formShield = FindForm<FormShield>();
        if (formShield != null)
        {
            int shieldTime = LibModel.get.Get(ConfigStrings.user, ConfigStrings.other, ConfigStrings.shield);
            shieldTime -= SyncQueue.get.serverTimeSec;
            if (shieldTime < 0)
            {
                shieldTime = 0;
            }
            formShield.ShieldSeconds = shieldTime;
            formShield.UpdateWidgets();
        }
    }

    /// <summary>
    /// Gives each collector its list index as a starting RefreshCollectCounter, so their counters
    /// begin at different values.
    /// </summary>
    private void InitCollectors()
    {
        for (int i = 0; i < View.Collectors.Count; i++){
            View.Collectors[i].RefreshCollectCounter = i;
        }
    }

    /// <summary>
    /// Starts a collector check only after the previous one has finished.
    /// </summary>
    private void CheckCollectBubbles()
    {
        if (_checkCollectBubbles != null && _checkCollectBubbles.running)
        {
            return;
        }
        _checkCollectBubbles = new Job(CheckCollectorsRoutine());
    }

    /// <summary>
    /// Checks one collector per frame to spread the work.
    /// </summary>
    private IEnumerator CheckCollectorsRoutine()
    {
        for (int i = 0; i < View.Collectors.Count; i++){
            CheckCollectorBubble(View.Collectors[i], false);
            yield return null;
        }
    }

    /// <summary>
    /// Increments the collector's counter and skips it while CollectChecked() is true. Otherwise it
    /// sets ReadyToCollect, which is true only when reset is false, the object is not selected in a
    /// SelectObjectTool, and it reports ready.
    /// </summary>
    private void CheckCollectorBubble(MapObject mapObj, bool reset)
    {
        if(mapObj == null)
        {
            return;
        }
        ++mapObj.RefreshCollectCounter;
        if (mapObj.CollectChecked())
        {
            return;
        }
        bool shouldHide = (ChildTool == null || !(ChildTool is SelectObjectTool) || (ChildTool as SelectObjectTool).SelectedObject != mapObj) && !reset;
        mapObj.ReadyToCollect = shouldHide && mapObj.IsReadyToCollect();
    }
    
    /// <summary>
    /// Only objects whose Classes include "collector" get the bubble handler.
    /// </summary>
    public void SubscribeToBubbleHitRaycast(MapObject mapObj)
    {
        if (Array.IndexOf(mapObj.Classes, "collector") != -1)
        {
            mapObj.OnBubbleHitCallback += BubbleHitHandler;
        }
    }

    public void UnsubscribeToBubbleHitRaycast(MapObject mapObj)
    {
        if (Array.IndexOf(mapObj.Classes, "collector") != -1)
        {
            mapObj.OnBubbleHitCallback -= BubbleHitHandler;
        }
    }

    /// <summary>
    /// Attaches bubble handlers to collectors and touch handlers to every map object present at
    /// this moment.
    /// </summary>
    private void SubscribeToHitsEvents()
    {
        foreach (MapObject child in View.MapObjects.Values)
        {
            if (Array.IndexOf(child.Classes, "collector") != -1)
            {
                child.OnBubbleHitCallback += BubbleHitHandler;
            }
            child.ObjTouched += ObjTouchedHandler;
        }
    }
    private void UnsubscribeToHitsEvents()
    {
        foreach (MapObject child in View.MapObjects.Values)
        {
            if (Array.IndexOf(child.Classes, "collector") != -1)
            {
                child.OnBubbleHitCallback -= BubbleHitHandler;
            }
            child.ObjTouched -= ObjTouchedHandler;
        }
    }

    public void SubscribeToHitEvent (MapObject in_obj) {
        in_obj.ObjTouched += ObjTouchedHandler;
    }

    public void UnsubscribeToHitEvent (MapObject in_obj) {
        in_obj.ObjTouched -= ObjTouchedHandler;
    }
    
    /// <summary>
    /// Handles a tap on a map object. An inactive class 90200 ship is activated with a repair
    /// action when possible, and otherwise explained with a dialog. A class 50200 lab that cannot
    /// be upgraded yet is explained too. Everything else is selected. doNotProcessNext is then set
    /// so the raycast from the same tap is skipped.
    /// </summary>
    private void ObjTouchedHandler(MapObject obj)
    {
        // A tap already handled this frame, or a null object, is ignored.
        if (doNotProcessNext || obj == null)
        {
            return;
        }
        
        if (View.Ship != null && View.Ship == obj)
        {
            if (View.Ship.ClassId == 90200)
            {
                RepairAction action = new RepairAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId,
                    (int)DictionaryUtils.GetValueOrDefault(View.Ship.Properties, ConfigStrings.UpgradeTo, 0));
                if (View.Ship.CanBeActivated())
                {
                    // On success, the child tool and messages are cleared and an activation
                    // message is shown; the actions are sent whether or not execution succeeded.
                    if (ExecuteAction(action))
                    {
                        FormMessageBox formMessageBox = this.FindForm<FormMessageBox>();
                        if (formMessageBox != null)
                        {
                            RemoveChildTool();
                            ClearAllMessagesSelf();
                            formMessageBox.SetupForm(GlobalConstants.DialogStrings.Activation, GlobalConstants.DialogStrings.CommandShipActivated, GlobalConstants.DialogStrings.Ok, false);
                            formMessageBox.ShowButtons();
                            // Runs when the message box closes through CloseMessageBoxHandler,
                            // which OK also calls, so the ship is selected afterwards.
                            _onMessageBox = delegate()
                            {
                                AddSelectedTool(obj);
                            };

                            ShowForm(formMessageBox);
                        }
                    }
                    View.SendActions(true);
                }else{
                    HighlighWithDialogForAction(action, GlobalConstants.DialogStrings.CommandShip, true, "{0}\n{1}", GlobalConstants.DialogStrings.ShipNotAvailableYet);
                    // Returns without setting doNotProcessNext, so the raycast from the same tap
                    // is still processed.
                    return;
                }
            }else{
                AddSelectedTool(obj);
            }
        } else if (obj.ClassId == 50200) {
            UnitsLabBuilderMapObject unitsLab = obj as UnitsLabBuilderMapObject;
            if (unitsLab != null && !unitsLab.IsUpgraded() && !unitsLab.CanBeUpgraded())
            {
                View.ResetHighlightClassAndAction();
                FormMessageBox formMessageBox = this.FindForm<FormMessageBox>();
                // Without a message box form the dialog is skipped and execution falls through to
                // set doNotProcessNext.
                if (formMessageBox != null)
                {
                    UpgradeAction action = new UpgradeAction(unitsLab.Code, unitsLab.State, unitsLab.ObjectId);
                    HighlighWithDialogForAction(action, GlobalConstants.DialogStrings.TechLabHeader, true, "{0}\n{1}", GlobalConstants.DialogStrings.TechLabNotAvailableYet);
                    return;
                }
            } else {
                AddSelectedTool(obj);
            }
        } else {
            AddSelectedTool(obj);
        }
        doNotProcessNext = true;
    }

    /// <summary>
    /// Executes the action so its errors are available, shows the highlight dialog, then optionally
    /// rewrites the highlight text. With prefix true the extra text comes first. Example:
    /// "{0}\n{1}" with extra "Not yet" gives "Not yet\n" followed by the view's message.
    /// </summary>
    private void HighlighWithDialogForAction(ActionBase action, string title = "", bool prefix = false, string formatHighlightMessage = "", string addionalHighlightText = "")
    {
        View.ResetHighlightClassAndAction();
        RemoveChildTool();
        action.Execute(true, true, true, true);
        HighlightWithDialog(action, title);
        if (!string.IsNullOrEmpty(formatHighlightMessage))
        {
            string mainText  = prefix ? addionalHighlightText : View.HighlightMessage;
            string addText = prefix ? View.HighlightMessage : addionalHighlightText;
            View.HighlightMessage = string.Format(formatHighlightMessage, mainText, addText);
        }
        // Applies the new highlight immediately.
        BuilderTimerHandler();
    }

    /// <summary>
    /// A hit on a ready collector's bubble collects it and suppresses the same tap's raycast.
    /// </summary>
    private void BubbleHitHandler(MapObject mapObject)    {
        if (!CameraCallbacksCheck())
        {
            return;
        }
        if (mapObject != null && mapObject.ReadyToCollect)
        {
            RemoveChildTool();
            CollectResource(mapObject);
            doNotProcessNext = true;
        }
    }
    
    /// <summary>
    /// Plays the sound keyed "&lt;classId&gt;.collect" and executes the collect action. If storage
    /// could not hold everything, the player is told to build storage for that resource type. The
    /// collected amount is applied, actions sent and the bubble rechecked with reset so it hides.
    /// </summary>
    private void CollectResource(MapObject mapObj)
    {  
        const string soundPathFormat = "{0}.{1}";
        MapView.PlaySound2D(string.Format(soundPathFormat, mapObj.ClassId.ToString(), "collect"));
        var action = new CollectAction(mapObj.Code, mapObj.State, mapObj.ObjectId);
        ExecuteAction(action);
        if (action.CantCollectAll)
        {
            var tmp = new Dictionary<string, object>();
            tmp.Add("res", action.CollectValue.Type.ToString());
            ShowMessage(L10N.FormatBuildMoreStoragesMessage(tmp), MessageDetailsType.Normal);
        }

        mapObj.SetCollected(action.CollectValue);
        View.SendActions(true);
        mapObj.ResetCollectChecked();
        // Passing reset true makes ReadyToCollect false regardless of the object's state.
        CheckCollectorBubble(mapObj, true);
        (View as BuilderMapView).UpdateCollectorPrefab(mapObj);
    }

    /// <summary>
    /// Closes the buy-for-spice form and clears its stored callback state.
    /// </summary>
    public void ResetAndCloseFormBuyForSpice()
    {
        CloseBuyForSpiceHandler();
        ResetAfterBuyForSpiceVariables();
    }


    /// <summary>
    /// Each prompt method below follows one pattern: clear previous purchase state, store the
    /// callback and parameter to run after purchase, execute the action to compute its price, then
    /// fill and show FormBuyForSpice.
    /// </summary>
    public void ExecuteBoostActionWithPrompt(BoostAction action, string boostPrompt, CallbackObject afterCb, object param, string title)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = afterCb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true, true, true, true);
        // An empty title falls back to the start-boosting title.
        FillBuyForSpiceFormAndShow(string.IsNullOrEmpty(title) ? GlobalConstants.DialogStrings.StartBoosting:title, boostPrompt,
                                   action.SpiceNeeded.ToString(), 
                                   action);
    }

    public void ExecuteRequestNowWithPrompt(RequestNowAction action, CallbackObject afterCb, object param)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = afterCb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true, true, true, true);
        // RequestCost may be null, in which case the prompt shows 0.
        int requestCost = action.RequestCost != null ? action.RequestCost.Value : 0;
        FillBuyForSpiceFormAndShow(GlobalConstants.FormSelectedObjectConstants.RequestNowTitle, 
                                   GlobalConstants.FormSelectedObjectConstants.RequestNowMsg,
                                   requestCost.ToString(), 
                                   action);
    }

    public void ExecuteFinishNowWithPrompt(FinishNowAction action, CallbackObject afterCb = null, object param = null)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = afterCb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true, true, true, true);
        FillBuyForSpiceFormAndShow(GlobalConstants.DialogStrings.FinishNowQuestion, 
                                   GlobalConstants.DialogStrings.AreYouSure,
                                   action.SpiceNeeded.ToString(), 
                                   action);
    }

    /// <summary>
    /// Unlike the other prompts, this one stores no after-purchase callback.
    /// </summary>
    public void ExecuteFinishProductionNowWithPrompt(FinishProductionNow action) {
        ResetAfterBuyForSpiceVariables();
        action.Execute(true, true, true, true);
        FillBuyForSpiceFormAndShow(GlobalConstants.DialogStrings.FinishNowQuestion, 
                                   GlobalConstants.DialogStrings.AreYouSure,
                                   action.SpiceNeeded.ToString(), 
                                   action);
    }

    public void ExecuteBuyShieldWithPrompt(BuyShieldAction action, CallbackObject cb, object param)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = cb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true, true, true, true);
        FillBuyForSpiceFormAndShow(GlobalConstants.DialogStrings.BuyShieldForSpice,
                                   GlobalConstants.DialogStrings.AreYouSure,
                                   action.SpiceNeeded.ToString(), 
                                   action);
    }

    public void ExecuteBuyResourceWithPrompt(BuyResourceAction action, CallbackObject cb, object param)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = cb;
        AfterBuyForSpiceCallbackParam = param;
        
        action.Execute(true, true, true, true);
        
        // The action's "item_code" parameter must be a boxed int with config that contains
        // "Resource"; the cast and indexer throw otherwise.
        Dictionary<string, object> tmp = LibProcessor.GetConfigItemByCode((int)action.Parameters["item_code"]);
        ResourceType resourceType = (ResourceType)Enum.Parse(typeof(ResourceType), tmp["Resource"].ToString());

        FillBuyForSpiceFormAndShow(string.Format(GlobalConstants.DialogStrings.BuyResourceForSpiceFormatR8, L10N.GetPluralOfResorceTypeEnum(action.Amount, resourceType)),
                                   GlobalConstants.DialogStrings.AreYouSure,
                                   action.SpiceNeeded.ToString(), 
                                   action);
    }

    public void ExecuteBuyResourceAmountWithPrompt(BuyResourceForSpiceAction action, CallbackObject cb, object param)
    {
        ResetAfterBuyForSpiceVariables();
        AfterBuyForSpiceCallback = cb;
        AfterBuyForSpiceCallbackParam = param;
        action.Execute(true, true, true, true);

        
        // Hitting the storage or collector limit shows a highlight dialog instead of a purchase
        // prompt, and clears the stored callback first.
        if (action.ErrorCode(action.GetFirstNonInsufficientResourceErrorOrFirst()) == "storage or collector limit reached")
        {
            ResetAfterBuyForSpiceVariables();
            RemoveChildTool();
            HighlightWithDialog(action, string.Empty, true);
        } else {
            FillBuyForSpiceFormAndShow(string.Format(GlobalConstants.DialogStrings.NotEnoughFormat, L10N.GetPluralOfResorceTypeEnum(int.MaxValue, action.Resource, true)),
                                       string.Format(GlobalConstants.DialogStrings.WantToBuyResourceQuestionFormatR7, L10N.GetPluralOfResorceTypeEnum(action.Amount, action.Resource)),
                                       action.SpiceNeeded.ToString(), 
                                       action);
        }

    }


    /// <summary>
    /// Adds the error text, then each error code from the last server response, to the active
    /// tool's messages form; without an active tool nothing is shown.
    /// </summary>
    private void ServerResponseErrorHandler(string msg)
    {
        if (View.ActiveTool == null)
        {
            return;
        }
        FormMessages formMessages = View.ActiveTool.FindForm<FormMessages>();
        if (formMessages != null)
        {
            formMessages.AddMessage(msg, MessageDetailsType.Critical);

            if (App.isInstantinated && App.get.LastResponse != null) {
                foreach (SyncData.SystemResponse.Errors err in App.get.LastResponse.system.errors) {
                    formMessages.AddMessage(err.code, MessageDetailsType.Critical);
                }
            }
        }
    }

    /// <summary>
    /// Refreshes progress and rewards of the quest with this id; the search runs from the end and
    /// stops at the first match.
    /// </summary>
    private void OnQuestChecked(int questId)
    {
        for (int i = _allQuests.Count - 1; i > -1; i--)
        {
            if (_allQuests[i].Id == questId)
            {
                SetProgress(_allQuests[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Marks the quest Finished and refreshes its progress. If it is still unrewarded, a sound
    /// plays and the matching counter goes up, with the list re-sorted. Then task screens are
    /// refreshed and the recommendation button is re-evaluated.
    /// </summary>
    private void OnQuestFinished(int questCode)
    {
        TouchControl.CheckLock();
        QuestDetails conpletedQuest = null;
        for (int i = _allQuests.Count - 1; i > -1; i--)
        {
            if (_allQuests[i].Id == questCode)
            {
                conpletedQuest = _allQuests[i];
                conpletedQuest.Status = QuestStatus.Finished;
                SetProgress(conpletedQuest);
                if (!conpletedQuest.Rewarded)
                {
                    if (conpletedQuest.Type == QuestType.earn_redmin)
                    {
                        MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "achieved_mission"));
                        IncrementUnrewardedSocialAchievements();
                        SortSocialAchievements();
                        FormEarnRedmins formEarnRedmins = FindForm<FormEarnRedmins>();
                        if(formEarnRedmins != null)
                        {
                            // Scrolls to the top, where SortSocialAchievements places finished,
                            // unrewarded quests.
                            formEarnRedmins.ScrollAllQuestsTo(0);    
                        }
                        
                    }
                    else if(conpletedQuest.Type == QuestType.achievement)
                    {
                        MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "achieved_mission"));
                        IncrementUnrewardedAchievements();
                        SortAchievements();
                    }
                }
                break;

            }
        }

        UpdateTaskManagerTool();

        FormEarnRedmins formEarnRedmins2 = FindForm<FormEarnRedmins>();
        if (formEarnRedmins2 != null)
        {
            formEarnRedmins2.Refresh(_socialAchievementQuests);
        }
        CheckJimCall();
        JimCall();
    }

    /// <summary>
    /// Marks the quest Started and unrewarded, then files it by type. Tutorials are ignored, plain
    /// quests are appended, and campaign quests may advance _campaignQuestIndex. Achievements
    /// replace the same-named entry or are added. Open task screens are then refreshed.
    /// </summary>
    private void OnQuestStarted(int questCode)
    {
        FormCutScene formCutScene = FindForm<FormCutScene>();
        if (formCutScene != null)
        {
            formCutScene.CutScene = LibModel.get.ShowCutScene();
        }

        int askingQuest = LibModel.get.ShouldExecuteQuest();
        // Runs the on-start action only when the model reports this quest and allows it.
        if(askingQuest == questCode && LibModel.get.ShouldExecuteQuestOnStart())
        {
            ExecuteQuestOnStart();
        }
        
        QuestDetails newQuest = null;
        for (int i = _allQuests.Count - 1; i > -1; i--)
        {
            if (_allQuests[i].Id == questCode)
            {
                newQuest = _allQuests[i];
                newQuest.Status = QuestStatus.Started;
                newQuest.Rewarded = false;
                SetProgress(newQuest);
                break;
            }
        }
        
        if (newQuest == null)
        {
            return;
        }
        
        if (newQuest.Type == QuestType.tutorial)
        {
            return;
        }
        
        if (newQuest.Type == QuestType.quest)
        {
            _quests.Add(newQuest);
        }else if (newQuest.Type == QuestType.campaign)
        {
            // The index moves to this quest when none is set or when it has a higher Mission
            // number; FindIndex gives -1 if the quest is not in _campaignQuests.
            if (_campaignQuestIndex < 0)
            {
                _campaignQuestIndex = _campaignQuests.FindIndex(delegate (QuestDetails q)
                {
                    return q == newQuest;
                });
            }else if (_campaignQuests[_campaignQuestIndex].Mission < newQuest.Mission) {
                _campaignQuestIndex = _campaignQuests.FindIndex(delegate (QuestDetails q)
                {
                    return q == newQuest;
                });
            }
        }else if (newQuest.Type == QuestType.achievement || newQuest.Type == QuestType.earn_redmin)
        {
            // Achievement tiers share a Name, so a newly started tier replaces the previous tier's
            // entry rather than adding a second row.
            bool foundInOldList = false;
            List<QuestDetails> list = newQuest.Type == QuestType.achievement ? _quests : _socialAchievementQuests;
            for (int i = list.Count - 1; i > -1; i--)
            {
                if (list[i].Name == newQuest.Name)
                {
                    list[i] = newQuest;
                    foundInOldList = true;
                    break;
                }
            }
            if (!foundInOldList)
            {
                if (newQuest.Type == QuestType.earn_redmin)
                {
                    // New social quests go to the front; SortSocialAchievements then reorders the
                    // list.
                    _socialAchievementQuests.Insert(0, newQuest);
                } else
                {
                    _quests.Add(newQuest);
                }
            }

            if (newQuest.Type == QuestType.achievement)
            {
                SortAchievements();
            }else if(newQuest.Type == QuestType.earn_redmin)
            {
                SortSocialAchievements();
            }            
        }

        RefreshTaskManagerTool();

        FormEarnRedmins formEarnRedmins = FindForm<FormEarnRedmins>();
        if (formEarnRedmins != null)
        {
            formEarnRedmins.Refresh(_socialAchievementQuests);
        }
        JimCall();
    }

    private void RefreshTaskManagerTool()
    {
        TaskManagerTool taskManagerTool = ChildTool as TaskManagerTool;
        if (taskManagerTool != null)
        {
            taskManagerTool.RefreshForm();
        }
    }

    private void UpdateTaskManagerTool()
    {
        TaskManagerTool taskManagerTool = ChildTool as TaskManagerTool;
        if (taskManagerTool != null)
        {
            taskManagerTool.UpdateFormTaskmanager();
        }
    }

    private void QuestInfo(string questName, string msgPrefix)
    {
        ShowMessage(msgPrefix + questName, MessageDetailsType.Normal);
    }

    private bool _tasksInited = false;

    /// <summary>
    /// Builds the quest lists once from config quests plus the player's model state. Tutorial
    /// quests and ones FilterQuest rejects are left out. Achievements are grouped by name, and each
    /// group's current tier goes into _quests or _socialAchievementQuests.
    /// </summary>
    private void InitTasks()
    {
        if (_tasksInited)
            return;
        _tasksInited = true;

        // Without quest state in the model world, the lists stay empty but _tasksInited is already
        // true, so this does not retry.
        if (LibModel.get.world.ContainsKey(ConfigStrings.quests))
        {
            Dictionary<string, object> modelQuests = LibModel.get.world[ConfigStrings.quests] as Dictionary<string, object>;
            Dictionary<string, object> configQuests = Config.get.Value<Dictionary<string, object>>(ConfigStrings.quests);
            // Starting at int.MinValue lets the first campaign quest present in the model become
            // current; after that, only higher Mission numbers replace it.
            int missionIdx = int.MinValue; //missionIdx  - is index in campaign quest group

            int questId;
            Dictionary<string, object> questInModel;
            bool rewarded = false, has_seen_param = false;
            QuestStatus questStatus = QuestStatus.NotAvailable;

            _allQuests.Clear();
            _campaignQuests.Clear();
            _quests.Clear();
            _achievementsByName.Clear();
            foreach (KeyValuePair<string, object> child in configQuests)
            {
                questId = int.Parse(child.Key);
                questInModel = DictionaryUtils.GetValueOrDefault(modelQuests, child.Key, null) as Dictionary<string, object>;

                rewarded = false;
                has_seen_param = false;
                questStatus = QuestStatus.NotAvailable;

                // Quests missing from the model keep status NotAvailable, unrewarded and unseen.
                if (questInModel != null)
                {
                    rewarded = IsQuestRewarded(questInModel);
                    questStatus = GetQuestStatus(questInModel);
                    has_seen_param = IsQuestSeen(questInModel);
                }

                QuestDetails child_to_add = CreateQuestDetails(questId, rewarded, questStatus, has_seen_param);
                if (child_to_add == null)
                {
                    continue;
                }
                if (child_to_add.Type == QuestType.tutorial)
                    continue;

				if (!LibProcessor.get.FilterQuest(questId))
					continue;

                _allQuests.Add(child_to_add); 
                switch (child_to_add.Type) {
                case QuestType.quest:
                        child_to_add.Title = GlobalConstants.QuestsTitles.Quest;
                        // Plain quests are listed only if the model has state for them.
                        if(questInModel != null)
                        {
                            _quests.Add(child_to_add);
                        }
                    break;
                case QuestType.campaign:
                        _campaignQuests.Add(child_to_add);
                        child_to_add.Title = GlobalConstants.QuestsTitles.Campaign;
                        string campaignName = L10N.GetLocalizedL10NInfo("name_mission_" + questId);
                        if(!string.IsNullOrEmpty(campaignName))
                        {
                            child_to_add.Name = campaignName;
                        }
                        string campaignDescr = L10N.GetLocalizedL10NInfo("descr_mission_" + questId);
                        if(!string.IsNullOrEmpty(campaignDescr))
                        {
                            child_to_add.Description = campaignDescr;
                        }
                        // Config iteration order decides ties: the first model quest with the
                        // highest Mission wins.
                        if (questInModel != null && child_to_add.Mission > missionIdx)
                        { //mission in progress
                            _campaignQuestIndex = _campaignQuests.Count - 1;
                            missionIdx = child_to_add.Mission;
                        }                       
                    break;
                case QuestType.earn_redmin:
                case QuestType.achievement:
                        child_to_add.Title = GlobalConstants.QuestsTitles.Achievement;
                        if (!_achievementsByName.ContainsKey(child_to_add.Name))
                        {
                            _achievementsByName.Add(child_to_add.Name, new List<QuestDetails>());
                        }
                        _achievementsByName[child_to_add.Name].Add(child_to_add);
                    break;
                }
            }

            // Each name group is reduced to its active tier; social tiers stay visible only if
            // repeatable, unrewarded or always visible.
            foreach (KeyValuePair<string, List<QuestDetails>> child in _achievementsByName)
            {
                QuestDetails currentAchievement = GetActiveAchievement(child.Value);
                if (currentAchievement != null)
                {
                    if(currentAchievement.Type == QuestType.earn_redmin)
                    {
                        if (currentAchievement.Repeatable || !currentAchievement.Rewarded || currentAchievement.always_visible)
                        {
                            _socialAchievementQuests.Add(currentAchievement);
                        }
                    }
                    else
                    {
                        _quests.Add(currentAchievement);
                    }
                }                                    
            }

            SortAchievements();
            SortSocialAchievements();
        }
    }    

    /// <summary>
    /// Picks the recommended achievement and places it first. The first sort orders unrewarded
    /// quests by RecommendedId ahead of rewarded ones, whose key is 16769023 plus Id. An unrewarded
    /// achievement at the head is flagged recommended and taken out, the rest are sorted by Id, and
    /// it is put back at index 0.
    /// </summary>
    public void SortAchievements()
    {
        if(_quests.Count > 0)
        {
            _quests.Sort(delegate (QuestDetails l, QuestDetails r){
                int lGroupId = l.Rewarded ? 16769023 + l.Id : l.RecommendedId;
                int rGroupId = r.Rewarded ? 16769023 + r.Id : r.RecommendedId;
                return lGroupId.CompareTo(rGroupId);
            });        
            QuestDetails recommendedAchievement = null;
            // If the head after the first sort is a plain quest or a rewarded item, nothing is
            // flagged and the list ends up sorted purely by Id.
            if (_quests[0].Type == QuestType.achievement && !_quests[0].Rewarded)
            {
                recommendedAchievement = _quests[0];   
                recommendedAchievement.IsRecommended = true;
                _quests.RemoveAt(0);            
            }        
            _quests.Sort(delegate (QuestDetails l, QuestDetails r){
                int lGroupId = l.Id;
                int rGroupId = r.Id;
                return lGroupId.CompareTo(rGroupId);
            });
            if (recommendedAchievement != null)
            {
                _quests.Insert(0, recommendedAchievement);
            }            
        }
    }

    /// <summary>
    /// Finished, unrewarded quests get key 0 and come first; the rest follow in Id order. List.Sort
    /// is not stable, so the relative order among key-0 quests is not fixed.
    /// </summary>
    public void SortSocialAchievements()
    {
        if (_socialAchievementQuests.Count > 0)
        {
            _socialAchievementQuests.Sort(delegate (QuestDetails l, QuestDetails r){
                int lGroupId = (l.Status == QuestStatus.Finished && !l.Rewarded) ? 0 : 16769023 + l.Id;
                int rGroupId = (r.Status == QuestStatus.Finished && !r.Rewarded) ? 0 : 16769023 + r.Id;
                return lGroupId.CompareTo(rGroupId);
            });
        }
    }

    /// <summary>
    /// After a reward is claimed, replaces the rewarded tier in its list with the group's next
    /// active tier. A one-off social quest with no next tier is removed. The list is re-sorted, and
    /// the method returns true only when a replacement happened.
    /// </summary>
    public bool UpdateAchievementAfterReward(QuestDetails rewarded)
    {
        bool achievementFoundAndUpdated = false;

        FormTasksButton formTasksButton = FindForm<FormTasksButton>();
        if (formTasksButton != null)
        {
            // The button shows one less than _achievementsWaitingForReward; the field itself is
            // not changed here.
            formTasksButton.SetAchievementsCounter(_achievementsWaitingForReward - 1);
        }

        List<QuestDetails> achievementList = GetAchievementGroup(rewarded);
        if (achievementList != null)
        {
            // GetActiveAchievement also re-sorts the group by Stars and refreshes MaxStars and
            // PreviousStars.
            QuestDetails nextNotRewarded = GetActiveAchievement(achievementList);
            if (nextNotRewarded != rewarded)
            {
                List<QuestDetails> listToUpdate = rewarded.Type == QuestType.earn_redmin ? _socialAchievementQuests : _quests;
                int rewardedIndex = listToUpdate.FindIndex(delegate (QuestDetails a){
                    return a == rewarded;
                });
                // FindIndex returns -1 when the rewarded entry is absent; the list is then left
                // as it is.
                if (rewardedIndex >= 0)
                {
                    listToUpdate[rewardedIndex] = nextNotRewarded;
                    achievementFoundAndUpdated = true;
                }
            }
            else if(rewarded.Type == QuestType.earn_redmin)
            {
                if(!rewarded.Repeatable && !rewarded.always_visible)
                {
                    _socialAchievementQuests.Remove(rewarded);
                }                
            }
        }
        if(rewarded.Type == QuestType.achievement)
        {
            SortAchievements();
        }else if(rewarded.Type == QuestType.earn_redmin)
        {
            SortSocialAchievements();
        }
        return achievementFoundAndUpdated;
    }

    /// <summary>
    /// Returns the tier group sharing the quest's Name, or null if the name is unknown.
    /// </summary>
    public List<QuestDetails> GetAchievementGroup(QuestDetails achievement)
    {        
        List <QuestDetails> achievementList = DictionaryUtils.GetValueOrDefault(_achievementsByName, achievement.Name, null) as List <QuestDetails>;
        return achievementList;
    }

    /// <summary>
    /// A quest counts as seen when the model's seen value is above 0; the value must be stored as
    /// an int.
    /// </summary>
    private bool IsQuestSeen(Dictionary<string, object> questInModel)
    {
        return (int)DictionaryUtils.GetValueOrDefault(questInModel, ConfigStrings.seen, 0) > 0;
    }

    /// <summary>
    /// A missing or unparseable status reads as NotAvailable.
    /// </summary>
    private QuestStatus GetQuestStatus(Dictionary<string, object> questInModel)
    {
        if (!questInModel.ContainsKey(ConfigStrings.status))
        {
            return QuestStatus.NotAvailable;
        }
        QuestStatus toReturn;
        if (EnumUtils.TryParse(questInModel[ConfigStrings.status], out toReturn))
        {
            return toReturn;
        }
        return QuestStatus.NotAvailable;
    }
    
    /// <summary>
    /// Rewarded when the model's reward value is above 0.
    /// </summary>
    private bool IsQuestRewarded(Dictionary<string, object> questInModel)
    {
        return (int)DictionaryUtils.GetValueOrDefault(questInModel, ConfigStrings.reward, 0) > 0;
    }

    /// <summary>
    /// Picks the tier to show from a group of tiers. Non-repeatable NotAvailable tiers are skipped.
    /// A finished, unrewarded tier wins, then a Started one; otherwise the finished tier with the
    /// most stars. Example: 1★ Finished and rewarded, 2★ Started, 3★ NotAvailable gives 2★.
    /// </summary>
    public QuestDetails GetActiveAchievement(List<QuestDetails> achievements)
    {
        QuestDetails nextAchievement = null;
        bool isFinishedAndNotRewardedFound = false;
        int maxStarts = GetAchievementMaxStars(achievements);
        // Sorts the caller's list in place by Stars, so tiers are scanned from fewest stars up.
        FillPreviousStarsValues(achievements);
        for (int i = 0; i < achievements.Count; i++)
        {
            QuestDetails checking = achievements[i];
            checking.MaxStars = maxStarts;            
            checking.AchievementsCount = achievements.Count;
            if (checking.Status == QuestStatus.NotAvailable && !checking.Repeatable)
            {
                continue;
            }
            if (nextAchievement == null)
            {
                nextAchievement = checking;
                isFinishedAndNotRewardedFound = checking.Status == QuestStatus.Finished && !checking.Rewarded;
                continue;
            }

            if ((checking.Status == QuestStatus.Finished && !checking.Rewarded) ||
                (!isFinishedAndNotRewardedFound && checking.Status == QuestStatus.Started))
            {
                isFinishedAndNotRewardedFound = true;
                nextAchievement = checking;
            }else if (!isFinishedAndNotRewardedFound && checking.Status == QuestStatus.Finished && nextAchievement.Stars < checking.Stars) 
            {                                  
                nextAchievement = checking;                
            }
        }
        return nextAchievement;
    }

    /// <summary>
    /// Sorts tiers by ascending Stars and gives each the previous tier's stars. Example: stars [3,
    /// 1, 2] become [1, 2, 3] with PreviousStars [0, 1, 2].
    /// </summary>
    private void FillPreviousStarsValues(List <QuestDetails> achievements)
    {
        if(achievements.Count == 0)
        {
            return;
        }

        achievements.Sort(delegate (QuestDetails left, QuestDetails right)
        {
            return left.Stars.CompareTo(right.Stars);
        });

        achievements[0].PreviousStars = 0;

        for (int i = achievements.Count - 1; i >= 1; i--)
        {
            achievements[i].PreviousStars = achievements[i - 1].Stars;
        }
    }

    /// <summary>
    /// Highest Stars value in the group, 0 for an empty group.
    /// </summary>
    private int GetAchievementMaxStars(List<QuestDetails> achievements)
    {
        int toReturn = 0;
        for (int i = 0; i < achievements.Count; i++)
        {
            QuestDetails child = achievements[i];
            toReturn = Mathf.Max(toReturn, child.Stars);
        }
        return toReturn;
    }
    
    /// <summary>
    /// Builds a QuestDetails from config, or returns null with a log entry when config is missing
    /// or the type is unknown. Optional keys fall back to the defaults given in each lookup.
    /// </summary>
    public QuestDetails CreateQuestDetails(int questCode, bool rewarded, QuestStatus questStatus, bool seen)
    {
        Dictionary<string, object> configQuest = LibProcessor.GetConfigQuestByCode(questCode);
        if (configQuest == null)
        {
            fxLog.Error(this, "Quest doesn't have config " + questCode);
            return null;
        }
        QuestType type;
        if (!EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.type, string.Empty), out type))
        {
            fxLog.Warn(this, string.Format("Can not recognize quest type. Quest Id is {0}. type value is {1}", questCode, configQuest[ConfigStrings.type]));
            return null;
        }

        int mission = (int)DictionaryUtils.GetValueOrDefault(configQuest, "mission", 0);
        int mission_idx = (int)DictionaryUtils.GetValueOrDefault(configQuest, "mission_idx", 0);
        QuestDetails toReturn = new QuestDetails(questCode);
        toReturn.Name = L10N.GetLocalizedOrInputValue(configQuest[ConfigStrings.name].ToString());
        toReturn.Status = questStatus;
        toReturn.Seen = seen;
        toReturn.Type = type;
        toReturn.Rewarded = rewarded;
        toReturn.Mission = mission;
        toReturn.MissionIdx = mission_idx;
        toReturn.RecommendedId = (int)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.sort_id, 0);        
        toReturn.SortId = toReturn.RecommendedId;
        toReturn.button_name = L10N.GetLocalizedOrInputValue((string)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.button_name, GlobalConstants.DialogStrings.GO));
        toReturn.optional_step = (bool)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.optional_step, false);
        toReturn.offer_challenge = (bool)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.offer_challenge, true);
        toReturn.always_visible = (bool)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.always_visible, false);
        toReturn.has_progress = (bool)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.has_progress, false);
        toReturn.Repeatable = (int)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.repeatable, 0) > 0;
        toReturn.countdown = (int)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.countdown, 0) > 0;
        toReturn.StartAfter = (int)DictionaryUtils.GetValueOrDefault(configQuest, "_start_after", 0);
        toReturn.optional_btn_check_method = (string) DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.optional_btn_check_method, string.Empty);

        bool hasCrystal = (bool)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.has_crystal, false);
        if (hasCrystal) {
            EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.crystal, CrystalType.none.ToString()), out toReturn.available_loot_crystal);
        }

        toReturn.Title = L10N.GetLocalizedOrInputValue(DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.title, string.Empty).ToString());

        toReturn.Description = L10N.GetLocalizedOrInputValue(DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.description, string.Empty).ToString());

        // Remaining loot is the configured amount minus what the player already took on this
        // mission, floored at 0. Example: 500 configured, 200 taken gives 300.
        toReturn.available_loot_minerals = (int)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.minerals, 0) - 
            LibModel.get.Get(ConfigStrings.pve, mission.ToString(), ConfigStrings.minerals);
        toReturn.available_loot_uranium = (int)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.uranium, 0) - 
            LibModel.get.Get(ConfigStrings.pve, mission.ToString(), ConfigStrings.uranium);
        toReturn.reward_res_if_no_changes = DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.reward_res_if_no_changes, ResourceType.spice).ToString();

        if (toReturn.available_loot_minerals < 0) {
            toReturn.available_loot_minerals = 0;
        }

        if (toReturn.available_loot_uranium < 0) {
            toReturn.available_loot_uranium = 0;
        }
        
        // Campaign stars come from the player's mission progress; other quests take the configured
        // star value.
        if(type == QuestType.campaign)
        {        
            toReturn.Stars = LibModel.get.Get(ConfigStrings.pve, mission.ToString(), ConfigStrings.stars);
        }else{
            toReturn.Stars = (int)DictionaryUtils.GetValueOrDefault(configQuest, ConfigStrings.stars, 0);
        }
        

        
        GetQuestRewardAction rewards = new GetQuestRewardAction(toReturn.Id);
        rewards.Execute(true, true, true, true);
        if (rewards.DryChanges != null)
        {
            string[] resources = Enum.GetNames(typeof(ResourceType));
            foreach (string child in resources)
            {
                string reward_type = child;
                
                ChangeValue[] rewardType = rewards.DryChanges.Where(c => c.Class == "user" && c.Object == "resources" && c.Name == reward_type).ToArray();
                if (rewardType.Length > 0)
                {
                    ChangeValue rewardChange = rewardType.First();
                    toReturn.reward.Add(reward_type, rewardChange.Value - rewardChange.OldValue);
                }
            }

            ChangeValue[] rewardExp = rewards.DryChanges.Where(c => c.Class == "user" && c.Object == "stats" && c.Name == "exp").ToArray();
            if (rewardExp.Length > 0)
            {
                ChangeValue rewardExpChange = rewardExp.First();
                toReturn.reward.Add( "exp", rewardExpChange.Value - rewardExpChange.OldValue);
            }
        }

        // SetProgress also rebuilds the reward dictionary through ResetRewardAction.
        SetProgress(toReturn);        

        // Quests without sort_id get 16769023 plus their code, so they order after quests whose
        // sort_id is below that offset.
        if (toReturn.RecommendedId == 0)        
        {
            toReturn.RecommendedId = 16769023 + questCode;
        }

        return toReturn;
    }

    /// <summary>
    /// Progress is clamped to [0, target], and a finished, unrewarded quest shows the full target.
    /// Example: target 10 with progress 12 shows 10, and -3 shows 0.
    /// </summary>
    public void SetProgress(QuestDetails quest)
    {
        QuestProgress progressAction = new QuestProgress(quest.Id);
        progressAction.Execute(false, true, true, true);
        int target = progressAction.target;
        int progress = Math.Min(progressAction.progress, target);
        progress = Math.Max(progress, 0); //don't show negative values

        if (quest.Status == QuestStatus.Finished && !quest.Rewarded)
        {
            quest.value_progress = target;
        }else{
            quest.value_progress = progress;
        }

        quest.value_target = target;

        // Rewards are recomputed every time progress is refreshed.
        ResetRewardAction(quest);
    }

    /// <summary>
    /// Recomputes reward dictionaries for every quest in the list.
    /// </summary>
    public void ResetQuestRewards(List <QuestDetails> items)
    {
        for (int i = 0; i < items.Count; i++)
        {
            ResetRewardAction(items[i]);
        }
    }

    /// <summary>
    /// Clears and refills the reward dictionary from the action's changes: each ResourceType under
    /// user resources, plus exp under stats. If nothing is found or no changes exist, one zero
    /// entry for reward_res_if_no_changes is added, so the dictionary is never left empty.
    /// </summary>
    private void ResetRewardAction(QuestDetails item)
    {
        GetQuestRewardAction rewards = new GetQuestRewardAction(item.Id);
        rewards.Execute(true, true, true, true);

        item.reward.Clear();
        item.no_changes_reward = false;
        if (rewards.DryChanges != null)
        {
            string[] resources = Enum.GetNames(typeof(ResourceType));
            bool anyRewardFound = false;
            for (int i = 0; i < resources.Length; i++)
            {
                string reward_type = resources[i];
                // SearchForReward is on the left of ||, so it runs for every resource type even
                // after a reward has been found.
                anyRewardFound = SearchForReward(item, rewards, reward_type, ConfigStrings.resources) || anyRewardFound;
            }
            anyRewardFound = SearchForReward(item, rewards, ConfigStrings.exp, ConfigStrings.stats) || anyRewardFound;

            if (!anyRewardFound)
            {
                item.no_changes_reward = true;
                item.reward[item.reward_res_if_no_changes] = 0;
            }
        } else {
            item.no_changes_reward = true;
            item.reward[item.reward_res_if_no_changes] = 0;
        }
    }

    /// <summary>
    /// Uses the first user change matching the object and name; the reward is new value minus old
    /// value. Returns whether one was found.
    /// </summary>
    private bool SearchForReward(QuestDetails item, GetQuestRewardAction reward_action, string reward_type, string reward_object)
    {
        ChangeValue[] rewardType = reward_action.DryChanges.Where(c => c.Class == "user" && c.Object == reward_object && c.Name == reward_type).ToArray();
        if (rewardType.Length > 0)
        {
            ChangeValue rewardChange = rewardType.First();
            item.reward[reward_type] = rewardChange.Value - rewardChange.OldValue;
            return true;
        }
        return false;
    }

    private void OpenDialogHandler(PureForm sender)
    {        
        RemoveChildTool();
    }
    
    /// <summary>
    /// Tapping the selected object again, or tapping empty ground while a SelectObjectTool is open,
    /// closes the selection. Another object replaces the child with a new SelectObjectTool. During
    /// the tutorial only arrowedObject can be selected, though the previous child is still removed.
    /// A null object with any other child open does nothing.
    /// </summary>
    public void AddSelectedTool(MapObject selectedObject, bool isMoving = false, Int2 hitPos = null)
    {        
        if ((selectedObject == null && ChildTool != null && ChildTool is SelectObjectTool) || CheckSelectedObjectChildTool(selectedObject))
        {
            RemoveChildTool();
        }
        else if(selectedObject != null)
        {   
            RemoveChildTool();
            if (!LibModel.get.TutorialCompleted() && selectedObject != arrowedObject)
            {
                return;
            }
            var tool = new SelectObjectTool(View, selectedObject, isMoving, hitPos, SelectMode.Normal);
            tool.SetupTool();
            AddChildTool(tool);
        }
    }

    private bool CheckSelectedObjectChildTool(MapObject selectedObject)
    {
        return ChildTool != null && ChildTool is SelectObjectTool && (ChildTool as SelectObjectTool).SelectedObject == selectedObject;
    }
    
    /// <summary>
    /// Releases the press plane when the touch ends.
    /// </summary>
    private void OnTouchEndedHandler()
    {   
        if (!CameraCallbacksCheck())
        {
            return;
        }
        ReturnObjectSelectionPlaneToPool();
    }

    /// <summary>
    /// On press, draws the pooled selection plane under the object at the hit cell, unless that
    /// object is already selected. The plane sits 0.01 above the object's fixed position, shifted
    /// and sized by SelectionWidthHeight when present, otherwise by the object's footprint.
    /// </summary>
    private void OnPreIdleHandler(Vector3 hit)
    {        
        if (!CameraCallbacksCheck())
        {
            return;
        }
        ReturnObjectSelectionPlaneToPool();
        // The hit's x and z become the grid point used to find the object.
        var point = new Int2(hit.x, hit.z);
        var selectedObject = FindObjectForPosition(point);

        if (selectedObject == null)
        {
            return;
        }
        
        if (ChildTool != null && ChildTool is SelectObjectTool && (ChildTool as SelectObjectTool).SelectedObject == selectedObject)
        {
            return;
        }
        Vector3 position = MapObject.GetFixedPosition(selectedObject.Position, selectedObject.Width, selectedObject.Height) + new Vector3(0, 0.01f, 0);

        SelectionWidthHeight tmp = selectedObject.SelectionWidthHeight;

        if(tmp != null)
        {
            position += tmp.Offset;
        }

        _objectSelectionPlane = ObjectsPool.instance.request_obj_instance("999992", 
                                                                       "1", position, Quaternion.identity, ObjectPrefabType.Bubble);

        if(tmp != null)
        {
            SelectObjectTool.SetupGridSelectionScale(_objectSelectionPlane, tmp.Width, tmp.Height, false);
        }else{
            SelectObjectTool.SetupGridSelectionScale(_objectSelectionPlane, selectedObject.Width, selectedObject.Height, false);
        }
    }

    private void ReturnObjectSelectionPlaneToPool()
    {
        if (_objectSelectionPlane == null)
        {
            return;
        }
        ObjectsPool.instance.disable_obj(_objectSelectionPlane, "999992", "1", ObjectPrefabType.Bubble);
        _objectSelectionPlane = null;
    }

    /// <summary>
    /// On a held touch, a ready collector is collected; otherwise the object is selected in moving
    /// mode with the held point. Holding the already-selected object does nothing.
    /// </summary>
    private void OnStationaryHandler(Vector3 hit)
    {
        if (!CameraCallbacksCheck())
        {
            return;
        }
        var point = new Int2(hit.x, hit.z);
        var selectedObject = FindObjectForPosition(point);
        if (CheckSelectedObjectChildTool(selectedObject))
        {
            return;
        }
        ReturnObjectSelectionPlaneToPool();
        if (selectedObject != null && selectedObject.ReadyToCollect)
        {
            RemoveChildTool();
            CollectResource(selectedObject);
        }else {                
            AddSelectedTool(selectedObject, true, point);
        }
    }
    
    /// <summary>
    /// Handles a plain tap. The raycast following a handled object touch or bubble hit is skipped.
    /// Otherwise the press plane is released, the last-attacks form is closed once, and the tapped
    /// object is collected or selected.
    /// </summary>
    private void OnRaycastHit(Vector3 hit)
    {
        if (doNotProcessNext)
        {
            doNotProcessNext = false;
            return;
        }

        if (!CameraCallbacksCheck())
        {
            return;
        }
        ReturnObjectSelectionPlaneToPool();
        if (!_formLastAttacksClosed)
        {
            CloseLastAttacksFormHandler();
        }
        var point = new Int2(hit.x, hit.z);
        var selectedObject = FindObjectForPosition(point);

        if (selectedObject != null && selectedObject.ReadyToCollect)
        {   
            RemoveChildTool();
            CollectResource(selectedObject);
        }
        else
        {   
            AddSelectedTool(selectedObject);
        }
    }

    /// <summary>
    /// Forces the next InitShopForm to rebuild the cache.
    /// </summary>
    public void ClearShopItems()
    {
        shopItems.Clear();
    }

    /// <summary>
    /// Rebuilds the shop cache and button counter, then opens ShopTool with the shared
    /// dictionaries; guarded by _clickAllowed.
    /// </summary>
    private void OnShop(object sender)
    {   
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(ShopTool.ToolForms, delegate (){
            _clickAllowed = true;
            RemoveChildTool();        
            shopItems.Clear();
            InitShopForm();
            CheckNewShopBuildingsCount();
            ShopTool shopTool = new ShopTool(View, true, shopItems, _numberOfAvailableBuildingsPerCategory);
            shopTool.SetupTool();
            AddChildTool(shopTool);
        });
    }

    private void OnSettings()
    {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(SettingsTool.ToolForms, delegate (){
            _clickAllowed = true;
            RemoveChildTool();        
            SettingsTool settingsTool = new SettingsTool(View);
            settingsTool.SetupTool();
            AddChildTool(settingsTool);     
        });
    }

    /// <summary>
    /// Settings are blocked until the tutorial is finished, with a message explaining why.
    /// </summary>
    public void OpenSettings()
    {        
        if (!LibModel.get.TutorialCompleted())
        {
            ShowMessage(GlobalConstants.DialogStrings.CompleteTutorial, MessageDetailsType.Normal);  
        }
        else
        {
            OnSettings();
        }
    }

    /// <summary>
    /// Opens the scan and history screen, or enters campaign mode when the asteroid campaign
    /// feature is on.
    /// </summary>
    public void OnBattle()
    {
        if (Feature.AsteroidCampaign() == false)
            OpenScanAndHistory(false);
        else
            (View as BuilderMapView).EnterCampaignMode();
    }
    
    /// <summary>
    /// If the PvP check fails, the reason is explained with a highlight dialog instead. Otherwise,
    /// after the login check, ScanAndHistoryTool opens with the attack counter hidden;
    /// openDefenceSheet picks the defence tab.
    /// </summary>
    private void OpenScanAndHistory(bool openDefenceSheet)
    {
        if (!GUIBehaviour.isInstantinated)
        {
            return;
        }
        CloseMarkerForm();
        ActionBase action = CheckPVPAvailable();

        if (!string.IsNullOrEmpty(action.Result))
        {
            View.ResetHighlightClassAndAction();
            HighlightWithDialog(action, GlobalConstants.DialogStrings.MultiplayerTitle, false);
            BuilderTimerHandler();
            return;
        }
        
        if (!OpenLoginCheck())
        {
            return;
        }

        if (!_clickAllowed)
        {
            return;
        }
        _clickAllowed = false;
        GUIBehaviour.get.FindFormsAsync(ScanAndHistoryTool.ToolForms, delegate (){
            _clickAllowed = true;
            FormBattleButton formBattleButton = FindForm<FormBattleButton>();
            if (formBattleButton != null)
            {
                formBattleButton.CounterAttacksGroup.Active = false;
            }
            RemoveChildTool();        
            ScanAndHistoryTool scanAndHistoryTool = new ScanAndHistoryTool(View, openDefenceSheet);
            scanAndHistoryTool.SetupTool();
            AddChildTool(scanAndHistoryTool);
        });
    }

    public void OnBattleDefence()
    {
        OpenScanAndHistory(true);
    }

    /// <summary>
    /// Redraws the resource, drone, player and unit-limit forms after resources change.
    /// </summary>
    private void ResourcesChangedHandler()
    {
        PureForm form = FindForm<FormResources>();
        if (form != null) {
            form.UpdateWidgets();
        }
        form = FindForm<FormDron>();
        if (form != null) {
            form.UpdateWidgets();
        }
        form = FindForm<FormPlayer>();
        if (form != null) {
            form.UpdateWidgets();
        }
        
        FormUnitsLimit formUnitsLimit = FindForm<FormUnitsLimit>();
        if (formUnitsLimit != null)
        {
            formUnitsLimit.UnitsBuilt = GetUnitsBuilt();
            formUnitsLimit.MaxEnergy = GetMaxEnergy();
            formUnitsLimit.UpdateWidgets();
        }
    }

    /// <summary>
    /// Total units held by all factories that are FactoryBuilderMapObject.
    /// </summary>
    private int GetUnitsBuilt()
    {
        int result = 0;        
        foreach (MapObject child in View.Factories)
        {
            FactoryBuilderMapObject factory = child as FactoryBuilderMapObject;
            if (factory == null)
            {
                continue;
            }
            result += factory.Total();
        }
        return result;
    }

    /// <summary>
    /// Energy capacity comes from ShipBuilderMapObject.GetLimit.
    /// </summary>
    private int GetMaxEnergy()
    {
        return ShipBuilderMapObject.GetLimit();
    }

    private void StatsChangedHandler()
    {
        UpdateFormPlayer();
    }

    /// <summary>
    /// Sums reinforcement needs over factories whose ProductionType is "units" and whose NewFactory
    /// is true: cost per resource type, time, and unit counts per class. Example: two factories
    /// needing 100 and 50 minerals give 150.
    /// </summary>
    private ReinforceData GetAllReinforceUnits()
    {   
        ReinforceData toReturn = new ReinforceData();
        toReturn.ReinforceCost = new Dictionary<ResourceType, CostValueType>();
        toReturn.ReinforceUnits = new Dictionary<int, int>();
        for (int i = 0; i < View.Factories.Count; i++)
        {   
            FactoryBuilderMapObject factory = View.Factories[i] as FactoryBuilderMapObject;
            if (factory != null && factory.ProductionType == "units" && factory.NewFactory)
            {
                ReinforceData tmp = factory.GetReinforceCostAndTime();
                if (tmp.ReinforceCost == null)
                {
                    continue;
                }
                foreach (KeyValuePair<ResourceType, CostValueType> cost in tmp.ReinforceCost){
                    if (!toReturn.ReinforceCost.ContainsKey(cost.Key))
                    {
                        toReturn.ReinforceCost[cost.Key] = new CostValueType(0, cost.Key);
                    }
                    toReturn.ReinforceCost[cost.Key].Value += cost.Value.Value;
                }
                toReturn.Time += tmp.Time;
                
                foreach (KeyValuePair<int, int> unit in tmp.ReinforceUnits){
                    if (!toReturn.ReinforceUnits.ContainsKey(unit.Key))
                    {
                        toReturn.ReinforceUnits[unit.Key] = 0;
                    }
                    toReturn.ReinforceUnits[unit.Key] += unit.Value;
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// Energy reinforcement data holds at most one uranium cost from AddRecharge, with no units.
    /// </summary>
    private ReinforceData GetEnergyData()
    {   
        ReinforceData toReturn = new ReinforceData();
        toReturn.ReinforceUnits = new Dictionary<int, int>();
        toReturn.ReinforceCost = new Dictionary<ResourceType, CostValueType>();
        AddRecharge(toReturn);
        return toReturn;
    }

    /// <summary>
    /// Adds the ship's recharge cost in uranium and sets Energy. It skips a missing ship, a full
    /// ship or one already recharging, and a ship still being built.
    /// </summary>
    private void AddRecharge(ReinforceData data)
    {
        if (View.Ship == null || View.Ship.FullOrFullRechargeInProgress() || View.Ship.GetObjStateBasedOnState() is BuildingProcessState)
        {
            return;
        }
        data.Energy = true;
        RechargeAllAction action = new RechargeAllAction(View.Ship.Code, View.Ship.State, View.Ship.ObjectId);
        action.Execute(true, true, true, true);
        data.ReinforceCost[ResourceType.uranium] = new CostValueType(0, ResourceType.uranium);
        data.ReinforceCost[ResourceType.uranium].Value += action.Cost;
    }

    /// <summary>
    /// An activatable class 90200 ship gets the activate button. Otherwise the energy button is
    /// shown, and is switched to finish-recharge text or hidden when nothing can be recharged. The
    /// ship indicator colour is then refreshed.
    /// </summary>
    public void UpdateShipReinforceIndicatorAndButton()
    {
        FormUnitsLimit formUnitsLimit = FindForm<FormUnitsLimit>();
        if (formUnitsLimit == null)
        {
            return;
        }
        if (View.Ship != null && View.Ship.ClassId == 90200 && View.Ship.CanBeActivated())
        {
            formUnitsLimit.ShowActivateButton();
        }else{
            formUnitsLimit.ShowEnergyReinforcementButton();
            ReinforceData reinforceData = GetEnergyData();
            if (reinforceData.ReinforceCost == null || reinforceData.ReinforceUnits.Count == 0 && !reinforceData.Energy)
            {
                List<DeployedUnits> unitsInQueue = GetEnergyInQueue();
                if (unitsInQueue != null && unitsInQueue.Count > 0)
                {
                    formUnitsLimit.SetFinishEnergyProductionText();
                } else {
                    formUnitsLimit.HideEnergyReinforcementButton();
                }
            }
            ColorsValues shipColor = ColorsValues.Green;

                formUnitsLimit.MaxEnergy = GetMaxEnergy();
                shipColor = GetShipIndicatorColor();

            formUnitsLimit.SetupShipIndicator(shipColor);
        }
    }
    
    /// <summary>
    /// Sets up the reinforce button the same way for units, then colours the indicator. Green means
    /// the limit is fully built and yellow means built plus in production fills it; anything else
    /// is red. Example: limit 20, built 15, in production 5 gives yellow.
    /// </summary>
    public void UpdateUnitsReinforceIndicatorAndButton()
    {   
        FormUnitsLimit formUnitsLimit = FindForm<FormUnitsLimit>();
        if (formUnitsLimit == null)
        {
            return;
        }
        formUnitsLimit.ShowReinforcementButton();
        ReinforceData reinforceData = GetAllReinforceUnits();
        if (reinforceData.ReinforceCost == null || reinforceData.ReinforceUnits.Count == 0 && !reinforceData.Energy)
        {
            List<DeployedUnits> unitsInQueue = GetAllUnitsInQueues();
            
            if (unitsInQueue != null && unitsInQueue.Count > 0)
            {
                formUnitsLimit.SetFinishProductionText();
            } else {
                formUnitsLimit.HideReinforcementButton();
            }
        }
        ColorsValues color = ColorsValues.Green;
        FactoriesData factoriesData = GetTotalFactoriesData();
        if (factoriesData.TotalLimit == factoriesData.BuiltUnits)
        {
            color = ColorsValues.Green;
        } else if (factoriesData.TotalLimit == factoriesData.BuiltUnits + factoriesData.ProductionUnits){
            color = ColorsValues.Yellow;
        } else {
            color = ColorsValues.Red;
        }
        formUnitsLimit.SetupReinforceAllIndicator(color);
    }  

    /// <summary>
    /// Merges queued units from every factory by unit class. Example: two factories queuing 3 and 2
    /// of one class give a single entry of 5.
    /// </summary>
    private List<DeployedUnits> GetAllUnitsInQueues()
    {
        List<DeployedUnits> toReturn = new List<DeployedUnits>();
        for (int i = 0; i < View.Factories.Count; i++)
        {
            List<KeyValuePair<int, int>> factoryUnits = OrderAction.UnitsInQueue(View.Factories[i].ObjectId);
            if (factoryUnits != null && factoryUnits.Count > 0)
            {
                for (int j = 0; j < factoryUnits.Count; j++)
                {
                    DeployedUnits toAdd = toReturn.Find(delegate (DeployedUnits u)
                    {
                        return u.UnitClass == factoryUnits[j].Key;
                    });
                    if (toAdd == null)
                    {
                        toReturn.Add(new DeployedUnits(factoryUnits[j].Key, factoryUnits[j].Value, 0, LibProcessor.GetUnitLevelByClass(factoryUnits[j].Key)));
                    }else{
                        toAdd.UnitsCount += factoryUnits[j].Value;
                    }
                }
            }
        }
        return toReturn;
    }

    /// <summary>
    /// A running ship recharge is represented as one entry with unit class -1 and the ship's
    /// recharge count.
    /// </summary>
    private List<DeployedUnits> GetEnergyInQueue()
    {
        List<DeployedUnits> toReturn = new List<DeployedUnits>();

        if (View.Ship != null && View.Ship.GetObjStateBasedOnState() is WorkingProcessState)
        {
            toReturn.Add(new DeployedUnits(-1, View.Ship.Recharges(), 0, 0, "PureGUI_Clipping", false, true));
        }
        return toReturn;
    }

    /// <summary>
    /// A missing ship counts as full, so green. A ship that is not full is yellow when a full
    /// recharge is in progress and red otherwise.
    /// </summary>
    private ColorsValues GetShipIndicatorColor()
    {
        bool shipFull = View.Ship == null || View.Ship.Full();

        if (!shipFull)
        {
            return View.Ship.FullOrFullRechargeInProgress() ? ColorsValues.Yellow : ColorsValues.Red;
        }
        return ColorsValues.Green;
    }

    /// <summary>
    /// Sums built units, units in production and limits over all factories.
    /// </summary>
    private FactoriesData GetTotalFactoriesData()
    {        
        FactoriesData toReturn = new FactoriesData();
        for (int i = 0; i < View.Factories.Count; i++)
        {            
            FactoryBuilderMapObject factory = View.Factories[i] as FactoryBuilderMapObject;

            if (factory == null)
            {
                continue;
            }
            toReturn.BuiltUnits += factory.Total();
            toReturn.ProductionUnits += factory.Line();            
            toReturn.TotalLimit += factory.GetLimit();
        }
        return toReturn;
    }

    public void showAndroidQuests()
    {
        // Only the Android social implementation shows the quests GUI; on other platforms nothing
        // happens.
        if (SocialAPI.get.SocialAPIImpl is SocialAPI_Android)
        {
            (SocialAPI.get.SocialAPIImpl as SocialAPI_Android).showQuestsGUI();
        }
    }

    /// <summary>
    /// Dispatches the pending ExecuteData. With no params the method is invoked at once. With
    /// params, a positive "delay" schedules it on a real-time coroutine, otherwise it is invoked at
    /// once. Data is cleared immediately; the delayed job keeps its own reference.
    /// </summary>
    public void CheckAndExecuteData()
    {
        if (Data == null) {
            return;
        }

        if (Data.Params == null)
        {
            View.TouchHandler();
            InvokeMethodNoParams(Data.MethodName);
        } else {
            // The delay value must be stored as a boxed float; another boxed numeric type fails
            // the cast.
            float delay = (float)DictionaryUtils.GetValueOrDefault(Data.Params, DELAY_PARAM_NAME, 0f);
            if (delay > 0)
            {
                _executeDataWithDelayJob = new Job(ExecuteDataWithDelay(delay, Data));
            } else {
                View.TouchHandler();
                InvokeMethod(Data.MethodName, Data.Params); 
            }
        }
        
        Data = null;
    }

    /// <summary>
    /// Waits in real time, unaffected by time scale, then resets touch handling and invokes the
    /// stored method with its params.
    /// </summary>
    private IEnumerator ExecuteDataWithDelay(float delay, ExecuteData data)
    {
        float executeAt = Time.realtimeSinceStartup + delay;
        while (Time.realtimeSinceStartup < executeAt)
        {
            yield return null;
        }

        View.TouchHandler();
        InvokeMethod(data.MethodName, data.Params); 
    }

    /// <summary>
    /// The parameters are ignored; the signature lets OPEN_BUY_SPICE_SHOP_METHOD be invoked with a
    /// params dictionary.
    /// </summary>
    private void BuySpiceHandlerWithParams(Dictionary<string, object> params_)
    {
        BuySpiceHandler();
    }
}

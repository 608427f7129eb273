/*
 * Laboratory research form that shows one of two views: a grid of upgrade order items, or the
 * progress of a running upgrade. ToggleOrders shows the grid and calls CreateOrderItems. That
 * method builds one item per unit the first time, then reads the user's stored upgrade codes and
 * their configs to set each item's stars, cost, lock state and grid position.
 * ToggleUpgradeProgress shows the progress group and the model chosen from the code passed to
 * SetUpgradingUnitCode. CurrentLaboratoryConfig must be set before CreateOrderItems runs. Button
 * clicks are handed to the public callbacks; an order click passes the code stored in that
 * button's content string.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class FormLaboratoryResearch : PureForm
{
	public Callback OnCloseClickedCallback;
    public Callback OnFinishNowClickedCallback;
    public CallbackI OnItemClicked;
    public PureButton ButtonSpeedUp;

    public LaboratoryOrderItem OrderItem;
    public PureWidget Items;
    public PureWidget FinishNowCounterGroup;

    public PureRenderer3DSetup Model;
    public PureSprite Icon;

    public Vector2 OrderItemStartPos;
    public Vector2 OrderItemsDistance;

    /// <summary>
    /// Shown as the finish-now cost by UpdateUpgradeTimer, which only reads it.
    /// </summary>
    [HideInInspector]
    public int SpiceNeeded = 0;

    public PureFXFLabelWidget CounterSpice;
    public PureSprite IconSpice;

    public PureFXFLabelWidget TotalTimeCounter;

    public PureWidget OrderForm;
    public PureWidget ProgressGroup;

    public PureFXFLabelWidget TitleText;
    public PureFXFLabelWidget OrderItemsTitleText;

    public Dictionary<string, object> CurrentLaboratoryConfig;

    public exSpriteFontStyle CostAvailableStyle;
    public exSpriteFontStyle CostUnavailableStyle;
    public exSpriteFontStyle CostSpiceStyle;

    public PureFXFLabelWidget TimeRemainingLabel;

    /// <summary>
    /// Filled once by InstantiateOrderItems and reused on every later CreateOrderItems call.
    /// </summary>
    private List<LaboratoryOrderItem> _orderItems = new List<LaboratoryOrderItem>();
    /// <summary>
    /// Stays -1 until SetUpgradingUnitCode is called; Show3DModel looks up its config by this code.
    /// </summary>
    private int _upgradingUnitCode = -1;

    private void Awake()
    {
        CounterSpice.FontStyle = CostSpiceStyle;
    }

	protected override void OnEnable()
	{
		base.OnEnable();
        TimeRemainingLabel.Text = GlobalConstants.FormLaboratoryResearchConstants.TimeRemainingLabelText;
        OrderItemsTitleText.Text = GlobalConstants.FormLaboratoryResearchConstants.OrderItemsTitleText;
	}

    public void ToggleUpgradeProgress()
    {
        OrderForm.Active = false;
        ProgressGroup.Active = true;
        Show3DModel();
    }

    public void ToggleOrders()
    {
        OrderForm.Active = true;
        ProgressGroup.Active = false;
        CreateOrderItems();
    }

    /// <summary>
    /// Returns 0 when the unit table is missing or has no entry for the class id. CreateOrderItems
    /// reads 0 as having no factory level to name in the locked-reason text.
    /// </summary>
    private int GetUnitRequiredFactoryLevel(string classId)
    {
        Dictionary<string, UnitDetails> allUnits = AllUnits.GetAllUnits();

        if (allUnits == null)
        {
            return 0;
        }

        UnitDetails details = allUnits.GetValueOrDefault(classId);

        if (details == null)
        {
            return 0;
        }

        return details.RequiredFactoryLevel;
    }

    public void CreateOrderItems()
    {
        InstantiateOrderItems();
        
        // Reads the user's current code for three upgrade tracks, stored under the keys "50100",
        // "50200" and "90100". The CanBuildClasses arrays of their configs decide which items may
        // be upgraded.
        int NextUnitUprgadeCode = LibModel.get.Get("user", "upgrades", 50100.ToString());
        int NextPerkUprgadeCode = LibModel.get.Get("user", "upgrades", 50200.ToString());  
        int NextShipUprgadeCode = LibModel.get.Get("user", "upgrades", 90100.ToString());  
        
        Dictionary<string, object> NextUnitUprgradeConfig = LibProcessor.GetConfigItemByCode(NextUnitUprgadeCode);
        Dictionary<string, object> NextPerkUprgradeConfig = LibProcessor.GetConfigItemByCode(NextPerkUprgadeCode);
        Dictionary<string, object> NextShipUprgradeConfig = LibProcessor.GetConfigItemByCode(NextShipUprgadeCode);

        List<string> AvailableUnitUpgrades = null;
        string[] AvailablePerkUpgrades = null;

        if (NextUnitUprgradeConfig != null)
        {
			// If the config has no CanBuildClasses array, the cast gives null and the list is
			// left unset.
			string[] UnitClasses = NextUnitUprgradeConfig.GetValueOrDefault("CanBuildClasses", null) as string[];
			if (UnitClasses != null)
			{
				AvailableUnitUpgrades = new List<string>(UnitClasses);
			}
        }
        
        // The perk-track classes are merged into the same list as the unit-track classes, creating
        // the list if the unit track gave none. The units branch below checks against this
        // combined list.
        if (NextPerkUprgradeConfig != null)
        {
			string[] PerkClasses = NextPerkUprgradeConfig.GetValueOrDefault("CanBuildClasses", null) as string[];
			if (AvailableUnitUpgrades == null)
			{
                if (PerkClasses != null)
                {
                	AvailableUnitUpgrades = new List<string>(PerkClasses);
                }
			}
			else
			{
                if (PerkClasses != null)
                {
                	AvailableUnitUpgrades.AddRange(PerkClasses);
                }
			}
        }
        
        // The classes from the third track become the list that the perks branch below checks
        // against.
        if (NextShipUprgradeConfig != null)
        {
        	AvailablePerkUpgrades = NextShipUprgradeConfig.GetValueOrDefault("CanBuildClasses", null) as string[];
        }
        
        int requiredLaboratoryLevel = 0;
        int nextUpgradeCode = 0;
        Dictionary<string, object> nextUpgradeConfig = null;
        
        foreach (LaboratoryOrderItem item in _orderItems)
        {
            // Reset on every pass so values from the previous item don't leak into this one.
            requiredLaboratoryLevel = 0;
            nextUpgradeCode = 0;
            nextUpgradeConfig = null;
            
            // A stored code of 0 means the user has no upgrade record for this class, so the first
            // level is used instead. For example, Class 1200 gives key 1201.
            int key = LibModel.get.Get("user", "upgrades", item.Class.ToString());
            if (key == 0)
			{
			    key = item.Class + 1;
			}
            
            Dictionary<string, object> config = LibProcessor.GetConfigUnitByCode(key);

            item.SetStars((int)config.GetValueOrDefault("level", 0));

            int upgradeCost = (int)config.GetValueOrDefault("UpgradeCost", 0);
            ResourceType upgradeCostResource = ResourceType.uranium;
            // The resource stays uranium when the config has no UpgradeResource entry, because the
            // default string then parses back to uranium.
            EnumUtils.TryParse<ResourceType>(config.GetValueOrDefault("UpgradeResource", ResourceType.uranium.ToString()), out upgradeCostResource);

            var cost = new CostValueType(upgradeCost, upgradeCostResource);
            item.CostCounter.Setup(TextAnchor.MiddleRight, cost, null, 1.0f, true);
            // The cost text is styled by whether the player currently holds enough of the
            // resource.
            item.CostCounter.ValueCounter.FontStyle = CostValueType.EnoughResources(cost)
                                                        ? CostAvailableStyle
                                                        : CostUnavailableStyle;

            // The button keeps the current config code as text; LaboratoryOrderClicked_PureMessage
            // parses it back to an int.
            item.OrderButton.Content.ContentString = key.ToString();

            // An UpgradeTo of 0 leaves nextUpgradeConfig null, so the item is shown at max level
            // and no laboratory level is required.
            nextUpgradeCode = (int)config.GetValueOrDefault("UpgradeTo", 0);
            string[] itemClasses = (config["classes"] as string[]);

            if (nextUpgradeCode != 0)
            {
                nextUpgradeConfig = LibProcessor.GetConfigUnitByCode(nextUpgradeCode);
                requiredLaboratoryLevel = (int)nextUpgradeConfig.GetValueOrDefault("ResearchLevel", 0);
            }

            int currentLaboratoryLevel = (int)CurrentLaboratoryConfig.GetValueOrDefault("level", 0);

            // The checks run in order: max level, then the perks class, then the units class. An
            // item whose classes hold neither "perks" nor "units" gets no lock-state call and
            // keeps its earlier state. Within each class, the item is locked if its track list is
            // missing, if its class is not listed, or if the laboratory level is too low.
            if (nextUpgradeConfig == null)
            {
                item.SetMaxLevelStatus();
            }
            else if (System.Array.IndexOf(itemClasses, "perks") != -1)
            {
                if (AvailablePerkUpgrades == null)
                {
                    item.SetLockedStatus(true);
                    item.LockedReasonText.Text = GlobalConstants.FactoryStrings.BuildScienceFacility;
                }
                else
                {
                    bool upgradeAvailable = false;
                    // Class ids are compared as strings against the CanBuildClasses entries.
                    foreach (string itemClass in AvailablePerkUpgrades)
                    {
                        if (itemClass == item.Class.ToString())
                        {
                            upgradeAvailable = true;
                            break;
                        }
                    }

                    if (!upgradeAvailable)
                    {
                        // When the unit table gives no factory level (0), a generic unlock message
                        // is shown; otherwise the required level is formatted into the message.
                        int requiredFactoryLevel = GetUnitRequiredFactoryLevel(item.Class.ToString());

                        item.SetLockedStatus(true);
                        item.LockedReasonText.Text = requiredFactoryLevel == 0
							? GlobalConstants.FactoryStrings.UnlockPerkToUpgrade
							: L10N.Format(GlobalConstants.FactoryStrings.ShipLevelRequiredFormat, requiredFactoryLevel);
                    }
                    else if (currentLaboratoryLevel < requiredLaboratoryLevel)
                    {
                        item.SetLockedStatus(true);
                        item.LockedReasonText.Text = L10N.Format(GlobalConstants.FactoryStrings.LaboratoryRequired, requiredLaboratoryLevel);
                    }
                    else
                    {
                        item.SetLockedStatus(false);
                    }
                }
            }
            else if (System.Array.IndexOf(itemClasses, "units") != -1)
            {
                if (AvailableUnitUpgrades == null)
                {
                    item.SetLockedStatus(true);
                    item.LockedReasonText.Text = GlobalConstants.FactoryStrings.BuildFactory;
                }
                else
                {
                    bool upgradeAvailable = false;
                    foreach (string unitClass in AvailableUnitUpgrades)
                    {
                        if (unitClass == item.Class.ToString())
                        {
                            upgradeAvailable = true;
                            break;
                        }
                    }

                    if (!upgradeAvailable)
                    {
                        item.SetLockedStatus(true);
                        item.LockedReasonText.Text = GlobalConstants.FactoryStrings.UnlockUnitToUpgrade;
                    }
                    else if (currentLaboratoryLevel < requiredLaboratoryLevel)
                    {
                        item.SetLockedStatus(true);
                        item.LockedReasonText.Text = L10N.Format(GlobalConstants.FactoryStrings.LaboratoryRequired, requiredLaboratoryLevel);
                    }
                    else
                    {
                        item.SetLockedStatus(false);
                    }
                }
            }
        }

        // Lays the items out in rows of 8. Items 0 to 7 sit at start.x plus index times
        // distance.x. When currIndex reaches 8, currX returns to start.x (8 % 8 = 0), currY moves
        // down by distance.y and the count restarts, so the 9th item goes to (start.x, start.y +
        // distance.y).
        float currX = OrderItemStartPos.x;
        float currY = OrderItemStartPos.y;
        int currIndex = 0;

        foreach(LaboratoryOrderItem item in _orderItems)
        {
            item.Transform.X = currX;
            item.Transform.Y = currY;

            currIndex++;
            currX = OrderItemStartPos.x + (currIndex % 8) * OrderItemsDistance.x;
            if (currIndex == 8)
            {
                currY += OrderItemsDistance.y;
                currIndex = 0;
            }
            item.Transform.UpdateTransform();
        }
    }

    /// <summary>
    /// Does nothing once the list holds items, so the item set reflects the unit table as it was on
    /// the first call. CreateOrderItems refreshes each item's key and state anyway.
    /// </summary>
    public void InstantiateOrderItems()
    {
        if (_orderItems.Count == 0)
        {
            LaboratoryOrderItem item;
			Dictionary<string, UnitDetails> allUnits = AllUnits.GetAllUnits();

            foreach (KeyValuePair<string, UnitDetails> kvp in allUnits)
			{
			    // Each item is a copy of the OrderItem template, parented under Items so it is
			    // laid out inside that widget.
			    item = (Instantiate(OrderItem) as LaboratoryOrderItem);
				item.Transform.Parent = Items.Transform;

				int key = LibModel.get.Get("user", "upgrades", kvp.Value.ClassId.ToString());
				if (key == 0)
				{
					key = kvp.Value.ClassId + 1;
				}

				item.Class = kvp.Value.ClassId;
				item.OrderButton.Content.ContentString = key.ToString();

				FormUtility.SetIcon(ref item.Icon, item.Class, "PureGUI", true);
				_orderItems.Add(item);
			}
        }
    }

    /// <summary>
    /// Places the spice icon 15 units to the right of the text. The group is then centred by
    /// shifting it left by half the combined width, plus 10. For example, text width 50 and icon
    /// width 30 put the icon at X 65 and the group at -(50 + 30) / 2 + 10 = -30.
    /// </summary>
    public void UpdateUpgradeTimer(int timeLeft)
    {
        CounterSpice.Text = SpiceNeeded.ToString();
        TotalTimeCounter.Text = FormUtility.FormatSeconds(timeLeft, true, false);

        IconSpice.Transform.X = PureTextHelper.GetTextWidth(CounterSpice) + 15;
        IconSpice.Transform.UpdateTransform();
        FinishNowCounterGroup.Transform.X = -(PureTextHelper.GetTextWidth(CounterSpice) + IconSpice.Transform.Width) / 2 + 10;
    }

    /// <summary>
    /// Looks up the config for the upgrading code, then the config it upgrades to; nothing changes
    /// if either lookup returns null. The title shows the next level. Both branches hide the icon
    /// and show the model. Items in the "perks" class load a cutscene model from "Cutscenes/" plus
    /// their class_id; all others load the model by the next upgrade's code and asset_version.
    /// </summary>
    public void Show3DModel()
    {
        Dictionary<string, object> upgradeConfig = LibProcessor.GetConfigUnitByCode(_upgradingUnitCode);
        if (upgradeConfig != null)
        {
            Dictionary<string, object> nextUpgradeConfig = LibProcessor.GetConfigUnitByCode((int)upgradeConfig.GetValueOrDefault("UpgradeTo", 0));
    
            if (nextUpgradeConfig != null)
            {
                TitleText.Text = string.Format(GlobalConstants.FormLaboratoryResearchConstants.TitleText, nextUpgradeConfig.GetValueOrDefault("level", 0).ToString());
    
                int nextUpgradeCode = (int)nextUpgradeConfig["code"];
                string[] itemClasses = (upgradeConfig.GetValueOrDefault("classes", null) as string[]);
                if (itemClasses != null && System.Array.IndexOf(itemClasses, "perks") != -1)
                {
                    Icon.Active = false;
                    Model.gameObject.SetActive(true);
                    string cutsceneModelPath = string.Format("{0}{1}", "Cutscenes/", upgradeConfig["class_id"].ToString());
                    FormUtility.SetModelToRenderer(Model, cutsceneModelPath);
                }
                else
                {
                    Icon.Active = false;
                    Model.gameObject.SetActive(true);
                    FormUtility.SetModelToRenderer(Model, null, nextUpgradeCode, nextUpgradeConfig["asset_version"].ToString(), true);
                }
            }
        }
    }

    private void LaboratoryUpgradeFinishNowClicked_PureMessage(object sender)
    {
        if (OnFinishNowClickedCallback != null)
        {
            OnFinishNowClickedCallback();
        }
    }

    public void SetUpgradingUnitCode(int code)
    {
        _upgradingUnitCode = code;
    }

    /// <summary>
    /// The sender's content string is the code set in CreateOrderItems or InstantiateOrderItems.
    /// </summary>
    private void LaboratoryOrderClicked_PureMessage(object sender)
    {
        PureButton button = (sender as PureButton);
        if (OnItemClicked != null)
        {
            OnItemClicked(int.Parse(button.Content.ContentString));
        }
    }

    private void CloseDialog_PureMessage(object sender)
    {
        if (OnCloseClickedCallback != null)
        {
            OnCloseClickedCallback();
        }
    }
}

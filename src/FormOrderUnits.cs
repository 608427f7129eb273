/*
 * Drives the factory unit-ordering window. Outside code fills the public state (available units,
 * production queue, reinforcements, unit counts and limits, timer values). It then calls
 * CreateOrderItems to lay out one order button per available unit, UpdateQueueIcons(false) to
 * rebuild the queue row, and UpdateWidgets to refresh titles, counters, the training panel and
 * item lock states. Widgets are pooled: the order items and the two queue pools (production and
 * reinforcement, one widget per unit ClassId each) are created only while empty and then reused.
 * AvailableUnits must therefore be set before any of these calls, and its count must not change
 * afterwards. Button clicks arrive in the _PureMessage handlers, which only forward the button's
 * content string, or nothing, to the matching callback.
 */
using System;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class FormOrderUnits : PureForm
{
	public const int OffsetBetweenTextAndIconAtTrainingPanelButton = 5;
	private const int MaxVisibleQueueItemsCount = 5;
	
	/// <summary>
	/// Production shows total training time and a speed-up button priced in spice; Reinforce shows
	/// the reinforcement title and button. UpdateWidgets picks the mode from whether Reinforce has
	/// any entries.
	/// </summary>
	public enum TrainingPanelMode { Production, Reinforce }
	
	public PureWidget SpaceportGroup;
	public PureFXFLabelWidget SpaceportLimitText;
	public PureFXFLabelWidget ShowSpaceportButtonText;
	
	public Callback ShowSpaceportCallback;
	public UnitOrderItemWidget_Normal OrderItem_Normal;
	public OrderQueueItemWidget OrderQueueItem;
	
	/// <summary>
	/// Selects the capacity test that locks order items: when true, currentUnits plus the unit's
	/// housing space is checked against maxUnits; when false, Line plus housing space is used
	/// instead.
	/// </summary>
	public bool NewFactory = true;
	
	/// <summary>
	/// Reinforcement entries keyed by unit ClassId, with the count shown on the queue widget.
	/// UpdateWidgets reads its Count, so it must be assigned before that call; any entry switches
	/// the panel to Reinforce mode.
	/// </summary>
	public Dictionary<int, int> Reinforce = null;
	
	/// <summary>
	/// OrderItemStartPos is the first item's position; OrderItemsDistance.x is the column step and
	/// .y the step down to the second row.
	/// </summary>
	public Vector2 OrderItemStartPos, OrderItemsDistance;	
	public Vector2 QueueItemStartPos;
	public float QueueItemsDistance;
	
	public ResourcesInfoPanel ResourcesPanel;
	
	private List<UnitDetails> _availableUnits = null;
	public List<UnitDetails> AvailableUnits
	{
		get { return _availableUnits; }
		set { _availableUnits = value; }
	}
	
	/// <summary>
	/// Compared with SyncQueue.serverTimeSec: at minus server time is the number of seconds left
	/// shown on the head queue item, floored at zero.
	/// </summary>
	[HideInInspector]
	public int at = 0;
	
	[HideInInspector]
	public int TotalTime = 0;
	
	/// <summary>
	/// When false, the finish/reinforce button is disabled and its text and icon are left as they
	/// were.
	/// </summary>
	[HideInInspector]
	public bool finishNowAvailable = true;
	
	/// <summary>
	/// Spice price printed on the speed-up button in Production mode, also compared with the
	/// player's spice to choose the text style.
	/// </summary>
	[HideInInspector]
	public int spiceNeeded = 0;
	
	[HideInInspector]
	public Dictionary<ResourceType, CostValueType> ArmyReinforcementCost = null;
	
	[HideInInspector]
	public bool stopped = false;
	
	/// <summary>
	/// When Boosted, the build time used for the progress bar is integer-divided by BoostAmp.
	/// </summary>
	[HideInInspector]
	public bool Boosted = false;
	
	public int FactoryId = 0;
	public int FactoryLevel = 0;	
	
	[HideInInspector]
	public int BoostAmp = 1;
	
	/// <summary>
	/// maxUnits is the capacity the lock checks compare against; maxUnitsLimit only appears in the
	/// currentUnits/maxUnitsLimit counter text.
	/// </summary>
	[HideInInspector]
	public int maxUnits = 0;
	
	[HideInInspector]
	public int currentUnits = 0;
	
	[HideInInspector]
	public int maxUnitsLimit = 0;
	
	/// <summary>
	/// Used instead of currentUnits in the capacity check when NewFactory is false.
	/// </summary>
	[HideInInspector]
	public int Line = 0;
	
	/// <summary>
	/// Greys and locks every order item, hides the timer and finish button, zeroes the remaining
	/// time and skips the order-item counter refresh.
	/// </summary>
	[HideInInspector]
	public bool FactoryIsUpgrading = false;
	
	/// <summary>
	/// Production queue as ordered (ClassId, count) pairs. Only the first pair gets the timer and
	/// progress bar, and its key also drives the build-time lookup.
	/// </summary>
	public List<KeyValuePair<int, int>> UnitsInQueue;
	
	public CallbackObject OnItemClickedCallback;
	public CallbackObject OnItemInfoClickedCallback;
	public CallbackObject OnItemRemoveCallback;
	public Callback OnCloseClickedCallback, OnFinishClickedCallback, OnReinforceClickedCallback, OnBackClickedCallback;
	public Callback OnSwitchNext, OnSwitchPrev;
	
	private List<UnitOrderItemWidget_Normal> _orderItems = new List<UnitOrderItemWidget_Normal>();
	
	/// <summary>
	/// One pooled widget per available ClassId for each kind of entry, so a production entry and a
	/// reinforcement of the same unit can be shown together.
	/// </summary>
	private Dictionary<int, OrderQueueItemWidget> _queueItems = new Dictionary<int, OrderQueueItemWidget>();
	private Dictionary<int, OrderQueueItemWidget> _queueReinforceItems = new Dictionary<int, OrderQueueItemWidget>();
	
	/// <summary>
	/// Widgets placed by the last full queue rebuild; every other pooled widget gets hidden.
	/// </summary>
	private List<OrderQueueItemWidget> _activeItems = new List<OrderQueueItemWidget>();
	
	public PureWidget ArticlesItems;
	public PureWidget QueueItems;
	public PureWidget TrainingPanel;
	public PureWidget OrderPanel;
	
	public PureFXFLabelWidget TutorialHelpMessage;
	public PureFXFLabelWidget TutorialHelpLimit;
	
	public PureFXFLabelWidget FormTitle;
	public PureFXFLabelWidget CounterProductionLine;
	public PureFXFLabelWidget CounterUnitsLimit;
	public PureFXFLabelWidget CounterLevel;
	
	public IconValueCostCounter SpiceNeededSprite;
	
	public PureFXFLabelWidget TotalTimeSprite;	
	public PureButton FinishNowButton;
	public PureFXFLabelWidget LimitUnitsSprite;
	public PureWidget TimerGroup;
	public PureWidget SwitchGroup;
	
	public exSpriteFontStyle CostUnitAvailableStyle;
	public exSpriteFontStyle CostUnitUnavailableStyle;
	public exSpriteFontStyle CostAvailableStyle;
	public exSpriteFontStyle CostUnavailableStyle;
	public exSpriteFontStyle SpeedUpTextStyle;
	public exSpriteFontStyle SpeedUpUnavailableTextStyle;
	public exSpriteFontStyle BigGreenTextStyle;
	
	public PureFXFLabelWidget TrainingPanelTitle;
	
	private TrainingPanelMode _trainingGroupMode = TrainingPanelMode.Production;
	public TrainingPanelMode TrainingGroupMode
	{
		get	{ return _trainingGroupMode; }
		set	{ _trainingGroupMode = value; }
	}
	
	public string ActiveSpiceIconId;
	public string UnactiveSpiceIconId;
	
	protected override void OnEnable()
	{
		base.OnEnable();
		FormTitle.Text = GlobalConstants.FormOrderUnitsConstants.Title;
		ShowSpaceportButtonText.TextWithColor = GlobalConstants.FormOrderUnitsConstants.ShowSpaceportButtonText;
		SpaceportLimitText.TextWithColor = GlobalConstants.FormOrderUnitsConstants.ShowSpaceportText;
	}
	
	private void UpdateTutorialHelpMessage()
	{
		TutorialHelpMessage.Active = !ClassSingleton<LibModel>.get.TutorialCompleted() && currentUnits < maxUnitsLimit;
		string text = GlobalConstants.FormOrderUnitsConstants.OrderUnitsTutorialMessage;
		if (string.IsNullOrEmpty(text))
		{
			text = "Tap and hold";
		}
		TutorialHelpMessage.TextWithColor = text;
	}
	
	private void UpdateTutorialHelpLimit()
	{
		TutorialHelpLimit.Active = !ClassSingleton<LibModel>.get.TutorialCompleted() && currentUnits < maxUnitsLimit;
		TutorialHelpLimit.TextWithColor = string.Format("{0}/{1}", currentUnits, maxUnitsLimit);
	}
	
	/// <summary>
	/// Lays the pooled order items out in AvailableUnits order and sets each item's content, cost,
	/// stars and lock state. It does nothing when the pool size differs from AvailableUnits, which
	/// happens if the unit list changed after the first instantiation.
	/// </summary>
	public void CreateOrderItems()
	{
		InstantiateOrderItems();
		if (AvailableUnits == null || _orderItems == null || _orderItems.Count != AvailableUnits.Count)
		{
            return;
		}
		
	    var xPos = OrderItemStartPos.x;
	    var yPos = OrderItemStartPos.y;
	    
        var i = 0;
        var item = (UnitOrderItemWidget_Normal) null;
        foreach (var unit in AvailableUnits)
        {
        	item = _orderItems[i];
        	item.Transform.X = xPos;
        	item.Transform.Y = yPos;
        	// The ClassId string stored in both buttons is what the click handlers later forward;
        	// the info handler parses it back to an int.
        	item.OrderButton.Content.ContentString = unit.ClassId.ToString();
        	item.InfoButton.Content.ContentString = unit.ClassId.ToString();
        	item.Cost.Setup(TextAnchor.MiddleRight, unit.UnitCost);
            UpdateColor(item, unit);
            
            item.EnableStars(unit.Level);
        	
        	TimerGroup.Active = !FactoryIsUpgrading;
        	FinishNowButton.Active = !FactoryIsUpgrading;
        	
        	// While upgrading, every unit is half-transparent and locked. An available unit gets
        	// the under-construction message; an unavailable one gets the lab or factory level it
        	// needs.
        	if (FactoryIsUpgrading)
        	{
        		var icolor = item.Icon.Color;
        		item.Icon.Color = new Color(icolor.r, icolor.g, icolor.b, 0.5f);
        		item.ActiveGroup.Active = false;
        		item.LockedGroup.Active = true;
				item.LockedLimitGroup.Active = false;
        		var lockedText = unit.Available ? GlobalConstants.FactoryStrings.BuildingIsUnderConstruction : 
        			unit.LabUnit ? string.Format(GlobalConstants.FactoryStrings.UnitsLaboratoryRequired, unit.RequiredUnitLabLevel) :
					string.Format(GlobalConstants.FactoryStrings.FactoryRequired, unit.RequiredFactoryLevel);
        		item.LockedText.Text = lockedText;
        	}
        	else
        	{
        		var icolor = item.Icon.Color;
        		item.Icon.Color = new Color(icolor.r, icolor.g, icolor.b, 1);
	        	if (!unit.Available)
	        	{
	        		item.ActiveGroup.Active = false;
	        		item.LockedGroup.Active = true;
					item.LockedLimitGroup.Active = false;
					// The icon goes behind the item so the locked overlay covers it; available
					// units put it one step in front instead.
					item.Icon.Transform.Depth = item.Transform.Depth - 1;
					var lockedText = unit.LabUnit ? string.Format(GlobalConstants.FactoryStrings.UnitsLaboratoryRequired, unit.RequiredUnitLabLevel) :
						string.Format(GlobalConstants.FactoryStrings.FactoryRequired, unit.RequiredFactoryLevel);
	        		item.LockedText.Text = lockedText;
	            }
	            else
	            {
	            	
					item.LockedGroup.Active = false;
					
					// Capacity check. Example: currentUnits 18, housing space 3 and maxUnits 20
					// give 21 > 20, so the item shows the limit lock instead of the order group.
					var conf = LibProcessor.GetConfigUnitByCode(unit.Code);
					var housingSpace = (int)conf["HousingSpace"];
					var newValCondition = (currentUnits + housingSpace) > maxUnits;
					var oldValCondition = (housingSpace + Line) > maxUnits;
	
					if (NewFactory ? newValCondition : oldValCondition)
					{
		        		item.ActiveGroup.Active = false;
						item.LockedLimitGroup.Active = true;
					}
					else
					{
		        		item.ActiveGroup.Active = true;
						item.LockedLimitGroup.Active = false;
					}
					
					item.Icon.Transform.Depth = item.Transform.Depth + 1;
	            }
			}

            // The next item's position is computed after the increment. Columns wrap every 8 items
            // and y is increased only when i reaches 8, so the ninth item starts the second row
            // and i = 9 lands in column 1 of that row.
            i++;

            xPos = OrderItemStartPos.x + (i % 8) * OrderItemsDistance.x;

            if (i == 8)
            {
                yPos += OrderItemsDistance.y;
            }
			
			// Applies the position set at the top of this iteration; the x and y just computed
			// belong to the next item.
			item.Transform.UpdateTransform();
        }
	}
		
	/// <summary>
	/// The cost text style shows whether the player currently holds enough resources for the unit's
	/// cost.
	/// </summary>
	private void UpdateColor(UnitOrderItemWidget_Normal item, UnitDetails unit)
	{
		item.Cost.ValueCounter.FontStyle = CostValueType.EnoughResources(unit.UnitCost) ? CostUnitAvailableStyle : CostUnitUnavailableStyle;
	}
	
	public bool ShowSwitchGroup
	{
		set { SwitchGroup.Active = value; }
	}
	
	/// <summary>
	/// Creates one order item per available unit only while the pool is empty; later calls reuse
	/// the widgets and do not follow changes in AvailableUnits. Icons are fixed by ClassId at
	/// creation.
	/// </summary>
	public void InstantiateOrderItems()
	{
        if (_orderItems.Count == 0)
        {
        	UnitOrderItemWidget_Normal item;
        	foreach (var unit in AvailableUnits)
        	{
        		item = Instantiate(OrderItem_Normal) as UnitOrderItemWidget_Normal;
				item.ControlInfoButtonActivity();
        		_orderItems.Add(item);
        		FormUtility.SetIcon(ref item.Icon, unit.ClassId, "PureGUI", true);
        		item.Transform.Parent = ArticlesItems.Transform;
        	}
        }	
	}
	
	private void UpdateAlreadyBuiltUnitsCounters(UnitOrderItemWidget_Normal item, UnitDetails unit)
	{
		// Number of this unit already built at this factory, read from the model's factory_units
		// data by factory id and ClassId; the badge is hidden at zero.
		var count = ClassSingleton<LibModel>.get.Get("factory_units", FactoryId.ToString(), unit.ClassId.ToString());
		item.UnitsCountGroup.Active = count > 0;
		item.UnitsInQueue.Text = PureTextHelper.ToDigitNumber(count);
	}
	
	/// <summary>
	/// Refresh pass run from UpdateWidgets: it updates each order item's built-unit badge and
	/// capacity lock with the same housing-space test as CreateOrderItems. It is skipped while the
	/// factory upgrades or when the pool does not match AvailableUnits.
	/// </summary>
	private void UpdateOrderItemsCounters()
	{
		var i = 0;
		
		if (FactoryIsUpgrading || AvailableUnits == null || _orderItems == null || _orderItems.Count != AvailableUnits.Count)
		{
			return;
		}
		
        var item = (UnitOrderItemWidget_Normal) null;
        foreach (var unit in AvailableUnits)
        {
        	item = _orderItems[i];
			item.ControlInfoButtonActivity();
			UpdateAlreadyBuiltUnitsCounters(item, unit);
        	
			var conf = LibProcessor.GetConfigUnitByCode(unit.Code);
			var housingSpace = (int)conf["HousingSpace"];
			var newValCondition = (currentUnits + housingSpace) > maxUnits;
			var oldValCondition = (housingSpace + Line) > maxUnits;

			// Only available units can be limit-locked here; unavailable units keep their locked
			// group, and their ActiveGroup is not switched on below.
			if (unit.Available && (NewFactory ? newValCondition : oldValCondition))
			{
        		item.ActiveGroup.Active = false;
				item.LockedLimitGroup.Active = true;
				item.LockedLimitGroupText.Text = GlobalConstants.ActionsErrorsCodes.LocalizationCodes["limit_has_been_reached_no_format"];
			}
			else
			{
				if (unit.Available)
				{
					item.ActiveGroup.Active = true;
				}
				item.LockedLimitGroup.Active = false;
				// The cost colour is refreshed only for items not blocked by the limit.
				UpdateColor(item, unit);
			}			
			
			i++;
        }
	}
	
	/// <summary>
	/// Refreshes the form from the public state. Reinforce must be non-null, and so must
	/// UnitsInQueue in Production mode while not stopped. It only updates the queue timer, so a
	/// changed queue needs a separate UpdateQueueIcons(false).
	/// </summary>
	public override void UpdateWidgets()
	{
		// level
		CounterLevel.Active = FactoryLevel > 0;
		CounterLevel.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.CounterLevelText, FactoryLevel);
		OrderPanel.Active = true;
		
		TrainingGroupMode = Reinforce.Count == 0 ? TrainingPanelMode.Production : TrainingPanelMode.Reinforce;
		TrainingPanelTitle.Text = TrainingGroupMode == TrainingPanelMode.Production ? GlobalConstants.FormOrderUnitsConstants.TotalProducingTime : GlobalConstants.FormOrderUnitsConstants.ReinforceTitleText;
		CounterUnitsLimit.Text = string.Format(GlobalConstants.FormOrderUnitsConstants.UnitsLimit, currentUnits, maxUnitsLimit);
		
		ControlTrainingPanelButtonTextAndIconStylesAndPositions();
		
		// In Production the panel shows only while training runs (not stopped, queue not empty);
		// in Reinforce mode it always shows. When stopped, the full-base sprite is shown.
		TrainingPanel.Active = (TrainingGroupMode == TrainingPanelMode.Production && !stopped && UnitsInQueue.Count > 0) ||	TrainingGroupMode == TrainingPanelMode.Reinforce;
		LimitUnitsSprite.Active = stopped;

		if (TrainingPanel.Active)
		{
			TotalTimeSprite.Text = FormUtility.FormatSeconds(TotalTime, true, true);
		}
		else
		{
			LimitUnitsSprite.Text = TrainingGroupMode == TrainingPanelMode.Production ? GlobalConstants.FactoryStrings.MilitaryBaseIsFull : string.Empty;
		}		
			
		UpdateQueueIcons(true);
		UpdateOrderItemsCounters();
		ResourcesPanel.Refresh();
	}
	
	/// <summary>
	/// In Production, spiceNeeded is formatted into the speed-up text, which takes the unavailable
	/// style when the player has too little spice. In Reinforce, fixed text with the green style is
	/// used.
	/// </summary>
	private void ControlTrainingPanelButtonTextAndIconStylesAndPositions()
	{
		FinishNowButton.Enabled = finishNowAvailable;
		
		if (!finishNowAvailable)
		{
			return;
		}

		var spiceNeededStrValue = PureTextHelper.ToDigitNumber(spiceNeeded);
		var buttonText = TrainingGroupMode == TrainingPanelMode.Production ? string.Format(GlobalConstants.FormOrderUnitsConstants.SpeedUpButtonText, spiceNeededStrValue) : GlobalConstants.FormReinforceConfirmationConstants.ReinforceButtonText;
		if (TrainingGroupMode == TrainingPanelMode.Production)
		{
			var hasEnoughSpice = CostValueType.EnoughResources(ResourceType.spice, spiceNeeded);
			SpiceNeededSprite.Setup(buttonText, ResourceType.spice, 1.0f, hasEnoughSpice ? SpeedUpTextStyle : SpeedUpUnavailableTextStyle);
		}
		else
		{
			SpiceNeededSprite.Setup(buttonText, BigGreenTextStyle);
		}
	}
	
	/// <summary>
	/// With updateTimeOnly true, only the head item's timer and progress are refreshed. Otherwise
	/// the pools are created if needed, production entries and then reinforcement entries are
	/// placed left to right QueueItemsDistance apart, and every pooled widget not placed is hidden.
	/// </summary>
	public void UpdateQueueIcons(bool updateTimeOnly)
	{
		if (updateTimeOnly)
		{
			UpdateTimeForQueue();
			return;
		}
		InstantiateQueueItems();
		InstantiateQueueReinforceItems();
		var heterogeneousUnitsInQueueUnionReinforcesCollection = new List<KeyValuePair<int, int>>();
		int numberOfProducingUnitsInProductionQueue;
		CollectUnitsInProductionQueueAndReinforceUnitsTogether(out heterogeneousUnitsInQueueUnionReinforcesCollection, out numberOfProducingUnitsInProductionQueue);
		var offset = 0;
		var counter = 0;
		bool isReinforce = false;
		OrderQueueItemWidget item = null;
		_activeItems.Clear();
		for (int i = 0; i < heterogeneousUnitsInQueueUnionReinforcesCollection.Count; i++)
		{
			// The loop stops once i exceeds MaxVisibleQueueItemsCount, so indices 0 to 5 are
			// placed: six entries at most.
			if (i > MaxVisibleQueueItemsCount)
			{
				break;
			}
			// Entries from the production count onward came from Reinforce, so they use the
			// reinforcement pool.
			isReinforce = i >= numberOfProducingUnitsInProductionQueue;
			var pair = heterogeneousUnitsInQueueUnionReinforcesCollection[i];
			// There is one widget per ClassId per pool, so if a key appears twice, the later entry
			// moves the same widget.
			item = !isReinforce ? _queueItems[pair.Key] : _queueReinforceItems[pair.Key];
			if (item == null)
			{
				continue;
			}
			item.ProgressIsActive = false;
			item.Active = true;
			_activeItems.Add(item);
			item.Reinforce = isReinforce;
			
			item.Transform.X = QueueItemStartPos.x + offset;
			item.Transform.Y = QueueItemStartPos.y;
			if (!isReinforce)
			{
				// This value is later parsed by RemoveQueueItem_PureMessage. The first entry gets
				// its count minus one; later entries get the running sum of earlier production
				// counts. Example with [(A,3),(B,2),(C,4)]: A gets 2, B gets 3 and C gets 5.
				item.RemoveButton.Content.ContentString = i == 0 ? (pair.Value - 1).ToString() : counter.ToString();
				counter += pair.Value;
			}
			// The distance is truncated to a whole number at each step.
			offset += (int)QueueItemsDistance;
			if (!isReinforce && i == 0)
			{
				ControlQueueItemProgressValue(item);
			}
			
			item.Counter.Text = pair.Value.ToString();
			item.Transform.UpdateTransform();
		}
		UnactiveAllWidgetsInQueueExcept(_activeItems);
	}
	
	/// <summary>
	/// Sets the head production widget's timer text and progress bar. Remaining seconds are at
	/// minus server time, clamped to 0 when negative or while upgrading. The bar shows remaining
	/// time over build time: 150 s left of a 600 s build boosted with BoostAmp 2 (300 s) gives 0.5.
	/// </summary>
	private void ControlQueueItemProgressValue(OrderQueueItemWidget item)
	{
		var dt = at - MonoSingleton<SyncQueue>.get.serverTimeSec;

		if (dt < 0 || FactoryIsUpgrading)
		{
			dt = 0;
		}

		item.ProgressIsActive = !FactoryIsUpgrading;

		if (stopped)
		{
			item.TimeLeft.Text = GlobalConstants.FactoryStrings.FactoryStopped;
		}
		else
		{
			item.TimeLeft.Text = FormUtility.FormatSeconds(dt, true, true);

			// The value stored under the user's upgrades for this key is used as the config code.
			// When the model returns 0, the code falls back to key + 1, so key 100 reads config
			// 101.
			var upgradeLevel = ClassSingleton<LibModel>.get.Get("user", "upgrades", UnitsInQueue[0].Key.ToString());

			if (upgradeLevel == 0)
			{
				upgradeLevel = UnitsInQueue[0].Key + 1;
			}
			var valObject = LibProcessor.GetConfigUnitByCode(upgradeLevel);
			var buildTime = (int)valObject["BuildTime"];
			if (Boosted)
			{
				buildTime /= BoostAmp;
			}
			item.UpdateProgressBar(dt/(float) buildTime);
		}
	}
	
	/// <summary>
	/// Hides every widget in both pools that the last rebuild did not place.
	/// </summary>
	private void UnactiveAllWidgetsInQueueExcept(List<OrderQueueItemWidget> except)
	{
		foreach(var pair in _queueItems)
		{
			if (except.Contains(pair.Value))
			{
				continue;
			}
			pair.Value.Active = false;
		}
		foreach(var pair in _queueReinforceItems)
		{
			if (except.Contains(pair.Value))
			{
				continue;
			}
			pair.Value.Active = false;
		}		
	}
	
	/// <summary>
	/// Puts production entries before reinforcement ones; reinforceStartIndex is the production
	/// count, the index where reinforcements begin. Reinforcements come in dictionary enumeration
	/// order.
	/// </summary>
	private void CollectUnitsInProductionQueueAndReinforceUnitsTogether(out List<KeyValuePair<int, int>> units, out int reinforceStartIndex)
	{
		units = new List<KeyValuePair<int, int>>();
		foreach(var pair in UnitsInQueue)
		{
			units.Add(pair);	
		}
		reinforceStartIndex = units.Count;
		foreach(var pair in Reinforce)
		{
			units.Add(pair);
		}
	}
	
	/// <summary>
	/// Each pool is filled from AvailableUnits once, only while empty.
	/// </summary>
	public void InstantiateQueueItems()
	{
        if (_queueItems.Count == 0)
        {
        	foreach (var unit in AvailableUnits)
        	{
        		InstantiateQueueItem(unit, _queueItems);
        	}
        }
	}
	public void InstantiateQueueReinforceItems()
	{
		if (_queueReinforceItems.Count == 0)
        {
        	foreach (var unit in AvailableUnits)
        	{
        		InstantiateQueueItem(unit, _queueReinforceItems);
        	}
        }
	}
	
	/// <summary>
	/// New widgets start hidden and are parented under QueueItems; ClassId and icon are fixed here.
	/// </summary>
	private void InstantiateQueueItem(UnitDetails unit, Dictionary<int, OrderQueueItemWidget> target)
	{
        var item = Instantiate(OrderQueueItem) as OrderQueueItemWidget;
		item.Active = false;
		target[unit.ClassId] = item;
		item.ClassId = unit.ClassId;
		item.Transform.Parent = QueueItems.Transform;
		FormUtility.SetIcon(ref item.Icon, unit.ClassId, "PureGUI", true);
	}
	
	/// <summary>
	/// Per-tick refresh of the head production widget only. It recomputes remaining time and
	/// progress as ControlQueueItemProgressValue does, and collapses the progress width to zero
	/// when no time is left. It does nothing unless the production pool exists and the queue is
	/// non-empty.
	/// </summary>
	private void UpdateTimeForQueue()
	{
		if (_queueItems.Count > 0 && UnitsInQueue != null && UnitsInQueue.Count > 0)
		{
			var dt = at - MonoSingleton<SyncQueue>.get.serverTimeSec;

			if (dt < 0 || FactoryIsUpgrading)
			{
				dt = 0;
			}

			var item = _queueItems[UnitsInQueue[0].Key];
			if (item == null)
			{
				return;
			}
			
			var upgradeLevel = ClassSingleton<LibModel>.get.Get("user", "upgrades", UnitsInQueue[0].Key.ToString());

			if (upgradeLevel == 0)
			{
				upgradeLevel = UnitsInQueue[0].Key + 1;
			}
			var valObject = LibProcessor.GetConfigUnitByCode(upgradeLevel);
			var buildTime = (int)valObject["BuildTime"];
			if (Boosted)
			{
				buildTime /= BoostAmp;
			}
			if (dt == 0)
			{
				item.ProgressScale.Transform.Width = 0;
			}
			item.UpdateProgressBar(dt/(float) buildTime);

			if (item.ClassId == UnitsInQueue[0].Key)
			{
				item.ProgressWidget.Active = !FactoryIsUpgrading;

				if (stopped)
				{
					item.TimeLeft.Text = GlobalConstants.FactoryStrings.FactoryStopped;
				}
				else
				{
					item.TimeLeft.Text = FormUtility.FormatSeconds(dt, true, true);
				}
			}
		}
	}
	
	/// <summary>
	/// The content string filled by UpdateQueueIcons is parsed to an int and passed to
	/// OnItemRemoveCallback.
	/// </summary>
	private void RemoveQueueItem_PureMessage(object sender)
	{
		var btn = sender as PureAutoButton;
		var time = int.Parse(btn.Content.ContentString);
		if (OnItemRemoveCallback != null)
			OnItemRemoveCallback(time);
	}
	
	/// <summary>
	/// Info clicks are ignored until the tutorial is completed; after that, the ClassId string is
	/// parsed and passed on.
	/// </summary>
	private void ItemInfoClicked_PureMessage(object sender)
	{
		// disable unit info before tutorial
		if (!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}

		var btn = sender as PureButton;
		
		if (OnItemInfoClickedCallback != null)
			OnItemInfoClickedCallback(int.Parse(btn.Content.ContentString));		
	}
	
	/// <summary>
	/// Forwards the ClassId string without parsing it.
	/// </summary>
	private void ItemClicked_PureMessage(object sender)
	{
		var btn = sender as PureAutoButton;
		if (OnItemClickedCallback != null)
			OnItemClickedCallback(btn.Content.ContentString);
	}
	

	/// <summary>
	/// One button serves both modes, raising the finish callback in Production and the reinforce
	/// callback in Reinforce.
	/// </summary>
	private void FinishNow_PureMessage(object sender)
	{
		if (TrainingGroupMode == TrainingPanelMode.Production)
		{
			if (OnFinishClickedCallback != null)
				OnFinishClickedCallback();
		}
		else if (TrainingGroupMode == TrainingPanelMode.Reinforce)
		{
			if (OnReinforceClickedCallback != null)
				OnReinforceClickedCallback();
		}
	}
	
	private void SwitchNext_PureMessage(object sender)
	{
		if (OnSwitchNext != null)
			OnSwitchNext();
	}
	
	private void SwitchPrev_PureMessage(object sender)
	{
		if (OnSwitchPrev != null)
			OnSwitchPrev();
	}
	
	private void Close_PureMessage(object sender)
	{
		if (OnCloseClickedCallback != null)
			OnCloseClickedCallback();
	}
	
	private void ShowSpaceport_PureMessage(object sender)
	{
		if (ShowSpaceportCallback != null)
			ShowSpaceportCallback();
	}

	internal void SetSpaceportGroup(bool groupEnable)
	{
		SpaceportGroup.Active = groupEnable;
	}
}

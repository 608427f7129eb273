/*
 * Runs the info-and-upgrade panel for one map object, or for a unit or perk code, in the OpenMode
 * it is built with. It fills the shared FormInfoAndUpgrade from configuration dictionaries and
 * runs check actions to get the cost, the experience and any error that blocks the upgrade, then
 * answers the panel's buttons. SetupTool marks the tool initialized and fills the form, AddForm
 * subscribes the handlers and refills it, and Destroy and RemoveAllForms unsubscribe them.
 * Drilling into a perk, unit or special opens a nested UpgradeBuildingTool as a child, and a close
 * in the child climbs back up through CloseClicked and OnChildRemoved. Upgrades end in
 * AfterUpgradeCallback, and a remove-units flow issues removal actions after a yes/no dialog.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using PureGUI;
using UnityEngine;

public class UpgradeBuildingTool : ToolBase
{
	/// <summary>
	/// BuildingInfo and UnitPerkInfo are the read-only modes used by IsInfoMode, the other two are
	/// upgrade modes, and None makes InitBuildingUpgradeForm do nothing.
	/// </summary>
	public enum OpenMode
	{
		None = 0,
		BuildingInfo = 1,
		BuildingUpgrade = 2,
		UnitPerkInfo = 3,
		UnitPerkUpgrade = 4,
	}

	/// <summary>
	/// Set on the first close so that a repeated close click does not call Destroy again.
	/// </summary>
	bool _closeClicked;
	/// <summary>
	/// Set by a child tool's OnCloseHandler, so that OnChildRemoved closes this tool too instead of
	/// refilling its form.
	/// </summary>
	public bool CloseClicked;
	public static Type[] ToolForms = new []
		{
			typeof(FormInfoAndUpgrade)
		};
	/// <summary>
	/// May be null when the tool was opened from a scroll item, and only UnitPerkInfo mode copes
	/// with that. _unitOrPerkCode, declared just below, uses zero to mean no code, and the unit and
	/// perk branches of InitBuildingUpgradeForm return early while it is zero.
	/// </summary>
	MapObject _selectedObject;
	/// <summary>
	/// unit or perk code
	/// </summary>
	int _unitOrPerkCode;
	OpenMode _mode;
	/// <summary>
	/// Kept after the form is filled so that PerformRemoveUnits can read the removal counters set
	/// on these same items.
	/// </summary>
	List<AvailableTechnologyItem> _availableTechnologyData;
	/// <summary>
	/// Stays false until SetupTool, so AddForm's call to InitBuildingUpgradeForm before then does
	/// nothing.
	/// </summary>
	private bool _initialized;

	public UpgradeBuildingTool(MapView view, MapObject selectedObject, OpenMode mode, int unitOrPerkCode = 0) : base(view)
	{
		this._selectedObject = selectedObject;
		this._unitOrPerkCode = unitOrPerkCode;
		this._mode = mode;
	}
	
	public override void SetupTool()
	{
		base.SetupTool();		

		// The flag must be set before the fill, or InitBuildingUpgradeForm would return at once.
		_initialized = true;
		InitBuildingUpgradeForm();
	}

	public override void CheckMarker()
	{
		// Info modes never highlight anything. Before the tutorial is finished the panel's
		// highlight is turned off rather than driven by HighlightWidgets.
		if (_isDestroying || IsInfoMode())
			return;

		if (ClassSingleton<LibModel>.Get.TutorialCompleted())
			HighlightWidgets();
		else
			EnableHighlight(FindForm<FormInfoAndUpgrade>(), false);
	}

	public override void AddChildTool(ToolBase nextTool)
	{		
		base.AddChildTool(nextTool);
		// While a child tool is shown, this tool's marker form is closed and the child decides its
		// own marker state.
		CloseMarkerForm();
		nextTool.CheckMarker();
	}

	protected override void OnChildRemoved()
	{
		// The view is cast with as, so a view that is not a BuilderMapView would fail here with a
		// null reference.
		if ((View as BuilderMapView).Destroying)
		{
			return;
		}

		// A close in the child has already reached this tool, so the whole chain closes instead of
		// going back to this panel.
		if (CloseClicked)
		{
			OnCloseHandler();
			return;
		}

		// The child shared and overwrote the same form, so it is filled again for this tool's mode
		// before the marker is rechecked.
		InitBuildingUpgradeForm();
		CheckMarker();
		base.OnChildRemoved();
	}
	
	public override void Destroy(bool stopAllJobs = false)
	{
		View.ResetHighglightFormsAndWidgets();

		// we do this to remove listeners, but keep states
		if (ParentTool != null && ParentTool is UpgradeBuildingTool && ParentTool.FindForm<FormInfoAndUpgrade>() != null)
		{
			UnsubscribeToFormInfoAndUpgradeEvents();
			this.Forms.Remove(this.FindForm<FormInfoAndUpgrade>());
		}

		CloseMarkerForm();
		base.Destroy(false);
	}

	bool IsInfoMode()
	{
		return _mode == OpenMode.BuildingInfo || _mode == OpenMode.UnitPerkInfo;
	}

	/// <summary>
	/// False for every object that is not a heroplace. True for a heroplace that has no Hero linked
	/// or whose hero perk code is 0, which is the case where UnderFieldsInfoButtonHandler would
	/// have no perk to open.
	/// </summary>
	bool GetGrayScaleUnderFieldsInfoButton()
	{
		if (!_selectedObject.IsHeroplace())
			return false;

		var heroplaceUnit = _selectedObject as HeroplaceBuilderMapObject;
		if (heroplaceUnit == null)
			return true;
		var hero = heroplaceUnit.LinkedHero as Hero;
		if (hero == null)
			return true;
		int heroPerkCode = hero.GetHeroPerkCode();
		if (heroPerkCode == 0)
			return true;

		return false;
	}
	#region Ressearch Callbacks
	/// <summary>
	/// Each mode branch puts configs, cost and flags on the form before calling form.Init, and
	/// calls ShowForm last. Init gets true as its first argument in the two info branches and false
	/// in the two upgrade branches. In the upgrade branches SetUpgradeButtonGray receives the error
	/// flag returned by the cost step.
	/// </summary>
	void InitBuildingUpgradeForm()
	{
		if (_mode == OpenMode.None || !_initialized)
			return;

		
		var form = FindForm<FormInfoAndUpgrade>();
		if (form == null)
			return;
	        
		if (_mode == OpenMode.BuildingUpgrade)
		{
			if (_selectedObject == null)
				return;
			// For buildings the cost step runs after the config step, because the fallback cost is
			// read from form.NextLevelItemConfig.
			SetConfigDataWithHeroplaceCheck(form);
			var error = FillUpgradeCostAndExperienceForBuilding(form);
            form.UnderDroneBayBuff = false;
			form.IsUnit = _selectedObject.IsHeroplace();
			form.GrayScaleUnderFieldsInfoButton = GetGrayScaleUnderFieldsInfoButton();
			form.Init(false, 0, MonoSingleton<App>.Get.AppState != AppState.Visit, false, _selectedObject, null);
			form.SetUpgradeButtonGray(error);
			
			ShowForm(form);
			return;
		}
		if (_mode == OpenMode.BuildingInfo)
		{
			if (_selectedObject == null)
				return;
			SetStatue(form);
			SetConfigDataWithHeroplaceCheck(form);
            form.UnderDroneBayBuff = _selectedObject.UnderDroneBayBuff;
            form.IsUnit = _selectedObject.IsHeroplace();
			form.GrayScaleUnderFieldsInfoButton = GetGrayScaleUnderFieldsInfoButton();
			// The HP buff value is passed only for objects that are not heroplaces, and heroplaces
			// pass 0.
			form.Init(true, _selectedObject.IsHeroplace() ? 0 : _selectedObject.HPBuffValue, MonoSingleton<App>.Get.AppState != AppState.Visit, false, _selectedObject, null);
			ShowForm(form);
			return;
		}
		if (_mode == OpenMode.UnitPerkUpgrade)
		{
			if (_unitOrPerkCode == 0 || _selectedObject == null)
				return;

			// Hero perks skip SetCostUnitPerk, so their error flag is always false and the cost is
			// left as it was. SetHeroPerkNextLevelConfig may then replace the next-level config
			// with the current one.
			bool isHeroPerk = IsHeroPerk();

			SetConfigDataForUnitsPerks(form);			

			object nextHeroLevelWhenPerkUpgraded = null;
			if (isHeroPerk)
			{
				SetHeroPerkNextLevelConfig(form);
				nextHeroLevelWhenPerkUpgraded = GetNextHeroLevelWhenPerkUpgraded();	
			}

			bool error = isHeroPerk ? false : SetCostUnitPerk(form);

			form.UnderDroneBayBuff = false;
			form.IsUnit = true;
			form.Init(false, 0, MonoSingleton<App>.Get.AppState != AppState.Visit, true, isHeroPerk ? _selectedObject : null, nextHeroLevelWhenPerkUpgraded);
			form.SetUpgradeButtonGray(error);
			
			ShowForm(form);
			return;
		}		
		if (_mode == OpenMode.UnitPerkInfo)
		{
			// _selectedObject may be null here. IsHeroPerk does not use it, and
			// GetNextHeroLevelWhenPerkUpgraded returns null when the object is not a heroplace.
			if (_unitOrPerkCode == 0)
				return;

			SetConfigDataForUnitsPerks(form);

			object nextHeroLevelWhenPerkUpgraded = null;
			if (IsHeroPerk())
				nextHeroLevelWhenPerkUpgraded = GetNextHeroLevelWhenPerkUpgraded();

            form.UnderDroneBayBuff = false;
			form.IsUnit = true;
			form.Init(true, 0, MonoSingleton<App>.Get.AppState != AppState.Visit, true, IsHeroPerk() ? _selectedObject : null, nextHeroLevelWhenPerkUpgraded);
			ShowForm(form);
			return;
		}		
	}

	/// <summary>
	/// Walks the hero's UpgradeTo chain one config at a time until the perk_code changes, and
	/// formats the level at which that happens. For example, a level 3 hero with perk A, whose
	/// chain goes to level 4 with perk A and then level 5 with perk B, gives the format filled with
	/// 5. The loop runs at most lastHeroLevel minus heroLevel times and stops early on a missing
	/// config. If no step changes the perk, nextHeroLevel stays equal to heroLevel and the result
	/// is null.
	/// </summary>
	object GetNextHeroLevelWhenPerkUpgraded()
	{
		var heroplaceUnit = _selectedObject as HeroplaceBuilderMapObject;
		if (heroplaceUnit == null)
			return null;
		var hero = heroplaceUnit.LinkedHero as Hero;
		if (hero == null)
			return null;
		
		int heroPerkCode = hero.GetHeroPerkCode();

		int heroLevel = (int)DictionaryUtils.GetValueOrDefault(hero.Properties, "level", 0);
		var query = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", hero.Properties);
		// A null chain end, or one that is the hero's own properties dictionary, is treated as
		// having no higher level.
		if (query == null || query == hero.Properties)
			return null;
		int lastHeroLevel = (int)DictionaryUtils.GetValueOrDefault(query, "level", 0);

		int nextHeroLevel = heroLevel;
		int nextCode = (int)DictionaryUtils.GetValueOrDefault(hero.Properties, "UpgradeTo", 0);
		for (int i = heroLevel; i < lastHeroLevel; i++)
		{
			var nextHeroConfig = LibProcessor.GetConfigHeroByCode(nextCode); 
			if (nextHeroConfig == null)
				break;
			int nextHeroPerkCode = (int)DictionaryUtils.GetValueOrDefault(nextHeroConfig, "perk_code", 0);
			if (nextHeroPerkCode != heroPerkCode)
			{
				nextHeroLevel = (int)DictionaryUtils.GetValueOrDefault(nextHeroConfig, "level", 0);
				break;
			}
			nextCode = (int)DictionaryUtils.GetValueOrDefault(nextHeroConfig, "UpgradeTo", 0);

		}
		if (nextHeroLevel == heroLevel)
			return null;
		return string.Format(GlobalConstants.FormBuildingUpgradeConstants.NextLevelPerkFormat, nextHeroLevel);
	}

	void SetHeroPerkNextLevelConfig(FormInfoAndUpgrade form)
	{
		var heroplaceUnit = _selectedObject as HeroplaceBuilderMapObject;
		if (heroplaceUnit == null)
			return;
		var hero = heroplaceUnit.LinkedHero as Hero;
		if (hero == null)
			return;

		var heroProps = hero.Properties;

		// If the properties have no UpgradeTo, the lookup falls back to the hero's own code, so
		// the perk codes match and the next-level config becomes the current one. The same happens
		// when the next level keeps the same perk, and the form then shows no change for that
		// perk.
		var nextHeroConfig = LibProcessor.GetConfigHeroByCode((int)DictionaryUtils.GetValueOrDefault(heroProps, "UpgradeTo", hero.Code));
		if ((int)DictionaryUtils.GetValueOrDefault(heroProps, "perk_code", 0) ==
		    (int)DictionaryUtils.GetValueOrDefault(nextHeroConfig, "perk_code", 0))
		{
			//в таком случае Cost нужно будет присвоить 0
			form.NextLevelItemConfig = form.CurrentObjectData;
		}
	}

	/// <summary>
	/// Looks the code up, as a string, in the collection registered under "hero_perks" in
	/// Config.classToCode. It returns false when that key is absent.
	/// </summary>
	bool IsHeroPerk()
	{
		return MonoSingleton<Config>.Get.classToCode.ContainsKey("hero_perks") &&
		       MonoSingleton<Config>.Get.classToCode["hero_perks"].Contains(_unitOrPerkCode.ToString());
	}

	void SetConfigDataWithHeroplaceCheck(FormInfoAndUpgrade form)
	{	
		if (_selectedObject.IsHeroplace())
		{
			SetConfigDataAndListsForHeroplace(form);
		}
		else
		{
			SetConfigDataAndListsDataForObj(form);
		}
	}

	/// <summary>
	/// Returns true, so the button is grayed, when there is no current config or no object.
	/// Otherwise it runs an UpgradeUnitAction for the unit's class_id to find blocking errors. The
	/// cost comes from the action when the action set one, and otherwise from BuildCost and
	/// BuildResource of the next-level config.
	/// </summary>
	bool SetCostUnitPerk(FormInfoAndUpgrade form)
	{
		if (form.CurrentObjectData == null || _selectedObject == null)
			return true;

		UpgradeUnitAction action = new UpgradeUnitAction(_selectedObject.Code, _selectedObject.State,
			_selectedObject.ObjectId, (int)DictionaryUtils.GetValueOrDefault(form.CurrentObjectData, "class_id", 0));
		var result = CheckAndSetError(form, action);
		CostValueType costValue = GetUpgradeCost(form.NextLevelItemConfig);
		if (action.UpgradeCost == null)
			form.Cost = costValue;
		else
			form.Cost = action.UpgradeCost;

		var laboratoryUnit = _selectedObject as LaboratoryBuilderMapObject;
		if (laboratoryUnit != null)
		{
			// For a laboratory the next level's class_id is written to the map entry's
			// upgrade_class with DryMode switched on and then off. This is done before the info
			// action below is executed.
			ClassSingleton<LibModel>.Get.DryMode = true;
			ClassSingleton<LibModel>.Get.Set("map", _selectedObject.ObjectId.ToString(), "upgrade_class", (int)DictionaryUtils.GetValueOrDefault(form.NextLevelItemConfig, "class_id", 0));
			ClassSingleton<LibModel>.Get.DryMode = false;
		}
		//this is the same as OrderUnitsTool.ResearchUnitHandler
		ImmediateOnFinishToGetInfoAction getInfoAction = new ImmediateOnFinishToGetInfoAction(_selectedObject.Code, false, GetStateForFinishUpgrade(true), _selectedObject.ObjectId);
		getInfoAction.Execute();
		form.Experience = getInfoAction.Exp;

		return result;
	}

	/// <summary>
	/// Uses the all-units config for the code as the current level and follows UpgradeTo for the
	/// next level. At the last level UpgradeTo has no config, so the next level is the current
	/// config itself, and the maximum comes from the end of the UpgradeTo chain.
	/// </summary>
	void SetConfigDataForUnitsPerks(FormInfoAndUpgrade form)
	{
		if (form == null || _unitOrPerkCode == 0)
			return;

		//current
		var config = LibProcessor.GetConfigAllUnitsByCode(_unitOrPerkCode);
		if (config == null)
			return;

		//next
		var upgradedToItemConfigPerk = LibProcessor.GetConfigAllUnitsByCode((int)DictionaryUtils.GetValueOrDefault(config, "UpgradeTo", 0));
		if (upgradedToItemConfigPerk == null)
			upgradedToItemConfigPerk = config;

		//max
		form.CurrentObjectData = config;
		form.MaxLevelItemConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", config);
		form.NextLevelItemConfig = upgradedToItemConfigPerk;		      
	}

	/// <summary>
	/// Same scheme as the unit and perk version, but it starts from the linked hero's code and uses
	/// hero configs. A missing UpgradeTo again makes the next level equal the current one.
	/// </summary>
	void SetConfigDataAndListsForHeroplace(FormInfoAndUpgrade form)
	{
		if (form == null || _selectedObject == null)
			return;

		int code = (_selectedObject as HeroplaceBuilderMapObject).GetHeroCode(); 

		var config = LibProcessor.GetConfigHeroByCode(code);
		var upgradedToItemConfig = LibProcessor.GetConfigHeroByCode((int)DictionaryUtils.GetValueOrDefault(config, "UpgradeTo", 0));
		if (upgradedToItemConfig == null)
			upgradedToItemConfig = config;

        form.CurrentObjectData = config;
		form.MaxLevelItemConfig = ConfigSearchHelper.GetUnitConfigChain("UpgradeTo", config);
		form.NextLevelItemConfig = upgradedToItemConfig;
	}

	/// <summary>
	/// The current column normally shows the object's Properties. While the object is in
	/// BuildingProcessState and UpgradeOrUpgShipClass is true, it shows the UpgradeFrom config
	/// instead. The next and maximum levels are always taken from the object's Properties.
	/// </summary>
	void SetConfigDataAndListsDataForObj(FormInfoAndUpgrade form)
	{
		if (form == null || _selectedObject == null)
			return;

		//current
		Dictionary<string, object> currentItem = _selectedObject.Properties;
		if (_selectedObject.ObjState is BuildingProcessState && _selectedObject.UpgradeOrUpgShipClass())
		{
			Dictionary<string, object> upgradedFrom = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(_selectedObject.Properties, "UpgradeFrom", 0));
			currentItem = upgradedFrom;
		}

		var upgradedToItemConfig = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(_selectedObject.Properties, "UpgradeTo", 0));
		if (upgradedToItemConfig == null)
			upgradedToItemConfig = _selectedObject.Properties;

		//max
		form.CurrentObjectData = currentItem;
		form.MaxLevelItemConfig = ConfigSearchHelper.GetBuildingConfigChain("UpgradeTo", _selectedObject.Properties);
		form.NextLevelItemConfig = upgradedToItemConfig;
		
		// Only the building modes fill the technology list. Info mode shows what the current level
		// holds, and upgrade mode shows what the next level adds.
		if (_mode == OpenMode.BuildingInfo)
		{
			_availableTechnologyData = GetCurrentTechnologyItems(_selectedObject.Properties, upgradedToItemConfig);
			form.AvailableTechnologyData = _availableTechnologyData;
		}
		else if (_mode == OpenMode.BuildingUpgrade)
		{
			_availableTechnologyData = GetNewTechnologyItems(_selectedObject.Properties, upgradedToItemConfig);
			form.AvailableTechnologyData = _availableTechnologyData;
		}

		// Only ships, unit labs and military bases add extra data. For a military base, the unit
		// total and limit are read from the factory the view links to the spaceport's ObjectId,
		// and they are set only when that factory is a FactoryBuilderMapObject.
		if (_selectedObject is ShipBuilderMapObject)
		{
			form.AvailablePerksOrLabUnits = (_selectedObject as ShipBuilderMapObject).GetAvailablePerks();
		}
		else if (_selectedObject is UnitsLabBuilderMapObject)
		{
			form.AvailablePerksOrLabUnits = (_selectedObject as UnitsLabBuilderMapObject).GetAvailableUnits();
		}
		else if (_selectedObject is MilitaryBaseBuilderMapObject)
		{
			var factory = View.FindFactoryForSpaceportId(_selectedObject.ObjectId);			
			if (factory is FactoryBuilderMapObject)
			{
				int total = (factory as FactoryBuilderMapObject).Total();	
				int limit = (factory as FactoryBuilderMapObject).GetLimit();
				form.SpaceportCurrentUnits = total;
				form.SpaceportUnitsLimit = limit;
			}
		}
	}

	void SetStatue(FormInfoAndUpgrade form)
	{
		if (form == null || _selectedObject == null)
			return;

		if (_selectedObject is Statue)
			form.Statue = (_selectedObject as Statue).GetCurrentStatue();
	}

	/// <summary>
	/// Returns true to gray the upgrade button. For a factory, both the experience action and the
	/// upgrade check target its ResearchCenter rather than the factory itself. A heroplace adds the
	/// linked hero's code to the experience action.
	/// </summary>
	bool FillUpgradeCostAndExperienceForBuilding(FormInfoAndUpgrade form)
	{
		if (form == null || _selectedObject == null)
			return true;

		ImmediateOnFinishToGetInfoAction exp;
		UpgradeAction upgrade;

        if (_selectedObject is FactoryBuilderMapObject)
		{
			var factory = _selectedObject as FactoryBuilderMapObject;
		    upgrade = new UpgradeAction(factory.ResearchCenter.Code, factory.ResearchCenter.State, factory.ResearchCenter.ObjectId);
			exp = new ImmediateOnFinishToGetInfoAction(factory.ResearchCenter.Code, false, GetStateForFinishUpgrade(), factory.ResearchCenter.ObjectId);
		}
		else
		{
		    exp = new ImmediateOnFinishToGetInfoAction(_selectedObject.Code, false, GetStateForFinishUpgrade(), _selectedObject.ObjectId);
            if (_selectedObject is HeroplaceBuilderMapObject)
                exp.AddParameter("hero_code", (_selectedObject as HeroplaceBuilderMapObject).LinkedHero.Code);
			upgrade = new UpgradeAction(_selectedObject.Code, _selectedObject.State, _selectedObject.ObjectId);
		}

		// Experience is read from the action after it executes. The upgrade check then sets
		// ReasonText and the error flag, and the cost falls back to the next-level config when the
		// action gave no UpgradeCost.
		exp.Execute();
		form.Experience = exp.Exp;
		bool result = CheckAndSetError(form, upgrade);		
		
		if (upgrade.UpgradeCost == null)
			form.Cost = GetUpgradeCost(form.NextLevelItemConfig);
		else
			form.Cost = upgrade.UpgradeCost;
		return result;
	}

	int GetStateForFinishUpgrade(bool isUnit = false)
	{
		// Because && binds tighter than ||, heroplaces always give 3, laboratories give 3 only
		// when isUnit is true, and all other objects give 1.
		return _selectedObject is HeroplaceBuilderMapObject || _selectedObject is LaboratoryBuilderMapObject && isUnit ? 
            3 : 1;
	}

	/// <summary>
	/// Executes the action only to check it. Only the three error codes listed below block the
	/// upgrade: they show the error text and return true. Any other error, such as one where only
	/// resources are short, leaves ReasonText empty and returns false. The code is taken from the
	/// first error that is not about insufficient resources, or from the first error when all of
	/// them are.
	/// </summary>
	bool CheckAndSetError(FormInfoAndUpgrade form, ActionBase action)
	{
		var error = action.Execute();
		bool result = false;
		form.ReasonText = string.Empty;
		if (!string.IsNullOrEmpty(error))
		{
			switch (action.ErrorCode(action.GetFirstNonInsufficientResourceErrorOrFirst()))
			{
				case "command center upgrade level mismatch":
				case "storage or collector limit reached":
				case "building is not available on this level":
					form.ReasonText = error;
					result = true;
					break;
			}	
		}
		return result;
	}

	/// <summary>
	/// Heroplaces read UpgradeCost and UpgradeResource from the linked hero's own properties, and
	/// other objects read BuildCost and BuildResource from the given config. Missing values become
	/// 0 and ResourceType.none, while a resource name that is not a ResourceType member makes
	/// Enum.Parse throw.
	/// </summary>
	CostValueType GetUpgradeCost(Dictionary<string, object> upgradedItemConfig)
	{
		int amount = 0;
		ResourceType actionResource = ResourceType.none;

        if (_selectedObject is HeroplaceBuilderMapObject)
        {
            var heroplaceObj = _selectedObject as HeroplaceBuilderMapObject;
            if (heroplaceObj != null && heroplaceObj.LinkedHero != null)
            {
                amount = (int)DictionaryUtils.GetValueOrDefault(heroplaceObj.LinkedHero.Properties, "UpgradeCost", 0);
                actionResource = (ResourceType)Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(heroplaceObj.LinkedHero.Properties, "UpgradeResource", ResourceType.none.ToString()).ToString());
            }
        }
		else
		{
			amount = (int)DictionaryUtils.GetValueOrDefault(upgradedItemConfig, "BuildCost", 0);
			actionResource = (ResourceType)Enum.Parse(typeof(ResourceType), DictionaryUtils.GetValueOrDefault(upgradedItemConfig, "BuildResource", ResourceType.none.ToString()).ToString());
		}

		CostValueType result = new CostValueType(amount, actionResource);
		return result;
	}
	#endregion

	#region View override

	/// <summary>
	/// Each form type gets its handlers attached before it is added to Forms. The main panel is
	/// filled right away, which only takes effect after SetupTool has set _initialized.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof(FormInfoAndUpgrade).Name)
		{
			var uiForm = MonoSingleton<GUIBehaviour>.Get.FindForm<FormInfoAndUpgrade>();
			uiForm.OnCloseClicked += OnCloseHandler;
			uiForm.OnUpgradeClicked += OnUpgrade;
			uiForm.BackButtonClicked += BackButtonClickedHandler;
			uiForm.OnScrollItemClicked += ScrollItemClickedHandler;
			uiForm.UnderFieldsInfoButtonClicked += UnderFieldsInfoButtonHandler;
			uiForm.OnReasonTextClicked += ReasonTextClickedHandler;
			uiForm.CancelButtonClicked += CancelButtonClickedHandler;
			uiForm.YesButtonClicked += YesButtonClickedHandler;
			uiForm.AvailableTechItemRemoveClicked += AvailableTechItemRemoveClickedHandler;
			
			Forms.Add(uiForm);

			InitBuildingUpgradeForm();
		}
		else if (type == typeof(FormMessageBox).Name)
		{
			var uiForm = MonoSingleton<GUIBehaviour>.Get.FindForm<FormMessageBox>();
			// Both the OK and the close events of the message box just close it.
			uiForm.OnClose += CloseMessageBoxHandler;
			uiForm.OnOk += CloseMessageBoxHandler;
			Forms.Add(uiForm);
        }
        else if (type == typeof(FormMessageBoxYesNo).Name)
        {
            var uiForm = MonoSingleton<GUIBehaviour>.Get.FindForm<FormMessageBoxYesNo>();
            uiForm.YesCallback += YesHandler;
            uiForm.NoCallback += NoHandler;
            Forms.Add(uiForm);
        }
    }

	public override void AddAllForms()
	{
		AddForm(typeof (FormInfoAndUpgrade).Name);
		AddForm(typeof (FormMessageBox).Name);
        AddForm(typeof(FormMessageBoxYesNo).Name);
    }
	
	/// <summary>
	/// Only unsubscribes the handlers, and the forms stay in Forms.
	/// </summary>
	public override void RemoveAllForms()
	{
		UnsubscribeToFormInfoAndUpgradeEvents();
	}

	/// <summary>
	/// Mirrors every subscription made in AddForm. Each form is checked for null, so the method can
	/// run more than once or before all forms were added.
	/// </summary>
	void UnsubscribeToFormInfoAndUpgradeEvents()
	{
		var uiForm = FindForm<FormInfoAndUpgrade>();
		if (uiForm != null)
		{
			uiForm.OnCloseClicked -= OnCloseHandler;
			uiForm.OnUpgradeClicked -= OnUpgrade;
			uiForm.BackButtonClicked -= BackButtonClickedHandler;
			uiForm.OnScrollItemClicked -= ScrollItemClickedHandler;
			uiForm.UnderFieldsInfoButtonClicked -= UnderFieldsInfoButtonHandler;
			uiForm.OnReasonTextClicked -= ReasonTextClickedHandler;
			uiForm.CancelButtonClicked -= CancelButtonClickedHandler;
			uiForm.YesButtonClicked -= YesButtonClickedHandler;
			uiForm.AvailableTechItemRemoveClicked -= AvailableTechItemRemoveClickedHandler;
		}

		var messageForm = FindForm<FormMessageBox>();
		if (messageForm != null)
		{
			messageForm.OnOk -= CloseMessageBoxHandler;
			messageForm.OnClose -= CloseMessageBoxHandler;
		}
        var yesNoForm = FindForm<FormMessageBoxYesNo>();
        if (yesNoForm != null)
        {
            yesNoForm.YesCallback -= YesHandler;
            yesNoForm.NoCallback -= NoHandler;
        }
    }

	protected override void Initialize()
	{

		// Any research completion closes this tool. A unit received through the active
		// MainBuilderTool can refresh an info panel.
		View.ResearchCompleted += ResearchCompletedHandler;

		var activeMainBuilderTool = View.ActiveTool as MainBuilderTool;
		if (activeMainBuilderTool != null)
			activeMainBuilderTool.UnitReceivedCallback += UnitReceivedHandler;

	}

	protected override void UnsubscribeToEvents()
	{
		View.ResearchCompleted -= ResearchCompletedHandler;

		var activeMainBuilderTool = View.ActiveTool as MainBuilderTool;
		if (activeMainBuilderTool != null)
			activeMainBuilderTool.UnitReceivedCallback -= UnitReceivedHandler;
	           
	}


	#endregion
	
	#region Controls

	/// <summary>
	/// Destroys the tool unconditionally, even when a child is open.
	/// </summary>
	void ResearchCompletedHandler()
	{
		Destroy();
	}


	/// <summary>
	/// Ignored while a child panel is open. Only info panels for squad objects are refilled, so
	/// that the unit counts on the technology list follow new units.
	/// </summary>
	void UnitReceivedHandler()
	{
		if (ChildTool != null)
			return;

		if (IsInfoMode())
		{
			if (_selectedObject is SquadBuilderMapObject)
				InitBuildingUpgradeForm();
		}
	}


	void BackButtonClickedHandler()
	{
		if (ChildTool != null)
			return;

		Destroy();
	}

	/// <summary>
	/// Every handler from here on returns early while a child is open, so only the top panel
	/// reacts. A scroll item opens a child in UnitPerkInfo mode with no selected object, so that
	/// child can only show information.
	/// </summary>
	private void ScrollItemClickedHandler(int code)
	{
		if (ChildTool != null)
			return;

		if (code <= 0)
			return;
		
		RemoveChildTool();
		var tool = new UpgradeBuildingTool(View, null, OpenMode.UnitPerkInfo, code);
		tool.SetupTool();
		
		AddChildTool(tool);
	}

	/// <summary>
	/// Tries three sources in turn: the heroplace's hero perk, which needs the minimum hero level;
	/// the trap's unit code; and the SpecialsCode of the current unit config when its class_id is
	/// 1300 or 1400. The first one that applies opens a child, and that child's mode is
	/// UnitPerkInfo or UnitPerkUpgrade to match this panel.
	/// </summary>
	void UnderFieldsInfoButtonHandler()
	{
		if (ChildTool != null)
			return;
                
		if (_selectedObject != null && _selectedObject.IsHeroplace())
		{
			var heroplaceUnit = _selectedObject as HeroplaceBuilderMapObject;
			if (heroplaceUnit == null)
				return;
			var hero = heroplaceUnit.LinkedHero as Hero;
			if (hero == null)
				return;
			// Below the required level a message box explains the limit and no child is opened.
			if (!ControlMinAllowedHeroLevel(hero))
				return;
			int heroPerkCode = hero.GetHeroPerkCode();
			if (heroPerkCode == 0)
				return;
			
			RemoveChildTool();
			bool isInfoMode = _mode == OpenMode.BuildingInfo || _mode == OpenMode.UnitPerkInfo;
			var tool = new UpgradeBuildingTool(View, _selectedObject, isInfoMode ? OpenMode.UnitPerkInfo : OpenMode.UnitPerkUpgrade, heroPerkCode);
			tool.SetupTool();

			AddChildTool(tool);
			return;
		}
		
		if (_selectedObject != null && _selectedObject is TrapWithUnitsBattleMapObject)
		{
			var battleUnit = _selectedObject as TrapWithUnitsBattleMapObject;
			if (battleUnit == null)
				return;
			int unitCode = battleUnit.GetUnitsCode();
			if (unitCode == 0)
				return;
			
			RemoveChildTool();
			bool isInfoMode = _mode == OpenMode.BuildingInfo || _mode == OpenMode.UnitPerkInfo;
			var tool = new UpgradeBuildingTool(View, _selectedObject, isInfoMode ? OpenMode.UnitPerkInfo : OpenMode.UnitPerkUpgrade, unitCode);
			tool.SetupTool();
			
			AddChildTool(tool);
			return;
		}

		// This branch serves tools that were opened on a unit or perk code, and it does nothing
		// without one.
		if (_unitOrPerkCode == 0)
			return;
		var config = LibProcessor.GetConfigAllUnitsByCode(_unitOrPerkCode);
		if (config == null)
			return;
		int classId = (int)DictionaryUtils.GetValueOrDefault(config, "class_id", 0);
		if (classId == 1300 || classId == 1400)
		{
			int specialCode = (int)DictionaryUtils.GetValueOrDefault(config, "SpecialsCode", 0);
			if (specialCode == 0)
				return;
			
			RemoveChildTool();
			bool isInfoMode = _mode == OpenMode.BuildingInfo || _mode == OpenMode.UnitPerkInfo;
			var tool = new UpgradeBuildingTool(View, _selectedObject, isInfoMode ? OpenMode.UnitPerkInfo : OpenMode.UnitPerkUpgrade, specialCode);
			tool.SetupTool();
			
			AddChildTool(tool);	
		}		
	}

	void ReasonTextClickedHandler()
	{
		OnUpgrade();
	}

	public string nextHeroLevelWhenPerkUpgraded { get; set; }

	/// <summary>
	/// Returns true when the hero's level reaches min_hero_level_to_get_ability. Otherwise it shows
	/// the message box, when present, and returns false.
	/// </summary>
	bool ControlMinAllowedHeroLevel(Hero hero)
	{
		if (hero.GetHeroLevel() >= ConfigConstants.min_hero_level_to_get_ability)
			return true; 
		
		var form = FindForm<FormMessageBox>();
		if (form != null)
		{
			form.SetupForm(GlobalConstants.DialogStrings.UpgradeHeroTitle, L10N.Format(GlobalConstants.DialogStrings.IncreaseHeroLevelUpToFormat, ConfigConstants.min_hero_level_to_get_ability), GlobalConstants.DialogStrings.Ok);
			form.ShowButtons();		
			ShowForm(form);
		}

		return false;
	}
	
	/// <summary>
	/// Builds the list shown in info mode, chosen by the current config's class_id, and returns an
	/// empty list for unknown classes. It reads the visited player's world when the app state is
	/// Visit. A config without class_id makes the indexer throw.
	/// </summary>
	List<AvailableTechnologyItem> GetCurrentTechnologyItems(Dictionary<string, object> currentItem, Dictionary<string, object> nextItem)
    {
        List<AvailableTechnologyItem> listNew = new List<AvailableTechnologyItem>();
        
        int class_id = (int)currentItem["class_id"];
        var objWorld = ClassSingleton<LibModel>.Get.world;
        if (MonoSingleton<App>.Get.AppState == AppState.Visit)
            objWorld = ClassSingleton<LibModel>.Get.visit_world;
        
        switch (class_id)
        {
            //энергосеть
            case 40100:

                // Adds one item for each known building class with a non-zero count in the current
                // config. The item's code is the player's upgrade code for that class, and classes
                // whose code has no config are skipped.
                for (int i = 0; i < GlobalConstants.ObjectsClassIds.IdsList.Count; i++)
                {
                    int class_ = GlobalConstants.ObjectsClassIds.IdsList[i];

                    if (!currentItem.ContainsKey(class_.ToString()))
                        continue;
                    int itemCount = (int)currentItem[class_.ToString()];

                    AvailableTechnologyItem listItem = new AvailableTechnologyItem();
                    listItem.isBuilding = true;
                    listItem.class_id = class_;
                    ClassSingleton<LibModel>.Get.ExecuteOnWorld(objWorld, () =>
                      { 
                          listItem.code = ClassSingleton<LibModel>.Get.Get("user", "upgrades", listItem.class_id.ToString());
                      }); 
                    var t = LibProcessor.GetConfigItemByCode(listItem.code);
                    if (t == null)
                        continue;

                    if (itemCount != 0)
                    {
                        listItem.Text = itemCount.ToString();
                        listNew.Add(listItem);
                    }
                }
                break;
            //военная база
            case 50100:
            // Lists every class in CanBuildClasses with empty text. A class is dropped when the
            // player's upgrade code for it has no unit config.
            case 50200:
                
                string[] unitsClass = DictionaryUtils.GetValueOrDefault(currentItem, "CanBuildClasses", null) as string[];
                if (unitsClass != null)
                {
                    for (int i = 0; i < unitsClass.Length; i++)
                    {
                        string unit_class_id = unitsClass[i];
                        AvailableTechnologyItem listItem = new AvailableTechnologyItem();
                        listItem.isBuilding = false;
                        listItem.class_id = int.Parse(unit_class_id);
                        ClassSingleton<LibModel>.Get.ExecuteOnWorld(objWorld, () =>
                                                                    {
                            listItem.code = ClassSingleton<LibModel>.Get.Get("user", "upgrades", listItem.class_id.ToString());
                        }); 
                        var t = LibProcessor.GetConfigAllUnitsByCode(listItem.code);
                        if (t == null)
                            continue;

                        listItem.Text = string.Empty;
                        listNew.Add(listItem);

                    }
                }
                break;
            //количество юнитов в закладке
            case 60100:

				// Sums the units of each class over the factories of all military bases into one
				// item per class. For example, 2 units of a class in one base and 4 in another
				// give a single item with the text "6". The clamp turns the difference of class
				// ids into -1, 0 or 1, so the sort orders items by ascending class id.
				ClassSingleton<LibModel>.Get.ExecuteOnWorld(objWorld, () =>
				{
                    for (int i = 0; i < View.MilitaryBases.Count; i++)
                    {
                        var mb = View.MilitaryBases[i] as MilitaryBaseBuilderMapObject;
                        if (mb == null)
                            continue;

                        FactoryBuilderMapObject f = mb.Factory;
                        if (f == null)
                            continue;

                        var units = f.GetFactoryUnits();
                        foreach (var unit in units)
                        {
                            var unitsCount = unit.Value;
                            if (unitsCount == 0)
                                continue;
                            AvailableTechnologyItem listItem = listNew.Find(el => el.class_id == unit.Key);
                            if (listItem == null)
                            {
                                listItem = new AvailableTechnologyItem();
                                int code = ClassSingleton<LibModel>.Get.Get("user", "upgrades", unit.Key.ToString());
                                var t = LibProcessor.GetConfigUnitByCode(code);
                                if (t == null)
                                    continue;

                                listItem.isBuilding = false;
                                listItem.class_id = unit.Key;
                                listItem.level = (int)DictionaryUtils.GetValueOrDefault(t, "level", -1);
                                listItem.code = code;
                                listItem.Text = unitsCount.ToString();
                                listNew.Add(listItem);
                            }
                            else
                            {
                                listItem.Text = (int.Parse(listItem.Text) + unitsCount).ToString();
                            }

                        }
                    }

                    listNew.Sort( (it1, it2) => Mathf.Clamp(it1.class_id - it2.class_id, -1, 1));
                });
                break;
            //юниты в отряде
            case 45200:

				// Each squad entry is keyed by a unit code string. An entry without a count
				// dictionary shows 0.
				ClassSingleton<LibModel>.Get.ExecuteOnWorld(objWorld, () =>
				{
                    // ExecuteOnWorld makes objWorld the model's world here, so the squad list is the
                    // visited base's while visiting.
                    Dictionary<string, object> squad = DictionaryUtils.GetValueOrDefault(ClassSingleton<LibModel>.Get.world, "squad_army", null) as Dictionary<string, object>;
                    if (squad != null)
                    {
                        foreach (var unit in squad)
                        {
                            int unitCode = int.Parse(unit.Key);
                            var t = LibProcessor.GetConfigUnitByCode(unitCode);
                            if (t == null)
                                continue;

                            AvailableTechnologyItem listItem = new AvailableTechnologyItem();
                            listItem.isBuilding = false;
                            listItem.class_id = (int)t["class_id"];
                            listItem.level = (int)DictionaryUtils.GetValueOrDefault(t, "level", -1);
                            listItem.code = unitCode;

                            Dictionary<string, object> dict = unit.Value as Dictionary<string, object>;
                            int count = dict != null ? (int)DictionaryUtils.GetValueOrDefault(dict, "count", 0) : 0;
                            listItem.Text = count.ToString();
                            listNew.Add(listItem);

                        }
                    }
                });
                break;

            default:
                break;
        }

        return listNew;
    }

    /// <summary>
    /// Builds the upgrade-mode list of what the next level adds over the current one. Items are
    /// built only when the next config names them, and it returns an empty list for other class
    /// ids.
    /// </summary>
    List<AvailableTechnologyItem> GetNewTechnologyItems(Dictionary<string, object> currentItem, Dictionary<string, object> nextItem)
    {
        List<AvailableTechnologyItem> listNew = new List<AvailableTechnologyItem>();

        var objWorld = ClassSingleton<LibModel>.Get.world;
        if (MonoSingleton<App>.Get.AppState == AppState.Visit)
            objWorld = ClassSingleton<LibModel>.Get.visit_world;

        int class_id = (int)currentItem["class_id"];
        switch (class_id)
        {
            //энергосеть
            case 40100:
                {
                    // A class counted in the next level but absent now is marked new. A class
                    // whose count grows shows the difference, so 2 now and 5 next gives "3". Equal
                    // or lower counts are left out. When the player has no upgrade code for a
                    // class, class id plus one is used as the code.
                    for (int i = 0; i < GlobalConstants.ObjectsClassIds.IdsList.Count; i++)
                    {
                        int class_ = GlobalConstants.ObjectsClassIds.IdsList[i];

                        if (!nextItem.ContainsKey(class_.ToString()))
                            continue;
                        int ImemCount = (int)DictionaryUtils.GetValueOrDefault(currentItem, class_.ToString(), 0);
                        int itemCount = (int)DictionaryUtils.GetValueOrDefault(nextItem, class_.ToString(), 0);
                        //item in next level not visible now
                        if (itemCount == 0)
                            continue;

						AvailableTechnologyItem listItem = new AvailableTechnologyItem();
                        listItem.class_id = class_;
						ClassSingleton<LibModel>.Get.ExecuteOnWorld(objWorld, () =>
						{ 
                            listItem.code = ClassSingleton<LibModel>.Get.Get("user", "upgrades", listItem.class_id.ToString());
                            if (listItem.code == 0)
                                listItem.code = class_ + 1;
                        }); 
                        var t = LibProcessor.GetConfigItemByCode(listItem.code);
                        if (t == null)
                            continue;
                        listItem.isBuilding = true;


                        if (ImemCount == 0)
                        {
                            listItem.isNew = true;
                            listItem.Text = GlobalConstants.ShopStrings.NewText;
                            listNew.Add(listItem);
                        }
                        else if (itemCount - ImemCount > 0)
                        {
                            listItem.Text = string.Format("{0}", itemCount - ImemCount);
                            listNew.Add(listItem);

                        }
                    }

                    break;
                }

            //военная база
            case 50100:
                {
                    // Only unit classes in the next level's CanBuildClasses that are missing from
                    // the current level's list are added, and each is marked new.
                    string[] possibleUnits = DictionaryUtils.GetValueOrDefault(nextItem, "CanBuildClasses", null) as string[];
                    if (possibleUnits != null)
                    {
                        for (int i = 0; i < possibleUnits.Length; i++)
                        {
                            string unit_class_id = possibleUnits[i];
                            AvailableTechnologyItem listItem = new AvailableTechnologyItem();

                            string[] units = DictionaryUtils.GetValueOrDefault(currentItem, "CanBuildClasses", null) as string[];
                            if (units == null || Array.IndexOf(units, unit_class_id) == -1)
                            {
                                listItem.class_id = int.Parse(unit_class_id);
                                ClassSingleton<LibModel>.Get.ExecuteOnWorld(objWorld, () =>
                                {
                                    listItem.code = ClassSingleton<LibModel>.Get.Get("user", "upgrades", listItem.class_id.ToString());
                                }); 
                                var t = LibProcessor.GetConfigAllUnitsByCode(listItem.code);
                                if (t == null)
                                    continue;
                                listItem.isBuilding = false;
                                listItem.isNew = true;
                                listItem.Text = GlobalConstants.ShopStrings.NewText;
                                listNew.Add(listItem);
                            }
                        }
                    }
                }
                break;

            // Same rule as the branch above, applied to this class id.
            case 50200:
                {
                    string[] possibleUnits = DictionaryUtils.GetValueOrDefault(nextItem, "CanBuildClasses", null) as string[];
                    if (possibleUnits != null)
                    {
                        for (int i = 0; i < possibleUnits.Length; i++)
                        {
                            string unit_class_id = possibleUnits[i];
                            AvailableTechnologyItem listItem = new AvailableTechnologyItem();

                            string[] units = DictionaryUtils.GetValueOrDefault(currentItem, "CanBuildClasses", null) as string[];
                            if (units == null || Array.IndexOf(units, unit_class_id) == -1)
                            {
                                listItem.class_id = int.Parse(unit_class_id);
                                ClassSingleton<LibModel>.Get.ExecuteOnWorld(objWorld, () =>
                                {
                                    listItem.code = ClassSingleton<LibModel>.Get.Get("user", "upgrades", listItem.class_id.ToString());
                                }); 
                                var t = LibProcessor.GetConfigAllUnitsByCode(listItem.code);
                                if (t == null)
                                    continue;
                                listItem.isBuilding = false;
                                listItem.isNew = true;
                                listItem.Text = GlobalConstants.ShopStrings.NewText;
                                listNew.Add(listItem);
                            }
                        }
                    }
                }
                break;

            default:
                break;
        }
        return listNew;
    }

	/// <summary>
	/// Building upgrades go through UpgradeObject. Unit and perk upgrades need a unit config for
	/// the code, read with GetConfigUnitByCode, and pass its class_id. The info modes do nothing
	/// here.
	/// </summary>
	void OnUpgrade()
	{
		if (ChildTool != null)
			return;

		if (_mode == OpenMode.BuildingUpgrade)
		{
            UpgradeObject(_selectedObject, AfterUpgradeCallback, null);
            return;
		}
		if (_mode == OpenMode.UnitPerkUpgrade)
		{
			var unitConfig = LibProcessor.GetConfigUnitByCode(_unitOrPerkCode);
			if (unitConfig == null)
				return;
			int classId = (int)DictionaryUtils.GetValueOrDefault(unitConfig, "class_id", 0);
			UpgradeUnitOrPerk(_selectedObject, classId, AfterUpgradeCallback, null);
		}		
	}

	/// <summary>
	/// Pending actions are sent before the tool is destroyed. For a wall, _selectedObject is still
	/// read after Destroy, and a neighbouring wall with a lower level, if any, is selected next on
	/// the active tool.
	/// </summary>
	void AfterUpgradeCallback(object obj)
	{
		View.SendActions(true);

		Destroy();
		if (_selectedObject.GetObjectType() == MapObjectType.Wall)
		{
            _selectedObject.OnStateChanged();
            MapObject wall = View.GetWallAroundWithLowerLevel(_selectedObject);
			if (wall != null)
			{
				var selectTool = new SelectObjectTool(View, wall, false, null, SelectMode.Normal);
				selectTool.SetupTool();
				View.ActiveTool.AddChildTool(selectTool);
			}
		}


	}

	/// <summary>
	/// Every known parent type is flagged first, so that each level of nested panels closes in
	/// turn. The _closeClicked check then keeps Destroy from running twice.
	/// </summary>
	void OnCloseHandler()
	{
		if (ChildTool != null)
			return;	

		if (ParentTool is UpgradeBuildingTool)
			(ParentTool as UpgradeBuildingTool).CloseClicked = true;
		if (ParentTool is OrderUnitsTool)
			(ParentTool as OrderUnitsTool).CloseClicked = true;
		if (ParentTool is LaboratoryResearchTool)
			(ParentTool as LaboratoryResearchTool).CloseClicked = true;

		if(_closeClicked)
			return;
		_closeClicked = true;

		Destroy();
	}

	void CloseMessageBoxHandler(object obj)
	{
		CloseForm(this.FindForm<FormMessageBox>());
	}

	#region AvailableTechnology

	/// <summary>
	/// Runs only when the selected object's ClassId is 45200 or 60100 and at least one item has a
	/// removal count. Squads get one removal action per item. For military bases, units are taken
	/// from the selected base first and then from the other bases until the item's count reaches 0.
	/// Actions are sent and the form refilled afterwards.
	/// </summary>
	void PerformRemoveUnits()
	{
		if (_availableTechnologyData == null || _availableTechnologyData.Count == 0 || _selectedObject == null)
			return;

		bool mustRemoveUnitsFromTroop = _selectedObject.ClassId == 45200;
		bool mustRemoveUnitsFromMilitaryBase = _selectedObject.ClassId == 60100;
		if (!mustRemoveUnitsFromTroop && !mustRemoveUnitsFromMilitaryBase)
			return;

		foreach (AvailableTechnologyItem item in _availableTechnologyData)
		{
            if (item.ItemsToRemoveCount == 0)
            {
                continue;
            }

            if (mustRemoveUnitsFromTroop)
            {
                RemoveUnitFromSquadAction action = new RemoveUnitFromSquadAction(_selectedObject.Code, _selectedObject.ObjectId,
                    item.code, item.ItemsToRemoveCount);
                ExecuteAction(action, true);
            }
            else if (mustRemoveUnitsFromMilitaryBase)
            {
				TryToRemoveUnitsFromMilitaryBase(_selectedObject, item.class_id, item.code, item);

                var militaryBases = View.MilitaryBases;
                // TryToRemoveUnitsFromMilitaryBase lowers item.ItemsToRemoveCount, which is what
                // ends this loop. For example, removing 5 when the selected base holds 3 deletes 3
                // there and leaves 2 for the next base.
                for (int i = 0; i < militaryBases.Count; i++)
				{
					//some units in some could be removed, or complete
                    if (item.ItemsToRemoveCount <= 0)
						break;

					if (militaryBases[i] == _selectedObject)
						continue;

					TryToRemoveUnitsFromMilitaryBase(militaryBases[i], item.class_id, item.code, item);
				}
			}
		}

		View.SendActions(true);
		InitBuildingUpgradeForm();
    }

	void TryToRemoveUnitsFromMilitaryBase(MapObject obj, int unitClass, int unitCode, AvailableTechnologyItem item)
	{
		var militaryBase = obj as MilitaryBaseBuilderMapObject;
		if (militaryBase == null || militaryBase.Factory == null)
			return;
		
		FactoryBuilderMapObject objFactory = militaryBase.Factory;			
		
		var factoryUnits = ClassSingleton<LibModel>.Get.Get("factory_units", objFactory.ObjectId.ToString(), unitClass.ToString());
		// Deletes the smaller of the wanted count and what the factory holds, and lowers the
		// item's counter by the amount taken. With 4 held and 2 wanted, it deletes 2 and the
		// counter becomes 0.
		int countToDelete = Math.Min(item.ItemsToRemoveCount, factoryUnits);

		if(factoryUnits > item.ItemsToRemoveCount )
			item.ItemsToRemoveCount = 0;
		else
			item.ItemsToRemoveCount -= factoryUnits;

		RemoveUnitFromFactoryAction action = new RemoveUnitFromFactoryAction(objFactory.Code, objFactory.ObjectId, unitCode, countToDelete);
		ExecuteAction(action, true);			

	}

	/// <summary>
	/// Each click adds one unit to be removed, up to the item's ItemsCount, and only in remove
	/// mode. It then shows the cancel and yes buttons.
	/// </summary>
	void AvailableTechItemRemoveClickedHandler(AvailableTechnologyWidget sender)
	{
		AvailableTechnologyItem item = sender.ScrollItemData as AvailableTechnologyItem;
		if (item == null || !item.RemoveMode || item.ItemsToRemoveCount == item.ItemsCount)
			return;

		item.ItemsToRemoveCount++;

		sender.Refresh(item);

		var uiDialog = FindForm<FormInfoAndUpgrade>();
		if (uiDialog != null)
		{
			uiDialog.SwitchOnOffCancelYesButtonsGroup(true);
		}
	}
    
	/// <summary>
	/// Only asks for confirmation. YesHandler runs the removal when its parameter's text equals
	/// DeleteMilitaryUnits, the string passed to SetMessage here.
	/// </summary>
	void YesButtonClickedHandler()
	{
        var uiDialog = FindForm<FormMessageBoxYesNo>();
        if (uiDialog != null)
        {
            uiDialog.SetMessage(GlobalConstants.DialogStrings.DeleteMilitaryUnits, GlobalConstants.DialogStrings.DeleteMilitaryUnitsQuestion, GlobalConstants.DialogStrings.DeleteMilitaryUnits, false, ResourceType.none);
            uiDialog.SetButtons(GlobalConstants.DialogStrings.Yes, GlobalConstants.DialogStrings.No);	
			ShowForm(uiDialog);
		}
	}

    void CancelButtonClickedHandler()
	{
        var uiDialog = FindForm<FormInfoAndUpgrade>();
		if (uiDialog != null)
		{
			uiDialog.ResetItemsToRemoveAndOffCancelYesButtonsGroup();
		}
	}

    /// <summary>
    /// Declining also clears the pending removal counts, as the cancel button does.
    /// </summary>
    void NoHandler()
	{
        CloseForm(this.FindForm<FormMessageBoxYesNo>());

	    CancelButtonClickedHandler();
    }

    /// <summary>
    /// The dialog is closed before the child check, so it closes even when a child panel is open
    /// and nothing else happens.
    /// </summary>
    void YesHandler(object param)
    {
		CloseForm(this.FindForm<FormMessageBoxYesNo>());

		if (ChildTool != null)
			return;

		if (param == null)
			return;

        string str = param.ToString();

        if (str == GlobalConstants.DialogStrings.DeleteMilitaryUnits)
            PerformRemoveUnits();
    }

	#endregion

	#endregion
}

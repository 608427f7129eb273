/*
 * Drives the deploy bar: a scroll list of unit entries plus a row of perk widgets to its right.
 * Units and Perks map class ids to counts and are assigned from outside. RefreshUnitsDataList
 * turns Units into DeployUnitsInfo entries, UpdateWidgets sorts them heroes first and hands them
 * to the scroll, and SetupScroll fits the scroll into the width the perks leave free. Selection
 * arrives through the static DeployUnitWidget.OnSelected event and hero damage through
 * Hero.OnHeroReceiveDamage; both update entries in place and redraw their widgets if visible.
 * Subscriptions are added in OnEnable and removed in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PureGUI;

public class FormDeployUnits : PureForm
{
	[HideInInspector]
	public int SelectedUnitClass = -1;
	public PureScrollList Scroll;
	public CallbackDUW CallbackSelectedItemChanged;
	public CallbackDUWStated DeployUnitWidgetClicked;
	public CallbackRequestHeroActualData RequestHeroActualData;
	public SortedDictionary<int, int> Units;
	public SortedDictionary<int, int> Perks;
	public DynamicClippingSetup ClippingSetup;
	public PureWidget OnlineUnitsGroup;
	public PureWidget PerksGroup;
	public Vector2 PerksGroupElementsRightXBottomYOffsets;
	public float MinOffsetBetweenDeployUnitsScrollAndPerks;
	public PureWidget PerkWidgetPrefab;
	public PureWidget EnergyCounterGroup;
	public PureFXFLabelWidget OnlineUnitsCounter;
	public PureFXFLabelWidget EnergyCounter;
	public PureFXFLabelWidget TutorialHelpText;
	public PureSprite LeftFrame;
	public PureSprite RightFrame;
	public PureSprite OnlineUnitsCounterBack;
	public PureSprite EnergyCounterBack;
	/// <summary>
	/// Pool of perk widgets that are hidden and reused rather than destroyed; new ones are appended
	/// only when Perks has more entries than the pool.
	/// </summary>
	private List<DeployUnitWidget> PerksList = new List<DeployUnitWidget>();
	private Vector2? _onlineUnitsCounterBackInitialTransformParams;
	private Vector2? _energyCounterBackInitialTransformParams;
	public int MinScrollVisibleItemsToCut;
	private float _scrollWidth;
	public float BackTextXAdditionAtEdges;
	/// <summary>
	/// Entry data built by RefreshUnitsDataList; SortUnitsHeroesFirst reorders it before each
	/// Scroll.Refresh.
	/// </summary>
	private List<DeployUnitsInfo> _units = new List<DeployUnitsInfo>();
	/// <summary>
	/// Data object of the selected entry; its State is set to Selected here and set back to Normal
	/// when another widget is selected.
	/// </summary>
	private DeployUnitsInfo _selectedDeployUnitsInfo;
	/// <summary>
	/// Copied into Disabled of every entry built by GetRefreshedDeployUnitsInfoData.
	/// </summary>
	private bool _cooldownIsActive;

	#region UNITY EVENTS
	protected override void OnEnable()
	{
		base.OnEnable();
		ResetCooldownFlag();
		PureCamera.Instance.OnScreenDimensionChangeCallback += OnScreenDimensionChangeHandler;
		DeployUnitWidget.OnSelected += OnDeployUnitWidgetSelected;
		Hero.OnHeroReceiveDamage += HeroReceiveDamageHandler;
		ShowTutorialHelpText();
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		SelectedUnitClass = -1;
		ResetCooldownFlag();
		PureCamera.Instance.OnScreenDimensionChangeCallback -= OnScreenDimensionChangeHandler;
		DeployUnitWidget.OnSelected -= OnDeployUnitWidgetSelected;
		Hero.OnHeroReceiveDamage -= HeroReceiveDamageHandler;
	}
	#endregion

	#region UI
	public void ShowTutorialHelpText()
	{
		TutorialHelpText.Text = GlobalConstants.DialogStrings.TapToDeployOnFreeArea;
		// The help text stays visible only until the tutorial is completed.
		TutorialHelpText.Active = !ClassSingleton<LibModel>.get.TutorialCompleted();
	}

	public void HideTutorialHelpText()
	{
		TutorialHelpText.Active = false;
	}

	/// <summary>
	/// Perks are walked in ascending id order, as SortedDictionary yields them, and the n-th perk
	/// goes into the n-th pooled widget, so an unchanged key set keeps each perk on the same
	/// widget.
	/// </summary>
	private void InitializePerksItems()
	{
		SwitchOffPerksWidgets();

		var count = 0;
		foreach(var p in Perks)
		{
			var item = count < PerksList.Count ? PerksList[count] : CreateNewPerkWidget();
			item.Active = true;
			// The pool only grows here, after the widget was taken from CreateNewPerkWidget.
			if(count >= PerksList.Count) PerksList.Add(item);
			RefreshPerkItemDeployInfoData(item, p.Key, Perks[p.Key]);
			count++;
		}
	}

	private DeployUnitWidget CreateNewPerkWidget()
	{
		var item = Instantiate(PerkWidgetPrefab) as DeployUnitWidget;
		item.Transform.Parent = PerksGroup.Transform;
		// Puts the new widget on the perks group's layer.
		FormUtility.SetLayer(PerksGroup.gameObject.layer, item.gameObject);
		return item;
	}

	private void SwitchOffPerksWidgets()
	{
		for (int i = 0; i < PerksList.Count; i++)
		{
			var item = PerksList[i];
			item.Active = false;
			item.Clear();
		}
	}

	private void RefreshPerkItemDeployInfoData(DeployUnitWidget item, int perkId, int count)
	{
		var data = GetRefreshedDeployUnitsInfoData(perkId, count);
		item.Refresh(data);
	}

	/// <summary>
	/// Returns the width the active perks take up, or 0 when none are active.
	/// </summary>
	private float InitializePerksAndSetPositionsToActivePerksWidgetsAndGetPerksTotalWidth()
	{
		InitializePerksItems();

		var totalWidth = 0f;
		// count drops only for active widgets, so PerksList.Count - 1 - count is the number of
		// active perks already placed from right to left, and inactive widgets leave no gap.
		// Example: three active perks 100 wide with an x offset of -20 get X -70, -170 and -270,
		// for a total width of 300.
		var count = PerksList.Count - 1;
		for (int i = PerksList.Count - 1; i >= 0; i--)
		{
			var item = PerksList[i];
			if(!item.Active) continue;
			item.Transform.X = -(PerksList.Count - 1 - count) * item.Transform.Width - item.Transform.Width/2 + PerksGroupElementsRightXBottomYOffsets.x;
			item.Transform.Y = -item.Transform.Height/2 + PerksGroupElementsRightXBottomYOffsets.y;
			totalWidth = totalWidth + item.Transform.Width;
			count--;
		}
		// The x offset is subtracted once more as a margin when any perk is shown; with -20, the
		// 300 above becomes 320.
		totalWidth = totalWidth + (totalWidth == 0 ? 0 : -PerksGroupElementsRightXBottomYOffsets.x);
		return totalWidth;
	}

	private void OnScreenDimensionChangeHandler(object obj)
	{
		// Layout runs first, and then the data is pushed into the resized scroll.
		SetupScroll();
		UpdateWidgets();
	}

	public void UpdateOnlineUnitsLimit(int deployedUnits, int maxUnits)
	{
		OnlineUnitsCounter.Text = String.Format("{0}/{1}", deployedUnits, maxUnits);
		SetupOnlineUnitsCounterBackWidthAndPosition(_onlineUnitsCounterBackInitialTransformParams, OnlineUnitsCounter, OnlineUnitsCounterBack);
	}

	private void SetupOnlineUnitsCounterBackWidthAndPosition(Vector2? initialXAndWidth, PureFXFLabelWidget counter, PureSprite counterBack)
	{
		// Without a stored baseline, the sprite's current X and width are used as the baseline.
		if (initialXAndWidth == null) initialXAndWidth = new Vector2(counterBack.Transform.X, counterBack.Transform.Width);

		var textWidth = counter.GetTextWidth();
		// Empty text leaves the back sprite as it is.
		if (textWidth == 0) return;
		
		counterBack.Transform.Width = textWidth + BackTextXAdditionAtEdges;
		// The back takes the text width plus BackTextXAdditionAtEdges and is shifted by half its
		// growth, which keeps the edge on the parent's anchor side in place. Example: baseline
		// width 60, text 50 and addition 20 give width 70 and a delta of 5, so X moves +5 under a
		// bottom-left parent and -5 otherwise.
		var widthDelta = (counterBack.Transform.Width - initialXAndWidth.Value.y)/2f;
		counterBack.Transform.X = counter.Transform.Parent.Align == PureAnchorAlign.BottomLeft ? initialXAndWidth.Value.x + widthDelta : initialXAndWidth.Value.x - widthDelta;
		counterBack.Transform.UpdateTransform();
	}

	public void SetupScroll()
	{
		// Perks must be placed first, because their width limits the scroll.
		var perksTotalWidth = InitializePerksAndSetPositionsToActivePerksWidgetsAndGetPerksTotalWidth();
		//container width
		var maxWidth = PureCamera.Instance.ScreenWidth * PureCamera.Instance.AspectDPI;
		var maxHeight = PureCamera.Instance.ScreenHeight * PureCamera.Instance.AspectDPI;
		//cutted scroll width
		var maxScrollWidth = maxWidth - perksTotalWidth + (perksTotalWidth == 0 ? 0 : -MinOffsetBetweenDeployUnitsScrollAndPerks) - (LeftFrame.Transform.Width + RightFrame.Transform.Width);
		// maxScrollWidth is the screen width in layout units minus the perks, minus the gap to
		// them when any exist, minus both frames.
		var itemsFullWidth = Units.Count * Scroll.ElementDefaultSize;
		// Adding 0.5 before the int cast rounds the count of fitting items to the nearest whole
		// item.
		var maxScrollVisibleItems = (int)(maxScrollWidth / Scroll.ElementDefaultSize + 0.5f);
		// When not all items fit and at least MinScrollVisibleItemsToCut would show, the width is
		// cut to end halfway through an item. Example: 500 free, items 100 wide and 8 units give 5
		// items and a width of 450. With fewer visible items it uses all free space, and when all
		// items fit it is their full width plus 0.1.
		_scrollWidth = maxScrollWidth < itemsFullWidth  ? (maxScrollVisibleItems >= MinScrollVisibleItemsToCut ? maxScrollVisibleItems * Scroll.ElementDefaultSize - Scroll.ElementDefaultSize / 2 : maxScrollWidth) : (itemsFullWidth + 0.1f);
		// This is compared before Width is overwritten below, so ResetScroll runs only on a real
		// width change.
		var scrollWidthChanged = _scrollWidth != Scroll.Transform.Width;
		var scrollAsTotalWidth = maxScrollWidth >= itemsFullWidth;
		RightFrame.Active = !scrollAsTotalWidth;
		LeftFrame.Active = !scrollAsTotalWidth;
		// When everything fits, the frames are hidden and the scroll starts at the left frame's X;
		// otherwise it starts at the frame's right edge. Scroll X is a center, which is why half
		// the width is added next.
		var scrollFullWidth = scrollAsTotalWidth ? LeftFrame.Transform.X : LeftFrame.Transform.X + LeftFrame.Transform.Width / 2;
		Scroll.Transform.X = scrollFullWidth + _scrollWidth/2f;
		Scroll.Transform.Width = _scrollWidth;
		if(!scrollAsTotalWidth) RightFrame.Transform.X = LeftFrame.Transform.X + _scrollWidth + RightFrame.Transform.Width;
		// The clip rect starts at the left frame's left edge in screen coordinates, keeps the
		// area's height at the top of the screen, and spans the scroll plus the right frame.
		ClippingSetup.ManualResetClippingSetup(new Rect(-maxWidth / 2f + scrollFullWidth - LeftFrame.Transform.Width/2, maxHeight / 2f - ClippingSetup.Area.height, _scrollWidth + RightFrame.Transform.Width, ClippingSetup.Area.height));
		if(scrollWidthChanged) Scroll.ResetScroll();
		Scroll.ResetScrollPosAndBaseItem();
		Scroll.Transform.UpdateTransform();
		// A scroll that shows all its items is locked.
		Scroll.Locked = scrollAsTotalWidth;
	}

	private void ItemClicked_PureMessage(object sender)
	{
		// Climbs from the clicked child widget to its DeployUnitWidget; clicks outside one are
		// ignored.
		var item = FormUtility.FindParentWidgetItem<DeployUnitWidget>(sender as PureWidget);
		if (item == null) return;

		var previousState = item.State;
		// Only Normal turns into Selected; any other state is passed on unchanged, together with
		// the state before the click.
		if (item.State == DeployWidgetState.Normal) {
			item.State = DeployWidgetState.Selected;
		}
		if (DeployUnitWidgetClicked != null) DeployUnitWidgetClicked(item, previousState, item.State);
	}

	private void OnDeployUnitWidgetSelected(DeployUnitWidget item)
	{
		// Clears the previous selection first, so while CallbackSelectedItemChanged runs,
		// SelectedUnitClass already holds the new class but no entry is marked selected.
		if (_selectedDeployUnitsInfo != null)
		{
			_selectedDeployUnitsInfo.State = DeployWidgetState.Normal;
			_selectedDeployUnitsInfo = null;
		}
		SelectedUnitClass = item.UnitClass;
		var dataItem = item.ScrollItemData as DeployUnitsInfo;
		
		// The callback runs whenever one is set.
		if (CallbackSelectedItemChanged != null)
		{
			CallbackSelectedItemChanged(item);
		}

		_selectedDeployUnitsInfo = dataItem;
		if (_selectedDeployUnitsInfo != null)
		{
			_selectedDeployUnitsInfo.State = DeployWidgetState.Selected;
		}
	}

	public void DeployUnit(bool perkToDeploy = false)
	{
		// The counters refresh on both paths.
		RefreshEnergyAndOnlineUnitsCounters();
		if (!perkToDeploy)
		{
			if (_selectedDeployUnitsInfo == null) return;
			// Units must contain SelectedUnitClass, or the indexer throws. Fresh values are copied
			// into the existing entry object instead of replacing it, so the scroll keeps the same
			// item.
			var newInfo = GetRefreshedDeployUnitsInfoData(SelectedUnitClass, Units[SelectedUnitClass]);
			UpdateSelectedItemHeroInfo(_selectedDeployUnitsInfo, newInfo);
			_selectedDeployUnitsInfo.Count = newInfo.Count;
			_selectedDeployUnitsInfo.State = newInfo.State;
			RefreshDeployUnitWidgeIfVisible(_selectedDeployUnitsInfo);
		}
		else
		{
			RefreshPerksItemWidgets();
		}
	}

    private void UpdateSelectedItemHeroInfo(DeployUnitsInfo dataToUpdate, DeployUnitsInfo newInfo)
	{
        // Hero fields are copied only when both objects are heroes.
        if (newInfo.Hero == false) return;
        if (dataToUpdate.Hero == false) return;
	    dataToUpdate.UseControlCount = newInfo.UseControlCount;
	    dataToUpdate.UseLeftCount = newInfo.UseLeftCount;
	    dataToUpdate.HeroPerkClassId = newInfo.HeroPerkClassId;
	    dataToUpdate.HeroPerkUsed    = newInfo.HeroPerkUsed;
	    // IsDeployed false gives HeroDeployed and true gives PerkDeployed; either way
	    // HeroIsAtActiveState then returns true.
	    if (newInfo.IsDeployed == false)
	    {
	        dataToUpdate.HeroCurrentState = DeployUnitsInfo.HeroState.HeroDeployed;
	    }
	    else
	    {
	        dataToUpdate.HeroCurrentState = DeployUnitsInfo.HeroState.PerkDeployed;
	    }
    }

	public void LockHeroPerkIfDied(int unitClass) {
	    // Finds the entry by class id in the scroll's item data; Units must also contain unitClass
	    // for the count lookup below.
	    var info = Scroll.ItemsData.Find(el => (el as DeployUnitsInfo).ClassId == unitClass) as DeployUnitsInfo;
        if (info == null)
            return;

	    info.Count = Units[unitClass];
	    info.HeroCurrentState = DeployUnitsInfo.HeroState.Died;
        RefreshDeployUnitWidgeIfVisible(info);
	}

	public void RefreshItemByClassId(int unitClass)
	{
        var info = Scroll.ItemsData.Find(el => (el as DeployUnitsInfo).ClassId == unitClass) as DeployUnitsInfo;
        if (info == null)
            return;

	    // The same instance comes back, now holding current hero data.
	    info = RefreshHeroByActualData(info);
        RefreshDeployUnitWidgeIfVisible(info);
	}

    private void RefreshDeployUnitWidgeIfVisible(DeployUnitsInfo info)
    {
        // GetUsedElementItem yields null when no widget shows this entry, and then only the data
        // object is changed.
        var usedElementItem = Scroll.GetUsedElementItem(info);
        if (usedElementItem != null)
        {
            usedElementItem.Refresh(info);
        }
    }

	private void RefreshEnergyAndOnlineUnitsCounters()
	{
		// Does nothing outside the Battle app state; the energy counter group is shown only when
		// perks exist.
		if(MonoSingleton<App>.get.AppState != AppState.Battle) return;
		var show = Perks != null && Perks.Count > 0;
		EnergyCounterGroup.Active = show;
		if(show)
		{
			EnergyCounter.Text = string.Format(GlobalConstants.DialogStrings.EnergyCounter, MonoSingleton<UserInfo>.get.energy.ToString());
			SetupOnlineUnitsCounterBackWidthAndPosition(_energyCounterBackInitialTransformParams, EnergyCounter, EnergyCounterBack);
		}
	}

	public void RefreshUnitsDataList()
	{
		_units.Clear();
		foreach (var pair in Units)
		{
			_units.Add(GetRefreshedDeployUnitsInfoData(pair.Key, pair.Value));
		}
	}

	/// <summary>
	/// For any class id other than 45200, the id is replaced by the value stored under user
	/// upgrades, or classId + 1 when that is 0, and level and factory_pos come from that config. If
	/// the resulting id is listed under perks, count and energy come from PerksDeployHelper
	/// instead. State is 1 for the selected class and 0 otherwise.
	/// </summary>
	private DeployUnitsInfo GetRefreshedDeployUnitsInfoData(int classId, int unitsCount)
	{
		int? energyToDeploy = null;
		var unitLevel = 0;
		var perksOrMeeleClassId = 0;
		var deployCount = unitsCount;
		int? factory_pos = null;

		bool isHero = GlobalConstants.HeroesClassIds.IdsList.Contains (classId);


		if (classId != 45200) {
			perksOrMeeleClassId = ClassSingleton<LibModel>.get.Get ("user", "upgrades", classId.ToString ());

			if (perksOrMeeleClassId == 0) {
				perksOrMeeleClassId = classId + 1; // add class_level = 1
			}

			var configUnit = LibProcessor.GetConfigAllUnitsByCode (perksOrMeeleClassId);
			unitLevel = (int)configUnit.GetValueOrDefault ("level", 0);
			factory_pos = (int?)configUnit.GetValueOrDefault ("factory_pos", null);
		}

		if (MonoSingleton<Config>.get.classToCode["perks"].Contains(perksOrMeeleClassId.ToString()))
		{
			deployCount = PerksDeployHelper.get_available_for_deploy (classId);
			energyToDeploy = PerksDeployHelper.get_energy_for_deploy_perk(classId);
		}

		var state = (DeployWidgetState)(SelectedUnitClass == classId ? 1 : 0);

	    return RefreshHeroByActualData(new DeployUnitsInfo(classId, deployCount, unitLevel, state, energyToDeploy, _cooldownIsActive, 
	        isHero, DeployUnitsInfo.HeroState.None, factory_pos));
	}

    public DeployUnitsInfo RefreshHeroByActualData(DeployUnitsInfo item)
    {
        // Null items, non-hero entries, or a missing RequestHeroActualData callback are returned
        // untouched.
        if (item == null || item.Hero == false || RequestHeroActualData == null)
            return item;

        var heroActualData = RequestHeroActualData(item.ClassId);
        item.UseControlCount = heroActualData.UseControlCount;
        item.UseLeftCount = heroActualData.UseLeftCount;
        item.HeroPerkClassId = heroActualData.HeroPerkClassId;
        item.HeroPerkUsed = heroActualData.HeroPerkUsed;
        item.IsDeployed = heroActualData.IsDeployed;
        return item;
    }

    public override void UpdateWidgets()
    {
		RefreshEnergyAndOnlineUnitsCounters();
		RefreshPerksItemWidgets();
		// _units itself is sorted, and then a copy of the list is handed to the scroll.
		SortUnitsHeroesFirst();
        Scroll.Refresh(new List<IScrollItemData>(_units.ToArray()));
    }

    private void SortUnitsHeroesFirst()
    {
        _units.Sort((l, r) =>
        {
            // bool compares true above false, so comparing r to l puts heroes first; after that,
            // entries are ordered by FactoryPos when both have one, else by ClassId.
            if (r.Hero != l.Hero) return r.Hero.CompareTo(l.Hero);
            if (l.FactoryPos != null && r.FactoryPos != null) return l.FactoryPos.Value.CompareTo(r.FactoryPos.Value);
            return l.ClassId.CompareTo(r.ClassId);
        });
    }

    private void RefreshPerksItemWidgets()
	{
		// Only widgets whose UnitClass is still in Perks are refreshed; no widgets are created or
		// hidden here.
		if(Perks == null || Perks.Count == 0) return;

		for (int i = 0; i < PerksList.Count; i++)
		{
			var item = PerksList[i];
			if(!Perks.ContainsKey(item.UnitClass)) continue;
			RefreshPerkItemDeployInfoData(item, item.UnitClass, Perks[item.UnitClass]);
		}
	}

	public void UpdatePerksCooldown(bool cooldownIsActive)
	{
		RefreshEnergyAndOnlineUnitsCounters();
		// The flag is set before RefreshPerksItemWidgets so that rebuilt perk data picks up the
		// new Disabled value.
		_cooldownIsActive = cooldownIsActive;
		RefreshPerksItemWidgets();
	}

	public void ResetCooldownFlag()
	{
		_cooldownIsActive = false;
	}

	public void Reset()
	{
		_selectedDeployUnitsInfo = null;
		SelectedUnitClass = -1;
		_units.Clear();
		ResetWidgets(Scroll.ElementsList);
		ResetWidgets(PerksList.Cast<PureScrollItem>().ToList());
		// Units and Perks must be assigned again before SetupScroll, which reads both without null
		// checks.
		Units = null;
		Perks = null;
		ResetCooldownFlag();
	    ResetAllHeroWidgetsProgresses();
	}

	private void ResetWidgets(List<PureScrollItem> items)
	{
		if (items == null || items.Count == 0) return;
		// Each element is cast to DeployUnitWidget, and null elements are skipped.
		foreach (DeployUnitWidget item in items)
		{
			if (item == null) continue;
			item.Clear();
		}
	}

    private void ResetHeroWidgetProgress(DeployUnitsInfo info)
    {
        var usedItem = Scroll.GetUsedElementItem(info);
        if (usedItem != null)
        {
            var deployUnitWidget = usedItem.gameObject.GetComponent<DeployUnitWidget>();
            if (deployUnitWidget != null)
            {
                deployUnitWidget.ClearProgress();
            }
        }
    }

    public void ResetAllHeroWidgetsProgresses()
    {
        if (Scroll.ElementsList == null || Scroll.ElementsList.Count == 0) return;
        foreach (var item in Scroll.ElementsList)
        {
            if (item == null) continue;
            
            var deployUnitWidget = item.gameObject.GetComponent<DeployUnitWidget>();
            if (deployUnitWidget == null)
                return;
            deployUnitWidget.ClearProgress();
        }
    }

    private void HeroReceiveDamageHandler(Hero obj)
    {
        // The entry is matched by class id, and its widget redraws only if visible.
        var info = Scroll.ItemsData.Find(el => (el as DeployUnitsInfo).ClassId == obj.ClassId) as DeployUnitsInfo;
        if (info == null)
            return;

        info.HeroLeftHpPart = obj.GetLeftHpPart();
        RefreshDeployUnitWidgeIfVisible(info);
    }
	#endregion
}

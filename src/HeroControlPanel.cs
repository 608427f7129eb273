/*
 * Shows a right-anchored row of control widgets for a hero. The row has a target-control item when
 * the hero has control uses and a perk-deploy item when it has a perk. Show builds those data
 * items with CreateData, places pooled widgets through Setup, and either slides ItemsGroup in or
 * snaps it into place. Showing the same hero class again while the row is visible only refreshes
 * the existing items. Hide optionally plays HideAnimation before SwitchOff deactivates everything
 * and forgets the hero. The pool grows on demand, and its widgets are reused and deactivated
 * rather than destroyed.
 */
using PureGUI;
using System;
using System.Collections.Generic;
using UnityEngine;

public class HeroControlPanel : PureWidget
{
    public List<HeroControlWidget> Pool;
    /// <summary>
    /// Pool widgets currently showing data, in data order; Visible needs at least one.
    /// </summary>
    private List<HeroControlWidget> ItemsInUse = new List<HeroControlWidget>();
    public PureWidget ItemsGroup;
    public AnimationCurves ShowAnimation;
    public AnimationCurves HideAnimation;
    public GameObject HeroWidgetPrefab;
    public float XOffsetFromRight;
    private HeroControlData _displayHero;
    /// <summary>
    /// Total row width from the last Setup; both animations use it as their XOffset.
    /// </summary>
    private float _itemsWidth;
    public bool Visible
    {
        get { return Active && ItemsGroup.Active && ItemsInUse.Count > 0; }
    }

    private float Setup(List<HeroControlData> data, bool forceResetWidgetsYToZero = true)
    {
        return InitializePerksAndSetPositionsAndGetTotalWidth(data, forceResetWidgetsYToZero);
    }

    private float InitializePerksAndSetPositionsAndGetTotalWidth(List<HeroControlData> data, bool forceResetWidgetsYToZero = true)
    {
        InitializeItems(data, forceResetWidgetsYToZero);
        float scrollViewItemsWidth = 0;
        // Widgets are walked from the last one while a data index counts down in step. This places
        // the row from its right edge leftwards.
        var currentDataIndex = data.Count - 1;
        for (var i = ItemsInUse.Count - 1; i >= 0; i--)
        {
            var widget = ItemsInUse[i];
            if (!widget.Active) continue;
            // The last widget gets multiplier 0, the one before it 1, and so on. For example, with
            // width 100 and XOffsetFromRight 20, the last widget centres at -50+20=-30 and the
            // first at -100-50+20=-130.
            widget.Transform.X = -(ItemsInUse.Count - 1 - currentDataIndex) * widget.Transform.Width - widget.Transform.Width / 2 + XOffsetFromRight;
            if (forceResetWidgetsYToZero) widget.Transform.Y = 0;
            scrollViewItemsWidth += widget.Transform.Width;
            currentDataIndex--;
        }
        // The right offset is taken out of a non-empty width, so 200 becomes 180 when the offset
        // is 20. An empty row stays 0.
        scrollViewItemsWidth += scrollViewItemsWidth == 0 ? 0 : -XOffsetFromRight;
        return scrollViewItemsWidth;
    }

    private void InitializeItems(List<HeroControlData> data, bool forceResetWidgetsYToZero = true)
    {
        ItemsInUse.Clear();
        // Every pooled widget is cleared and deactivated first, so widgets left over from a longer
        // earlier list stay hidden.
        SwitchOffWidgets(forceResetWidgetsYToZero);
        if (data == null || data.Count == 0)
            return;

        HeroControlWidget widget;
        var i = 0;
        foreach (var dataItem in data)
        {
            // Slot i of the pool is reused if it exists, otherwise a widget is instantiated. If
            // creation fails, the loop stops and the widgets already added remain in use.
            widget = i < Pool.Count ? Pool[i] : CreateNewWidget();
            if (widget == null)
                return;
            widget.transform.parent = this.ItemsGroup.transform;
            widget.Active = true;
            // Appending the new widget keeps pool index i matched to data index i on later calls.
            if (i >= Pool.Count) Pool.Add(widget);
            widget.Refresh(dataItem);
            ItemsInUse.Add(widget);
            i++;
        }
    }

    private HeroControlWidget CreateNewWidget()
    {
        if (HeroWidgetPrefab == null) return null;
        var newObject = UnityEngine.Object.Instantiate(HeroWidgetPrefab) as GameObject;
        var newItem = newObject != null ? newObject.GetComponent<HeroControlWidget>() : null;
        if (newItem == null) return null;
        FormUtility.SetLayer(this.gameObject.layer, newItem.gameObject);
        return newItem;
    }

    private void SwitchOffWidgets(bool forceResetWidgetsYToZero = true)
    {
        HeroControlWidget widget;
        for (int i = 0; i < Pool.Count; i++)
        {
            widget = Pool[i];
            widget.Clear(forceResetWidgetsYToZero);
            widget.Active = false;
        }
        ItemsInUse.Clear();
    }

    public HeroControlData DisplayHero
    {
        get { return _displayHero; }
    }

    public void Show(HeroControlData hero, bool animate = false)
    {
        // Heroes without control uses or a perk are ignored, and whatever is displayed stays
        // unchanged.
        if (!hero.HeroHasAbilityToControlTargetOrPerk())
            return;

        // Same hero class while visible: the data is updated in place, with no relayout, animation
        // or reset of Y positions.
        if (_displayHero != null && _displayHero.HeroClassId == hero.HeroClassId && Visible)
        {
            _displayHero = hero;
            Refresh(hero);
            return;
        }

        // A running hide is stopped before the panel is shown again.
        HideAnimation.StopAnimation();
        _displayHero = hero;
        
        var dataList = CreateData(hero);
        if (dataList == null || dataList.Count == 0) return;

        Active = true;
        // Visible is read before ItemsGroup is activated. If the row was already showing, widget Y
        // positions are kept; otherwise they are reset to zero.
        _itemsWidth = Setup(dataList, !Visible);

        ItemsGroup.Active = true;
        if (animate)
        {
            // When animating, the group starts one row-width to the right, and the same width is
            // given to ShowAnimation as its offset.
            ItemsGroup.Transform.X = _itemsWidth;
            ShowAnimation.XOffset = _itemsWidth;
            ShowAnimation.StartAnimation(ItemsGroup, null);
        }
        else
        {
            ItemsGroup.Transform.X = 0;
        }
        ItemsGroup.Transform.UpdateTransform();
    }

    public void Refresh(HeroControlData hero)
    {
        HeroControlData data;
        foreach (var item in ItemsInUse)
        {
            data = item.Data;
            // Each widget's own data object is reused, which keeps its WidgetType. Fresh hero
            // values are copied into it.
            data = GetNewOrRefreshHeroControlDataItem(hero, data.WidgetType, data);
            item.Refresh(data);
        }
    }

    private List<HeroControlData> CreateData(HeroControlData hero)
    {
        var itemsToAdd = new List<HeroControlData>();

        if (hero.UseControlCount > 0)
            itemsToAdd.Add(GetNewOrRefreshHeroControlDataItem(hero, HeroControlData.ItemType.TargetControl));

        if (hero.HeroPerkClassId > 0)
            itemsToAdd.Add(GetNewOrRefreshHeroControlDataItem(hero, HeroControlData.ItemType.PerkDeployControl));

        return itemsToAdd;
    }

    private HeroControlData GetNewOrRefreshHeroControlDataItem(HeroControlData hero, HeroControlData.ItemType type, HeroControlData itemToUpdate = null)
    {
        var item = itemToUpdate != null ? itemToUpdate : new HeroControlData();
        item.WidgetType = type;
        item.HeroClassId = hero.HeroClassId;
        item.HeroPerkClassId = hero.HeroPerkClassId;
        item.HeroPerkUsed = hero.HeroPerkUsed;
        item.UseControlCount = hero.UseControlCount;
        item.UseLeftCount = hero.UseLeftCount;

        switch (type)
        {
            case HeroControlData.ItemType.TargetControl:
                // With no uses left the state value is 2. Otherwise a refresh keeps the item's
                // previous state and a new item gets 0.
                item.State = (DeployWidgetState)(hero.UseLeftCount > 0 ? (itemToUpdate != null ? (int)itemToUpdate.State : 0) : 2);
                break;
            case HeroControlData.ItemType.PerkDeployControl:
                // A used perk gives state value 2, an unused one 0.
                item.State = (DeployWidgetState)(hero.HeroPerkUsed ? 2 : 0);
                break;
        }

        return item;
    }

    public void Hide(bool animate = false)
    {
        ShowAnimation.StopAnimation();
        if (animate)
        {
            HideAnimation.XOffset = _itemsWidth;
            // The panel is switched off only in the animation's completion callback, after the
            // slide-out.
            HideAnimation.StartAnimation(ItemsGroup, () =>
            {
                SwitchOff();
            });
        }
        else
        {
            SwitchOff();
        }
    }

    private void SwitchOff()
    {
        Active = false;
        ItemsGroup.Active = false;
        SwitchOffWidgets();
        // Clearing the hero makes the next Show take the full rebuild path instead of the in-place
        // refresh.
        _displayHero = null;
    }

    public HeroControlWidget GetUseLeftCountNotNullItem()
    {
        // The always-true predicate returns the first widget in use, or null when none are in use.
        return ItemsInUse.Find(el => true);
    }

    public void RemoveSelectedStates()
    {
        foreach (var item in ItemsInUse)
        {
            // Only Selected widgets are set back to Normal through their data and then redrawn.
            if (item.State == DeployWidgetState.Selected)
            {
                item.Data.State = DeployWidgetState.Normal;
                item.Refresh(item.Data);
            }
        }
    }
}

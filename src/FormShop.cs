/*
 * Drives the shop screen, switching between a grid of main categories and a scrolling list of
 * items for one category. InitMainCategories fills the category grid with counts of available
 * items, enabled states and dimmed icons, while Refresh loads one category's items into
 * SubCategoryScroll and shows a loading label until the scroll reports it is initialized. Button
 * messages turn into the public callbacks, so the owner decides what a category, item, back or
 * close click does. Info buttons flip an item card through FlipBilletRoutine, and the flipped side
 * is stored on the item data so BackDialog can reset it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

public class FormShop : PureForm
{
  public PureWidget MainCategories;
  public PureWidget[] Categories;
  public PureWidget[] NewBuildingsSpriteGroups;
  public PureFXFLabelWidget[] NewBuildingsSpriteCounters_;
  public PureSprite[] CategoriesIcons;
  public PureFXFLabelWidget[] CategoryTitles_;
  public PureWidget SubCategory;
  public PureScrollList SubCategoryScroll;
  public bool MineralsCounterToDigitNumber = true;
  public bool UraniumCounterToDigitNumber = true;
  public bool GoldOreCounterToDigitNumber = true;
  public bool GemsCounterToDigitNumber = true;
  public int ItemCountForCenterScrollSwitch = 3;
  private ShopCategory currentCategory;
  public PureFXFLabelWidget TitleText;
  public ResourcesInfoPanel ResourcesPanel;
  public PureButton BackButton;
  public PureFXFLabelWidget BackText;
  public CallbackObject ClickedCategoryCallback;
  public Callback CloseClickedCallback;
  public Callback BackClickedCallback;
  public CallbackObject ItemClickedCallback;
  public Dictionary<ShopCategory, int> AvailableItemsPerCategory;
  public exSpriteFontStyle BackButtonTextNormalStyle;
  public exSpriteFontStyle BackButtonTextDisabledStyle;
  public PureFXFLabelWidget LoadingText;
  private float _flipSpeed = 10f;
  private int _refreshCounter;

  public FormShop()
  {
  }

    /// <summary>
    /// Only the loading and back labels are localized here; category titles are filled later by
    /// InitMainCategories.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        this.LoadingText.Text = GlobalConstants.DialogStrings.Loading;
        this.BackText.Text = GlobalConstants.ShopStrings.BackText;
    }

    protected override void OnDisable()
    {
        // The icon collection is touched only if it already exists, and closing the shop destroys
        // every cached item model.
        if (MonoSingleton<ShopItemIconCollection>.isInstantinated)
            MonoSingleton<ShopItemIconCollection>.get.Clear();
        base.OnDisable();
    }

    /// <summary>
    /// Runs once for each subscription made by Refresh: it hides the loading label, drops the
    /// pending count back to zero and unsubscribes, so the next Refresh can subscribe again.
    /// </summary>
    private void ScrollListInitizalized(object obj)
    {
        this.LoadingText.Active = false;
        --this._refreshCounter;
        this.SubCategoryScroll.ScrollInitializedCallback -= new PureCallback(this.ScrollListInitizalized);
    }

    private void SetBackButtonAvailability(bool enabled)
    {
        this.BackButton.Enabled = enabled;
        if (!enabled)
            this.BackText.FontStyle = this.BackButtonTextDisabledStyle;
        else
            this.BackText.FontStyle = this.BackButtonTextNormalStyle;
    }

    /// <summary>
    /// shopCat walks Categories in order and is cast to ShopCategory and used to index
    /// CategoriesIcons, so Categories must follow the enum order and line up with the icon array.
    /// </summary>
    public void InitMainCategories()
    {
        this.SetBackButtonAvailability(false);
        this.MainCategories.Active = true;
        int shopCat = 0;
        foreach (PureFXFLabelWidget categoryTitle in this.CategoryTitles_)
            categoryTitle.Text = L10N.GetLocalizedEnumTypeValueShopCategory(categoryTitle.Content.ContentString);
        foreach (PureWidget category in this.Categories)
        {
            // Categories missing from AvailableItemsPerCategory count as 0, which hides their
            // new-items badge.
            int availableItems = DictionaryUtils.GetValueOrDefault<ShopCategory, int>(this.AvailableItemsPerCategory, (ShopCategory) shopCat, 0);
            int groupIndex = 0;
            // groupIndex tracks the index into NewBuildingsSpriteGroups so the counter label at the
            // same index is updated; both arrays must line up.
            foreach (PureWidget shopingGroup in this.NewBuildingsSpriteGroups)
            {
                // Badges are matched to categories by content string, not by index.
                if (category.Content.ContentString == shopingGroup.Content.ContentString)
                {
                    shopingGroup.Active = availableItems > 0;
                    this.NewBuildingsSpriteCounters_[groupIndex].Text = availableItems.ToString();
                    break;
                }
                ++groupIndex;
            }
            // Disabled categories keep their icon colour but drop to alpha 0.25, while enabled
            // ones go back to full alpha.
            category.Enabled = ClassSingleton<LibModel>.get.CategoryEnabled(category.Content.ContentString);
            Color color = this.CategoriesIcons[shopCat].Color;
            if (!category.Enabled)
                this.CategoriesIcons[shopCat].Color = new Color(color.r, color.g, color.b, 0.25f);
            else
                this.CategoriesIcons[shopCat].Color = new Color(color.r, color.g, color.b, 1f);
            ++shopCat;
        }
        this.SubCategory.Active = false;
        this.TitleText.Text = GlobalConstants.ShopStrings.ShopTitle;
    }

    public void InitSubCategories()
    {
        this.MainCategories.Active = false;
        this.SubCategory.Active = true;
        this.SetBackButtonAvailability(true);
    }

    /// <summary>
    /// _refreshCounter keeps at most one ScrollListInitizalized subscription pending: the first
    /// call subscribes and sets it to 1, and more calls before the scroll initializes add no second
    /// handler.
    /// </summary>
    public void Refresh(ShopCategory shopCategory, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems)
    {
        if (this._refreshCounter == 0)
        {
            this.SubCategoryScroll.ScrollInitializedCallback += new PureCallback(this.ScrollListInitizalized);
            ++this._refreshCounter;
        }
        if (shopItems == null)
        {
            fxLog.Warn(this, "ShopItems is null");
        }
        else
        {
            // An unknown category clears the list to empty and leaves currentCategory and the
            // title as they were.
            if (!shopItems.ContainsKey(shopCategory))
            {
                fxLog.Warn(this, "FormShop.ShopItems: key \"" + shopCategory.ToString() + "\" not found");
                this.LoadingText.Active = true;
                this.SubCategoryScroll.ResetScrollPosAndBaseItem();
                this.SubCategoryScroll.Refresh(Enumerable.ToList<IScrollItemData>(Enumerable.Cast<IScrollItemData>(new List<ShopItemDetails>())));
            }
            else
            {
                // The scroll position resets only when the category changes, so refreshing the
                // same category keeps the user's place.
                bool categoryChanged = this.currentCategory != shopCategory;
                this.currentCategory = shopCategory;
                this.TitleText.Text = L10N.GetLocalizedEnumTypeValueShopCategory(this.currentCategory);
                foreach (ShopItemDetails shopItemDetails in shopItems[shopCategory])
                    shopItemDetails.Disabled = shopItemDetails.DisableAction != null && shopItemDetails.DisableAction(shopItemDetails);
                if (categoryChanged)
                    this.SubCategoryScroll.ResetScrollPosAndBaseItem();
                // The loading label stays visible until the scroll's initialized callback hides
                // it.
                this.LoadingText.Active = true;
                this.SubCategoryScroll.Refresh(new List<IScrollItemData>(Enumerable.Cast<IScrollItemData>(shopItems[shopCategory].ToArray())));
                // Only an exact match centres the list: with the default 3, a category of 3 items
                // uses TO_CENTER, while 2 or 4 items use TO_BEGIN.
                if (shopItems[shopCategory].Count == this.ItemCountForCenterScrollSwitch)
                    this.SubCategoryScroll.LimitBackMoveType = PureScrollLimitBackMoveEnum.TO_CENTER;
                else
                    this.SubCategoryScroll.LimitBackMoveType = PureScrollLimitBackMoveEnum.TO_BEGIN;
            }
        }
    }

    public override void UpdateWidgets()
    {
    this.ResourcesPanel.Refresh();
  }

  private void CloseDialog_PureMessage(object sender)
  {
    if (this.CloseClickedCallback != null)
      this.CloseClickedCallback();
  }

  /// <summary>
  /// Flips every card back to its front in the item data before the owner handles the back click,
  /// so reopened lists start unflipped.
  /// </summary>
  private void BackDialog_PureMessage(object sender)
  {
    foreach (IScrollItemData data in this.SubCategoryScroll.ItemsData)
    {
      ShopItemDetails itemDetails = data as ShopItemDetails;
      if (itemDetails.Flipped)
        itemDetails.Flipped = false;
    }
    if (this.BackClickedCallback == null)
      return;
    this.BackClickedCallback();
  }

  private void OpenShopCategory_PureMessage(object sender)
  {
    // The category name comes from the clicked button's content string, matched to the enum with
    // case ignored; Enum.Parse throws when no member matches.
    ShopCategory category = (ShopCategory) Enum.Parse(typeof (ShopCategory), (sender as PureButton).Transform.Widget.Content.ContentString, true);
    if (this.ClickedCategoryCallback == null)
      return;
    // The back button is enabled only when a category handler is assigned.
    this.SetBackButtonAvailability(true);
    this.ClickedCategoryCallback(category);
  }

  /// <summary>
  /// Walks up from the clicked transform, starting with the transform itself, and returns the first
  /// ShopItemWidget it finds, or null at the root.
  /// </summary>
  private ShopItemWidget FindShopItemWidget(PureTransform child)
  {
    for (PureTransform parent = child; parent != null; parent = parent.Parent)
    {
      if (parent.Widget is ShopItemWidget)
        return parent.Widget as ShopItemWidget;
    }
    return null;
  }

  private void InfoClicked_PureMessage(object sender)
  {
    // Both the info and info-back buttons start the same flip, which toggles whichever side is
    // showing.
    ShopItemWidget widget = this.FindShopItemWidget((sender as PureWidget).Transform);
    if (widget == null)
      return;
    this.StartCoroutine("FlipBilletRoutine", widget);
  }

  private void InfoBackClicked_PureMessage(object sender)
  {
    ShopItemWidget widget = this.FindShopItemWidget((sender as PureWidget).Transform);
    if (widget == null)
      return;
    this.StartCoroutine("FlipBilletRoutine", widget);
  }

  /// <summary>
  /// Halves the flip: the card's x scale drops to 0 at _flipSpeed per second, the visible group is
  /// swapped, then the scale grows back to 1. With the default speed of 10, each half takes about
  /// 0.1 seconds.
  /// </summary>
  private IEnumerator FlipBilletRoutine(ShopItemWidget widget)
  {
    widget.SetInfoText();
    // The separate icon object is hidden while the front side turns, because it does not scale
    // with BilletGroup.
    if ((widget.NormalItemsGroup.Active || widget.LockedItemsGroup.Active) && widget.IconRoot != null)
      widget.IconRoot.SetActive(false);
    float scale = widget.BilletGroup.transform.localScale.x;
    while ((double) scale > 0.0)
    {
      scale -= PureTimer.SmoothDeltaTime * this._flipSpeed;
      if ((double) scale < 0.0)
        scale = 0.0f;
      widget.BilletGroup.transform.localScale = new Vector3(scale, 1f, 1f);
      yield return null;
    }
    // Locked items swap between the locked and info groups, and other items swap between the
    // normal and info groups.
    if (widget.IsLocked)
    {
      if (widget.LockedItemsGroup.Active)
      {
        widget.LockedItemsGroup.Active = false;
        widget.InfoItemsGroup.Active = true;
      }
      else
      {
        widget.LockedItemsGroup.Active = true;
        widget.InfoItemsGroup.Active = false;
      }
    }
    else if (widget.NormalItemsGroup.Active)
    {
      widget.NormalItemsGroup.Active = false;
      widget.InfoItemsGroup.Active = true;
    }
    else
    {
      widget.NormalItemsGroup.Active = true;
      widget.InfoItemsGroup.Active = false;
    }
    scale = widget.BilletGroup.transform.localScale.x;
    while ((double) scale < 1.0)
    {
      scale += PureTimer.SmoothDeltaTime * this._flipSpeed;
      if ((double) scale > 1.0)
        scale = 1f;
      widget.BilletGroup.transform.localScale = new Vector3(scale, 1f, 1f);
      yield return null;
    }
    // The icon returns only if the card ended on its front side.
    if ((widget.NormalItemsGroup.Active || widget.LockedItemsGroup.Active) && widget.IconRoot != null)
      widget.IconRoot.SetActive(true);
    // Storing Flipped on the data lets the scroll list restore the side shown and lets BackDialog
    // reset it.
    ShopItemDetails shopItemDetails = widget.ScrollItemData as ShopItemDetails;
    shopItemDetails.Flipped = widget.InfoItemsGroup.Active;
    widget.ScrollItemData = shopItemDetails;
  }

  private void ItemClicked_PureMessage(object sender)
  {
    PureWidget pureWidget = sender as PureWidget;
    if (this.ItemClickedCallback == null)
      return;
    // The item's content string is passed to the handler as the item identifier.
    this.ItemClickedCallback(pureWidget.Content.ContentString);
  }

    public void ResetScrollPosition()
    {
        this.SubCategoryScroll.ResetScrollPosAndBaseItem();
    }
}

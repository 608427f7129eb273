/*
 * Drives the shop screen: it holds the item lists and per-category counts it was given, fills
 * FormShop with them, and turns category clicks into a child tool that shows that category's
 * items. SetupTool marks the tool initialized and fills the form, and UpdateFormShop does nothing
 * before that point. AddForm subscribes to the form's close, category and back callbacks, and
 * RemoveAllForms removes the same three. OpenCategory either refreshes an existing child of the
 * matching type or creates a new one. The back button and child removal return the form to its
 * main or sub-category view.
 */
using System;
using System.Collections.Generic;

public class ShopTool : ToolBase
{
    /// <summary>
    /// Set by the first close click so later clicks are ignored, and so OnChildRemoved skips
    /// rebuilding the form while the tool is being torn down.
    /// </summary>
    private bool _closeClicked;
    /// <summary>
    /// Item lists per category, handed unchanged to FormShop.Refresh and to every child tool this
    /// class creates.
    /// </summary>
    private Dictionary<ShopCategory, List<ShopItemDetails>> _shopItems;
    /// <summary>
    /// Chooses the init path in UpdateFormShop: OpenCategory sets it to false and the back button
    /// sets it to true again.
    /// </summary>
    private bool _mainCategories;
    /// <summary>
    /// Given to the form only when main categories are shown.
    /// </summary>
    private Dictionary<ShopCategory, int> _numberOfAvailableItemsPerCategory;
    private bool _initialized;
    /// <summary>
    /// Cleared while the forms for a new child load asynchronously, so repeated category clicks
    /// during the load create only one child; the load callback sets it again.
    /// </summary>
    private bool _clickAllowed = true;

    public ShopTool(MapView view, bool mainCategories, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems, Dictionary<ShopCategory, int> numberOfAvailableItemsPerCategory)
        : base(view, true)
    {
        CameraCallbacksHere = true;
        _shopItems = shopItems;
        _mainCategories = mainCategories;
        _numberOfAvailableItemsPerCategory = numberOfAvailableItemsPerCategory;
    }

    public static Type[] ToolForms = new Type[] { typeof(FormShop) };

    public override void SetupTool()
    {
        base.SetupTool();
        // base.SetupTool runs first, and only then is the flag set, so UpdateFormShop really fills
        // the form here; any earlier call returns at once.
        _initialized = true;
        UpdateFormShop();
    }

    public override void CheckMarker()
    {
        if (_isDestroying) return;

        // With a child open, this tool's marker form is closed and the child decides its own
        // highlights.
        if (ChildTool != null)
        {
            CloseMarkerForm();
            ChildTool.CheckMarker();
        }
        else if (!LibModel.me.TutorialCompleted())
        {
            // Before the tutorial is completed, widget highlighting is skipped and EnableHighlight
            // is called on the shop form with false instead.
            EnableHighlight(FindForm<FormShop>(), false);
        }
        else
        {
            HighlightWidgets();
        }
    }

    public override void AddChildTool(ToolBase nextTool)
    {
        // The child is registered first, then this tool's marker form closes and the child checks
        // its own marker, the same order as the child branch of CheckMarker.
        base.AddChildTool(nextTool);
        CloseMarkerForm();
        nextTool.CheckMarker();
    }

    protected override void OnChildRemoved()
    {
        // After a close click the form is not rebuilt; otherwise it goes back to the view chosen
        // by _mainCategories, which is the main view after OnCategoryBackClicked.
        if (!_closeClicked)
        {
            UpdateFormShop();
        }
        // CheckMarker runs before the base handler; with no child left it falls through to the
        // tutorial or highlight branch.
        CheckMarker();
        base.OnChildRemoved();
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying) return;
        View.ResetHighglightFormsAndWidgets();
        CloseMarkerForm();
        // base.Destroy is called with false, whatever stopAllJobs was passed.
        base.Destroy(false);
    }

    private void UpdateFormShop()
    {
        if (!_initialized)
            return;

        var formShop = FindForm<FormShop>();
        if (formShop != null)
        {
            // Main categories need the per-category counts set before InitMainCategories;
            // sub-categories are initialized without them, and UpdateWidgets runs last either way.
            if (_mainCategories)
            {
                formShop.AvailableItemsPerCategory = _numberOfAvailableItemsPerCategory;
                formShop.InitMainCategories();
            }
            else
            {
                formShop.InitSubCategories();
            }
            formShop.UpdateWidgets();
        }
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormShop).Name)
        {
            // The shared FormShop instance is taken from GUIBehaviour, shown with its scroll
            // reset, and given three handlers; adding it twice without RemoveAllForms in between
            // subscribes each handler twice.
            var form = GUIBehaviour.me.FindForm<FormShop>();
            Forms.Add(form);
            ShowForm(form);
            form.ResetScrollPosition();
            form.CloseClickedCallback += OnCloseClicked;
            form.ClickedCategoryCallback += OnCategoryClicked;
            form.BackClickedCallback += OnCategoryBackClicked;
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormShop).Name);
    }

    public override void RemoveAllForms()
    {
        // Only unsubscribes the handlers; the form is neither closed nor removed from Forms here.
        var formShop = FindForm<FormShop>();
        if (formShop != null)
        {
            formShop.CloseClickedCallback -= OnCloseClicked;
            formShop.ClickedCategoryCallback -= OnCategoryClicked;
            formShop.BackClickedCallback -= OnCategoryBackClicked;
        }
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public void OpenCategory(ShopCategory category, int scrollToRecomendedObjClassId = -1)
    {
        // If the active tool is a MainBuilderTool that reports the category disabled, the whole
        // shop is destroyed instead of opening it.
        if (View.ActiveTool is MainBuilderTool && !(View.ActiveTool as MainBuilderTool).CategoryEnabled(category))
        {
            Destroy();
            return;
        }
        // Set before branching so that a later OnChildRemoved rebuilds the sub-category view,
        // unless the back button has set it to true again.
        _mainCategories = false;
        var formShop = FindForm<FormShop>();
        if (formShop != null)
        {
            formShop.InitSubCategories();

            // Six building categories share ShopBuildingTool, Shield uses ShopShieldTool and
            // Supply uses ShopTreasureTool; any other value matches no case, so only the form is
            // shown.
            switch (category)
            {
                case ShopCategory.Army:
                case ShopCategory.Decorations:
                case ShopCategory.Defences:
                case ShopCategory.Resources:
                case ShopCategory.Drones:
                case ShopCategory.Specials:
                {
                    // An existing ShopBuildingTool is reused: its preview ends, the form is
                    // refreshed for the new category, and the child rechecks its marker and
                    // scrolls to the recommended object.
                    if (ChildTool != null && ChildTool is ShopBuildingTool)
                    {
                        (ChildTool as ShopBuildingTool).EndPreviewObject(true, true);
                        formShop.Refresh(category, _shopItems);
                        ChildTool.CloseMarkerForm();
                        ChildTool.CheckMarker();
                        (ChildTool as ShopBuildingTool).ScrollToRecommendedObj(scrollToRecomendedObjClassId);
                    }
                    else
                    {
                        // Without a GUIBehaviour instance, or while a load is pending, the click
                        // is dropped and the method returns before ShowForm.
                        if (!GUIBehaviour.isInstantinated) return;
                        if (!_clickAllowed) return;
                        _clickAllowed = false;
                        // The child is created, set up and added only inside the callback, after
                        // the forms have loaded.
                        GUIBehaviour.me.FindFormsAsync(ShopBuildingTool.ToolForms, () =>
                        {
                            _clickAllowed = true;
                            var shopBuildingTool = new ShopBuildingTool(View, category, _shopItems, scrollToRecomendedObjClassId);
                            shopBuildingTool.SetupTool();
                            AddChildTool(shopBuildingTool);
                        });
                    }
                    break;
                }
                case ShopCategory.Shield:
                {
                    // Shield creates its child at once, with no click guard and no asynchronous
                    // load.
                    if (ChildTool != null && ChildTool is ShopShieldTool)
                    {
                        formShop.Refresh(category, _shopItems);
                        ChildTool.CloseMarkerForm();
                        ChildTool.CheckMarker();
                    }
                    else
                    {
                        var shopBuildingTool = new ShopShieldTool(View, _shopItems);
                        shopBuildingTool.SetupTool();
                        AddChildTool(shopBuildingTool);
                    }
                    break;
                }
                case ShopCategory.Supply:
                {
                    if (ChildTool != null && ChildTool is ShopTreasureTool)
                    {
                        // Supply scrolls the sub-category list back to the start before refreshing
                        // the existing ShopTreasureTool.
                        formShop.SubCategoryScroll.ScrollTo(0, true);
                        formShop.Refresh(category, _shopItems);
                        ChildTool.CloseMarkerForm();
                        ChildTool.CheckMarker();
                    }
                    else
                    {
                        if (!GUIBehaviour.isInstantinated) return;
                        if (!_clickAllowed) return;
                        _clickAllowed = false;
                        // The same asynchronous load and click guard as the building branch wrap
                        // creation of the ShopTreasureTool.
                        GUIBehaviour.me.FindFormsAsync(ShopBuildingTool.ToolForms, () =>
                        {
                            _clickAllowed = true;
                            var shopTreasureTool = new ShopTreasureTool(View, _shopItems);
                            shopTreasureTool.SetupTool();
                            AddChildTool(shopTreasureTool);
                        });
                    }
                    break;
                }
            }
            // Runs right after the switch, so in the asynchronous branches the form is shown
            // before the child exists.
            ShowForm(formShop);
        }
    }

    private void OnCategoryClicked(object category)
    {
        // The boxed value is unboxed as int, so it must hold an int or an int-based enum; any
        // other type throws InvalidCastException.
        OpenCategory((ShopCategory)(int)category);
    }

    private void OnCategoryBackClicked()
    {
        // Main-category mode is set before the child is removed, so OnChildRemoved rebuilds the
        // main view.
        _mainCategories = true;
        RemoveChildTool(false);
    }

    private void OnCloseClicked()
    {
        // Later clicks stop here; the flag stays set for the rest of the tool's life.
        if (_closeClicked) return;
        _closeClicked = true;
        Destroy();
    }
}

/*
 * Shows the shield category of the shop and buys a shield when an item is clicked. AddForm
 * subscribes ItemClickedHandler to FormShop and RemoveAllForms removes it. The purchase runs
 * through MainBuilderTool's prompt, whose callback closes this tool.
 */
using System.Collections.Generic;

public class ShopShieldTool : ToolBase
{
	public ShopShieldTool(MapView view, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems) : base(view)
	{
		_shopItems = shopItems;
	}

	private FormShop formShop;
	private Dictionary<ShopCategory, List<ShopItemDetails>> _shopItems;
	
	/// <summary>
	/// Refreshes the shop with shield items if the form is already set; AddForm does the same when
	/// the form is added later.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();
		if (formShop != null)
		{
			formShop.Refresh(ShopCategory.Shield, _shopItems);
		}
	}

	public override void AddForm(string type)
	{
		if (type == typeof(FormShop).Name)
		{
			formShop = GUIBehaviour.get.FindForm<FormShop>();
			formShop.ItemClickedCallback += ItemClickedHandler;
			if (_shopItems != null)
			{
				formShop.Refresh(ShopCategory.Shield, _shopItems);
			}	
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(FormShop).Name);
	}

	public override void RemoveAllForms()
	{
		if (formShop != null)
		{
			formShop.ItemClickedCallback -= ItemClickedHandler;
			
		}
	}

	protected override void Initialize()
	{
	}

	protected override void UnsubscribeToEvents()
	{
	}
	
	private void AfterBuyCallback(object param)
	{
		View.ActiveTool.RemoveChildTool();
	}

	/// <summary>
	/// int.Parse throws if the item's text is not an integer. Nothing is bought unless the active
	/// tool is a MainBuilderTool.
	/// </summary>
	private void ItemClickedHandler(object obj)
	{
		int objCode = int.Parse(obj.ToString());
		BuyShieldAction action = new BuyShieldAction(objCode);
		if (View.ActiveTool is MainBuilderTool)
		{
			(View.ActiveTool as MainBuilderTool).ExecuteBuyShieldWithPrompt(action, new CallbackObject(AfterBuyCallback), null);
		}
	}
}

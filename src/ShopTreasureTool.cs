/*
 * Runs the Supply category of the shop: it listens for FormShop item clicks and a FormMessageBox,
 * and routes each click by the item's BuyForResource field. Items bought with currency go through
 * an in-app purchase, and a progress message with hidden buttons is shown meanwhile. Other items
 * go through a BuyResourceAction run by the active MainBuilderTool. _current_object_code holds the
 * purchased code from the click until the payment callback, which updates the message box,
 * refreshes the shop list and, on success, reports the purchase and removes the active tool's
 * child.
 */
using System;
using System.Collections.Generic;
using PureGUI;

public class ShopTreasureTool : ToolBase
{
	/// <summary>
	/// Null until AddForm sees FormShop; every Refresh on it is guarded by a null check.
	/// </summary>
	private FormShop formShop = null;
	
	private Dictionary<ShopCategory, List<ShopItemDetails>> _shopItems;
	
	/// <summary>
	/// Code of the item whose in-app purchase is running, or -1 when none; it blocks a second
	/// currency purchase until the payment callback resets it.
	/// </summary>
	private int _current_object_code = -1;

	public ShopTreasureTool(MapView view, Dictionary<ShopCategory, List<ShopItemDetails>> shopItems) : base(view, true)
	{
		_shopItems = shopItems;
	}

	public static Type[] ToolForms = new Type[] { typeof(FormShop), typeof(FormMessageBox) };

	public override void SetupTool()
	{
		base.SetupTool();

		if (formShop != null)
	    {
	        formShop.Refresh(ShopCategory.Supply, _shopItems);
	    }
	}

	public override void AddForm(string type)
	{
		if (type == typeof(FormShop).Name)
		{
			formShop = GUIBehaviour.me.FindForm<FormShop>();
            formShop.ItemClickedCallback += ItemClickedHandler;
            
            if (_shopItems != null)
            {
                formShop.Refresh(ShopCategory.Shield, _shopItems);
            }
		}
		
        if (type == typeof(FormMessageBox).Name)
        {    
			FormMessageBox form = GUIBehaviour.me.FindForm<FormMessageBox>();
	    	// OK and close both go to OnOk, so either way the shop list is refreshed and the box
	    	// closes.
	    	form.OnOk += OnOk;
	    	form.OnClose += OnOk;
            Forms.Add(form);
	    }
	}

	public override void AddAllForms()
	{
		AddForm(typeof(FormShop).Name);
        AddForm(typeof(FormMessageBox).Name);
	}

	public override void RemoveAllForms()
	{
		if (formShop != null)
		{
            formShop.ItemClickedCallback -= ItemClickedHandler;
        }
		
		FormMessageBox form = FindForm<FormMessageBox>();
	    if (form != null)
	    {
	    	form.OnOk -= OnOk;
	    	form.OnClose -= OnOk; 
	    }
	}

	protected override void Initialize()
	{
	}
	
	protected override void UnsubscribeToEvents()
	{
	}
	
	private void ItemClickedHandler(object obj)
	{
        // The clicked object's text is parsed as an int item code; non-numeric text throws
        // FormatException.
        int code = Int32.Parse(obj.ToString());

	    var item = LibProcessor.GetConfigItemByCode(code);
	    // BuyForResource is parsed by name into ResourceType, and an unknown name throws
	    // ArgumentException.
	    var type = (ResourceType)Enum.Parse(typeof(ResourceType), item["BuyForResource"].ToString());

        if (type == ResourceType.currency)
        {
            // Only one currency purchase at a time: while a code is held, a new click is logged
            // and ignored.
            if (_current_object_code != -1)
            {
                this.Warn("Already purchasing another item: " + _current_object_code);
                return;
            }
            
            // Stored before the IapItemCode check so the guard above holds during the store call;
            // the else branch clears it again.
            _current_object_code = code;

            // The check fails when the value is not a string, null included, and that case logs an
            // error and frees the slot.
            if (item["IapItemCode"] is string)
            {
	    	    FormMessageBox form = FindForm<FormMessageBox>();
	    	    if (form != null)
	    	    {
                    form.SetupForm(GlobalConstants.DialogStrings.PurchaseProcessTitle, GlobalConstants.DialogStrings.PurchaseProcessMessage, GlobalConstants.DialogStrings.Ok, false);
                    // Buttons are hidden so the progress box cannot be dismissed while the store
                    // call runs; they return only on failure.
                    form.HideButtons();
                    ShowForm(form);
                }
                
                var iapItemCode = item["IapItemCode"] as string;
                StatUtils.me.inAppPaymentStartedImmediately(iapItemCode);
                Payments.me.purchaseProduct(code, iapItemCode, _onItemPurchased);
            }
            else
            {
                this.Error("Item " + code + " do not have key IapItemCode!");
                _current_object_code = -1;
            }
        }
        else
        {
            // Non-currency items skip the store and run only when the active tool is a
            // MainBuilderTool, with AfterBuyCallback passed as its callback.
            var action = new BuyResourceAction(code);
            if (View.ActiveTool is MainBuilderTool)
            {
                (View.ActiveTool as MainBuilderTool).ExecuteBuyResourceWithPrompt(action, AfterBuyCallback, null);
            }
        }
	}

    private void AfterBuyCallback(object param)
    {
        // Removes the active tool's child, not a child of this tool.
        View.ActiveTool.RemoveChildTool(false);
    }

    /*
     * Control on in-app purchase process Message Box.
     */
    private void ControlPurchasingProcessMessageVisibility(bool success, string user_error_code)
    {
        FormMessageBox form = FindForm<FormMessageBox>();
        if (form != null)
	    {
            if (success)
            {
                CloseForm(form);
            }
            else
            {
                // The failure text comes from L10N for user_error_code when that lookup gives
                // non-empty text; otherwise, a null code included, the generic purchase error is
                // used.
                string message = null;
                if (user_error_code != null) 
                {
                    message = L10N.GetLocalizedL10NInfo(user_error_code, false);
                }
                if (string.IsNullOrEmpty(message)) 
                {
                    message = GlobalConstants.DialogStrings.PurchaseProcessErrorMessage;
                }
                
                // Unlike the progress box, the failure box gets its buttons back so the player can
                // dismiss it through OnOk.
                form.SetupForm(GlobalConstants.DialogStrings.PurchaseProcessTitle, message, GlobalConstants.DialogStrings.Ok, true);
                form.ShowButtons();
                ShowForm(form);                
            }       
	    }
    }

	private void _onItemPurchased(bool success, string error, string user_error_code, Payments.PurchaseTransaction transaction)
    {
        // The message box is updated first, before the shop list refresh and the purchase
        // handling.
        ControlPurchasingProcessMessageVisibility(success, user_error_code);
                
        if (formShop != null)
        {
            formShop.Refresh(ShopCategory.Supply, _shopItems);
        }
        
        if (success)
        {
            this.Internal("Creating purchase transaction with transaction_data type: " + transaction.type + "; transaction_data: " + transaction.transaction_data.ToPrettyString());
			
            // If no positive code is held locally, it is recovered from
            // transaction.store_object_code through Payments.getItemCodeByIapCode.
            if (_current_object_code <= 0 && String.IsNullOrEmpty(transaction.store_object_code) == false)
            {
                _current_object_code = Payments.me.getItemCodeByIapCode(transaction.store_object_code);
            }

            // Without a positive code the purchase is logged and not passed on to Payments.
            if (_current_object_code <= 0)
            {
                this.Error("Can't process with unknown product code: " + _current_object_code + " for transaction code: " + transaction.store_object_code);
                return;
            }
			
            // The purchase goes to Payments before the slot is freed and the active tool's child
            // is removed.
            Payments.me.onItemPurchased(_current_object_code, transaction);
            _current_object_code = -1;

            View.ActiveTool.RemoveChildTool(false);
        }
        else 
        {
            this.Warn("Error purchasing item");
            
            // Error reporting sits in try/catch so a failing config lookup or stat call is only
            // logged, and the slot is still freed below.
            try
            {
                var item = LibProcessor.GetConfigItemByCode(_current_object_code);
                StatUtils.me.inAppPaymentErrorImmediately(item == null ? "unknown" : item["IapItemCode"] as string, error);
            }
            catch (Exception e)
            {
                fxLog.Error(e);
            }
            
            _current_object_code = -1;
        }
    }
    
	private void OnOk(object obj)
	{
        CloseMessageBoxForm();
	}
	
	private void CloseMessageBoxForm()
	{
        if(formShop != null)
        {
            formShop.Refresh(ShopCategory.Supply, _shopItems);
        }
        
	    FormMessageBox form = FindForm<FormMessageBox>();
	    if (form != null)
	    {
	    	CloseForm(form);
	    }
	}
}

/*
 * Payments front end held as a singleton. Awake attaches the Android implementation, and init,
 * price requests, purchases and consumption all go through it. init must run before any of these,
 * and a second call to init is ignored. Prices are requested for every config item carrying an
 * IapItemCode and merged into iap_products. onItemPurchased runs a BuySpiceAction and records
 * statistics, mapping store product ids back to numeric config item codes by scanning the config.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using PureGUI;

public class Payments : MonoSingleton<Payments>{

	bool isInitialized =  false;

	public delegate void PaymentCompletedCallback(bool is_error, string error_message, string custom_user_error_message,PurchaseTransaction transaction);

    public List<IAPProduct> iap_products
    {
        get { return _iap_products; }
    }
	
	private List<IAPProduct> _iap_products;
	
	private Payments_Impl_Interface _paymentsImpl;

	void Awake()
	{
        // Adds the Android implementation to this same GameObject; every later call uses this
        // field, so they all depend on Awake having run.
        _paymentsImpl = gameObject.AddComponent<Payments_Impl_Android>();
	}

	public void init(){ 
		if(isInitialized){
            fxLog.Warn(this,"Trying to reinit payments - doing nothing");
			return;
		}
		
		_paymentsImpl.init();
        fxLog.Debug(this,"Initialized payment system");

		isInitialized = true;
		
	}

    public void requestPriceForItemsWithIapCodes()
    {
        if ( !MonoSingleton<Config>.@get.ConfigLoaded )
        {
            fxLog.Error( this, "Can't request requestPriceForItemsWithIapCodes before config loaded!");
        }
        requestPrices( _scanItems() );
    }

    /// <summary>
    /// Collects the IapItemCode of each config item. Keys of the "items" section are parsed as
    /// integers and looked up through LibProcessor, so a non-numeric key makes int.Parse throw. A
    /// value that isn't a string is added as null by the as-cast.
    /// </summary>
    private string[] _scanItems()
    {
        Dictionary<string, object> items = MonoSingleton<Config>.@get.Value<Dictionary<string, object>>( new string[]{ "items" } );

        List<string> to_find_iap_codes = new List<string>();
        foreach ( string item_code in items.Keys )
        {
            Dictionary<string, object> item = LibProcessor.GetConfigItemByCode( int.Parse( item_code ) );
            if ( item.ContainsKey( "IapItemCode" ) )
            {
                to_find_iap_codes.Add( item[ "IapItemCode" ] as string );
            }
        }

        return to_find_iap_codes.ToArray() ;
    }

    public void requestPrices( string[] productsIdentifiers )
    {
        fxLog.Debug(this,"Requesting prices for products " + string.Join( ",", productsIdentifiers ) );
        _paymentsImpl.requestPrices( productsIdentifiers, _onPricesReceived );
	}

    /// <summary>
    /// Merges a price reply into iap_products. Entries from the new reply win, and cached products
    /// whose productId is absent from it are appended: cache [A, B] and reply [B', C] give [B', C,
    /// A]. The merged list is the reply list itself, extended in place, and a null reply leaves the
    /// cache untouched.
    /// </summary>
    void _onPricesReceived( List<IAPProduct> products )
    {
        if( products == null )
        {
            fxLog.Debug(this,"Products is null. Doing nothing");
            return;
        }

        foreach ( IAPProduct product in products )
        {
            fxLog.Debug( this, "Received product info: " + product );
        }

        List<IAPProduct> combined = products;
        if ( _iap_products != null && _iap_products.Count > 0 )
        {
            foreach ( IAPProduct p in _iap_products )
            {
                if ( combined.FindIndex( f => f.productId == p.productId ) == -1 )
                {
                    combined.Add( p );
                }
            }
        }
        _iap_products = combined;
    }

	public void purchaseProduct(int code, string productIdentifier, PaymentCompletedCallback on_complete)
	{
		_paymentsImpl.purchaseProduct(code, productIdentifier, on_complete);
	}

    /// <summary>
    /// Consumes the store ids first, then records a statistic per item. When codes are given, each
    /// is looked up in config directly; when none are, each product id is turned into an item code
    /// by getItemCodeByIapCode. CostDollarsNum is parsed with the invariant culture, so "0.99"
    /// parses the same under any device locale. A parse failure is logged and the loop moves on.
    /// </summary>
    public void consumeProducts( List<string> productIds, List<string> productCodes )
    {
        fxLog.Debug(this,string.Format("Starting to consume products. Ids: {0}, Codes: {1}", string.Join(",",productIds.ToArray()), string.Join(",",productCodes.ToArray()) ));
        _paymentsImpl.consumeProducts( productIds );
		if( productCodes.Count > 0 )
		{
			foreach ( string code in productCodes )
			{
				Dictionary<string, object> item = LibProcessor.GetConfigItemByCode( code );
		        if ( item == null || !item.ContainsKey( "IapItemCode" ) )
		        {
		            fxLog.Error( this, "Unknown or invalid code for purchasing: " + code );
		            continue;
		        }
				
				try
				{
					MonoSingleton<StatUtils>.@get.inAppPaymentToConsumeFromServer( "spice", int.Parse(item["Cost"].ToString()), float.Parse(item["CostDollarsNum"].ToString(),CultureInfo.InvariantCulture));
				}
				catch( Exception e )
				{
					fxLog.Error(e);
				}
			}
		}
		else
		{
			foreach ( string code in productIds )
			{
				int iap_code = getItemCodeByIapCode( code );
				Dictionary<string, object> item = LibProcessor.GetConfigItemByCode( iap_code );
		        if ( item == null || !item.ContainsKey( "IapItemCode" ) )
		        {
		            fxLog.Error( this, "Unknown or invalid code for purchasing: " + iap_code );
		            continue;
		        }
				
				try
				{
					MonoSingleton<StatUtils>.@get.inAppPaymentToConsumeFromServer( "spice", int.Parse(item["Cost"].ToString()), float.Parse(item["CostDollarsNum"].ToString(),CultureInfo.InvariantCulture));
				}
				catch( Exception e )
				{
					fxLog.Error(e);
				}
			}
		}
    }

    /// <summary>
    /// Linear search by productId; returns null before the first price reply arrives or when the id
    /// is absent.
    /// </summary>
    public IAPProduct fetchIAPProduct( string productId )
    {
        if( iap_products == null ) return null;

        foreach ( IAPProduct p in iap_products )
        {
            if ( p.productId == productId )
            {
                return p;
            }
        }
        return null;
    }

	/// <summary>
	/// Scans config items for one whose IapItemCode text equals productId and returns its key
	/// parsed as an int, so key "12" gives 12. Returns 0 when no item matches.
	/// </summary>
	public int getItemCodeByIapCode( string productId )
	{
		Dictionary<string, object> items = MonoSingleton<Config>.@get.Value<Dictionary<string, object>>( new string[]{ "items" } );
        foreach ( KeyValuePair<string,object> item in items )
        {
			Dictionary<string, object> value = item.Value as Dictionary<string, object>;
            if ( value.ContainsKey( "IapItemCode" ) )
            {
                if( value[ "IapItemCode" ].ToString() == productId )
				{
					return int.Parse(item.Key);
				}
            }
        }
		return 0;
	}

	/// <summary>
	/// Rejects codes whose config item is missing or has no IapItemCode, then runs BuySpiceAction
	/// with the transaction. Statistics come after the action in their own try block, so a bad Cost
	/// or CostDollarsNum value is logged without affecting the action.
	/// </summary>
	public void onItemPurchased(int code,PurchaseTransaction transaction)
	{
		fxLog.Debug(this,"onItemPurchased for code: "+code);
		Dictionary<string, object> item = LibProcessor.GetConfigItemByCode( code );
        if ( item == null || !item.ContainsKey( "IapItemCode" ) )
        {
            fxLog.Error( this, "Unknown or invalid code for purchasing: " + code );
			return;
        }

        var action = new BuySpiceAction( code, transaction );
        action.Execute( false, true, true, true );
        try
        {
            MonoSingleton<StatUtils>.@get.inAppPaymentEndedImmediately( item[ "IapItemCode" ] as string );
			MonoSingleton<StatUtils>.@get.inAppPayment( "spice", int.Parse(item["Cost"].ToString()) );
			MonoSingleton<StatUtils>.@get.sendTransaction(item[ "IapItemCode" ] as string, decimal.Parse(item["CostDollarsNum"].ToString(),CultureInfo.InvariantCulture),"usd");
        }
        catch ( Exception e )
        {
            fxLog.Error( e );
        }
	}
	
	/// <summary>
	/// Store-neutral receipt. The Android path puts signature and original_json into
	/// transaction_data and the product id into store_object_code; the dummy path fills only
	/// signature.
	/// </summary>
	public class PurchaseTransaction
	{
        public PurchaseTransactionType type;
		public Dictionary<string, string> transaction_data;
		public string store_object_code;
	}

	public enum PurchaseTransactionType
    {
        ANDROID,
        IOS,
        WEB_FACEBOOK,
        DUMMY,
        AMAZON,
        WIN_PHONE
    }
}

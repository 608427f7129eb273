/*
 * Google Play billing backend behind Payments. init subscribes handlers to GoogleIABManager events
 * before calling GoogleIAB.init, so replies raised during init reach them, and it retries init
 * once after a delay if the call throws. A purchase stores its completion callback in a single
 * slot, which the success handler clears after use. Inventory replies return unconsumed purchases:
 * the one matching the last recorded payment transaction is consumed, and the others are passed to
 * Payments.onItemPurchased as if just bought.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

public class Payments_Impl_Android : Payments_Impl_Base, Payments_Impl_Interface
{

	/// <summary>
	/// Delay, in seconds, before the price request is repeated after a failed purchase.
	/// </summary>
	public static readonly int TIME_SEC_TILL_INVENTORY_REQUEST = 2;

    const string ANDROID_PUB_KEY = "";
    /// <summary>
    /// Delay before the single retry of GoogleIAB.init.
    /// </summary>
    const int SECONDS_BEFORE_RETRY = 3;
	
	/// <summary>
	/// Callback of the pending purchase; each purchaseProduct call replaces it.
	/// </summary>
	public Payments.PaymentCompletedCallback _purchased_callback;
    Queue<GooglePurchase> _to_consume = new Queue<GooglePurchase>();

    /// <summary>
    /// Each call adds the handlers again, so calling this twice would deliver every event twice;
    /// Payments.init guards against that with isInitialized.
    /// </summary>
    public void init()
    {
        fxLog.Internal(this,"Is android changed: "+IAP.THIS_IS_CHANGED_FILE);
        GoogleIAB.setAutoVerifySignatures(false);
		
        GoogleIABManager.billingSupportedEvent += _onBillingSupported;
        GoogleIABManager.billingNotSupportedEvent += _onBillingNotSupported;
        
        GoogleIABManager.queryInventorySucceededEvent += _onQueryInventorySuccess;
        GoogleIABManager.queryInventoryFailedEvent += _onQueryInventoryFailedEvent;
        
        GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += _purchaseCompleteAwaitingVerificationEvent;
        GoogleIABManager.purchaseSucceededEvent += _onPurchaseCompleted;
		GoogleIABManager.purchaseFailedEvent += _onPurchaseFailed;
		
        GoogleIABManager.consumePurchaseFailedEvent += _onConsumePurchaseFailedEvent;
        GoogleIABManager.consumePurchaseSucceededEvent += _onConsumePurchaseSuccessEvent;
		
        try
        {

            GoogleIAB.init( "" );
        }
        catch(Exception e)
        {
            Job.make(_retryInit(),true);
            fxLog.Error(e);
        }

    }

    /// <summary>
    /// Tries init again after SECONDS_BEFORE_RETRY seconds and, if that succeeds, re-requests
    /// prices through Payments. A failure here is only logged, with no further retry.
    /// </summary>
    IEnumerator _retryInit()
    {
        yield return new WaitForSeconds( SECONDS_BEFORE_RETRY );
        try
        {
            GoogleIAB.init( "" );
            MonoSingleton<Payments>.@get.requestPriceForItemsWithIapCodes();
        }
        catch ( Exception e )
        {
            fxLog.Error( e );
        }
    }
    
    public void requestPrices( string[] productsIdentifiers, System.Action<List<IAPProduct>> _onPricesReceived )
    {
        try
        {
            IAP.requestProductData(null,productsIdentifiers, _onPricesReceived);
        }
        catch(Exception e)
        {
            fxLog.Error(e);
        }
    }

    public void purchaseProduct(int code, string product_id, Payments.PaymentCompletedCallback on_complete)
    {
        // Stage builds use the dummy purchase unless RealPaymentsOnStage is set; that path never
        // touches _purchased_callback.
        if( Feature.IsItStage() && !MonoSingleton<URLSchemeManager>.@get.RealPaymentsOnStage )
        {
            StartCoroutine( _purchaseProductDummy( product_id, on_complete ) );
            return;
        }
        _purchased_callback = on_complete;
            
        GoogleIAB.purchaseProduct( product_id );
    }

    public void consumeProducts ( List<string> productIdentifiers )
    {
        fxLog.Debug( this, "Consuming products: " + string.Join( ",", productIdentifiers.ToArray() ) );
        GoogleIAB.consumeProducts( productIdentifiers.ToArray() );
    }

    /// <summary>
    /// Copies the signature and original JSON into the transaction data, tagging it ANDROID with
    /// the product id as store_object_code.
    /// </summary>
    Payments.PurchaseTransaction _createTransactionFromPurchase ( GooglePurchase google_purchase )
    {
        Payments.PurchaseTransaction transaction = new Payments.PurchaseTransaction();
        transaction.type = Payments.PurchaseTransactionType.ANDROID;
        Dictionary<string, string> transaction_data = new Dictionary<string, string>();
        transaction_data[ "signature" ] = google_purchase.signature;
        transaction_data[ "original_json" ] = google_purchase.originalJson;

        transaction.store_object_code =  google_purchase.productId;
        transaction.transaction_data = transaction_data;
        return transaction;
    }

    IEnumerator _query_inventory_after_error()
    {
        yield return StartCoroutine(PureGUI.PureTimer.Wait(TIME_SEC_TILL_INVENTORY_REQUEST));
        MonoSingleton<Payments>.@get.requestPriceForItemsWithIapCodes();
    }
    
    void _purchaseCompleteAwaitingVerificationEvent ( string data, string sig )
    {
        fxLog.Internal(this,"_purchaseCompleteAwaitingVerificationEvent. sig: "+sig+"; data: "+data);
    }

    /// <summary>
    /// Invokes the pending callback with true, an empty message and a transaction built from the
    /// purchase. It then clears the callback so a repeated event doesn't report twice.
    /// </summary>
    void _onPurchaseCompleted ( GooglePurchase google_purchase )
    {
        fxLog.Debug( this, "_onPurchaseCompleted" );
        if ( _purchased_callback != null )
        {
            _purchased_callback( true, string.Empty, null, _createTransactionFromPurchase( google_purchase ) );
            _purchased_callback = null;
        }
    }

    /// <summary>
    /// Reports false with the store's error text, then schedules a price request after a short
    /// delay.
    /// </summary>
    void _onPurchaseFailed ( string error )
    {
        fxLog.Warn( this, "Purchase error: " + error );
        if ( _purchased_callback != null )
        {
            _purchased_callback( false, error, null, null );
        }
        Job.make( _query_inventory_after_error(),true);
    }

    /// <summary>
    /// Replaces the queue with every purchase the store reports. A purchase whose orderId equals
    /// LibModel's LastPaymentTransactionId is consumed. Any other is recorded as an old purchase
    /// and passed to onItemPurchased with the code from getItemCodeByIapCode, which is 0 when no
    /// item matches; onItemPurchased rejects a code whose config item is missing or lacks
    /// IapItemCode.
    /// </summary>
    void _onQueryInventorySuccess ( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
    {
        fxLog.Debug( this, "Inventory query sucess" );

        _to_consume = new Queue<GooglePurchase>( purchases );
        if ( _to_consume.Count > 0 )
        {
            fxLog.Internal( this, "Not consumed google purchases (" + _to_consume.Count + "): " + LogUtils.ToPrettyString<GooglePurchase>( _to_consume ) );
            foreach( GooglePurchase p in _to_consume )
            {
                if( !string.IsNullOrEmpty( ClassSingleton<LibModel>.@get.LastPaymentTransactionId ) && p.orderId == ClassSingleton<LibModel>.@get.LastPaymentTransactionId )
                {
                    consumeProducts( new List<string>{p.productId} );
                }
                else
                {
					MonoSingleton<StatUtils>.@get.inAppPaymentOldConsumeFoundImmediately( p.productId );
                	MonoSingleton<Payments>.@get.onItemPurchased( MonoSingleton<Payments>.@get.getItemCodeByIapCode( p.productId ), _createTransactionFromPurchase( p ) ); 
				}
            }
        }	
    }

    void _onQueryInventoryFailedEvent ( string error )
    {
        fxLog.Error( this, "Error quering inventory: " + error );
    }

    void _onConsumePurchaseSuccessEvent ( GooglePurchase google_purchase )
    {
       	fxLog.Internal(this,"Consuming of product succeded: "+google_purchase);
		MonoSingleton<StatUtils>.@get.inAppPaymentConsumedImmediately( google_purchase.productId );
    }

    void _onConsumePurchaseFailedEvent ( string error )
    {
        fxLog.Error( this, "Error consuming purchase: " + error );
    }

    void _onBillingSupported ()
    {
        fxLog.Debug(this,"Billing IS supported");
    }

    void _onBillingNotSupported ( string data )
    {
        fxLog.Warn(this,"Billing not supported: "+data);
    }
}

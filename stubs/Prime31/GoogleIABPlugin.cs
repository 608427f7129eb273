// Stand-in for the Prime31 Google IAB (in-app billing) plug-in and its IAP combo (global namespace): no store; nothing is ever bought or priced on its own.
using System;
using System.Collections.Generic;

public static class GoogleIAB
{
	public static void setAutoVerifySignatures(bool shouldVerify)
	{
	}

	public static void init(string publicKey)
	{
	}

	/// <summary>
	/// Does nothing: the purchase never completes unless a test raises purchaseSucceededEvent.
	/// </summary>
	public static void purchaseProduct(string sku)
	{
	}

	public static void consumeProducts(string[] skus)
	{
	}
}

public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;
}

public class GooglePurchase
{
	public string orderId;
	public string productId;
	public string originalJson;
	public string signature;

	public override string ToString()
	{
		return string.Format("<GooglePurchase> ID: {0}, orderId: {1}", productId, orderId);
	}
}

public class GoogleSkuInfo
{
}

public static class IAP
{
	/// <summary>
	/// Marks the locally changed copy of the plug-in (only logged).
	/// </summary>
	public static readonly bool THIS_IS_CHANGED_FILE = true;

	/// <summary>
	/// Does nothing: with no store, no product data ever arrives.
	/// </summary>
	public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
	{
	}
}

public class IAPProduct
{
	public string productId;
	public string price;
	public string formattedPrice;

	/// <summary>
	/// The store's localized price when there is one, else the plain price.
	/// </summary>
	public string formatedPriceOrPrice()
	{
		return string.IsNullOrEmpty(formattedPrice) ? price : formattedPrice;
	}

	public override string ToString()
	{
		return string.Format("<IAPProduct> productId: {0}, price: {1}", productId, price);
	}
}

// Stand-in for the AInAppPurchase Android billing plugin; no store: every purchase request answers "cancelled by user".
using UnityEngine;

public static class AInAppPurchase
{
	public static bool BillingSupported;
	public static bool SubscriptionSupported;
	public static string UserID;
	public static bool RequestedIAP;

	private static string _listener;
	private static int _testPurchaseCount;

	// The plugin answers by message to the object of this name (ShopData's), as UnitySendMessage does.
	public static void Init(string listenerName)
	{
		_listener = listenerName;
		Debug.Log("[AInAppPurchase] init (stand-in, no store)");
	}

	// No store, so nothing is pending.
	public static void RequestPendingPurchases()
	{
	}

	// Answered at once: the buyer cancelled. The caller has already set up the purchase (ShopData._item).
	public static void RequestPurchase(string productId, string developerPayload)
	{
		Debug.Log("[AInAppPurchase] purchase request " + productId + ": no store, answered cancelled");
		RequestedIAP = true;
		Send("onRequestPurchaseResponse", "RESULT_USER_CANCELED");
		RequestedIAP = false;
	}

	public static void ConfirmPurchase(string notificationId)
	{
		Debug.Log("[AInAppPurchase] confirmed " + notificationId);
	}

	// Test hook: only a test's own call may report a purchase. Sends the store's "purchased" state change
	// ("notificationId|PURCHASED|productId|inapp|orderId") to ShopData, which delivers the IAP item.
	public static void TestReportPurchase(string productId)
	{
		_testPurchaseCount++;
		RequestedIAP = true;
		Send("onPurchaseStateChange", "test-notification-" + _testPurchaseCount + "|PURCHASED|" + productId.ToLower() + "|inapp|test-order-" + _testPurchaseCount);
	}

	private static void Send(string method, string payload)
	{
		GameObject listener = _listener == null ? null : GameObject.Find(_listener);
		if (listener == null)
		{
			Debug.LogWarning("[AInAppPurchase] no listener object \"" + _listener + "\" for " + method);
			return;
		}
		listener.SendMessage(method, payload);
	}
}

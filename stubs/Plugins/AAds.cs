// Stand-in for the AAds ads plugin (Tapjoy, PlayHaven, ChartBoost, Amazon ads); no network: nothing is shown, 0 points.
using UnityEngine;

public static class AAds
{
	public static void Init(object activity)
	{
		Debug.Log("[AAds] init (stand-in, no ads)");
	}

	public static class Tapjoy
	{
		private static string _listener;

		public static void Init(string listenerName, string bannerSize)
		{
			_listener = listenerName;
			Debug.Log("[Tapjoy] init " + bannerSize);
		}

		public static void Launch(bool showOffers)
		{
			Debug.Log("[Tapjoy] offer wall not shown (stand-in)");
		}

		// The plugin answers with the points the server holds: none here.
		public static void GetPoints()
		{
			GameObject listener = _listener == null ? null : GameObject.Find(_listener);
			if (listener != null)
			{
				listener.SendMessage("onTapjoyPointsReceived", "0");
			}
		}

		public static void ClearPoints()
		{
			Debug.Log("[Tapjoy] points cleared");
		}

		public static void ShowFullScreenAd()
		{
			Debug.Log("[Tapjoy] full-screen ad not shown (stand-in)");
		}

		public static void ActionComplete(string actionId)
		{
			Debug.Log("[Tapjoy] action complete " + actionId);
		}
	}

	public static class PlayHaven
	{
		public static void Init(string listenerName)
		{
			Debug.Log("[PlayHaven] init");
		}

		public static void Show(string placement)
		{
			Debug.Log("[PlayHaven] placement " + placement + " not shown (stand-in)");
		}

		public static void ReportResolution(string productId, int quantity, string resolution)
		{
			Debug.Log("[PlayHaven] resolution " + resolution + " " + productId + " x" + quantity);
		}
	}

	public static class ChartBoost
	{
		public static void Init()
		{
			Debug.Log("[ChartBoost] init");
		}
	}

	public static class Amazon
	{
		public static void Init(string bannerSize)
		{
			Debug.Log("[AmazonAds] init " + bannerSize);
		}
	}
}

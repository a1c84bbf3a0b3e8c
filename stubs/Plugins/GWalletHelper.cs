// Stand-in for the GWallet plugin's Unity helper component; no network: the wallet account's hard-currency balance
// is kept in a file of the persistent data folder, as the wallet service keeps it between runs.
using System.IO;
using UnityEngine;

public class GWalletHelper : MonoBehaviour
{
	// No wallet server, so no recommendations.
	public static GWIAPRecommendation_Unity[] iap_recommendations = new GWIAPRecommendation_Unity[0];

	public static bool IsIAPRecommendationAvailable()
	{
		return false;
	}

	private static string BalancePath
	{
		get { return Path.Combine(Application.persistentDataPath, "gwallet.balance"); }
	}

	public static int GetBalance()
	{
		return File.Exists(BalancePath) ? int.Parse(File.ReadAllText(BalancePath)) : 0;
	}

	private static void SetBalance(int balance)
	{
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(BalancePath, balance.ToString());
	}

	public static void AddCurrency(int amount, string type, string description)
	{
		SetBalance(GetBalance() + amount);
		Log("+" + amount + " hard (" + type + ", " + description + "), balance " + GetBalance());
	}

	public static void SubtractCurrency(int amount, string type, string description)
	{
		SetBalance(GetBalance() - amount);
		Log("-" + amount + " hard (" + type + ", " + description + "), balance " + GetBalance());
	}

	public static void AddSoftCurrency(int amount, string type, string description)
	{
		Log("+" + amount + " soft (" + type + ", " + description + ")");
	}

	public static void SubtractSoftCurrency(int amount, string type, string description)
	{
		Log("-" + amount + " soft (" + type + ", " + description + ")");
	}

	public static void ShowNotification(string placement)
	{
		Log("notification " + placement + " not shown (stand-in)");
	}

	public static void Log(string message)
	{
		Debug.Log("[GWallet] " + message);
	}
}

// Stand-in for the GWallet (Gree wallet) plugin's subscription query; no network: never a subscriber.
public static class GWallet
{
	public static bool IsSubscriber()
	{
		return false;
	}
}

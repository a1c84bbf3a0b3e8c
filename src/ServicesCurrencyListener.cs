/*
 * Caches the player's hard currency and, when onGWalletBalanceChanged runs, fires
 * PlayerData.OnHardCurrencyChanged with the old and new values if they differ.
 */
using Zenmetor.Services;
using UnityEngine;

public class ServicesCurrencyListener : MonoBehaviour
{
    private int hardCurrency = 0;

    private void Start()
    {
        hardCurrency = Singleton.PlayerData.HardCurrency;

        Singleton.PlayerData.OnHardCurrencyChanged += OnHardCurrencyChanged;
    }

    private void OnDestroy()
    {
        if (Singleton.Exists())
        {
            Singleton.PlayerData.OnHardCurrencyChanged -= OnHardCurrencyChanged;
        }
    }

    private void CheckCurrency()
    {
        if (hardCurrency != Singleton.PlayerData.HardCurrency)
        {
            // Invoking the delegate also runs this listener's own handler, which stores the new
            // value, so a repeat check with no change does nothing.
            Singleton.PlayerData.OnHardCurrencyChanged(hardCurrency, Singleton.PlayerData.HardCurrency);
        }
    }

    private void OnHardCurrencyChanged(int before, int now)
    {
        hardCurrency = now;
    }

    private void onGWalletBalanceChanged()
    {
        CheckCurrency();
    }
}

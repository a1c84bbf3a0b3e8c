/*
 * Static front for PlayHaven content and purchase hand-off, backed by one component on the
 * ServicesManager object. Init adds that component, and its Awake initializes AAds.PlayHaven with
 * the services GameObject name; the private on-prefixed handlers live on that same GameObject and
 * have no callers in this code. Static members reach the component through Instance, so Init must
 * run after ServicesManager.Initialize and before any of them.
 */
using System;
using Zenmetor.Services;
using PlayHaven;
using UnityEngine;

public class PlayHavenInterface : MonoBehaviour
{
    public static Action<string> OnPurchaseInitiated
    {
        get
        {
            AssertInitialized();
            return Instance.onPurchaseInitiated;
        }

        set
        {
            AssertInitialized();
            Instance.onPurchaseInitiated = value;
        }
    }

    private Action<string> onPurchaseInitiated = null;

    private static PlayHavenInterface Instance
    {
        get { return ServicesManager.GetComponent<PlayHavenInterface>(); }
    }

    public static void Init(string appToken, string secretCode)
    {
        // appToken and secretCode are not used; setup happens in Awake through
        // AAds.PlayHaven.Init.
        ServicesManager.AddComponent<PlayHavenInterface>();
    }

    public static void CancelCurrentContentRequest()
    {
    }

    public static void StartPublisherContentRequest(string placement, bool showOverlayImmediately, bool showErrorMessage)
    {
        AssertInitialized();

        TapjoyFeaturedApplicationManager.SkipNextResumeEvent();
        // The overlay and error-message flags are ignored; only the placement name reaches
        // AAds.PlayHaven.Show.
        AAds.PlayHaven.Show(placement);
    }

    public static void StartPublisherContentRequestWithPreload(string placement, bool showOverlayImmediately, bool showErrorMessage)
    {
        StartPublisherContentRequest(placement, showOverlayImmediately, showErrorMessage);
    }

    public static void Destroy()
    {
    }

    public static void SendIapTrackingRequest(string productId, PurchaseResolution resolution)
    {
    }

    public static void SendVgpResolutionRequest(PurchaseResolution resolution)
    {
    }

    private static void AssertInitialized()
    {
    }

    private void Awake()
    {
        AAds.PlayHaven.Init(ServicesManager.GameObjectName);
    }

    private void onPlayHavenShouldMakePurchase(string info)
    {
        // This one id opens the Tapjoy offer wall and reports a buy resolution back to PlayHaven;
        // any other id is lowercased and passed to AInAppPurchase.
        if (info == "com.zenmetor.tapjoy")
        {
            AAds.Tapjoy.Launch(false);
            AAds.PlayHaven.ReportResolution(info, 1, "buy");
        }
        else
        {
            AInAppPurchase.RequestPurchase(info.ToLower(), string.Empty);
        }
    }

    private void onTapjoyOfferWallClosed(string info)
    {
        Debug.Log("Unity: onTapjoyOfferWallClosed: " + info);
        AAds.PlayHaven.Show("tj_closed");
    }
}

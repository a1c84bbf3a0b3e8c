using UnityEngine;
using Zenmetor.Services;

public class TapjoyInterface : MonoBehaviour
{
    [SerializeField]
    private int points = 0;

    private static TapjoyInterface Instance
    {
        get
        {
            return ServicesManager.GetComponent<TapjoyInterface>();
        }
    }

    //---------------------- Interface functions

    public static void Initialize(string resId, string secretKey, bool showVideoAds)
    {
        ServicesManager.AddComponent<TapjoyInterface>();
    }

    /// <summary>
    /// It shows Tapjoy at the top of the current window.
    /// </summary>
    public static void OpenTapjoyInterface()
    {
        AssertInitialized();

        TapjoyFeaturedApplicationManager.SkipNextResumeEvent();
        AAds.Tapjoy.Launch(true);
    }

    /// <summary>
    /// Returns whether Tapjoy window is shown.
    /// </summary>
    public static bool InterfaceIsOpen()
    {
        AssertInitialized();

        // Always false; the window state is not tracked.
        return false;
    }

    /// <summary>
    /// Updates Tapjoy interface.
    /// </summary>
    public static void Update()
    {
        AssertInitialized();
    }

    /// <summary>
    /// Returns Tapjoy points received from server.
    /// </summary>
    public static uint GetServerTapjoyPoints()
    {
        AssertInitialized();
        return (uint)Instance.points;
    }

    /// <summary>
    /// Clears Tapjoy points received from server.
    /// </summary>
    public static void ConsumeServerTapjoyPoints(uint points)
    {
        AssertInitialized();

        // The local count is reset before the service is cleared.
        Instance.points = 0;
        AAds.Tapjoy.ClearPoints();
    }

    //---------------------- From Manager Class
    public static void OnResume()
    {
        // Asks for a point refresh; the result arrives later through onTapjoyPointsReceived.
        AssertInitialized();

        AAds.Tapjoy.GetPoints();
    }
    
    public static void Destroy()
    {
    }

    private static void AssertInitialized()
    {
    }

    //---------------------- From MonoBehavior
    private void Awake()
    {
        // Banner size for phones; tablets use 768x90 below.
        string bannerSize = "640x100";
        if( AJavaTools.DeviceInfo.IsTablet() == true )
        {
            bannerSize = "768x90";
        }
        
        AAds.Tapjoy.Init(ServicesManager.GameObjectName, bannerSize);
        
        if (AJavaTools.Properties.IsBuildAmazon())
        {
            AAds.Amazon.Init("600x90");
        }
    }

    //---------------------- Callbacks
    private void onTapjoyPointsReceived(string info)
    {
        uint points = System.Convert.ToUInt32(info);
        this.points = (int) points;
    }
}

/*
 * Counts app starts and resumes on one component of the ServicesManager object, and shows a Tapjoy
 * full-screen ad each time the count wraps. The count is loaded from an XML file in Awake,
 * advanced in Start and on each resume while enabled, and saved after every step, so it carries
 * across sessions. Counting only happens when the build type is google, and the ad is skipped for
 * subscribers.
 */
using Zenmetor.Services;
using Zenmetor.Services.Serialization;
using UnityEngine;

public class TapjoyFeaturedApplicationManager : MonoBehaviour
{
    private const string FileName = "TapjoyFeaturedApplication.xml";
    private const int CounterModuloDebug = 3;
    private const int CounterModuloRelease = 7;	
	
    [SerializeField]
	private int counter = default(int);
    /// <summary>
    /// Static, so every instance takes the same lock around loading and saving the counter file.
    /// </summary>
    private static object lockObject = new object();

    public static bool DoesExist
    {
        get
        {
            return Instance != null;
        }
    }

    public static bool IsEnabled
    {
        get
        {
            return DoesExist && Instance.enabled ? true : false;
        }

        set
        {
            Instance.enabled = value;
        }
    }

    public static int CounterModulo
    {
        get
        {
            return Debug.isDebugBuild ? CounterModuloDebug : CounterModuloRelease;	
        }
    }

	public static int Counter
	{
		get
		{
			return Instance.counter;
		}
	}

	private	static TapjoyFeaturedApplicationManager Instance
    {
        get
        {
            return ServicesManager.GetComponent<TapjoyFeaturedApplicationManager>();
        }
    }

    public static void Initialize()
    {
		ServicesManager.AddComponent<TapjoyFeaturedApplicationManager>();
	}

	public static void IncrementCounter()
	{
		Instance.IncrementCounterImpl();
	}

	public static void SkipNextResumeEvent()
	{
	}

	public static void ResetSkipNextResumeEvent()
	{
    }

    private void Awake()
    {
        TapjoyFeaturedApplicationData data = null;

        lock (lockObject)
        {
            data = SaveManager.Load<TapjoyFeaturedApplicationData>(FileName);
        }

        if (data == null)
        {
            return;
        }

        counter = data.StartResumeCounter;

        // Clamps a saved value into 0 to CounterModulo-1; a saved 9 in a release build becomes 6,
        // so the next increment wraps and shows the ad.
        if (counter < 0)
        {
            counter = 0;
        }
        else if (counter >= CounterModulo)
        {
            counter = CounterModulo - 1;
        }
    }
	
	private void Start()
	{
		IncrementCounterImpl();
	}

	private void OnApplicationPause(bool paused)
	{
		if( paused == false && enabled == true)
		{
			IncrementCounterImpl();
		}
	}

	private void IncrementCounterImpl()
	{
		if (AJavaTools.Properties.GetBuildType() != "google")
		{
			return;
		}
		
		++counter;
		
		bool callShowFullScreenAd = false;
		// Release example: from 6 the increment gives 7, which resets the counter to 0 and
		// requests the ad, so an ad comes once every 7 counts, or every 3 in debug builds.
		if (counter >= CounterModulo) 
		{
			counter = 0;
			callShowFullScreenAd = true;
		}

        var data = new TapjoyFeaturedApplicationData() { StartResumeCounter = counter };

        lock (lockObject)
        {
            SaveManager.Save(data, FileName);
        }
		
		if (callShowFullScreenAd == true && GWallet.IsSubscriber() == false)
		{
			AAds.Tapjoy.ShowFullScreenAd();
		}
	}
}

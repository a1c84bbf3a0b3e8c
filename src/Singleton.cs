/*
 * Lazily builds one persistent GameObject holding the game's global services and hands them out
 * through static properties. The first read of inst, and so of any service property, calls Create.
 * Create sets up asset mapping, server time and the daily bonus, adds the service components,
 * creates the GameData and UI objects as children, and finally runs the GameData check. GC unloads
 * unused assets asynchronously, then forces a managed collection before calling an optional
 * callback. InitAssetMapping is public, so callers can rebuild the mapping for the current locale
 * later.
 */
using System;
using System.Collections;
using Zenmetor.Localization;
using Zenmetor.AssetMapping;
using Zenmetor.AssetBundles;


public class Singleton : UnityEngine.MonoBehaviour
{
	private static OnScreenLog log;

	/// <summary>
	/// Assigned only in Create, and every service property reads through inst, so touching any one
	/// of them builds the whole set.
	/// </summary>
	private static Singleton instance = null;
	public delegate void GCCompletedDelegate();

	private TimeControl _time;
	private GameObjectsCache _gameObjectsCache;
	private UI _ui;
	private Loader _loader;
	private AppGame _game;
    private Settings _settings;
    private QualitySetter _quality;
    private Const _const;
    private MetaMission _metaMission;
    private Visual _visual;
    private PlayerData _playerData;
    private ShopData _shopData;
    private GameData _gameData;
    private Achievements _achievements;
    private Tutorial _tutorial;
    private GameEvents _gameEvents;
    private MainTheme _mainTheme;
    private FpsCounter fpsCounter;
    private PerformanceMeter _perfMeter;

    void Awake()
    {
        if (instance != null)
        {
            // only one instance of singleton is allowed
            UnityEngine.Object.Destroy(this);
        }

        // the object will survive the level loading
        // this is useful to store global state (game settings, player profile)
        UnityEngine.Object.DontDestroyOnLoad(this);
    }

    static public bool Exists()
    {
        return instance != null;
    }

	/// <summary>
	/// instance is assigned right after AddComponent, before any service exists. A service property
	/// read during this setup therefore returns a null field instead of starting a second Create.
	/// </summary>
	private static void Create()
    {
        if (instance)
        {
            UnityEngine.Debug.LogWarning("singleton already created");
            return;
        }

        // create a gameobject which only one component of type Singleton
        UnityEngine.GameObject singletonGameobject = new UnityEngine.GameObject(typeof(Singleton).Name);
        // The name passed to the constructor is replaced straight away.
        singletonGameobject.name = "$Singleton";

        // create a component for the gameobject
        instance = singletonGameobject.AddComponent<Singleton>();

        InitAssetMapping(); // needs to be before anything that might use the AssetGroup
        ServerTime.Init(true);
        DailyBonus.Init();

        // existing components
        instance._time = singletonGameobject.AddComponent<TimeControl>();
        instance._loader = singletonGameobject.AddComponent<Loader>();
        instance._game = singletonGameobject.AddComponent<AppGame>();
        instance._settings = singletonGameobject.AddComponent<Settings>();
        instance._quality = singletonGameobject.AddComponent<QualitySetter>();
        instance._const = singletonGameobject.AddComponent<Const>();
        instance._metaMission = singletonGameobject.AddComponent<MetaMission>();
        instance._visual = singletonGameobject.AddComponent<Visual>();
        instance._tutorial = singletonGameobject.AddComponent<Tutorial>();
        instance._gameEvents = singletonGameobject.AddComponent<GameEvents>();
        instance._mainTheme = singletonGameobject.AddComponent<MainTheme>();
        instance._perfMeter = singletonGameobject.AddComponent<PerformanceMeter>();

        // GameData comes from a created object under the given path, and its component is looked
        // up on that object rather than added.
        UnityEngine.GameObject gameDataGameobject = Util.CreateGameObject("GameData", "Assets/Prefabs/Basic");
        gameDataGameobject.transform.parent = instance.transform;
        instance._gameData = gameDataGameobject.GetComponent<GameData>();
        instance._playerData = singletonGameobject.AddComponent<PlayerData>();
        instance._shopData = singletonGameobject.AddComponent<ShopData>();
        instance._achievements = singletonGameobject.AddComponent<Achievements>();

        // create a gameobject for the GameObjectsCache
        // prefabs and other resources with GameObject type are organized via this gameobject
        UnityEngine.GameObject cacheGameobject = new UnityEngine.GameObject("GameObjectsCache");
        cacheGameobject.transform.parent = singletonGameobject.transform;
        instance._gameObjectsCache = cacheGameobject.AddComponent<GameObjectsCache>();

        // create a gameobject for UI
        UnityEngine.GameObject uiGameobject = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("UI")) as UnityEngine.GameObject;
        uiGameobject.transform.parent = singletonGameobject.transform;
        Util.RemoveClonePostfix(uiGameobject);
        instance._ui = uiGameobject.GetComponent<UI>();
        instance.fpsCounter = uiGameobject.GetComponent<FpsCounter>();

        // run tasks that required Awake in gameobjects
        instance._gameData.Check();
	}
	

	/// <summary>
	/// Create is reached only when no instance exists; Create itself also guards against a second
	/// run and logs a warning.
	/// </summary>
	public static void MakeSureItExists()
	{
		if (!instance)
		{
			Singleton.Create();
		}
	}

	public static Singleton inst
	{
		get { MakeSureItExists(); return instance; }
	}

	public static TimeControl TimeControl
	{
		get { return inst._time; }
	}

	public static Loader Loader
	{
		get { return inst._loader; }
	}

	public static AppGame Game
	{
		get { return inst._game; }
	}

	public static Settings Settings
	{
		get { return inst._settings; }
	}

    public static QualitySetter Quality
    {
        get { return inst._quality; }
    }

    public static UI UI
	{
		get { return inst._ui; }
	}

	public static GameObjectsCache Cache
	{
		get { return inst._gameObjectsCache; }
	}

    public static MetaMission MetaMission
    {
        get { return inst._metaMission; }
    }

    public static Visual Visual
    {
        get { return inst._visual; }
    }

    public static PlayerData PlayerData
    {
        get { return inst._playerData; }
    }

    public static ShopData ShopData
    {
        get { return inst._shopData; }
    }

    public static GameData GameData
    {
        get { return inst._gameData; }
    }

    public static Achievements Achievements
    {
        get { return inst._achievements; }
    }

    public static Tutorial Tutorial
    {
        get { return inst._tutorial; }
    }

    public static GameEvents GameEvents
    {
        get { return inst._gameEvents; }
    }

    public static MainTheme MainTheme
    {
        get { return inst._mainTheme; }
    }

    public static FpsCounter FpsCounter
    {
        get { return inst.fpsCounter; }
    }

    public static void GC()
    {
        inst.StartGC(null);
    }

    public static void GC(GCCompletedDelegate onGCCompleted)
    {
        inst.StartGC(onGCCompleted);
    }

    private void StartGC(GCCompletedDelegate onGCCompleted)
    {
        // The coroutine runs on this MonoBehaviour, so it ends if the singleton is destroyed.
        this.StartCoroutine(ProcessGarbageCollection(onGCCompleted));
    }

    IEnumerator ProcessGarbageCollection(GCCompletedDelegate onGCCompleted)
    {
        UnityEngine.AsyncOperation async = UnityEngine.Resources.UnloadUnusedAssets();
        // Yielding on the AsyncOperation resumes only after the unload has finished, so the
        // managed collection follows it.
        yield return async;

        System.GC.Collect();
        System.GC.WaitForPendingFinalizers();

        // A null callback is skipped, which is what the parameterless GC overload passes.
        if (onGCCompleted != null)
        {
            onGCCompleted();
        }
    }

    /// <summary>
    /// Rebuilds the mapper from scratch. The English group is always tagged, and the current
    /// locale's group is added as a bundle loader, falling back to the English path when no bundle
    /// contains the locale's path. For example, with a locale that has no matching bundle, both
    /// steps use the "en" path. A missing English group only logs an error, and execution continues
    /// with that null group.
    /// </summary>
    public static void InitAssetMapping() {
        // Reset the localization to update the Locale in case lang changed
        Strings.Locale = Strings.Locale;

        string assetGroupFormat = "Assets/Localization/Replacement/{0}.asset";

        string path = String.Format(assetGroupFormat, "en");
        AssetGroup group = (AssetGroup)AssetBundles.Load(path, typeof(AssetGroup));
        if (group == null) {
            UnityEngine.Debug.LogError(String.Format("No assets for group '{0}'", path));
        }

        string localeAssetGroupPath = String.Format(assetGroupFormat, Strings.Locale);
        if (!AssetBundles.Contains(localeAssetGroupPath)) {
            // Default to same group as default
            localeAssetGroupPath = path;
        }

        AssetMapper.Instance.Reset();
        AssetMapper.Instance.TagGroup(group);
        AssetMapper.Instance.AddGroup(new AssetBundleGroupLoader(localeAssetGroupPath));
    }
}

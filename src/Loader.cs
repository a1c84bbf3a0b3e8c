/*
 * Loader's LoadLevel records the target LevelInfo and any custom steps, ends the current mission
 * part, and fades to black (or skips the fade); it then cleans up and switches to the Loading
 * scene. The Loading scene drives the rest: it calls PreLoad before its asynchronous load, then
 * runs the custom steps, PostLoad and OnLoadingFinished once the load is done. The static
 * _currentScene switches in PreLoad. The static State reads Loading from the end of LoadLevel
 * until PostLoad.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelInfo
{
    public string title;
    public string description;
    public string sceneName;
    public Mission.Type missionType;

    public LevelInfo(string sceneName_)
    {
        sceneName = sceneName_;
    }

    public LevelInfo()
    {
    }
}

public class LevelsList : MonoBehaviour
{
    public LevelInfo[] levels;
}

/// <summary>
/// Loader is a system that handles level loading and transitions between levels.
/// When a transition from level A to level B is requested (LoadLevel),
/// Loader first destroys all objects in A, displays the "Loading..." screen
/// via Loading.scene and then loads level B (sets LevelToLoad != null).
/// After loading of B is finished, Loader inserts B into the scene (sets LevelToLoad = null).
/// </summary>
public class Loader : MonoBehaviour
{
    /// <summary>
    /// Scene names that IsGameScene treats as non-gameplay; no Hud or $Scene object is created or
    /// destroyed for these.
    /// </summary>
    static HashSet<string> notScenes = new HashSet<string> { "_Start", "CityMap", "Hud", "Loading", "_Intro" };
    /// <summary>
    /// Set only in PreLoad. It stays null until the first load, so both static scene checks return
    /// false until then.
    /// </summary>
    static string _currentScene;

    private LevelInfo[] _levels;

    public LevelInfo[] Levels
    {
        get { return _levels; }
    }

    private LevelInfo levelToLoad;

    public LevelInfo LevelToLoad
    {
        get { return levelToLoad; }
        set { levelToLoad = value; }
    }

    public static LoaderState State = LoaderState.Ready;

    public delegate void CustomLoadStep();

    private CustomLoadStep[] _customLoadSteps;
    public CustomLoadStep[] CustomLoadSteps
    {
        get { return _customLoadSteps; }
        set { _customLoadSteps = value; }
    }

    public Action OnSceneLoaded;

    void Awake()
    {
        GameObject obj = Instantiate(Resources.Load("LevelsList")) as GameObject;
        _levels = obj.GetComponent<LevelsList>().levels;
        Destroy(obj.gameObject);
    }

    public void LoadLevel(string sceneName)
    {
        LoadLevel(sceneName, null, true);
    }

    public void LoadLevel(string sceneName, CustomLoadStep[] customLoadSteps, bool withFade)
    {
        LevelInfo newLevel = new LevelInfo();
        newLevel.sceneName = sceneName;

        LoadLevel(newLevel, customLoadSteps, withFade);
    }

    public void LoadLevel(LevelInfo level)
    {
        LoadLevel(level, null, true);
    }

    public void LoadLevel(LevelInfo level, CustomLoadStep[] customLoadSteps, bool withFade)
    {        
        // While the fader reports fading, the request is dropped without changing any state.
        if (Singleton.UI.Fader.IsFading())
            return ;          

        _customLoadSteps = customLoadSteps;      

        // Runs before anything is torn down, while IsGameScene still describes the scene being
        // left, so MetaMission can read the live player.
        Singleton.MetaMission.EndPart();        

        levelToLoad = level;

        // The handler unhooks itself so it fires once. CleanUp must come before the switch to
        // Loading, because it uses _currentScene (still the old scene) to decide whether to
        // destroy the persistent Hud and $Scene objects.
        Singleton.UI.Fader.OnFadeComplete = (SpriteFader.State state) =>
            {
                Singleton.UI.Fader.OnFadeComplete = null;

                CleanUp();

                Application.LoadLevel("Loading");
            };

        if (withFade)
        {
            Singleton.UI.Fader.FadeIn(0.5f, Color.black);
        }
        else
        {
            Singleton.UI.Fader.OnFadeComplete(SpriteFader.State.FadeIn);
        }

        State = LoaderState.Loading;
    }

    public void OnLoadingFinished()
    {
        levelToLoad = null;
    }

    public static bool IsCityMapScene()
    {
        return _currentScene == "CityMap";
    }

    public static bool IsGameScene()
    {
        return IsGameScene(new LevelInfo(_currentScene));
    }

    public static bool IsGameScene(LevelInfo level)
    {
        // Null, empty or listed names count as non-game: "Loading" or "" give false, and any other
        // non-empty name gives true.
        return level.sceneName != null && level.sceneName.Length > 0 && !notScenes.Contains(level.sceneName);
    }

    private void CleanUp()
    {
        Util.ResetFind();
        Util.ResetFindChild();

        Singleton.FpsCounter.debugInfo = null;

        if (IsGameScene())
        {
            if (Util.Find("/Hud"))
                Destroy(Util.Find("/Hud"));

            if (Util.Find("/$Scene"))
                Destroy(Util.Find("/$Scene"));
        }
    }

    public void PreLoad()
    {
        // From here on, IsGameScene() and IsCityMapScene() answer for the level being loaded.
        _currentScene = levelToLoad.sceneName;

        Util.ClearCaches();
        GUIUtils.ClearCaches();
        TexturesReplacer.Clear();
        Singleton.UI.Clear();

        Singleton.Cache.PerStringCache.Clear();
        Singleton.Cache.PerPrefabCache.Clear();
        Singleton.Cache.PerResourceCache.Clear();

        // Hud and $Scene are marked DontDestroyOnLoad so they survive the async scene switch.
        // CleanUp removes them on the next transition away from a game scene.
        if (IsGameScene(levelToLoad))
        {
            GameObject hud = Instantiate(Resources.Load("Hud"), Vector3.zero, Quaternion.identity) as GameObject;
            DontDestroyOnLoad(hud);

            Util.RemoveClonePostfix(hud);

            GameObject obj = new GameObject("$Scene", new[] { typeof(Scene) });
            DontDestroyOnLoad(obj);
        }
    }

    public void PostLoad()
    {
        Singleton.GC();

        bool gameScene = IsGameScene();
        // Multi-touch is on only in game scenes, and player-data updates are allowed only outside
        // them.
        Input.multiTouchEnabled = gameScene;
        
        Singleton.PlayerData.UpdateAllowed = !gameScene;

        State = LoaderState.Ready;

        if (OnSceneLoaded != null)
            OnSceneLoaded();

        if (gameScene)
            Invoke("PostLoadDelayed", 1);
    }

    void PostLoadDelayed()
    {
        Singleton.FpsCounter.Reset();
    }

    public enum LoaderState
    {
        Loading,
        Ready
    }
}

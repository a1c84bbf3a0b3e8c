/*
 * Starts a scene that was opened directly instead of through the loader. Awake makes sure the
 * Singleton exists, then either redirects to LoadOtherScene or registers the current scene with
 * the loader and runs PreLoad, picking a tutorial stage from the scene name. Start sets up the
 * game scene. The first Update runs PostLoad once and then destroys the object.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class AutoLoader : MonoBehaviour
{
    public string LoadOtherScene = string.Empty;
    private bool simulateLoader = false;

    void Awake()
    {
        Singleton.MakeSureItExists();

        if (enabled && gameObject.active)
        {
            // When the Hud scene itself is opened, its own /Hud and /UI objects are destroyed at
            // once.
            if (Application.loadedLevelName == "Hud")
            {
                DestroyImmediate(Util.Find("/Hud"));
                DestroyImmediate(Util.Find("/UI"));
            }
            if (LoadOtherScene != string.Empty)
            {
                Singleton.Loader.LoadLevel(LoadOtherScene);
                DestroyImmediate(this.gameObject);
            }
            else if (Singleton.Loader.LevelToLoad == null)
            {
                LevelInfo cache = new LevelInfo();
                cache.sceneName = Application.loadedLevelName;
                Singleton.Loader.LevelToLoad = cache;
                Singleton.Loader.PreLoad();
                simulateLoader = true;

                if (Singleton.Tutorial != null)
                {
                    // Tutorial scenes start at stage 0, the story gas-station scene at stage 2,
                    // and any other scene marks the tutorial finished.
                    if (Application.loadedLevelName.ToLower().Contains("green_tutorial") || Application.loadedLevelName.ToLower().Contains("outdoor_store_tutorial"))
                    {
                        Singleton.Tutorial.Init(0);
                    }
                    else if (Application.loadedLevelName.ToLower().Contains("outdoor_gasstation_day_story2"))
                    {
                        Singleton.Tutorial.Init(2);
                    }
                    else
                    {
                        Singleton.Tutorial.Finish();
                    }
                }
            }
        }
    }

    void Start()
    {
        if (Loader.IsGameScene())
        {
            Scene.inst.Init();
        }
    }

    void Update()
    {
        if (simulateLoader)
        {
            Singleton.Loader.PostLoad();
        }

        // Destroying here keeps the PostLoad above to a single call.
        DestroyImmediate(gameObject);
    }
}

/*
 * Acts as the game's UI hub: it holds the window, popup and fade managers, creates the store and
 * tutorial arrow on first access, and opens each dialog by building a named object with
 * Util.CreateGameObject and applying fade and pause. Its Update drains a queue of delayed actions
 * one at a time, measuring real time even when the time scale changes. It switches the component
 * off whenever the queue is empty. AddQueuedAction is the only path in this class that switches it
 * back on. Clear drops the references held for one game state.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Zenmetor.AssetBundles;
using Zenmetor.Localization;
using Resolution = Zenmetor.ABTesting.Resolution;

public class UI : MonoBehaviour
{
    //Managers
    public WindowManager WindowManager;
    public PopupManager PopupManager;
    public SpriteFader Fader;

    //Elements
    public HudController Hud;
    public StoreScreen Store 
    {
        get
        {
            // CreateShop does not assign _store itself, so the getter returns whatever _store
            // holds after that call.
            if(_store ==null)
            {
                CreateShop();
            }
            return _store;
        }
        set
        {
            _store = value;
        }
    }
    public Material PressStateMaterial;
    public TutorialArrow Arrow
    {
        get
        {
            // Unity's overloaded null test also catches a destroyed arrow, so a new one is created
            // after the old one is destroyed.
            if (_arrow == null)
                _arrow = Util.CreateGameObject("TutorialArrow").GetComponent<TutorialArrow>();
            return _arrow;
        }
    }
    public List<UIWindow> OpenedWindows = new List<UIWindow>();
    public MapWindow MapWindow { get; set; }

    private StoreScreen _store;
    private TutorialArrow _arrow;
    /// <summary>
    /// Starts as an empty lambda so CreateShop can invoke it without a null check.
    /// </summary>
    public System.Action OnEnterShop = () => {}; 

    void Awake()
    {

    }

    //Clears all UI managed elements, used on state change
    public void Clear()
    {
        Hud = null;
        // Assigning through the setter does not trigger CreateShop; only reading Store while it is
        // null does.
        Store = null;
        MapWindow = null;
        OpenedWindows.Clear();
        PopupManager.Clear();
    }

    public void PreloadWindows()
    {
        // Loads the store resource into the cache ahead of time; CreateShop instantiates it from
        // the same cache key.
        Singleton.Cache.PerResourceCache.Load("Store");
    }

    public void CreateShop()
    {
        // The store-launch content request and the notification fire only at 200 XP or more and
        // only while QualitySetter.PlayHavenEnabled is true.
        if (Singleton.PlayerData.XP >= 200 && QualitySetter.PlayHavenEnabled) 
        {
           	PlayHavenInterface.StartPublisherContentRequestWithPreload("store_launch", false, false);
            GWalletHelper.ShowNotification("STORE");
        }

        GameObject store = Singleton.Cache.PerResourceCache.Create("Store");
        store.GetComponent<UIWindow>().Overlay();
        OnEnterShop();
	}

    public void ShowNotEnoughMoneyWindow(CommonShopItem item)
    {
        NotEnoughMoneyWindow win = Util.CreateGameObject("NotEnoughMoneyWindow").GetComponent<NotEnoughMoneyWindow>();
        win.Init(item);
        win.WithFade();
        win.WithPause();
    }

    public void ShowAchievementsWindow()
    {
        AchievementsWindow win = Util.CreateGameObject("AchievementsWindow").GetComponent<AchievementsWindow>();
        win.Overlay();
    }

    public void ShowPauseWindow()
    {
        PauseWindow win = Util.CreateGameObject("PauseWindow").GetComponent<PauseWindow>();
        win.WithFade();
        win.WithPause();
    }
    public void ShowSettingsWindow()
    {
        SettingsWindow win = Util.CreateGameObject("SettingsWindow").GetComponent<SettingsWindow>();
        win.WithFade(0);
        win.WithPause();
    }

    public void ShowCheatsWindow()
    {
        CheatsWindow win = Util.CreateGameObject("CheatsWindow").GetComponent<CheatsWindow>();
        win.WithFade(0);
        win.WithPause();
    }

    public void ShowHelpWindow()
    {
        TextWindow win = Util.CreateGameObject("TextWindow").GetComponent<TextWindow>();
        win.WithFade(0);
        win.WithPause();
        win.SetText(Strings.GetString("Help"), Strings.GetString("IDS_HELP_DIALOG_TEXT"));
        win.ContentText.alignment = SpriteText.Alignment_Type.Left;
    }

    public void ShowAboutWindow()
    {
        TextWindow win = Util.CreateGameObject("TextWindow").GetComponent<TextWindow>();
        win.WithFade(0);
        win.WithPause();
       
        string text = Strings.GetString("IDS_ABOUT_DIALOG_TEXT");
        // Slot {0} receives the version name and the build tag on two lines; slot {1} receives the
        // Unity version.
        text = string.Format(text, AJavaTools.GameInfo.GetVersionName() + "\n" + AJavaTools.Properties.GetBuildTag(), Application.unityVersion);
        win.ContentText.alignment = SpriteText.Alignment_Type.Center;
        win.ContentText.anchor = SpriteText.Anchor_Pos.Middle_Center;
        win.SetText(Strings.GetString("About"), text);
    }

    public void ShowCreditsWindow()
    {
        TextWindow win = Util.CreateGameObject("TextWindow").GetComponent<TextWindow>();
        win.WithFade(0);
        win.WithPause();
       
        string text = Strings.GetString("IDS_CREDITS_DIALOG_TEXT");
        // Credits centre the scroll list as well as the text, unlike the About window.
        win.List.alignment = UIScrollList.ALIGNMENT.CENTER;
        win.ContentText.alignment = SpriteText.Alignment_Type.Center;
        win.ContentText.anchor = SpriteText.Anchor_Pos.Middle_Center;
        win.SetText(Strings.GetString("Credits"), text + "");
    }

    public void ShowSecretWindow()
    {
        TextWindow window = Util.CreateGameObject("TextWindow").GetComponent<TextWindow>();
        window.WithFade(0);
        window.WithPause();

        var text = string.Empty;
        // Collects build and runtime diagnostics line by line; the bundle index and A/B group
        // lines are added only when that data is non-null.
        text += "Fps info: " + Singleton.FpsCounter.GetText(true) + "\n";
        text += "Build tag: " + Zenmetor.UnityBuildSystem.BuildInfo.buildTag + "\n";
        text += "Bundle Id: " + Zenmetor.UnityBuildSystem.BuildInfo.bundleId + "\n";
        
        var indexInfo = Zenmetor.DynamicContentPipeline.DynamicContent.AssetBundlesIndexInfo;
        if(indexInfo!=null)
            text += "Bundles TAG: " + indexInfo.BuildTag + "\n";

        Resolution res = Zenmetor.DynamicContentPipeline.DynamicContent.ABTestingResolution;
        if(res!=null)
            text += "AB group: " + res.VariantId + "\n";

        // Add a hack to start the FPS test when they go over a certain area. 
        window.CloseButton.AddInputDelegate((ref POINTER_INFO ptr) => 
        {
            // A release that ends off the close button, with the pointer ray origin more than 250
            // units from the button's position, starts the FPS_TEST mission.
            if (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF)
            {
                if ((ptr.ray.origin - window.CloseButton.transform.position).magnitude > 250.0f)
                {
                    Singleton.Game.GoToGameLevel(Singleton.GameData.GetMissionData("FPS_TEST"), true);
                }
            }
        });
        
        // GetProperty is given null as its fallback, and string.Format prints a null argument as
        // an empty string.
        text += string.Format("PH Token: {0}\nPH Secret: {1}\n", 
                AJavaTools.Properties.GetProperty("PLAYHAVEN_TOKEN", null), 
                AJavaTools.Properties.GetProperty("PLAYHAVEN_SECRET", null));
        text += string.Format("TJ Id: {0}\nTJ App Secret: {1}\n", 
                AJavaTools.Properties.GetProperty("TAPJOY_APPID", null), 
                AJavaTools.Properties.GetProperty("TAPJOY_SECRETKEY", null));
        text += "Flurry key: <FLURRY_API_KEY>\n";
        text += "Kontagent key: <KONTAGENT_API_KEY>\n";
        text += "AssetBundles url: http://assets.example/game-live\n";

        if (PushNotifications.GetInstance().GetDeviceToken() != null)
            text += "Push token: " + PushNotifications.GetInstance().GetDeviceToken();

        text += "Rate me url: market://details?id=com.example.game\n";
        text += "Android market key: <ANDROID_MARKET_PUBLIC_KEY>\n";
        window.SetText(Strings.GetString("Magic"), text);
        window.ContentText.alignment= SpriteText.Alignment_Type.Left;
    }
   
    public void ShowIAPBuyWindow(IAPShopItem iapItem)
    {
        // Check for internet connection
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            var win = Util.CreateGameObject("IAPBuyWindow").GetComponent<IAPBuyWindow>();
            if (AJavaTools.Properties.IsBuildAmazon()) // Since this is only used for Android currently, if we if see this on iOS we can modify this.
                win.transform.localScale = new Vector3(0.0f, 0.0f, 0.0f);
            win.WithPause();
            win.WithFade(0.0f);
            win.Init(iapItem);
        }
        else if (AJavaTools.Properties.IsBuildGoogle()) // If this is a Google build, show the no network popup.
            Singleton.UI.PopupManager.ShowIAPNoNetworkPopup();
    }

    /// <summary>
    /// One queued entry: the action to run and how long the queue waits after running it.
    /// </summary>
    class ActionInfo
    {
        public System.Action Action;
        public float delay;
    }

    /// <summary>
    /// Starting at -1 lets the first queued action run on the first Update, since _time begins at
    /// 0.
    /// </summary>
    float _nextActionTime = -1.0f;
    float _time = 0;
    Queue<ActionInfo> _actionQueue = new Queue<ActionInfo>();
    public void AddQueuedAction(System.Action action, float delay)
    {
        ActionInfo info = new ActionInfo();
        info.Action = action;
        info.delay = delay;
        _actionQueue.Enqueue(info);
        // Re-enables the component so Update resumes draining the queue.
        enabled = true;
    }

    void Update()
    {
        if(_actionQueue.Count == 0)
        {
            // Disabling stops Update calls until AddQueuedAction enables the component again;
            // _time keeps its value meanwhile.
            enabled = false;
            return;
        }

        if (Time.timeScale > 0)
            _time += Time.deltaTime / Time.timeScale;
        // At most one action runs per frame.
        if(_time > _nextActionTime)
        {
            ActionInfo ai = _actionQueue.Dequeue();
            if (ai != null)
            {
                ai.Action();
                // The delay counts from when this action ran; for example, an action run at 10
                // with delay 4.6 means the next one waits until _time passes 14.6.
                _nextActionTime = _time + ai.delay;
            }
        }
    }
}

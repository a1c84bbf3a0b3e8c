/*
 * Runs the loading screen between levels. Start picks a loading-screen descriptor, lays out the
 * images and texts, calls Loader.PreLoad and begins an asynchronous load of the target scene while
 * pausing game time. Update animates the logo and glow until the load reports done;
 * OnLoadingFinished then runs the Loader's custom steps, PostLoad and Loader.OnLoadingFinished.
 * Five updates later the tip is shown and the screen waits for input. The first press, release or
 * tap fades out, destroys this object, unpauses time and sets IsReady.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.Localization;
using UnityEngine;

public class Loading : MonoBehaviourAndLog
{
    public bool forceQualitySettingsRecalc = false;

    public Texture2D DefaultBackgroundTexture;
    public string ImageLeftTextureName;
    public string ImageRightTextureName;
    public Texture2D ImageRadarTexure;
    public Texture2D ImageConsumableTexture;
    public Texture2D ImageArrowTexture;    

    public UISingleSprite ImageLeft;
    public UISingleSprite ImageRight;
    public UISingleSprite ImageConsumable;
    public UISingleSprite ImageLeftArrow;
    public UISingleSprite ImageRightArrow;
    public UISingleSprite ImageCharacter;
    public UISingleSprite ImageLoadingLogo1;
    public UISingleSprite ImageLoadingLogo2;
    public UISingleSprite ImageLoadingGlow;

    public SpriteText TipLabel;
    public SpriteText RedHeader;
    public SpriteText RedText;
    public SpriteText WhiteHeader;
    public SpriteText WhiteText;
    public SpriteText LoadingText;
    public SpriteText StoryProgressText;
    public SpriteText StoryProgressTitle;

    /// <summary>
    /// FadeInTime is also the half-period of the glow and tip pulses in CalculateFadeAlpha.
    /// FadeOutTime is the length of the final fade out on dismissal.
    /// </summary>
    public const float FadeInTime = 0.5f;
    public const float FadeOutTime = 1.5f;

    /// <summary>
    /// Set only by ActivateInputWait; until then AllInputDelegate ignores every event.
    /// </summary>
    private bool _isWaitingForInput = false;
    private bool _waitFewUpdates = false;
    /// <summary>
    /// Counts down Update calls after loading finishes; OnLoadingFinished sets it to 5.
    /// </summary>
    private int  _updatesBeforeTakingInput = 0;

    private BoxCollider _box;
        
    /// <summary>
    /// False from Start until the player dismisses the screen.
    /// </summary>
    public static bool IsReady = true;

    /// <summary>
    /// Async loading operation.
    /// Create through Application.LoadLevelAsync.
    /// </summary>
    private AsyncOperation _loading = null;
    /// <summary>
    /// Seconds since start with timeScale divided out; drives the logo steps and the fade pulses.
    /// </summary>
    private float _loadingTime = 0f;
    private float _prevLogoRotationTime = 0f;
    private float _prevGlowFadeTime = 0f;

    void Awake()
    {
        WindowManager.Instance.CloseAllWindows();

        LogTo("Other.Loader");

        UIManager.instance.AddMouseTouchPtrListener(AllInputDelegate);

        // Invisible collider to catch input for skipping logo.
        _box = gameObject.AddComponent<BoxCollider>();
        // A large trigger box centred on this object, so screen touches land on it.
        // AllInputDelegate shrinks it to zero on dismissal.
        _box.size = new Vector3(500, 500, 100);
        _box.center = new Vector3(0, 0, 0);
        _box.isTrigger = true;
    }    

	// Use this for initialization
	void Start ()
    {
        // Keeps this screen alive across the scene switch started below, so Update can keep
        // polling the load and then wait for input.
        DontDestroyOnLoad(this);
        CheckLoadTipTextMargin();

        float screenWidth = GUIUtils.ScreenWidth();                

        GameData.LoadingScreenDescriptor descriptor = ChooseDescriptor();
        // Each side image sits half its width in from a screen edge: screen width 1024 and image
        // width 200 give imageLeftX = -512 + 100 = -412.
        float imageLeftX  = -screenWidth / 2 + ImageLeft.width / 2;
        float imageRightX = screenWidth / 2 - ImageRight.width / 2;

        Texture2D imageCenterTexture = DefaultBackgroundTexture;
        if (Singleton.Quality.ShowLoadingScreenBackgrounds)
        {
            // With backgrounds enabled, a missing picture aborts Start with an exception. With
            // them disabled, all three images use DefaultBackgroundTexture.
            imageCenterTexture = Resources.Load(IPadPathHack(descriptor.PicturePath)) as Texture2D;
            if (imageCenterTexture == null)
            {
                throw new Exception(string.Format("Picture \"{0}\" not found.", descriptor.PicturePath));
            }
        }

        Texture2D left = DefaultBackgroundTexture;
        Texture2D right = DefaultBackgroundTexture;
        if (Singleton.Quality.ShowLoadingScreenBackgrounds)
        {
            left  = Resources.Load("LoadingScreens/" + this.ImageLeftTextureName)  as Texture2D;
            right = Resources.Load("LoadingScreens/" + this.ImageRightTextureName) as Texture2D;
        }


        // Hidden first so that InitConsumableImage decides, from the raw header key, whether it
        // reappears.
        ImageConsumable.Hide(true);
        InitImage(ImageLeft, left, imageLeftX);
        InitImage(ImageRight, right, imageRightX);
        InitConsumableImage(descriptor.WhiteHeader);
        InitCharacImage(ImageCharacter, imageCenterTexture, descriptor.PicturePath);

        InitLogoImage(ImageLoadingLogo1, (Texture2D) Resources.Load("LoadingScreens/loading_logo_frame_01"), imageRightX);
        InitLogoImage(ImageLoadingLogo2, (Texture2D) Resources.Load("LoadingScreens/loading_logo_frame_02"), imageRightX);
        InitLogoImage(ImageLoadingGlow,  (Texture2D) Resources.Load("LoadingScreens/loading_glow"), imageRightX);

        InitText(WhiteHeader, descriptor.WhiteHeader);
        InitText(WhiteText, descriptor.WhiteText);
        InitText(RedHeader, descriptor.RedHeader);
        InitText(RedText, descriptor.RedText);
        // Shows raw counts without localization: ticket 3 of a 25-long storyline prints "3/25".
        InitDynamicText(StoryProgressText, string.Format("{0}/{1}", Singleton.PlayerData.StorylineTicket, Singleton.GameData.GetStorylineLength()));
        TipLabel.Hide(true);

        IsReady = false;
        // PreLoad must come before the async load, so the persistent Hud and $Scene objects exist
        // and the current scene name is switched before the new scene arrives.
        Singleton.Loader.PreLoad();

        // Game scenes load a "_trimmed" variant when the quality setting asks for it, so a scene X
        // loads as "X_trimmed". CityMap and the other listed non-game names never get the suffix.
        _loading = Application.LoadLevelAsync(Singleton.Loader.LevelToLoad.sceneName +
          (Singleton.Quality.TrimmedLevels && Loader.IsGameScene(new LevelInfo(Singleton.Loader.LevelToLoad.sceneName)) ? "_trimmed" : string.Empty));

        // Time stays paused for the whole screen. OnLoadingFinished pauses again, and only
        // dismissal in AllInputDelegate releases it.
        TimeControl.Pause(true, TimeControl.PauseTypes.Loading);
    }

    private string IPadPathHack(string texturePath)
    {
        return texturePath;
    }

    void Update()
    {
        // Divides out Time.timeScale so the animation follows real time when the game clock is
        // slowed.
        _loadingTime += Time.deltaTime / Time.timeScale;            
                
        // After loading, input is enabled on the fifth following Update: the counter goes from 5
        // down to 0, then ActivateInputWait runs once.
        if (_waitFewUpdates && _updatesBeforeTakingInput > 0)
        {
            _updatesBeforeTakingInput--;
            if (_updatesBeforeTakingInput <= 0)
            {
                ActivateInputWait();
                _waitFewUpdates = false;
            }
        }

        if (_loading != null)
        {
            // The logo turns in 60-degree steps every 0.1 s, six steps per turn. At 0.34 s the
            // index is 3, giving 180 degrees, applied clockwise through the negative angle.
            int frameIndex = (int) Math.Round(_loadingTime / 0.1f);
            int degrees = (frameIndex * 60) % 360;
            ImageLoadingLogo1.transform.rotation = Quaternion.Euler(0, 0, -degrees);
            ImageLoadingGlow.Color = CalculateFadeAlpha(FadeInTime);


            // OnLoadingFinished nulls _loading, so this runs once and later updates take the
            // tip-pulse branch.
            if (_loading.isDone) {
                OnLoadingFinished();
            }        
        }
        else
        {
            TipLabel.Color = CalculateFadeAlpha(FadeInTime);
        }
    }

    /// <summary>
    /// Triangle-wave alpha that rises from 0 to 1 over even-numbered periods and falls over odd
    /// ones. With fadeTime 0.5 at 1.2 s: state 2, delta 0.2, alpha 0.4. At 1.7 s: state 3, delta
    /// 0.2, result 0.6.
    /// </summary>
    private Color CalculateFadeAlpha(float fadeTime) {
        float gloFadeRate = 1 / fadeTime;
        int state = (int) Math.Floor(_loadingTime * gloFadeRate);
        float timeDelta = _loadingTime - fadeTime * state;
        float alpha = timeDelta * gloFadeRate;
        return new Color(1, 1, 1, (state & 1) == 0 ? alpha : 1 - alpha);
    }
    
    /// <summary>
    /// Any press, release, tap or release-off counts; other events, and anything before
    /// ActivateInputWait, are ignored. The flag is cleared first so the teardown runs once.
    /// </summary>
    public void AllInputDelegate(POINTER_INFO info)
    {
        switch (info.evt) {
            case POINTER_INFO.INPUT_EVENT.PRESS:
            case POINTER_INFO.INPUT_EVENT.RELEASE:
            case POINTER_INFO.INPUT_EVENT.TAP:
            case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
                if (_isWaitingForInput)
                {
                    _isWaitingForInput = false;
                    Singleton.UI.Fader.FadeOut(FadeOutTime, Color.black);
                    DestroyObject(this.gameObject, 0);
                    _box.size = Vector3.zero;
                    TimeControl.Pause(false, TimeControl.PauseTypes.Loading);
                    IsReady = true;
                    Resources.UnloadUnusedAssets();
                }
                break;
        }        	
    }

    /// <summary>
    /// Custom steps run in array order and are then cleared. PostLoad sets Loader.State to Ready
    /// and fires OnSceneLoaded before LevelToLoad is cleared.
    /// </summary>
    private void OnLoadingFinished()
    {
        if (Singleton.Loader.CustomLoadSteps != null)
        {
            foreach (Loader.CustomLoadStep step in Singleton.Loader.CustomLoadSteps)
            {
                step();
            }

            Singleton.Loader.CustomLoadSteps = null;
        }

        TimeControl.Pause(true, TimeControl.PauseTypes.Loading);
        Singleton.Loader.PostLoad();
        Singleton.Loader.OnLoadingFinished();

        _updatesBeforeTakingInput = 5;
        _waitFewUpdates = true;
        _loading = null;        
    }

    private void ActivateInputWait() {
        TipLabel.Hide(false);
        ImageLoadingLogo1.Hide(true);
        ImageLoadingLogo2.Hide(true);
        ImageLoadingGlow.Hide(true);
        LoadingText.Hide(true);

        _isWaitingForInput = true;
    }

    /// <summary>
    /// A descriptor tied to the current mission with a matching screen type wins outright. The
    /// screen type is AfterLevel when heading to CityMap and BeforeLevel otherwise.
    /// </summary>
    private GameData.LoadingScreenDescriptor ChooseDescriptor()
    {     
        Mission.Type missionType     = Singleton.MetaMission.missionType;
        GameData.LoadingScreenType currentScreenType = 
          (Singleton.Loader.LevelToLoad.sceneName == "CityMap" ? GameData.LoadingScreenType.AfterLevel : GameData.LoadingScreenType.BeforeLevel);

        GameData.LoadingScreenDescriptor specialized = 
          (from desc in Singleton.GameData.LoadingScreenDescriptors 
           where desc.IsMissionPredefined && desc.PredefinedMission == missionType && desc.Type == currentScreenType
           select desc).FirstOrDefault();
        if (specialized != null)
          return specialized;

        Mission.Type ticketMission;
        try
        {
          // Builds the next story mission from the ticket: ticket 4 parses "Story5". A name with
          // no matching member falls back to Story25.
          ticketMission = (Mission.Type) Enum.Parse(typeof(Mission.Type), "Story" + (Singleton.PlayerData.StorylineTicket + 1));
        }
        catch (Exception e)
        {
          ticketMission = Mission.Type.Story25;
        }    
        IEnumerable<GameData.LoadingScreenDescriptor> nonSpecDescriptors = 
          from desc in Singleton.GameData.LoadingScreenDescriptors where !desc.IsMissionPredefined select desc;
        IEnumerable<GameData.LoadingScreenDescriptor> specDescriptors = 
          from desc in Singleton.GameData.LoadingScreenDescriptors where desc.IsMissionPredefined && desc.PredefinedMission < ticketMission select desc;
        IEnumerable<GameData.LoadingScreenDescriptor> possibleDescriptors = nonSpecDescriptors.Concat(specDescriptors);
        GameData.LoadingScreenDescriptor[] possibleIntroData = possibleDescriptors.ToArray();
        return Util.RandomFrom(possibleIntroData);
    }

    private void InitDynamicText(SpriteText text, string value)
    {
        // Takes the larger of half the screen and the space beside the character: width 1024 with
        // a 600-wide character gives max(512, 424) = 512.
        text.maxWidth = Math.Max(GUIUtils.ScreenWidth() / 2, GUIUtils.ScreenWidth() - ImageCharacter.width);
        text.Text = value;
    }

    private void InitText(SpriteText text, string value)
    {
        UIAlign align = text.GetComponent<UIAlign>();

        text.maxWidth = GUIUtils.ScreenWidth() / 2 - 10;
        text.Text = Strings.GetString(value);
      
      // An aspect above 1.5 (16:9 is about 1.78) moves the margin 20 left. The change adds to the
      // current margin rather than setting it.
      if (GUIUtils.Aspect() > 1.5f)
      {
        align.m_margin.x -= 20;
        align.UpdateAlignment();
      }
    }

    private static void InitImage(UISingleSprite image, Texture2D texture, float x)
    {
        Vector3 p = image.transform.position;
        image.transform.position = new Vector3(x, p.y, p.z);
        image.SetTexture(texture);
    }

    private void InitLogoImage(UISingleSprite image, Texture2D texture, float x)
    {
        Vector3 p = image.transform.position;

        // Shifts the logos 20 left on screens wider than 3:2, matching the text margins.
        if (GUIUtils.Aspect() > 1.5)
        {
            x -= 20;
        }

        image.transform.position = new Vector3(x, p.y, p.z);
        image.SetTexture(texture);
    }

    private void CheckLoadTipTextMargin()
    {
        if (GUIUtils.Aspect() > 1.5f)
        {
            var thisAlign = LoadingText.GetComponent<UIAlign>();
            var btnTextAlign = TipLabel.GetComponent<UIAlign>();

            thisAlign.m_margin.x -= 20;
            btnTextAlign.m_margin.x -= 20;
            thisAlign.UpdateAlignment();
            btnTextAlign.UpdateAlignment();
            
        }
    }

    private void InitCharacImage(UISingleSprite image, Texture2D texture, string name)
    {
        var align = image.GetComponent<UIAlign>();
        
        image.SetTexture(texture);  
      // The first substring match wins. A name matching none keeps the existing margin and sprite
      // size, and only the wide-screen adjustment below applies.
      if (name.IndexOf("Thrower") > -1)
      {
        align.m_margin = new Vector2(30.0f, 10.0f);
        // Sizes are scaled to screen height against a 1024 reference: a 512-high texture on a
        // 768-high screen gives 384, and times 0.9 that is 345.6.
        image.SetSize(0.9f * ToScreenDimensions(texture.width), 0.9f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Bomber") > -1)
      {
        align.m_margin = new Vector2(20.0f, 10.0f);
        image.SetSize(0.9f * ToScreenDimensions(texture.width), 0.9f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Charger") > -1)
      {
        align.m_margin = new Vector2(10.0f, 10.0f);
        image.SetSize(0.9f * ToScreenDimensions(texture.width), 0.9f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Evelyn") > -1)
      {
        align.m_margin = new Vector2(20.0f, 0.0f);
        image.SetSize(0.95f * ToScreenDimensions(texture.width), 0.95f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Piper") > -1)
      {
        align.m_margin = new Vector2(5.0f, 15.0f);
        image.SetSize(ToScreenDimensions(texture.width), ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Shhazamat") > -1)
      {
        align.m_margin = new Vector2(30.0f, 10.0f);
        image.SetSize(0.9f * ToScreenDimensions(texture.width), 0.9f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Shsecurity") > -1)
      {
        align.m_margin = new Vector2(30.0f, 10.0f);
        image.SetSize(0.9f * ToScreenDimensions(texture.width), 0.9f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Spitter") > -1)
      {
        align.m_margin = new Vector2(30.0f, 10.0f);
        image.SetSize(0.9f * ToScreenDimensions(texture.width), 0.9f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Wallis") > -1)
      {
        align.m_margin = new Vector2(30.0f, 0.0f);
        image.SetSize(0.95f * ToScreenDimensions(texture.width), 0.95f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Fireman") > -1)
      {
        align.m_margin = new Vector2(30.0f, 10.0f);
        image.SetSize(0.9f * ToScreenDimensions(texture.width), 0.9f * ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Hold") > -1)
      {
        align.m_margin = new Vector2(5.0f, 5.0f);
        image.SetSize(ToScreenDimensions(texture.width), ToScreenDimensions(texture.height));
      }
      else if (name.IndexOf("Wheel") > -1)
      {
        align.m_margin = new Vector2(5.0f, 35.0f);
        image.SetSize(0.9f * ToScreenDimensions(texture.width), 0.9f * ToScreenDimensions(texture.height));
      }
      
      if (GUIUtils.Aspect() > 1.5f)
      {
        align.m_margin.x += 20;
      }
      
      align.UpdateAlignment();
    }

    private void InitConsumableImage(string header)
    {
       // Compared against the untranslated header key. CONSUMABLE shows the item and both arrows,
       // NAVIGATION shows the radar at width 45, and anything else hides all three.
       if (header == "CONSUMABLE")
      {
        ImageConsumable.Hide(false);
        ImageLeftArrow.Hide(false);
        ImageRightArrow.Hide(false);

        InitImage(ImageConsumable, ImageConsumableTexture, ImageConsumable.transform.position.x);
        InitImage(ImageLeftArrow, ImageArrowTexture, ImageLeftArrow.transform.position.x);
        InitImage(ImageRightArrow, ImageArrowTexture, ImageRightArrow.transform.position.x);
      }
      else if (header == "NAVIGATION")
      {
        ImageConsumable.Hide(false);
        ImageRightArrow.Hide(true);
        ImageLeftArrow.Hide(true);
  
        ImageConsumable.width = 45;
        
        InitImage(ImageConsumable, ImageRadarTexure, ImageConsumable.transform.position.x);
      }
      else
      {
        ImageConsumable.Hide(true);
        ImageRightArrow.Hide(true);
        ImageLeftArrow.Hide(true);
      }
    }

    static private float ToScreenDimensions(float size)
    {
      return GUIUtils.ScreenHeight() * size / 1024;
    }
}

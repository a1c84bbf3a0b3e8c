/*
 * Shows the level-up popup: it builds a queue of reward plates for the player's new level and
 * reveals them one at a time, while a 3D character can be spun by dragging. Start builds the queue
 * with every plate instantly hidden in a grid and keeps the UI switched off. Activate later
 * reveals the head and plays the level-up animation, and LevelUpPopupAnimation turns the UI on and
 * sends ShowNextReward. Each advance fades the current plate out and the next one in. Advances
 * come from the close button or from a countdown checked in Update. When the queue is empty, the
 * close button opens the store if shop items were unlocked, then closes the popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

public class LevelUpPopup : UIWindow {
    /// <summary>
    /// Rotation tuning for the draggable model: degrees of turn per unit of horizontal pointer
    /// movement, the clamp on spin speed in degrees per second, and the per-frame decay after
    /// release. For example, 0.993 per frame leaves about half the speed after 100 frames.
    /// </summary>
    public const float EvelynDragCoeff = 3.0f;
    public const float EvelynMaxDragSpeed = 200.0f;
    public const float EvelynPostDragDeaccelCoeff = 0.993f;
    /// <summary>
    /// Slow timings apply until the first press of the close button.
    /// </summary>
    private const float SlowAppearanceTime = 0.625f;
    private const float SlowDisappearanceTime = 1.25f;
    private const float SlowAppearanceDelay = 3.0f;
    private const float SlowImageScaleTime = 5.0f;
    private const float FastAnimMultiplier = 0.333333f;
    /// <summary>
    /// Fast timings are the slow ones divided by three (0.625 / 3 = 0.208333, 5 / 3 = 1.666667),
    /// except the delay, which falls from 3.0 to 0.208333.
    /// </summary>
    private const float FastAppearanceTime = 0.208333f;
    private const float FastDisappearanceTime = 0.416667f;
    private const float FastAppearanceDelay = 0.208333f;
    private const float FastImageScaleTime = 1.666667f;
    public UIButton CloseButton;
    public SpriteText CloseButtonLabel;
    public UIButton FacebookButton;
    public SpriteText MainText;
    public UIExpandSprite Back;
    public UIGridLayout RecWeaponVerticalPlacer;
    public SpriteText RewardsText;
    public Camera Camera3D;
    public UISingleSprite ImageLeft;
    public UISingleSprite ImageRight;
    public UIPressableButton RotationInputButton;
    public GameObject AllUI;
    public Animation LevelUpAnimation;
    /// <summary>
    /// Plates waiting to be shown, in build order; ShowNextReward always takes the front entry.
    /// </summary>
    private List<UnlockableContent> _unlockableContent = new List<UnlockableContent>();
    /// <summary>
    /// The plate currently on screen; null before the first reveal and again once the queue has run
    /// out.
    /// </summary>
    private UnlockableContent _activeUnlockableContent;
    /// <summary>
    /// Set when the level unlocks any shop item; the close button then opens the store, at the
    /// group in _newItemShopGroupId if one was found.
    /// </summary>
    private bool _newItemsUnlocked = false;
    private string _newItemShopGroupId = string.Empty;
    /// <summary>
    /// Current animation timings, read each time a plate animates; the close button switches them
    /// to the fast set for the rest of the popup's life.
    /// </summary>
    private float _appearanceTime = SlowAppearanceTime;
    private float _disappearanceTime = SlowDisappearanceTime;
    private float _appearanceDelay = SlowAppearanceDelay;
    private float _imageScaleTime = SlowImageScaleTime;
    /// <summary>
    /// Restarted on each reveal; once it stops running, Update advances to the next plate. Stays
    /// null until the first reveal.
    /// </summary>
    private CountdownTimer _showNextRewardTimer;
    private Vector3 _prevDragPos;
    /// <summary>
    /// Spin speed in degrees per second, set while dragging and decayed in Update after release.
    /// </summary>
    private float _dragSpeed;
    private bool _isDragging = false;
    public GameObject Evelyn;
    public GameObject Head;

    protected override void Awake() {
        base.Awake();
        SoundManager.Preload("UI/level_up");
        // Destroy 3d input button renderer
        Destroy(RotationInputButton.renderer);
        // Hook input delegate
        RotationInputButton.AddInputDelegate(RotationInputButtonDelegate);
    }

    protected override void Start() {
        // Oversized to 110% of the screen in both directions so the backdrop covers the edges.
        Back.SetSize(GUIUtils.ScreenWidth() * 1.1f, GUIUtils.ScreenHeight() * 1.1f);
        int level = Singleton.PlayerData.Level;
        // Color values are concatenated into the text, the same way GUIUtils.ColorYellowHard is,
        // so the level number takes the red color and the following text takes the yellow.
        MainText.Text = Strings.GetString("YOU ARE NOW A LEVEL") + "  " + Color.red + level + GUIUtils.ColorYellowHard + "  " + Strings.GetString("ZOMBIE SLAYER");
        CloseButton.Text = Strings.GetString("Ok");
        // Any press switches to fast timings first. ShowNextReward returns true while a plate is
        // still animating or another plate was just shown, so only a press made after the last
        // plate has already been shown reaches the store and Close branch.
        GUIUtils.HookButton(CloseButton, () => {
            _appearanceTime = FastAppearanceTime;
            _disappearanceTime = FastDisappearanceTime;
            _appearanceDelay = FastAppearanceDelay;
            _imageScaleTime = FastImageScaleTime;
            if (!ShowNextReward()) {
                if (_newItemsUnlocked) {
                    Singleton.UI.Store.Show();
                    if (_newItemShopGroupId.Length > 0) {
                        Singleton.UI.Store.SelectGroup(_newItemShopGroupId);
                    }
                }
                Close();
            }
        });
        if (Singleton.Quality.ShowLoadingScreenBackgrounds) {
            ImageLeft.SetTexture(Resources.Load("LoadingScreens/loading_back_1") as Texture2D);
            ImageRight.SetTexture(Resources.Load("LoadingScreens/loading_back_r") as Texture2D);
        }
        // The share button is kept only when Facebook is enabled and the player is level 3 or
        // higher; otherwise it is destroyed at once.
        bool fbSupported = QualitySetter.FacebookEnabled && (Singleton.PlayerData.Level >= 3);
        if (fbSupported) {
            GUIUtils.HookButton(FacebookButton, delegate {
                // Returns early whenever Util.DoRarelyReal, keyed by "fb_antispam" with 1.5f,
                // reports false.
                if (!Util.DoRarelyReal(this, "fb_antispam", 1.5f)) return;
                bool posted = FacebookManager.PostLevelUpMessageToWall(level);
                // The button is removed after a successful post or when App.FBlogin is set;
                // otherwise it stays so the player can try again.
                if (posted || App.FBlogin) {
                    Destroy(FacebookButton.gameObject);
                }
            });
        } else {
            Destroy(FacebookButton.gameObject);
        }

        // The UI stays hidden until LevelUpPopupAnimation.ShowUI re-enables it, and the head stays
        // at zero scale until the delayed callback in Activate.
        AllUI.SetActiveRecursively(false);
        Head.transform.localScale = Vector3.zero;

        // Plates are built before base.Start so the queue is full before the window goes through
        // its own start logic.
        BuildUnlockableContent();

        base.Start();
    }

    protected override void Activate() {
        base.Activate();

        // The main theme is silenced while the popup is active; OnDestroy starts it again.
        Singleton.MainTheme.StopMainTheme();

        // A MiniScript component is added and charged with 2.0f; its last delegate restores the
        // head's scale, plays the level-up sound and starts LevelUpAnimation.
        gameObject.AddComponent<MiniScript>().Charge(2.0f, null, null, null, delegate (MiniScript s) {
            Head.transform.localScale = Vector3.one;
            
            SoundManager.Play("UI/level_up");
            LevelUpAnimation.Play();
        });
    }

    private void AnimateContentCreation(UnlockableContent unlockableContent) {
        // Alpha and scale are both animated to 0 over 0.001, so a new plate sits invisible in the
        // grid until AnimateContentAppearance runs.
        unlockableContent.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 0.0f, 0.0f, 0.001f, EZAnimation.EASING_TYPE.Linear);
        unlockableContent.gameObject.AddComponent<UIAnimationScale>().Setup(0.0f, 0.00f, 0.0f, 0.001f, EZAnimation.EASING_TYPE.Linear);
        GUIUtils.RunAllAnimations(unlockableContent.gameObject);
    }

    private void AnimateContentAppearance(UnlockableContent unlockableContent) {
        // Fade-in waits half the disappearance time so the outgoing plate is partly gone first.
        // With slow timings it waits 0.625 and then fades in over 0.625; with fast timings it
        // waits 0.208333 and fades in over 0.208333.
        unlockableContent.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, _disappearanceTime * 0.5f, _appearanceTime, EZAnimation.EASING_TYPE.Linear);
        unlockableContent.gameObject.AddComponent<UIAnimationScale>().Setup(0.0f, 1.00f, _disappearanceTime * 0.5f, _appearanceTime, EZAnimation.EASING_TYPE.ExponentialIn);
        if (unlockableContent.Image) {
            // Only plates that have an Image also get it grown from 75% to full size, over 5.0
            // with slow timings or 1.666667 with fast ones.
            unlockableContent.Image.gameObject.AddComponent<UIAnimationScale>().Setup(0.75f, 1.0f, 0.0f, _imageScaleTime, EZAnimation.EASING_TYPE.ExponentialOut);
        }
        GUIUtils.RunAllAnimations(unlockableContent.gameObject);
    }

    private void AnimateContentDisappearance(UnlockableContent unlockableContent) {
        // Fades and shrinks the outgoing plate to nothing over the current disappearance time.
        unlockableContent.gameObject.AddComponent<UIAnimationAlpha>().Setup(1.0f, 0.0f, 0.0f, _disappearanceTime, EZAnimation.EASING_TYPE.Linear);
        unlockableContent.gameObject.AddComponent<UIAnimationScale>().Setup(1.0f, 0.0f, 0.0f, _disappearanceTime, EZAnimation.EASING_TYPE.ExponentialIn);
        GUIUtils.RunAllAnimations(unlockableContent.gameObject);
    }

    /// <summary>
    /// Each Create method follows the same steps: instantiate a named plate prefab, fill it through
    /// the matching UnlockableContent.Init overload, hide it at once, and add it to the grid.
    /// </summary>
    private UnlockableContent CreateUnlockedItem(CommonShopItem item) {
        UnlockableContent unlockableContent = Util.CreateGameObject("WeaponUnlockPlate").GetComponent<UnlockableContent>();
        unlockableContent.Init(item);
        AnimateContentCreation(unlockableContent);
        RecWeaponVerticalPlacer.AddItem(unlockableContent.gameObject, 0, 0);
        return unlockableContent;
    }

    private UnlockableContent CreateReward(int rewardSoft) {
        UnlockableContent unlockableContent = Util.CreateGameObject("RewardPlate").GetComponent<UnlockableContent>();
        unlockableContent.Init(GUIUtils.GetPriceStringForCurrency(rewardSoft, "soft"));
        AnimateContentCreation(unlockableContent);
        RecWeaponVerticalPlacer.AddItem(unlockableContent.gameObject, 0, 0);
        return unlockableContent;
    }

    private UnlockableContent CreateUnlockedZombie(int loadingScreenDescriptor) {
        UnlockableContent unlockableContent = Util.CreateGameObject("ZombieUnlockPlate").GetComponent<UnlockableContent>();
        unlockableContent.Init(loadingScreenDescriptor);
        AnimateContentCreation(unlockableContent);
        RecWeaponVerticalPlacer.AddItem(unlockableContent.gameObject, 0, 0);
        return unlockableContent;
    }

    private UnlockableContent CreateUnlockedLocation(string locationName, string imageName) {
        UnlockableContent unlockableContent = Util.CreateGameObject("LocationUnlockPlate").GetComponent<UnlockableContent>();
        unlockableContent.Init(locationName, imageName);
        AnimateContentCreation(unlockableContent);
        RecWeaponVerticalPlacer.AddItem(unlockableContent.gameObject, 0, 0);
        return unlockableContent;
    }

    private void BuildUnlockableContent() {
        int level = Singleton.PlayerData.Level;
        // LevelUpSC is the soft-currency amount shown on the first plate.
        int rewardSoft = Singleton.GameData.GetPlayerLevelData(level).LevelUpSC;
        int unlockedLocations = Singleton.GameData.GetPlayerLevelData(level).UnlockedLocations;

        // The reward plate is queued first, so it is always the first plate revealed.
        MainText.Text = Strings.GetString("YOU ARE NOW A LEVEL") + "  " + Color.red + level + GUIUtils.ColorYellowHard + "  " + Strings.GetString("ZOMBIE SLAYER");
        
        // Rewards
        _unlockableContent.Add(CreateReward(rewardSoft));
        // Unlocked Locations
        foreach (GameData.SceneData sceneData in Singleton.GameData.Scenes) {
            // Only scenes whose unlock level equals the new level exactly get a plate.
            if (sceneData.UnlockLevel == level) {
                _unlockableContent.Add(CreateUnlockedLocation(Strings.GetString(sceneData.Title), sceneData.ImagePath));
            }
        }
        // Unlocked Weapons
        if (Singleton.Quality.TrimmedLevels==false)
        {
        // Zombie plates are skipped entirely when Quality.TrimmedLevels is set; otherwise each
        // descriptor flagged for this popup and unlocking at this level is queued by its index.
        for (int i = 0; i < Singleton.GameData.LoadingScreenDescriptors.Length; ++i) {
            if (Singleton.GameData.LoadingScreenDescriptors[i].ShowAtLevelUpPopup
                 && Singleton.GameData.LoadingScreenDescriptors[i].UnlockLevel == level) {
                _unlockableContent.Add(CreateUnlockedZombie(i));
            }
        }
        }

        // Unlocked items
        List<ShopConfigItem> itemsUnlocked = Singleton.ShopData.GetItemsUnlockedOnLevel(level);
        // Item ids already queued are skipped, so an item listed more than once for this level
        // gets a single plate.
        List<string> processedWeaponItems = new List<string>();
        if (itemsUnlocked.Count > 0) {
            _newItemsUnlocked = true;
            foreach (ShopConfigItem i in itemsUnlocked) {
                string itemId = (i as CommonShopItem).item;
                if (!processedWeaponItems.Contains(itemId)) {
                    processedWeaponItems.Add(itemId);
                    _unlockableContent.Add(CreateUnlockedItem(i as CommonShopItem));
                    // Emit type of new content
                    if (_newItemShopGroupId.Length == 0) {
                        ShopConfigGroup group = Singleton.ShopData.FindGroupWithItem(i);
                        if (group != null) {
                            _newItemShopGroupId = group.id;
                        }
                    }
                }
            }
        }
    }

    private bool IsRewardAnimationPlaying() {
        // Counts as playing while any UIAnimation component is still attached to the active plate.
        if (_activeUnlockableContent && _activeUnlockableContent.GetComponents<UIAnimation>().Length > 0) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Advances the plate sequence and returns false only when there was nothing left to show. For
    /// a queue of [reward, location], the first call shows the reward, labels the button NEXT and
    /// starts the timer. When the timer ends, Update calls again every frame until the reward's
    /// animations are gone. The reward then fades out and the location fades in. The next call
    /// finds the queue empty, clears the active plate and returns false.
    /// </summary>
    private bool ShowNextReward() {
        if (_activeUnlockableContent) {
            SoundManager.PlayExclusive("UI/level_up_small_screen");
        }
        if (_activeUnlockableContent && _activeUnlockableContent.GetComponents<UIAnimation>().Length > 0) {
            return true;
        }

        // The last plate is not faded out; it stays visible while the popup closes.
        if (_activeUnlockableContent && _unlockableContent.Count > 0) {
            AnimateContentDisappearance(_activeUnlockableContent);
        }

        if (_unlockableContent.Count > 0) {
            _activeUnlockableContent = _unlockableContent[0];
            _unlockableContent.RemoveAt(0);
            AnimateContentAppearance(_activeUnlockableContent);

            // The label reads CONTINUE only on the final plate when the store is about to open; in
            // every other case it reads NEXT.
            if (_unlockableContent.Count == 0 && _newItemsUnlocked) {
                CloseButtonLabel.Text = Strings.GetString("CONTINUE");
            }
            else {
                CloseButtonLabel.Text = Strings.GetString("NEXT");
            }

            // A new timer is started for each reveal, so the next plate appears automatically
            // after _appearanceDelay: 3.0 with slow timings, 0.208333 with fast ones.
            _showNextRewardTimer = new CountdownTimer();
            _showNextRewardTimer.Run(_appearanceDelay);

            return true;
        }
        else {
            _activeUnlockableContent = null;
            return false;
        }
    }

    protected override void OnDestroy() {
        // Singleton may already be gone when the popup is torn down, so the theme restarts only if
        // it still exists.
        if (Singleton.Exists()) {
            Singleton.MainTheme.PlayMainTheme();
        }
    }

    private void RotationInputButtonDelegate(ref POINTER_INFO info) {
        switch (info.evt) {
        case POINTER_INFO.INPUT_EVENT.PRESS: {
                _isDragging = true;
                // The pointer ray's origin serves as the drag position; only its x component is
                // used.
                _prevDragPos = info.ray.origin;
                break;
            }
        case POINTER_INFO.INPUT_EVENT.DRAG: {
                // Example: the pointer moving from x = 1.0 to x = 0.5 gives (1.0 - 0.5) * 3 = 1.5
                // degrees. At a deltaTime of 0.02 that is 75 degrees per second, under the 200
                // clamp. Moving the pointer left gives a positive turn.
                float yRotationSpeed = (_prevDragPos.x - info.ray.origin.x) * EvelynDragCoeff;
                Evelyn.transform.Rotate(0.0f, yRotationSpeed, 0.0f);
                _dragSpeed = yRotationSpeed / Time.deltaTime;
                _dragSpeed = Mathf.Clamp(_dragSpeed, -EvelynMaxDragSpeed, EvelynMaxDragSpeed);
                _prevDragPos = info.ray.origin;
                break;
            }
        case POINTER_INFO.INPUT_EVENT.RELEASE:
        case POINTER_INFO.INPUT_EVENT.TAP:
        // Any of these events ends the drag, and Update then keeps the model spinning with the
        // last clamped speed.
        case POINTER_INFO.INPUT_EVENT.RELEASE_OFF: {
                _isDragging = false;
                break;
            }
        }
    }

    private void Update() {
        if (!_isDragging) {
            // Inertia: the model turns by the stored speed each frame while the speed decays by a
            // fixed factor per frame, so the slow-down depends on frame rate.
            Evelyn.transform.Rotate(0.0f, _dragSpeed * Time.deltaTime, 0.0f);
            _dragSpeed *= EvelynPostDragDeaccelCoeff;
        }
        if (_showNextRewardTimer != null && !_showNextRewardTimer.IsRunning()) {
            ShowNextReward();
        }
        // The 3D camera renders only while this window is the topmost one.
        Camera3D.enabled = IsTopmost();
    }
}

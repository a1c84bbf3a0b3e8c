/*
 * Base popup that describes the selected map mission before it starts. Subclasses call its Init
 * first and then add rewards, leaderboards or lock texts. Init fills the objective from the
 * narrative's selected mission, wires the start button, and either sets or removes the location
 * picture. A subclass may put a clip id into _voiceOver, and Update plays it once, on the first
 * frame this window is topmost.
 */
using System;
using System.Text;
using UnityEngine;
using Zenmetor.Localization;

public class MissionInfoPopup : UIWindow
{
    private const float topOffset = 19f;

    public SpriteText TitleText;
    public PackedSprite TitleLines;
    public UIButton CloseButton;
    public UIButton StartButton;
    public SpriteText ObjectiveText;
    public SpriteText ObjectiveText2;
    public SpriteText RewardCash;
    public SpriteText RewardHard;
    public SpriteText RewardXP;
    public UIGridLayout RewardsGrid;
    public UIGridLayout BonusGrid;
    public ShopItemWidget RecWeapon1Widget;
    public ShopItemWidget RecWeapon2Widget;
    public UISingleSprite ImageLeft;
    public UISingleSprite ImageRight;
    public UISingleSprite LocationImage;

    /// <summary>
    /// An empty string means no voice-over is pending; Update clears the field after playing.
    /// </summary>
    protected string _voiceOver = string.Empty;

    #region MonoBehaviour methods

    protected override void Awake()
    {
        _position = new UnityEngine.Vector2(0f, -5.94f);
        base.Awake();

        GUIUtils.HookButton(CloseButton, Close);
        // The close button gets two handlers: one closes the window and one stops any voice-over
        // still playing.
        GUIUtils.HookButton(CloseButton, delegate { Singleton.MainTheme.StopVoiceOver(); });
    }

    protected override void Start()
    {
        base.Start();
        CloseButton.GetComponent<UIAlign>().UpdateAlignment();
    }

    #endregion

    public virtual void Init(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        if (Singleton.Quality.ShowLoadingScreenBackgrounds)
        {
            if (ImageLeft != null)
            {
                ImageLeft.SetTexture(Resources.Load("LoadingScreens/loading_back_1") as Texture2D);
            }
            if (ImageRight != null)
            {
                ImageRight.SetTexture(Resources.Load("LoadingScreens/loading_back_r") as Texture2D);
            }
        }

        GameData.MissionData missionData = mapNarrative.SelectedMission;
        GameData.MissionDescription missionDesc = mapNarrative.SelectedMissionDescription;
        GameData.SceneData sceneData = mapNarrative.SelectedMissionSceneDescription;

        if (ObjectiveText != null)
        {
            // The [LOCATION] placeholder becomes the localized scene title, or is removed when the
            // mission has no scene data.
            ObjectiveText.Text = Strings.GetString(missionDesc.Description).Replace("[LOCATION]", sceneData != null ? Strings.GetString(sceneData.Title) : string.Empty);
            ObjectiveText.gameObject.AddComponent<UIAnimationTypingText>().Setup(50.0f, 0.0f, 1.0f, EZAnimation.EASING_TYPE.Linear).RunOnStart = true;
        }

        if (StartButton != null)
        {
            GUIUtils.HookButton(StartButton, delegate
                                                 {
                                                     // SelectedLocation is read when the button is
                                                     // pressed. The scene and type come from the mission
                                                     // captured when Init ran.
                                                     PlayerData.Instance.CurrentLocation = mapNarrative.SelectedLocation;
                                                     Singleton.Game.GoToGameLevel(missionData.Scene, missionData.Type);
                                                 });
        }

        if (LocationImage != null)
        {
            // The picture comes from the scene of the map location's mission. If the scene data,
            // the resource or the texture cast is missing, the image object is destroyed.
            var ld = Singleton.GameData.GetSceneData(mapLocation.MissionData.Scene);
            Texture2D t = null;
            if (ld != null)
            {
                UnityEngine.Object o = Resources.Load(ld.ImagePath);
                if (o != null)
                {
                    t = (o as Texture2D);
                }
            }

            if (t != null)
            {
                LocationImage.SetTexture(t);
            }
            else
            {
                Destroy(LocationImage.gameObject);
            }
        }
    }

    void Update()
    {
        // Waiting for IsTopmost keeps the clip from starting while another window covers this one.
        if (_voiceOver != string.Empty && IsTopmost())
        {
            Singleton.MainTheme.PlayVoiceOver(_voiceOver);
            _voiceOver = string.Empty;
        }
    }
}

/*
 * Places a clickable mission button on a map location and keeps it in step with the player's
 * mission state. Awake finds the parent MapNarrative and calls PlotUpdate, which clones a button
 * template from MapNarrative, colours it and animates it in. On later PlotUpdate calls the old
 * button is destroyed or faded out, and a location whose mission was just completed shows a copy
 * of that button that fades away. The static AnimIndex is shared by every location, so each new
 * fade or appearance waits longer than the one before. Update re-reads MissionColor about every
 * half second and recolours the button when the player's progress changes it.
 */
using UnityEngine;

using MissionLocation = GameData.MissionLocation;

public class MapLocation : MonoBehaviour {
    private const float AnimDelay = 0.33f;
    private const float AnimDuration = 1.5f;
    private const float BlinkingDuration = 1.0f;
    private const int BlinkingCycles = 2;

    public static Color Disabled = new Color(1.0f, 1.0f, 1.0f, 0.0f);
    public static Color Normal = new Color(0.0f, 1.0f, 1.0f / 255, 1.0f);
    public static Color Hard = new Color(1.0f, 241.0f / 255, 1.0f / 255, 1.0f);
    public static Color Storyline = new Color(1.0f / 255, 254.0f / 255, 251.0f / 255, 1.0f);
    public static Color Locked = new Color(128.0f / 255, 128.0f / 255, 128.0f / 255, 1.0f);
    public static Color Survival = new Color(255.0f / 255, 171.0f / 255, 0.0f, 1.0f);
    /// <summary>
    /// This is a copy of Survival's value made at type initialisation, so later assignments to
    /// Survival do not change SpecialHunt.
    /// </summary>
    public static Color SpecialHunt = Survival;

    /// <summary>
    /// Shared stagger counter: each appearance or disappearance waits AnimDelay times this value,
    /// then increments it; for example, the third animated button (index 2) starts after 0.66 s.
    /// Nothing in this class resets it.
    /// </summary>
    public static int AnimIndex = 0;

    public MissionLocation Location;
    public int Level = 1;
    public Vector3 IconOffset = Vector3.zero;

    private MapNarrative _mapNarrative;
    private GameObject _button;
    private UIButton _uiButton;
    private UIPressableButton _uiPressableButton;
    private Color _cachedMissionColor;

    /// <summary>
    /// Mission index shown by the last PlotUpdate, or -1 when there was none; an unchanged index
    /// suppresses the appearance animation.
    /// </summary>
    private int _prevMissionIndex = -1;
    private MeshFilter _filter;
    private bool _specialHuntLocation = false;
    /// <summary>
    /// Cleared for good once the location holds a survival mission; nothing here sets it back to
    /// true.
    /// </summary>
    private bool _enableAnimations = true;

    public GameObject Button
    {
        get { return _button; }
    }

    void Awake()
    {
        _mapNarrative = Util.FindComponentInParents<MapNarrative>(gameObject);
        _filter = gameObject.GetComponent<MeshFilter>();
        // Builds the initial button without animation so the map opens in its settled state.
        PlotUpdate(false);
    }

    /// <summary>
    /// Colour precedence: an index outside Missions gives Disabled, then Survival, then Storyline
    /// (Locked while act progress is below the act's Required, unless this is the just-completed
    /// mission), then the unreceived special hunt, then difficulty. For example, a storyline
    /// mission with progress 2 of Required 3 is Locked.
    /// </summary>
    private Color GetMissionColor(int missionIndex, int generationSeed)
    {
        if (missionIndex >= 0 && missionIndex < Singleton.GameData.Missions.Length)
        {
            Mission.Type type = Singleton.GameData.Missions[missionIndex].Type;
            if (Mission.IsSurvival(type))
            {
                return Survival;
            }

            if (Mission.IsStorylineMission(type))
            {
                if (!_lastCompleted && Singleton.PlayerData.StorylineProgress < Singleton.GameData.Acts[Singleton.PlayerData.Act].Required)
                {
                    return Locked;
                }

                return Storyline;
            }

            if (!Singleton.PlayerData.IsSpecialHuntReceived && missionIndex == Singleton.ShopData.SpecialHunt.missionIndex)
            {
                return SpecialHunt;
            }

            switch (Singleton.PlayerData.GetMissionDifficulty(missionIndex, generationSeed))
            {
                case Mission.Difficulty.Normal:
                    return Normal;

                case Mission.Difficulty.Hard:
                    return Hard;
            }
            return Color.white;
        }
        return Disabled;
    }

    /// <summary>
    /// Uses the current mission when there is one; otherwise uses the remembered last-completed
    /// mission, so the fading copy keeps its colour.
    /// </summary>
    public Color MissionColor
    {
        get
        {
            if (HasMission)
            {
                int missionIndex = Singleton.PlayerData.GetMission(gameObject.name);
                int generationSeed = Singleton.PlayerData.GetMissionGenerationSeed(gameObject.name);
                return GetMissionColor(missionIndex, generationSeed);
            }

            if (_lastCompleted)
            {
                return GetMissionColor(_lastCompletedMission, _lastCompletedMissionSeed);
            }

            return Disabled;
        }
    }

    public string MissionDifficultyText
    {
        get
        {
            // Only hard, non-storyline missions get a label, the localised "HARD!" string; every
            // other case returns null.
            if (HasMission)
            {
                if (Mission.IsStorylineMission(MissionData.Type))
                {
                    return null;
                }

                switch (MissionDifficulty)
                {
                    case Mission.Difficulty.Normal:
                        return null;

                    case Mission.Difficulty.Hard:
                        return Zenmetor.Localization.Strings.GetString("HARD!");
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Shrinks the button to zero and fades it out, and both animations destroy the object when
    /// they finish. They are run and then paused right away, so presumably something else resumes
    /// them later.
    /// </summary>
    void AnimateButtonDisappearance(GameObject button)
    {
        UIAnimationScale scaleAnimation = button.AddComponent<UIAnimationScale>();
        scaleAnimation.Duration = MapLocation.AnimDuration;
        scaleAnimation.Delay = MapLocation.AnimDelay * MapLocation.AnimIndex;
        scaleAnimation.From = 1.0f;
        scaleAnimation.To = 0.0f;
        scaleAnimation.DestroyObjectOnFinish = true;
        scaleAnimation.InterpolatorType = EZAnimation.EASING_TYPE.ExponentialIn;

        UIAnimationAlpha alphaAnimation = button.AddComponent<UIAnimationAlpha>();
        alphaAnimation.Duration = MapLocation.AnimDuration;
        alphaAnimation.Delay = MapLocation.AnimDelay * MapLocation.AnimIndex;
        alphaAnimation.From = 1.0f;
        alphaAnimation.To = 0.0f;
        alphaAnimation.DestroyObjectOnFinish = true;
        alphaAnimation.InterpolatorType = EZAnimation.EASING_TYPE.ExponentialIn;

        GUIUtils.RunAllAnimations(button);
        GUIUtils.PauseAllAnimations(button);

        ++MapLocation.AnimIndex;
    }

    /// <summary>
    /// The button drops in from 250 units higher, shrinking from ten times its size to normal while
    /// fading in.
    /// </summary>
    void AnimateButtonAppearance(GameObject button)
    {
        UIAnimationMove moveAnimation = button.AddComponent<UIAnimationMove>();
        moveAnimation.Duration = MapLocation.AnimDuration;
        moveAnimation.Delay = MapLocation.AnimDelay * MapLocation.AnimIndex;
        moveAnimation.DeltaY = 250;
        moveAnimation.InterpolatorType = EZAnimation.EASING_TYPE.ExponentialOut;

        UIAnimationScale scaleAnimation = button.AddComponent<UIAnimationScale>();
        scaleAnimation.Duration = MapLocation.AnimDuration;
        scaleAnimation.Delay = MapLocation.AnimDelay * MapLocation.AnimIndex;
        scaleAnimation.From = 10.0f;
        scaleAnimation.To = 1.0f;
        scaleAnimation.InterpolatorType = EZAnimation.EASING_TYPE.ExponentialOut;

        UIAnimationAlpha alphaAnimation = button.AddComponent<UIAnimationAlpha>();
        alphaAnimation.Duration = MapLocation.AnimDuration;
        alphaAnimation.Delay = MapLocation.AnimDelay * MapLocation.AnimIndex;
        alphaAnimation.From = 0.0f;
        alphaAnimation.To = 1.0f;
        alphaAnimation.InterpolatorType = EZAnimation.EASING_TYPE.ExponentialOut;

        GUIUtils.RunAllAnimations(button);
        GUIUtils.PauseAllAnimations(button);

        ++MapLocation.AnimIndex;
    }

    /// <summary>
    /// With two cycles, the first grows the scale from 1 to 1.5 (the AnimDuration value) over 0.5
    /// s. The second starts at 0.5 s and shrinks it back to 1. Unlike the other animations, this
    /// does not advance AnimIndex.
    /// </summary>
    void AnimateButtonBlinking(GameObject button)
    {
        for (int i = 0; i < BlinkingCycles; ++i)
        {
            UIAnimationScale scaleAnimation = button.AddComponent<UIAnimationScale>();
            scaleAnimation.Duration = BlinkingDuration / 2;
            scaleAnimation.Delay = i * BlinkingDuration / BlinkingCycles;
            scaleAnimation.From = i % 2 == 0 ? 1.0f : AnimDuration;
            scaleAnimation.To = i % 2 == 0 ? AnimDuration : 1.0f;
            scaleAnimation.InterpolatorType = EZAnimation.EASING_TYPE.SinusoidalInOut;
        }

        GUIUtils.RunAllAnimations(button);
        GUIUtils.PauseAllAnimations(button);
    }

    // It is possible that user completed some mission into this location.
    // We have to hide this location, but animate the appearance (result of some mission Animations).
    private int _lastCompletedMission = -1;
    private int _lastCompletedMissionSeed = -1;
    private bool _lastCompleted = false;
    private bool _lastCompletedMissionIsSpecialHunt = false;
    /// <summary>
    /// Rebuilds the button after mission state changes. The old button is removed first, then
    /// either a live button is made for the current mission or a fading copy is made for a mission
    /// just completed here.
    /// </summary>
    public void PlotUpdate(bool animate)
    {
        animate = animate && _enableAnimations;

        PackedSprite sprite = gameObject.GetComponent<PackedSprite>();
        // The location marker is fully transparent when there is no mission.
        sprite.Color = HasMission ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.0f);

        if (HasMission)
        {
            int missionIndex = PlayerData.Instance.GetMission(gameObject.name);
            // Re-plotting the same mission index must not replay the appearance animation.
            animate = animate && !(_prevMissionIndex == missionIndex);
            _prevMissionIndex = missionIndex;

            if (Mission.IsSurvival(Singleton.GameData.Missions[missionIndex].Type))
            {
                _enableAnimations = false;
            }
        }
        else
        {
            _prevMissionIndex = -1;
        }

        if (_button)
        {
            // Removing the collider first keeps the outgoing button from being clicked while it
            // fades.
            if (_button.collider)
            {
                Destroy(_button.collider);
            }

            if (animate)
            {
                Debug.Log("Disappearing " + gameObject.name);
                AnimateButtonDisappearance(_button.gameObject);
            }
            else
            {
                Destroy(_button.gameObject);
            }

            // The fading object destroys itself when its animation ends, so the references are
            // cleared immediately.
            _button = null;
            _uiButton = null;
            _uiPressableButton = null;
        }

        if (HasMission)
        {
            // A live mission replaces any remembered completion state, and GetMissionColor then
            // stops treating this location as the just-completed one.
            _lastCompleted = false;
            _lastCompletedMission = -1;
            _lastCompletedMissionSeed = -1;
            _lastCompletedMissionIsSpecialHunt = false;

            int missionIndex = PlayerData.Instance.GetMission(gameObject.name);
            GameObject missionButton = _mapNarrative.GetMissionButton(missionIndex);
            _specialHuntLocation = missionButton && missionButton == _mapNarrative.SpecialHuntButton;

            _button = Instantiate(missionButton, transform.position, transform.rotation) as GameObject;
            _button.transform.parent = transform;
            _button.transform.position += IconOffset;
            // The clone's z is reset to the template's own z, and the clone is raised by half its
            // height so its bottom edge sits on the location.
            _button.transform.position += new Vector3(0.0f, 0.0f, missionButton.transform.position.z - _button.transform.position.z);
            _button.transform.position += new Vector3(0.0f, _button.GetComponent<UIButton>().height / 2.0f, 0.0f);
            _button.active = true;
            _button.name = MissionData.Descriptor;

            _uiButton = _button.GetComponent<UIButton>();
            _uiPressableButton = _button.GetComponent<UIPressableButton>();

            _uiButton.Color = MissionColor;
            _uiPressableButton.SetBaseColor(MissionColor);
            _uiPressableButton.OnPressColor = MissionColor;

            // When storyline progress exactly equals the act's requirement, the storyline button
            // blinks instead of appearing. Blinking also happens when animation is off.
            bool stopBlinkingForStoryline = Singleton.PlayerData.StorylineProgress == Singleton.GameData.Acts[Singleton.PlayerData.Act].Required;
            if (stopBlinkingForStoryline && Mission.IsStorylineMission(Singleton.GameData.Missions[missionIndex].Type))
            {
                Debug.Log("Blinking " + gameObject.name);
                AnimateButtonBlinking(_button.gameObject);
            }
            else if (animate)
            {
                Debug.Log("Appearing " + gameObject.name);
                AnimateButtonAppearance(_button.gameObject);
            }
        }
        else if (PlayerData.Instance.LastCompletedMissionLocation == gameObject.name)
        {
            // These fields are set before MissionColor is read below, so the copy is coloured from
            // the completed mission's index and seed.
            _lastCompleted = true;
            _lastCompletedMission = PlayerData.Instance.LastCompletedMission;
            _lastCompletedMissionSeed = PlayerData.Instance.LastCompletedMissionSeed;
            _lastCompletedMissionIsSpecialHunt = PlayerData.Instance.LastCompletedMissionIsSpecialHunt;

            GameObject missionButton = _mapNarrative.GetMissionButton(_lastCompletedMission);
            if (_lastCompletedMissionIsSpecialHunt)
            {
                missionButton = _mapNarrative.SpecialHuntButton;
            }

            _button = Instantiate(missionButton, transform.position, transform.rotation) as GameObject;
            _button.transform.parent = transform;
            _button.transform.position += new Vector3(0.0f, 0.0f, missionButton.transform.position.z - _button.transform.position.z);
            _button.transform.position += new Vector3(0.0f, _button.GetComponent<UIButton>().height / 2.0f, 0.0f);
            _button.active = true;
            _button.name = "LastCompletedMission";
            // Disable this button.
            if (_button.collider)
            {
                Destroy(_button.collider);
            }

            _uiButton = _button.GetComponent<UIButton>();
            _uiPressableButton = _button.GetComponent<UIPressableButton>();

            _uiButton.Color = MissionColor;
            _uiPressableButton.SetBaseColor(MissionColor);
            _uiPressableButton.OnPressColor = MissionColor;

            AnimateButtonDisappearance(_button.gameObject);

            // Clearing PlayerData's record makes this fade-out happen once. The references are
            // dropped so that Update never recolours the copy and the next PlotUpdate does not
            // destroy it early.
            PlayerData.Instance.CleanupLastCompletedMissionInfo();
            _prevMissionIndex = -1;
            _button = null;
            _uiButton = null;
            _uiPressableButton = null;
        }
    }

    public bool HasMission
    {
        get
        {
            return PlayerData.Instance.HasMission(gameObject.name);
        }
    }

    public int MissionIndex
    {
        get
        {
            // Returns -1 when the location has no mission.
            return HasMission ? PlayerData.Instance.GetMission(gameObject.name) : -1;
        }
    }

    public Mission.Difficulty MissionDifficulty
    {
        get
        {
            // Falls back to Normal when there is no mission. This overload takes the location name
            // rather than the index and seed used by GetMissionColor.
            return HasMission ? PlayerData.Instance.GetMissionDifficulty(gameObject.name) : Mission.Difficulty.Normal;
        }
    }

    public GameData.MissionData MissionData
    {
        get
        {
            // Returns null when there is no mission. MissionDifficultyText and PlotUpdate read it
            // only after checking HasMission.
            return HasMission ? Singleton.GameData.Missions[MissionIndex] : null;
        }
    }

    public void SelectMission()
    {
        // Reads the index from PlayerData without checking HasMission first.
        int missionIndex = PlayerData.Instance.GetMission(gameObject.name);
        _mapNarrative.ShowMissionDialogBox(this, missionIndex);
    }

    /// <summary>
    /// Only acts when this location currently holds the special hunt's mission. It removes that
    /// mission from PlayerData and destroys the whole location object, not just the button.
    /// </summary>
    void SpecialHuntStopped()
    {
        if (Singleton.PlayerData.HasMission(gameObject.name) && Singleton.PlayerData.GetMission(gameObject.name) == Singleton.ShopData.SpecialHunt.missionIndex)
        {
            Singleton.PlayerData.RemoveMission(gameObject.name);
            Destroy(gameObject);
        }
    }

    void Update()
    {
        // Throttled through Util.DoRarely under the key update_colors. _cachedMissionColor starts
        // as the default all-zero Color, so the first throttled pass usually recolours.
        bool updateColors = Util.DoRarely(this, "update_colors", 0.5f);
        if (updateColors && _uiButton && _uiPressableButton && _cachedMissionColor != MissionColor)
        {
            _uiButton.Color = MissionColor;
            _uiPressableButton.SetBaseColor(MissionColor);
            _uiPressableButton.OnPressColor = MissionColor;
            _cachedMissionColor = MissionColor;
        }
    }
}

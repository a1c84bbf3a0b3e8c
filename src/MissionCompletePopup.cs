/*
 * Popup shown when a mission ends. Init reads the last mission's statistics into the stats widget
 * and fills in the XP, soft-currency and hard-currency rewards. The reward lines and OK button
 * animate in one after another. OK closes the popup and returns to the city map. Init needs
 * Singleton.PlayerData.LastMissionStatistics and Scene.Mission to be set.
 */
using UnityEngine;
using Zenmetor.Localization;
using Object = UnityEngine.Object;

public class MissionCompletePopup : UIWindow {
    #region Start Properties

    private const float topOffset = 19f;

    public UIButton OkButton;

    public SpriteText RewardCash;
    public SpriteText RewardXP;
    public SpriteText RewardHard;

    public GameStatsWidget GameStat;

    public UISingleSprite ImageRight;

    #endregion

    protected override void Awake() {
        base.Awake();
    }

    public void Init(BasicMissionReward reward) {

        MissionStatistics stat = Singleton.PlayerData.LastMissionStatistics;

        /**
         * Remember what we stored in mission end MissionStats
         */
        int splatStat = stat.TotalNumKills;
        int ssplatStat =stat.TotalNumSpecialKills;
        int meleeStat = stat.TotalNumWeaponHeadshots;
        int dismemberStat = stat.TotalNumWeaponDismemberments;
        int totalDamage = stat.TotalWeaponDamage + stat.TotalConsumablesDamage;
        // Elapsed play time is cut to whole units before being stored as a float.
        float time = (int)(Singleton.PlayerData.PlayingTime - Singleton.PlayerData.PlayerStatistics.MissionStartTime);

        int bonusesCollected = Scene.Mission.bonusesCollected;
        // The total is never shown below the collected count; for example, 7 collected with a
        // total of 5 displays "7 / 7".
        int bonusesTotal = Mathf.Max(Scene.Mission.bonusesCollected, Scene.Mission.bonusesTotal);

        GameStat.AddStat(Strings.GetString("Zombies Killed"), splatStat.ToString());
        GameStat.AddStat(Strings.GetString("Special Zombies Killed"), ssplatStat);
        GameStat.AddStat(Strings.GetString("Headshots"), meleeStat);
        GameStat.AddStat(Strings.GetString("Dismembered Zombies"), dismemberStat);
        GameStat.AddStat(Strings.GetString("Bonus Crates"), bonusesCollected.ToString() + " / " + bonusesTotal);

        // Each shown amount is base plus bonus, prefixed with Color.green to color it.
        RewardXP.Text = Color.green + string.Empty + (reward.experienceBase + reward.experienceBonus).ToString();
        RewardCash.Text = Color.green + string.Empty + (reward.softCurrencyBase + reward.softCurrencyBonus).ToString();
        if (reward.hardCurrency > 0) {
            RewardHard.Text = GUIUtils.ColorYellowHard + reward.hardCurrency.ToString();
        } else {
            // Without hard currency, its line is hidden and the XP and cash lines shift 25.49434
            // world units right.
            RewardXP.transform.Translate(25.49434f, 0f, 0f, Space.World);
            RewardCash.transform.Translate(25.49434f, 0f, 0f, Space.World);
            RewardHard.gameObject.SetActiveRecursively(false);
        }
        // Staggered reveal: XP starts at 2.0, cash at 3.0, hard currency at 4.0 and the OK button
        // at 5.0, each lasting 0.7. The lines slide in from alternating sides (-100, then 100,
        // then -100), shrink from scale 10 to 1 and fade in.
        RewardXP.gameObject.AddComponent<UIAnimationMove>().Setup(-100.0f, 0.0f, 2.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);
        RewardXP.gameObject.AddComponent<UIAnimationScale>().Setup(10.0f, 1.0f, 2.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);
        RewardXP.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, 2.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);

        RewardCash.gameObject.AddComponent<UIAnimationMove>().Setup( 100.0f, 0.0f, 3.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);
        RewardCash.gameObject.AddComponent<UIAnimationScale>().Setup(10.0f, 1.0f, 3.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);
        RewardCash.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, 3.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);

        RewardHard.gameObject.AddComponent<UIAnimationMove>().Setup(-100.0f, 0.0f, 4.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);
        RewardHard.gameObject.AddComponent<UIAnimationScale>().Setup(10.0f, 1.0f, 4.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);
        RewardHard.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, 4.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);

        OkButton.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.0f, 1.0f, 5.0f, 0.7f, EZAnimation.EASING_TYPE.ExponentialIn);

        GUIUtils.HookButton(OkButton, delegate {
            Close();
            Singleton.Game.GoToCityMap();
        });

        // Each time the window is shown, a UIAnimationSkipper component is added to its game
        // object.
        OnShowDelegate += delegate {
            gameObject.AddComponent<UIAnimationSkipper>();
        };

        if (Singleton.Quality.ShowLoadingScreenBackgrounds) {
            ImageRight.SetTexture(Resources.Load("LoadingScreens/MissionCompleteBg") as Texture2D);
        }
    }

    /// <summary>
    /// These helpers build green bonus labels: BonusString(15) yields "(+15)",
    /// BonusStringParensless(15) yields "+15", and BonusXPString(20) yields "(+20 XP)" with "XP" in
    /// white and the closing parenthesis back in green.
    /// </summary>
    private string BonusString(int bonus) {
        return GUIUtils.ColorGreenUI + string.Format("(+{0})", bonus);
    }

    private string BonusStringParensless(int bonus) {
        return GUIUtils.ColorGreenUI + string.Format("+{0}", bonus);
    }

    private string BonusXPString(int bonusXP) {
        return GUIUtils.ColorGreenUI + string.Format("(+{0} {1})", bonusXP, Color.white + Strings.GetString("XP") + GUIUtils.ColorGreenUI);
    }

    private string BonusSCString(int bonusSC) {
        return GUIUtils.ColorGreenUI + string.Format("(+{0} {1})", bonusSC, Color.white + GUIUtils.GetSymbolForCurrency("soft") + GUIUtils.ColorGreenUI);
    }
}

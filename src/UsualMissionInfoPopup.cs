/*
 * Mission info popup for regular and storyline missions. After the base Init it fills the reward
 * rows, recommended weapons, title and bonus crates. Rewards come from the mission type and the
 * map location's difficulty, and hard currency comes only from storyline data. For storyline
 * missions it also queues the mission voice-over in _voiceOver for the base Update to play, unless
 * _voiceOverEnabled has been turned off.
 */
using System;
using System.Text;
using UnityEngine;
using Zenmetor.Localization;

public class UsualMissionInfoPopup : MissionInfoPopup
{
    /// <summary>
    /// MissionLockedPopup sets this to false in Awake, before Init reads it.
    /// </summary>
    protected bool _voiceOverEnabled = true;

    #region MonoBehaviour methods

    protected override void Awake()
    {
        base.Awake();
    }

    #endregion

    public override void Init(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        base.Init(mapNarrative, mapLocation);

        GameData.MissionData missionData = mapNarrative.SelectedMission;
        Mission.Type type = missionData.Type;
        Mission.Difficulty difficulty = mapLocation.MissionDifficulty;
        bool isStorylineMission = Mission.IsStorylineMission(type);
        GameData.StorylineData storylineData = isStorylineMission ? Singleton.GameData.GetMissionStoryline(type) : null;

        if (ObjectiveText2 != null)
        {
            ObjectiveText2.Text = string.Empty;
        }

        // Special-hunt rewards apply only while that reward is still unclaimed and the current
        // mission index equals the shop's special-hunt mission index.
        bool isSpecialHunt = !Singleton.PlayerData.IsSpecialHuntReceived &&
                           PlayerData.Instance.CurrentMissionIndex == Singleton.ShopData.SpecialHunt.missionIndex;
        int experienceBase = Mission.ExperienceBase(type, difficulty, isSpecialHunt);
        int softCurrencyBase = Mission.SoftCurrencyBase(type, difficulty, isSpecialHunt);
        int hardCurrencyBase = storylineData != null ? storylineData.RewardHC : 0;
        RewardCash.Text = GUIUtils.FormatCurrencyString(softCurrencyBase, string.Empty);
        RewardHard.Text = GUIUtils.FormatCurrencyString(hardCurrencyBase, string.Empty);
        RewardXP.Text = string.Format("{0}", experienceBase);

        if (isStorylineMission && _voiceOverEnabled)
        {
            _voiceOver = Singleton.GameData.GetMissionVoiceover(mapNarrative.SelectedMissionIndex);
        }

        // A reward row with a zero amount is hidden as a whole; the XP row is always kept.
        bool showHardReward = hardCurrencyBase > 0;
        RewardHard.transform.parent.gameObject.SetActiveRecursively(showHardReward);
        bool showCashReward = softCurrencyBase > 0;
        RewardCash.transform.parent.gameObject.SetActiveRecursively(showCashReward);

        if(RewardsGrid != null)
        {
            // Visible rows take consecutive grid positions. With no cash and 5 hard currency, hard
            // takes position 0 and XP takes position 1.
            int pos = 0;
            if (showCashReward)
                RewardsGrid.AddItem(RewardCash.transform.parent, pos++, 0);
            if (showHardReward)
                RewardsGrid.AddItem(RewardHard.transform.parent, pos++, 0);
            RewardsGrid.AddItem(RewardXP.transform.parent, pos++, 0);
        }

        if (RecWeapon1Widget != null)
        {
            RecWeapon1Widget.SetItem(Singleton.GameData.GetRecommendedItem(missionData, 1));
        }

        if (RecWeapon2Widget != null)
        {
            RecWeapon2Widget.SetItem(Singleton.GameData.GetRecommendedItem(missionData, 2));
        }

        Color color;
        string text = null;

        if (isStorylineMission)
        {
            color = MapLocation.Storyline;
            text = Strings.GetString("STORY MISSION");
        }
        else
        {
            bool isHardMission = difficulty == Mission.Difficulty.Hard;
            color = isHardMission ? MapLocation.Hard : MapLocation.Normal;
            text = isHardMission ? Strings.GetString("HARD MISSION") : Strings.GetString("EASY MISSION");
        }

		color = Color.white;
		
        if (TitleText != null)
        {
            TitleText.Text = text;
            TitleText.Color = color;
        }
        if (TitleLines != null)
        {
            TitleLines.Color = color;
        }

        // Only normal-difficulty missions outside the storyline get the usual crate; every other
        // mission gets the gold crate. One crate is created per "Bonus" amount for the type and
        // difficulty.
        bool isUsualMission = difficulty == Mission.Difficulty.Normal && !isStorylineMission;
        var bonusAmount = Mission.AmountForTag("Bonus", type, difficulty);
        for (int i=0; i<bonusAmount; ++i)
        {
            GameObject b = Util.CreateGameObject(isUsualMission ? "BonusCrateUsual" : "BonusCrateGold");
            if (BonusGrid != null)
            {
                BonusGrid.AddItem(b, i, 0);
            }
        }
    }

}

/*
 * Mission info popup for the arena. After the base fills in the mission, it adds the arena goals,
 * the Survival2 leaderboard and a title reading ARENA, with the title and its lines colored white.
 */
using System.Text;
using UnityEngine;
using Zenmetor.Localization;

public class SurvivalArenaInfoPopup : MissionInfoPopup
{
    public ArenaGoalsWidget ArenaGoalsWidget;
    public LeaderboardsWidget LeaderboardsWidget;

    #region MonoBehaviour methods

    protected override void Awake()
    {
        base.Awake();
    }

    #endregion

    public override void Init(MapNarrative mapNarrative, MapLocation mapLocation)
    {
        base.Init(mapNarrative, mapLocation);

        ArenaGoalsWidget.Init();
        LeaderboardsWidget.Populate(Leaderboards.LeaderboardType.Survival2);

        TitleText.Text = Strings.GetString("ARENA");
        TitleText.Color = Color.white;
        TitleLines.Color = Color.white;
    }

}

/*
 * Mission info popup for survival mode, showing the Survival1 leaderboard and a red SURVIVAL MODE
 * title.
 */
using System;
using System.Text;
using UnityEngine;
using Zenmetor.Localization;

public class SurvivalGatesInfoPopup : MissionInfoPopup
{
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

        ObjectiveText2.Text = String.Format(Strings.GetString("Receive XP and {0} for each survived wave and saved survivor"), GUIUtils.GetSymbolForCurrency("soft"));
        // Per-wave rewards are explained in the second objective line, so the fixed cash and XP
        // fields are left blank.
        RewardCash.Text = string.Empty;
        RewardXP.Text = string.Empty;
        LeaderboardsWidget.Populate(Leaderboards.LeaderboardType.Survival1);

        TitleText.Text = Strings.GetString("SURVIVAL MODE");
        TitleText.Color = Color.red;
        TitleLines.Color = Color.red;
    }

}

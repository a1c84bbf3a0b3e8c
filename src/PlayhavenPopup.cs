/*
 * About 1.2 seconds of real time after activation, this window requests PlayHaven content once and
 * then closes itself. A pending mission-end flag picks a placement from the last mission number. A
 * one-time game-launch request fires for players with at least 200 XP, followed a second later by
 * a subscriber or non-subscriber placement.
 */
using System.Collections.Generic;

public class PlayhavenPopup : UIWindow
{
    private bool _activated;
    private float _activationTime;

    #region Unity Methods

    protected override void Activate()
    {
        base.Activate();

        _activated = true;
        _activationTime = TimeControl.RealTime;
    }

    private void Update()
    {
        if (_activated && TimeControl.RealTime - _activationTime > 1.2f)
        {
            if (Singleton.Game.PlayHavenMissionEnd)
            {
                string placement = string.Empty;
                var missionIndex = Singleton.Game.LastPlayedMissionNumber;
                // Missions 1 and 2 have their own placements, and later missions are renumbered
                // from 1. Mission 7 gives mission_end_5 and mission 13 gives mission_end_11plus.
                switch (missionIndex)
                {
                    case 1:
                        placement = "tutorial_mission_end_1";
                        break;
                    case 2:
                        placement = "tutorial_end";
                        break;
                    default:
                        var normalizedMissionIndex = missionIndex - 2;
                        placement =  "mission_end_" + (normalizedMissionIndex <= 10
                                                                            ? normalizedMissionIndex.ToString()
                                                                            : "11plus");
                        break;
                }

                // Both flags are cleared even when PlayHaven is disabled, so neither request is
                // attempted again later.
                Singleton.Game.PlayHavenMissionEnd = false;
                if (QualitySetter.PlayHavenEnabled)
                {
                    PlayHavenInterface.CancelCurrentContentRequest();
                    PlayHavenInterface.StartPublisherContentRequestWithPreload(placement,false,false);
                }

            }

            if (!App.PlayHavenGameLaunch && Singleton.PlayerData.XP >= 200)
            {
                if (QualitySetter.PlayHavenEnabled)
                {
                    PlayHavenInterface.StartPublisherContentRequestWithPreload("game_launch", false, false);
                    StartCoroutine(LaunchDelayed(GWallet.IsSubscriber() ? "subscriber" : "non_subscriber"));                 
                    GWalletHelper.ShowNotification("LAUNCH");
                }			
                App.PlayHavenGameLaunch = true;
            }

            // Clearing _activated stops this block from running again within the same activation.
            _activated = false;
            Close();
        }
    }

    private System.Collections.IEnumerator LaunchDelayed(string placememnt)
    {
        yield return new UnityEngine.WaitForSeconds(1);

        AAds.PlayHaven.Show(placememnt);
    }

    #endregion
}

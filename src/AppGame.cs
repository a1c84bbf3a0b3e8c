/*
 * Starts level transitions for missions and for the city map. Each path records mission state and
 * then hands the scene name, a fade flag and a list of custom load steps to Singleton.Loader.
 */
using System;
using UnityEngine;

public class AppGame : MonoBehaviourAndLog
{
    public int LastPlayedMissionNumber = -1;
    public bool PlayerWasInGame = false;
    public bool PlayHavenMissionEnd = false;

    private void Awake()
    {
        LogTo("AppGame.AppGame");
    }

    public void GoToGameLevel(GameData.MissionData mission, bool withFade)
	{
        GoToGameLevel(mission.Scene, mission.Type, withFade);
    }

    public void GoToGameLevel(string sceneName, Mission.Type missionType)
    {
        GoToGameLevel(sceneName, missionType, true);
    }

    public void GoToGameLevel(string sceneName, Mission.Type missionType, bool withFade)
    {
        // Resets the meta-mission state for the new mission type before any load starts.
        Singleton.MetaMission.NewMission(missionType);

        PlayerWasInGame = true;
        PlayHavenMissionEnd = true;
        // Predicts the number of the mission being started: with 4 missions completed this is 5.
        LastPlayedMissionNumber = Singleton.PlayerData.PlayerStatistics.NumMissionsCompleted + 1;
        // Only missions that are not usual raise the infection level, by the per-mission amount
        // for the player's current level.
        if (!Mission.IsUsualMission(missionType))
        {
            Singleton.PlayerData.InfectionLevel += Singleton.GameData.GetCurrentPlayerLevelData().InfectionLevelPerMission;
        }

        Loader.CustomLoadStep[] loadSteps = 
        {
            () =>
            {
                TexturesReplacer.ReplaceTexturesAccordingToQuality();
            }
        };

        Singleton.Loader.LoadLevel(sceneName, loadSteps, withFade);
    }

    public void GoToCityMap()
    {
        GoToCityMap(true);
    }

    public void GoToCityMap(bool withFade)
    {
        Loader.CustomLoadStep[] loadSteps = 
        {
            () =>
            {
                Singleton.UI.PreloadWindows();
            },
            () =>
            {
                Singleton.ShopData.PreloadItemPrefabs();
            },
            () =>
            {
                TexturesReplacer.ReplaceTexturesAccordingToQuality();
            }
        };
        // GUI input is turned off before the city map starts loading.
        GUIUtils.InputEnabled = false;
        Singleton.Loader.LoadLevel("CityMap", loadSteps, withFade);
    }
}

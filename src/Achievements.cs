/*
 * Tracks achievement progress by mapping each achievement id to a function that reads a running
 * total from the player's statistics. Awake fills this table once, and IsImplemented,
 * GetAchievementValue and GetAchievementProgress then read it. CheckAchievements walks every
 * achievement in the game data and completes those that are not yet done and whose progress has
 * reached 1. Awake must run before these calls; until then every entry is null, so every
 * achievement reads as unimplemented with value 0.
 */
using System;
using UnityEngine;
 
public class Achievements : MonoBehaviourAndLog 
{
    /// <summary>
    /// Indexed by the achievement id cast to int, so every id used must be below 32 or the lookup
    /// throws. Ids with no entry stay null and count as not implemented.
    /// </summary>
    private Func<int>[] checkFunctions = new Func<int>[32];

    private void Awake()
    {
        LogTo("Other.Achievements");
        // The lambdas below capture this one statistics object. They read live counters at check
        // time, but they keep reading this instance even if the player data later holds a
        // different one.
        PlayerStatistics playerStats = Singleton.PlayerData.PlayerStatistics;
        
        checkFunctions[(int)GameData.AchievementData.AchievementId.character_save_survivors] = () => playerStats.NumMissionsCompleted;
        checkFunctions[(int)GameData.AchievementData.AchievementId.storyline_rescue_events] = () => playerStats.NumSurvivorsRescued;
        checkFunctions[(int)GameData.AchievementData.AchievementId.items_collect_resources] = () => playerStats.NumSuppliesGathered;
        
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_kill_enemies] = () => playerStats.TotalNumKills;
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_kill_special_enemies] = () => playerStats.TotalNumSpecialKills;
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_kill_enemies_with_dismemberment] = () => playerStats.TotalNumWeaponDismemberments;
        
        checkFunctions[(int)GameData.AchievementData.AchievementId.items_collect_treasures] = () => playerStats.NumBonusCollected;

        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_kill_enemies_with_headshot] = () => playerStats.TotalNumWeaponHeadshots;

        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_proficiency_assault_rifles] = () => playerStats.GetEnemyKillsBySlot(PlayerData.Slots.assault);
        // Exotic proficiency counts consumable kills as well as exotic-slot kills, e.g. 10
        // consumable kills plus 15 exotic-slot kills give 25.
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_proficiency_exotics] = () => playerStats.TotalNumConsumableKills + playerStats.GetEnemyKillsBySlot(PlayerData.Slots.exotic);
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_proficiency_melee] = () => playerStats.GetEnemyKillsBySlot(PlayerData.Slots.melee);
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_proficiency_pistols] = () => playerStats.GetEnemyKillsBySlot(PlayerData.Slots.handgun);
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_proficiency_shotguns] = () => playerStats.GetEnemyKillsBySlot(PlayerData.Slots.shotgun);
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_proficiency_sniper_rifles] = () => playerStats.GetEnemyKillsBySlot(PlayerData.Slots.sniper);
        
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_accumulated_shots_pistols] = () => playerStats.GetWeaponShotsBySlot(PlayerData.Slots.handgun);
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_accumulated_shots_shotguns] = () => playerStats.GetWeaponShotsBySlot(PlayerData.Slots.shotgun);
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_accumulated_shots_sniper_rifles] = () => playerStats.GetWeaponShotsBySlot(PlayerData.Slots.sniper);
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_accumulated_shots_assault_rifles] = () => playerStats.GetWeaponShotsBySlot(PlayerData.Slots.assault);
        checkFunctions[(int)GameData.AchievementData.AchievementId.combat_accumulated_shots_exotics] = () => playerStats.GetWeaponShotsBySlot(PlayerData.Slots.exotic);
        checkFunctions[(int)GameData.AchievementData.AchievementId.items_buy_weapons] = () => playerStats.NumWeaponsPurchased;
    }

    public bool IsImplemented(GameData.AchievementData achievement)
    {
        return checkFunctions[(int)achievement.Id] != null;
    }

    public float GetAchievementValue(GameData.AchievementData achievement)
    {
        if (!IsImplemented(achievement))
        {
            return 0.0f;
        }

        return checkFunctions[(int)achievement.Id]();
    }

    public float GetAchievementProgress(GameData.AchievementData achievement)
    {
         // Progress is the current value over the target count, clamped to 0..1; e.g. 150 kills
         // against a Count of 100 gives 1.5, which is reported as 1.
         return Mathf.Clamp01((float)GetAchievementValue(achievement)/(float)achievement.Count);
 
    }

    public void CheckAchievements()
    {
        foreach (GameData.AchievementData achievement in Singleton.GameData.Achievements)
        {
            float progress = GetAchievementProgress(achievement);
            // Progress is computed for every achievement, but only ones the player data does not
            // yet mark as completed can reach Complete.
            if (!Singleton.PlayerData.IsAchievementCompleted(achievement))
            {
                if (progress >= 1.0f)
                {
                    Complete(achievement);
                }
            }
        }
    }

    private void Complete(GameData.AchievementData achievement)
    {
        // The completion is recorded in the player data before the popup is shown.
        Singleton.PlayerData.CompleteAchievement(achievement);
        AchievementPlate.PopupComplete(achievement);
    }

   
}

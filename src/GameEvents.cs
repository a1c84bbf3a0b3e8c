using System;
using UnityEngine;

/// <summary>
/// Hub of public Action fields; a raiser must null-check each one, since unassigned fields stay
/// null and invoking them throws.
/// </summary>
public class GameEvents : MonoBehaviour {

    // Combat game events
    public Action<Character, Weapon, int>                           OnWeaponShot;               // character, weapon, burstDuration
    public Action<Character, Consumable>                            OnConsumableUsed;           // character, consumable
    /// <summary>
    /// The float is passed to subscribers as ttl; its unit is not set here.
    /// </summary>
    public Action<Character, Unit, Weapon, Consumable, float>       OnEnemyHit;                 // character, unit, weapon, consumable, ttl
    public Action<Character, Unit, Weapon, Consumable>              OnEnemyKill;                // character, unit, weapon, consumable
    public Action<Unit>                                             OnEnemySpawned;             // unit
    public Action<Character, Unit, Weapon, Consumable>              OnEnemyHeadshot;            // character, unit, weapon, consumable
    /// <summary>
    /// The bool carries whether bandages were involved, as named in the trailing comment.
    /// </summary>
    public Action<Character, Unit, Weapon, Consumable, bool>        OnEnemyDismemberment;       // character, unit, weapon, consumable, bandages
    public Action<Character, Unit, Weapon, Consumable>              OnEnemyMutilated;           // character, unit, weapon, consumable
    public Action<Task>                                             OnTaskCompleted;            // *task*
    public Action<GameObject>                                       OnSupplyGathered;           // *pickupObject*
    public Action<GameObject>                                       OnAmmoResupplied;           // *pickupObject*
    public Action<Player, Unit>                                     OnPlayerKill;               // player, unit
    /// <summary>
    /// The bool reports whether the bonus raised the spawn rate.
    /// </summary>
    public Action<bool>                                             OnBonusCollected;           // increasedSpawn

    // Mission events
    public Action<string>                                           OnMissionStarted;           // *missionCodeName*
    public Action<string>                                           OnMissionCompleted;         // *missionCodeName*
    /// <summary>
    /// Carries the mission code name, the failure cause and the mission type together, so one
    /// handler can branch on all three.
    /// </summary>
    public Action<string, MissionFailure, Mission.Type>             OnMissionFailed;            // *missionCodeName*, failureReason, missionType

    // Analytics events
    public Action<bool, int, decimal>                               OnIAPPurchase;              // success, itemsNum, price
    public Action<string>                                           OnItemPurchase;             // *purchaseCodeName*

    // FPS tracking events
    public Action<int>                                              OnFPSDecreased;             // fpsValue
    public Action<int>                                              OnFPSIncreased;             // fpsValue

    // -----------------------------------------------------------------------------------
    // Mission failure causes
    // -----------------------------------------------------------------------------------

    public enum MissionFailure {
        /// <summary>
        /// Add new causes at the end: reordering shifts the implicit int values of existing
        /// entries.
        /// </summary>
        PlayerKilled,
        SurvivorKilled,
    }
}

/*
 * Lists two leaderboard kinds; Count, valued 2, gives their number.
 */
using UnityEngine;

public class Leaderboards : MonoBehaviour {

    public enum LeaderboardType {
        Survival1,

        Survival2,

        Count,
    }
}

/*
 * Holds the serializable data for player goals: CumulativeGoal keeps a single target, progress and
 * reward, and Goal adds a ticket and a goal type. Both report completion by comparing Progress
 * with Target, so progress past the target still counts as complete. Goal also builds a localized,
 * player-facing description from its type and target, choosing a singular text or a formatted
 * plural one. Each class has a parameterless constructor and one that starts Progress at zero.
 */
using System;
using Zenmetor.Localization;

/// <summary>
/// The Serializable attribute and the public fields let the goal be saved and rebuilt field by
/// field, and the parameterless constructor supports that rebuilding.
/// </summary>
[Serializable]
public class CumulativeGoal {

    // Data-members
    public int Target;
    /// <summary>
    /// Nothing here clamps Progress, so it can grow past Target.
    /// </summary>
    public int Progress;
    public int Reward;

    // Properties
    public bool IsCompleted {
        // Uses >= so overshooting still counts as complete; with Target 0 the goal is complete
        // from the start, since 0 >= 0.
        get { return (Progress >= Target); }
    }

    // Constructor and Destructor
    public CumulativeGoal() {}
    
    /// <summary>
    /// Starts a fresh goal with no progress; new CumulativeGoal(10, 50) needs ten units of progress
    /// and carries a reward of 50.
    /// </summary>
    public CumulativeGoal(int target, int reward) {
        Target = target;
        Progress = 0;
        Reward = reward;
    }
}

[Serializable]
public class Goal {

    // Enums
    public enum Type {
        /// <summary>
        /// Each member has an explicit number, so a goal type stored as an integer keeps mapping to
        /// the same member; add new members with new numbers rather than renumbering old ones.
        /// </summary>
        CollectItems                = 0,        // collect X items
        KillCommonInfected          = 1,        // kill X regular infected
        KillSpecialInfected         = 2,        // kill X special infected
        CompleteKillAllMissions     = 3,        // complete X "kill all" missions
        RescueSurvivors             = 4,        // rescue X survivors
        KillPiper                   = 5,        // kill X pipers
        KillPiperMinion             = 6,        // kill X piper minions
        KillThrower                 = 7,        // kill X throwers
        KillBomber                  = 8,        // kill X bombers
        KillCharger                 = 9,        // kill X chargers
        KillSpitter                 = 10,       // kill X spitters
        EscortSurvivors             = 11,       // escort X survivors
        Headshot                    = 12,       // do X headshots
        Dismember                   = 13,       // dismember X zombies
        ExplodeKill                 = 14,       // blow up X zombies
        HandgunKill                 = 15,       // get X handgun kills
        ShotgunKill                 = 16,       // get X shotgun kills
        ASRKill                     = 17,       // get X assault rifle kills
        SniperKill                  = 18,       // get X sniper rifle kills
        MeleeKill                   = 19,       // get X melee kills
        KillUncommonInfected        = 20,       // kill X uncommon infected
        PlayEndlessMode             = 21,       // play Endless X times
        UseConsumables              = 22,       // use X consumables
        MeleeKillSpecial            = 23,       // get X kills of special zombies with Melee
        UseHealing                  = 24,       // use Healing X times
        CompleteKillAllIn4Min       = 25,       // complete "Kill All" mission in 4 min X times
        CompleteKillAllIn3Min       = 26,       // complete "Kill All" mission in 3 min X times
        HandgunShots                = 27,       // make X handgun shots
        ShotgunShots                = 28,       // make X shotgun shots
        ASRShots                    = 29,       // make X assault rifle shots
        SniperShots                 = 30,       // make X sniper rifle shots
        KillBirds                   = 31,       // kill X birds
        /// <summary>
        /// NONE lies outside the 0 to 31 range, and Description has no case for it, so its
        /// description is an empty string.
        /// </summary>
        NONE                        = -1,       // no goal
    }

    // Data-members
    public int          Ticket;
    /// <summary>
    /// Selects which Description branch is used; a value with no case there gives an empty
    /// description.
    /// </summary>
    public Type         GoalType;
    public int          Target;
    /// <summary>
    /// Counted toward Target; IsCompleted turns true once it reaches Target.
    /// </summary>
    public int          Progress;
    public int          Reward;

    // Properties
    public bool IsCompleted {
        // Same rule as CumulativeGoal: Progress 5 against Target 5 is complete, and so is 6.
        get { return (Progress >= Target); }
    }

    /// <summary>
    /// Each case looks up a localized template by its English key. When Target is above 1, the
    /// plural template receives Target through string.Format's {0}; otherwise an unformatted
    /// singular key is used, so a Target of 1, 0 or a negative number all read as singular. For
    /// example, KillBomber with Target 3 formats the text found for "KILL {0} BOMBERS" with 3.
    /// </summary>
    public string Description {
        get {
            switch ( GoalType ) {
                // The literal strings are lookup keys for Strings.GetString, so editing their text
                // changes which entry is looked up, not just the wording.
                case Type.CollectItems:               return ( Target > 1 ) ? string.Format(Strings.GetString("COLLECT {0} SUPPLIES"), Target) : Strings.GetString("COLLECT SUPPLY");
                case Type.KillCommonInfected:         return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} COMMON ZOMBIES"), Target) : Strings.GetString("KILL COMMON ZOMBIE");
                case Type.KillSpecialInfected:        return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} SPECIAL ZOMBIES"), Target) : Strings.GetString("KILL SPECIAL ZOMBIE");
                case Type.CompleteKillAllMissions:    return ( Target > 1 ) ? string.Format(Strings.GetString("FINISH {0} \"KILL ALL\""), Target) : Strings.GetString("FINISH \"KILL ALL\" ");
                case Type.RescueSurvivors:            return ( Target > 1 ) ? string.Format(Strings.GetString("RESCUE {0} SURVIVORS"), Target) : Strings.GetString("RESCUE SURVIVOR");
                case Type.KillPiper:                  return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} PIPERS"), Target) : Strings.GetString("KILL PIPER");
                case Type.KillPiperMinion:            return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} PIPER MINIONS"), Target) : Strings.GetString("KILL PIPER MINION");
                case Type.KillThrower:                return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} THROWERS"), Target) : Strings.GetString("KILL THROWER");
                case Type.KillBomber:                 return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} BOMBERS"), Target) : Strings.GetString("KILL BOMBER");
                case Type.KillCharger:                return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} CHARGERS"), Target) : Strings.GetString("KILL CHARGER");
                case Type.KillSpitter:                return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} SPITTERS"), Target) : Strings.GetString("KILL SPITTER");
                case Type.EscortSurvivors:            return ( Target > 1 ) ? string.Format(Strings.GetString("ESCORT {0} SURVIVORS"), Target) : Strings.GetString("ESCORT SURVIVOR");
                case Type.Headshot:                   return ( Target > 1 ) ? string.Format(Strings.GetString("HEADSHOT {0} ZOMBIES"), Target) : Strings.GetString("HEADSHOT A ZOMBIE");
                case Type.Dismember:                  return ( Target > 1 ) ? string.Format(Strings.GetString("DISMEMBER {0} ZOMBIES"), Target) : Strings.GetString("DISMEMBER A ZOMBIE");
                case Type.ExplodeKill:                return ( Target > 1 ) ? string.Format(Strings.GetString("EXPLODE {0} ZOMBIES"), Target) : Strings.GetString("EXPLODE A ZOMBIE");
                case Type.HandgunKill:                return ( Target > 1 ) ? string.Format(Strings.GetString("GET {0} HANDGUN KILLS"), Target) : Strings.GetString("GET HANDGUN KILL");
                case Type.ShotgunKill:                return ( Target > 1 ) ? string.Format(Strings.GetString("GET {0} SHOTGUN KILLS"), Target) : Strings.GetString("GET SHOTGUN KILL");
                case Type.ASRKill:                    return ( Target > 1 ) ? string.Format(Strings.GetString("GET {0} ASR KILLS"), Target) : Strings.GetString("GET ASR KILL");
                case Type.SniperKill:                 return ( Target > 1 ) ? string.Format(Strings.GetString("GET {0} SNIPER KILLS"), Target) : Strings.GetString("GET SNIPER KILL");
                case Type.MeleeKill:                  return ( Target > 1 ) ? string.Format(Strings.GetString("GET {0} MELEE KILLS"), Target) : Strings.GetString("GET MELEE KILL");
                case Type.KillUncommonInfected:       return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} UNCOMMON ZOMBIES"), Target) : Strings.GetString("KILL UNCOMMON ZOMBIE");
                case Type.PlayEndlessMode:            return ( Target > 1 ) ? string.Format(Strings.GetString("PLAY ENDLESS MODE {0} TIMES"), Target) : Strings.GetString("PLAY ENDLESS MODE");
                case Type.UseConsumables:             return ( Target > 1 ) ? string.Format(Strings.GetString("USE {0} CONSUMABLES"), Target) : Strings.GetString("USE CONSUMABLE");
                case Type.MeleeKillSpecial:           return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} SPECIALS WITH MELEE"), Target) : Strings.GetString("KILL SPECIAL WITH MELEE");
                case Type.UseHealing:                 return ( Target > 1 ) ? string.Format(Strings.GetString("USE HEALING {0} TIMES"), Target) : Strings.GetString("USE HEALING");
                // The time limit appears only in the key text; Goal itself stores no duration.
                case Type.CompleteKillAllIn4Min:      return ( Target > 1 ) ? string.Format(Strings.GetString("FINISH \"KILL ALL\" IN 4 MIN {0} TIMES"), Target) : Strings.GetString("FINISH \"KILL ALL\" IN 4 MINUTES");
                case Type.CompleteKillAllIn3Min:      return ( Target > 1 ) ? string.Format(Strings.GetString("FINISH \"KILL ALL\" IN 3 MIN {0} TIMES"), Target) : Strings.GetString("FINISH \"KILL ALL\" IN 3 MINUTES");
                case Type.HandgunShots:               return ( Target > 1 ) ? string.Format(Strings.GetString("MAKE {0} HANDGUN SHOTS"), Target) : Strings.GetString("MAKE HANDGUN SHOT");
                case Type.ShotgunShots:               return ( Target > 1 ) ? string.Format(Strings.GetString("MAKE {0} SHOTGUN SHOTS"), Target) : Strings.GetString("MAKE SHOTGUN SHOT");
                case Type.ASRShots:                   return ( Target > 1 ) ? string.Format(Strings.GetString("MAKE {0} ASR SHOTS"), Target) : Strings.GetString("MAKE ASR SHOT");
                case Type.SniperShots:                return ( Target > 1 ) ? string.Format(Strings.GetString("MAKE {0} SNIPER SHOTS"), Target) : Strings.GetString("MAKE SNIPER SHOT");
                case Type.KillBirds:                  return ( Target > 1 ) ? string.Format(Strings.GetString("KILL {0} BIRDS"), Target) : Strings.GetString("KILL A BIRD");
            }
            // Reached for NONE and for any other value that has no case above.
            return string.Empty;
        }
    }

    // Constructor and Destructor
    public Goal() {}
    
    /// <summary>
    /// Ticket is stored as given and nothing else in this class reads it; new Goal(7,
    /// Type.Headshot, 5, 100) describes itself with the "HEADSHOT {0} ZOMBIES" text and 5.
    /// </summary>
    public Goal(int ticket, Type goalType, int target, int reward) {
        Ticket = ticket;
        GoalType = goalType;
        Target = target;
        Progress = 0;
        Reward = reward;
    }
}

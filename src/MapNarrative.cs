/*
 * Builds and maintains the campaign map's missions and goals. On Start it decides whether to
 * rebuild the current act's plot. It then fills the player's mission queue from the act's pools,
 * the storyline ticket, the survival types and the special hunt. Queued missions are placed on
 * free, unlocked MapLocation children, after which goals and the cumulative goal are topped up.
 * The queue held by PlayerData.Instance is the shared state, and most helpers walk it by popping
 * each entry and queueing it again, bounded by a count taken before the loop. Selection for popups
 * is kept in this object and reached through the static Instance, which Awake sets and OnDestroy
 * clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class MapNarrative : MonoBehaviour
{
    /// <summary>
    /// Inspector pairing of a mission type with the button that GetMissionButton hands out for it;
    /// storyline types are looked up under Story1 only.
    /// </summary>
    [Serializable]
    public class MissionButton
    {
        public GameObject Button;
        public Mission.Type MissionType = Mission.Type.KillAll;
    }

    public MissionButton[] MissionButtons;
    public GameObject SpecialHuntButton;
    /// <summary>
    /// Upper bound that GenerateGoals fills the player's goal list up to.
    /// </summary>
    public int MaxNumGoals = 4;
    private string _selectedLocationName = string.Empty;
    /// <summary>
    /// Stays -1 until ShowMissionDialogBox records a choice; the Selected* properties index
    /// GameData.Missions with it, so they need a selection first.
    /// </summary>
    private int _selectedMissionIndex = -1;
    /// <summary>
    /// Set in Awake and cleared in OnDestroy, so Instance is null while no map is alive.
    /// </summary>
    private static MapNarrative _instance = null;

    /// <summary>
    /// Every MapLocation under this object, with no level or mission filter.
    /// </summary>
    private MapLocation[] GetLocations()
    {
        return GetComponentsInChildren<MapLocation>();
    }

    /// <summary>
    /// Returns unlocked locations of the given kind, whether or not they already hold a mission;
    /// Any matches every unlocked location.
    /// </summary>
    private MapLocation[] GetLocations(GameData.MissionLocation missionLocation)
    {
        MapLocation[] locs = GetComponentsInChildren<MapLocation>();
        // Sized for the worst case and trimmed by Array.Resize below, so callers get no null slots
        // and an empty array when nothing matches.
        MapLocation[] locations = new MapLocation[locs.Length];
        int index = 0;

        foreach (MapLocation l in locs)
        {
            if (l.Level <= PlayerData.Instance.Level)
            {
                if ((l.Location == missionLocation) || (missionLocation == GameData.MissionLocation.Any))
                {
                    locations[index] = l;
                    index++;
                }
            }
        }

        Array.Resize(ref locations, index);

        return (locations);
    }

    /// <summary>
    /// Same filter as the overload above plus the location must hold no mission, so the result is
    /// exactly where a new mission of that kind may be placed.
    /// </summary>
    private MapLocation[] GetAvailableLocations(GameData.MissionLocation missionLocation)
    {
        MapLocation[] locs = GetComponentsInChildren<MapLocation>();
        MapLocation[] locations = new MapLocation[locs.Length];
        int index = 0;

        foreach (MapLocation l in locs)
        {
            if (!l.HasMission && (l.Level <= PlayerData.Instance.Level))
            {
                if ((l.Location == missionLocation) || (missionLocation == GameData.MissionLocation.Any))
                {
                    locations[index] = l;
                    index++;
                }
            }
        }

        Array.Resize(ref locations, index);

        return (locations);
    }

    /// <summary>
    /// Returns free, unlocked locations that suit at least one queued mission, Any matching every
    /// location. Used by Start to judge whether queued missions could be placed at all.
    /// </summary>
    private MapLocation[] GetAvailableLocationsForQueuedMissions()
    {
        MapLocation[] locs = GetComponentsInChildren<MapLocation>();
        MapLocation[] locations = new MapLocation[locs.Length];
        int index = 0;

        foreach (MapLocation l in locs)
        {
            if (!l.HasMission && (l.Level <= PlayerData.Instance.Level))
            {
                // Re-read for every candidate location; the loop below touches each queued entry
                // at most once per location.
                int numQueued = PlayerData.Instance.GetNumQueuedMissions();
                for (int q = 0; q < numQueued; q++)
                {
                    int missionIndex = PlayerData.Instance.PopMission();
                    // The entry is queued again before it is tested, so breaking out on a match
                    // loses nothing from the queue.
                    PlayerData.Instance.QueueMission(missionIndex);
                    GameData.MissionLocation missionLocation = GetMissionByIndex(missionIndex).Location;

                    if ((l.Location == missionLocation) || (missionLocation == GameData.MissionLocation.Any))
                    {
                        locations[index] = l;
                        index++;
                        break;
                    }
                }

            }
        }

        Array.Resize(ref locations, index);

        return (locations);
    }

    /// <summary>
    /// Checks every location, locked or not, by looking up the mission recorded under the
    /// location's GameObject name; true as soon as one has the given type.
    /// </summary>
    private bool SurvivalIsAssigned(Mission.Type survivalType)
    {
        MapLocation[] locs = GetLocations();

        foreach (MapLocation l in locs)
        {
            if (PlayerData.Instance.HasMission(l.gameObject.name))
            {
                int missionIndex = PlayerData.Instance.GetMission(l.gameObject.name);
                GameData.MissionData mission = GetMissionByIndex(missionIndex);

                if (mission.Type == survivalType)
                {
                    return (true);
                }
            }
        }

        return (false);
    }

    /// <summary>
    /// The special hunt is recognised by the mission index from ShopData, not by type; once the
    /// hunt has been received this always reports false.
    /// </summary>
    private bool SpecialHuntIsAssigned()
    {
        if (PlayerData.Instance.IsSpecialHuntReceived)
        {
            return false;
        }

        MapLocation[] locs = GetLocations();

        foreach (MapLocation l in locs)
        {
            if (PlayerData.Instance.HasMission(l.gameObject.name))
            {
                int missionIndex = PlayerData.Instance.GetMission(l.gameObject.name);

                if (missionIndex == Singleton.ShopData.SpecialHunt.missionIndex)
                {
                    return (true);
                }
            }
        }

        return (false);
    }

    /// <summary>
    /// Places at most one storyline mission (Type &gt;= Story1); the others are queued again.
    /// </summary>
    private void AssignStorylineMissions()
    {
        // Count taken once so each queued entry is popped at most once; after a placement the loop
        // stops and the unvisited entries stay in the queue as they are.
        int num = PlayerData.Instance.GetNumQueuedMissions();
        for (int i = num; i > 0; i--)
        {
            int missionIndex = PlayerData.Instance.PopMission();
            if (GetMissionByIndex(missionIndex).Type >= Mission.Type.Story1)
            {
                MapLocation[] locs = GetAvailableLocations(GetMissionByIndex(missionIndex).Location);
                // With no free location of the right kind, one occupied location is emptied at
                // random, when one exists, so the storyline mission has room.
                if (locs.Length == 0)
                {
                    locs = GetLocations(GetMissionByIndex(missionIndex).Location);
                    if (locs.Length > 0)
                    {
                        int l = UnityEngine.Random.Range(0, locs.Length);
                        // The chosen occupied location is handed to RequeueMission by name and
                        // refreshed with PlotUpdate before the free list is rebuilt.
                        PlayerData.Instance.RequeueMission(locs[l].gameObject.name);
                        locs[l].PlotUpdate(true);

                        Debug.Log("(Plot) Cleanup location " + locs[l].gameObject.name + " for storyline mission!");

                        // Rebuilt rather than reusing the emptied location, so the placement below
                        // only picks a location that now reports no mission.
                        locs = GetAvailableLocations(GetMissionByIndex(missionIndex).Location);
                    }
                }
                if (locs.Length > 0)
                {
                    int l = UnityEngine.Random.Range(0, locs.Length);
                    // The seed is drawn from 0 up to Int32.MaxValue - 1, since the integer
                    // Random.Range excludes its upper bound.
                    PlayerData.Instance.AddMission(locs[l].gameObject.name, missionIndex, UnityEngine.Random.Range(0, Int32.MaxValue));
                    locs[l].PlotUpdate(true);
                    break;
                }
                else
                {
                    // No room even after the clear-out: the storyline mission goes back in the
                    // queue and the walk moves on to the remaining entries.
                    PlayerData.Instance.QueueMission(missionIndex);
                }

            }
            else
            {
                PlayerData.Instance.QueueMission(missionIndex);
            }
        }

    }

    /// <summary>
    /// Places at most one queued mission of the given survival type, the first that has a free
    /// location of its kind; every other popped entry is queued again.
    /// </summary>
    private void AssignSurvivalMission(Mission.Type survivalType)
    {
        int num = PlayerData.Instance.GetNumQueuedMissions();
        for (int i = num; i > 0; i--)
        {
            int missionIndex = PlayerData.Instance.PopMission();

            if (GetMissionByIndex(missionIndex).Type == survivalType)
            {
                MapLocation[] locs = GetAvailableLocations(GetMissionByIndex(missionIndex).Location);
                if (locs.Length > 0)
                {
                    int l = UnityEngine.Random.Range(0, locs.Length);
                    PlayerData.Instance.AddMission(locs[l].gameObject.name, missionIndex, UnityEngine.Random.Range(0, Int32.MaxValue));
                    locs[l].PlotUpdate(true);
                    break;
                }
                else
                {
                    PlayerData.Instance.QueueMission(missionIndex);
                }
            }
            else
            {
                PlayerData.Instance.QueueMission(missionIndex);
            }
        }

    }

    /// <summary>
    /// Places the queued special hunt mission, matched by ShopData's mission index, if a free
    /// location of its kind exists; does nothing once the hunt has been received.
    /// </summary>
    private void AssignSpecialHuntMission()
    {
        if (PlayerData.Instance.IsSpecialHuntReceived)
        {
            return;
        }

        int num = PlayerData.Instance.GetNumQueuedMissions();
        for (int i = num; i > 0; i--)
        {
            int missionIndex = PlayerData.Instance.PopMission();

            if (missionIndex == Singleton.ShopData.SpecialHunt.missionIndex)
            {
                MapLocation[] locs = GetAvailableLocations(GetMissionByIndex(missionIndex).Location);
                if (locs.Length > 0)
                {
                    int l = UnityEngine.Random.Range(0, locs.Length);
                    PlayerData.Instance.AddMission(locs[l].gameObject.name, missionIndex, UnityEngine.Random.Range(0, Int32.MaxValue));
                    locs[l].PlotUpdate(true);
                    break;
                }
                else
                {
                    PlayerData.Instance.QueueMission(missionIndex);
                }
            }
            else
            {
                PlayerData.Instance.QueueMission(missionIndex);
            }
        }
    }

    /// <summary>
    /// Logs the queued mission indices by popping and re-queueing each entry once.
    /// </summary>
    private void PrintQueue(string title)
    {
        int num = PlayerData.Instance.GetNumQueuedMissions();
        string output = title + " : ";
        for (int i = 0; i < num; i++)
        {
            int m = PlayerData.Instance.PopMission();
            output += string.Format("{0} ", m);
            PlayerData.Instance.QueueMission(m);
        }
        Debug.Log(output);
    }
    /// <summary>
    /// Placement order matters: gates and arena survival, the special hunt and the storyline
    /// mission are placed first, so they take locations before regular missions fill what remains.
    /// </summary>
    private void AssignStackedMissions()
    {
        if (!SurvivalIsAssigned(Mission.Type.SurvivalGates))
        {
            AssignSurvivalMission(Mission.Type.SurvivalGates);
        }

        if (!SurvivalIsAssigned(Mission.Type.SurvivalArena))
        {
            AssignSurvivalMission(Mission.Type.SurvivalArena);
        }

        if (!SpecialHuntIsAssigned())
        {
            AssignSpecialHuntMission();
        }

        AssignStorylineMissions();

        int maxMissions = Singleton.GameData.Acts[PlayerData.Instance.Act].MaxMissions;
        // Number of rounds, each placing at most one regular mission. Example: MaxMissions 5, 3
        // regular active and 7 queued give Min(7, 2) = 2 rounds; more active than allowed gives a
        // negative count and no rounds.
        int numAssignedMissions = Mathf.Min(PlayerData.Instance.GetNumQueuedMissions(), maxMissions - PlayerData.Instance.GetNumRegularActiveMissions());
        Debug.Log("Assigning " + numAssignedMissions + " queued mission(s)...");

        for (; numAssignedMissions > 0; numAssignedMissions--)
        {
            Mission.Type rareness = PlayerData.Instance.RarestMissionType;
            int missionIndexToAssign = -1;

            // Попытаемся выбрать самую редкую миссию из возможных.
            int num = PlayerData.Instance.GetNumQueuedMissions();
            for (int i = num; i > 0; i--)
            {
                int missionIndex = PlayerData.Instance.PopMission();
                Mission.Type type = Singleton.GameData.Missions[missionIndex].Type;

                // Survival missions are placed only by AssignSurvivalMission, so they are passed
                // over here.
                if (Mission.IsSurvival(type))
                {
                    PlayerData.Instance.QueueMission(missionIndex);
                    continue;
                }

                // Не допускаем одинаковые индексы.
                if (PlayerData.Instance.HasMission(missionIndex))
                {
                    Debug.Log("Failed to assign mission " + GetMissionByIndex(missionIndex).Descriptor + " (index already in use)");
                    PlayerData.Instance.QueueMission(missionIndex);
                    continue;
                }

                MapLocation[] locations = GetAvailableLocations(GetMissionByIndex(missionIndex).Location);
                if (locations.Length > 0)
                {
                    // The first placeable mission becomes the candidate; a later placeable one
                    // replaces it only if its type equals the rarest type, and the displaced
                    // candidate is queued again. Example with the rarest type being B's: queue [A,
                    // B, C], A held, B replaces A (A requeued), C rejected; B is placed.
                    if ((type == rareness) || (missionIndexToAssign == -1))
                    {
                        if (missionIndexToAssign != -1)
                        {
                            PlayerData.Instance.QueueMission(missionIndexToAssign);
                        }
                        missionIndexToAssign = missionIndex;
                    }
                    else
                    {
                        Debug.Log("Failed to assign mission " + GetMissionByIndex(missionIndex).Descriptor + " (type rareness check)");
                        PlayerData.Instance.QueueMission(missionIndex);
                    }
                }
                else
                {
                    Debug.Log("Failed to assign mission " + GetMissionByIndex(missionIndex).Descriptor + " (no available locations)");
                    PlayerData.Instance.QueueMission(missionIndex);
                }
            }

            if (missionIndexToAssign != -1)
            {
                // Only the index was kept, so its free locations are fetched again; nothing was
                // placed during the walk, so the set is the one seen when it was chosen.
                MapLocation[] locations = GetAvailableLocations(GetMissionByIndex(missionIndexToAssign).Location);
                int l = UnityEngine.Random.Range(0, locations.Length);
                PlayerData.Instance.AddMission(locations[l].gameObject.name, missionIndexToAssign, UnityEngine.Random.Range(0, Int32.MaxValue));
                locations[l].PlotUpdate(true);

                Debug.Log("Assignment successfull: " + GetMissionByIndex(missionIndexToAssign).Descriptor + " to " + locations[l].gameObject.name);
            }
            else
            {
                Debug.LogWarning("Failed to assign any mission from queue!");
                // Nothing changed during this round, so further rounds would find nothing either.
                break;
            }

        }

        Debug.Log(string.Format("Act {0}, max missions {1}, assigned {2}, queued {3}",
            PlayerData.Instance.Act,
            maxMissions,
            PlayerData.Instance.GetNumRegularActiveMissions(),
            PlayerData.Instance.GetNumQueuedMissions()));
    }

    /// <summary>
    /// Drops the first queued mission of the given survival type; entries examined before it are
    /// queued again and the walk ends at the match.
    /// </summary>
    private void RemoveSurvivalFromQueue(Mission.Type survivalType)
    {
        int num = PlayerData.Instance.GetNumQueuedMissions();
        for (int i = num; i > 0; i--)
        {
            int missionIndex = PlayerData.Instance.PopMission();

            if (GetMissionByIndex(missionIndex).Type == survivalType)
            {
                break;
            }

            PlayerData.Instance.QueueMission(missionIndex);
        }
    }

    /// <summary>
    /// Every examined entry, including the match, is queued again, so only the answer comes out of
    /// this walk.
    /// </summary>
    private bool SurvivalIsQueued(Mission.Type survivalType)
    {
        int num = PlayerData.Instance.GetNumQueuedMissions();
        for (int i = num; i > 0; i--)
        {
            int missionIndex = PlayerData.Instance.PopMission();

            if (GetMissionByIndex(missionIndex).Type == survivalType)
            {
                PlayerData.Instance.QueueMission(missionIndex);
                return (true);
            }

            PlayerData.Instance.QueueMission(missionIndex);
        }

        return (false);
    }

    /// <summary>
    /// True when game data defines any survival mission at all; player level is not considered
    /// here.
    /// </summary>
    private bool SurvivalIsEnabled()
    {
        int maxMissionIndex = GetMaxMissionIndex();
        for (int i = 0; i <= maxMissionIndex; i++)
        {
            if (Mission.IsSurvival(GetMissionByIndex(i).Type))
            {
                return true;
            }
        }

        return false;
    }

    private bool SpecialHuntIsQueued()
    {
        if (PlayerData.Instance.IsSpecialHuntReceived)
        {
            return false;
        }

        int num = PlayerData.Instance.GetNumQueuedMissions();
        for (int i = num; i > 0; i--)
        {
            int missionIndex = PlayerData.Instance.PopMission();

            if (missionIndex == Singleton.ShopData.SpecialHunt.missionIndex)
            {
                PlayerData.Instance.QueueMission(missionIndex);
                return (true);
            }

            PlayerData.Instance.QueueMission(missionIndex);
        }

        return (false);
    }

    /// <summary>
    /// Needs the hunt not yet received and ShopData's mission index inside the range checked below.
    /// </summary>
    private bool SpecialHuntIsEnabled()
    {
        if (PlayerData.Instance.IsSpecialHuntReceived)
        {
            return false;
        }

        int maxMissionIndex = GetMaxMissionIndex();
        if ((Singleton.ShopData.SpecialHunt.missionIndex >= 0) && (Singleton.ShopData.SpecialHunt.missionIndex < maxMissionIndex))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Queues every mission of the given survival type whose MinLevel to MaxLevel range, inclusive
    /// at both ends, contains the player's level, then tries to place one; the rest stay queued.
    /// </summary>
    private void GenerateSurvival(Mission.Type survivalType)
    {
        GameData.Act act = Singleton.GameData.Acts[PlayerData.Instance.Act];
        int maxMissionIndex = GetMaxMissionIndex();
        for (int i = 0; i <= maxMissionIndex; i++)
        {
            GameData.MissionData mission = GetMissionByIndex(i);
            if ((mission.Type == survivalType)
                && (Singleton.PlayerData.Level >= mission.MinLevel)
                && (Singleton.PlayerData.Level <= mission.MaxLevel)
                )
            {
                PlayerData.Instance.QueueMission(i);
            }
        }

        AssignSurvivalMission(survivalType);
    }

    private void GenerateSpecialHunt()
    {
        int maxMissionIndex = GetMaxMissionIndex();
        int missionIndex = Singleton.ShopData.SpecialHunt.missionIndex;
        // Not queued when a location already holds this mission index.
        if ((missionIndex >= 0) && (missionIndex < maxMissionIndex) && (!PlayerData.Instance.HasMission(missionIndex)))
        {
            PlayerData.Instance.QueueMission(missionIndex);
        }

        AssignSpecialHuntMission();
    }

    /// <summary>
    /// The storyline ticket maps to a mission type counted up from Story1, so ticket 2 means Story1 +
    /// 2.
    /// </summary>
    private void GenerateStoryline()
    {
        // Only while storyline chapters remain; a ticket equal to or past the length queues
        // nothing.
        if (PlayerData.Instance.StorylineTicket < Singleton.GameData.GetStorylineLength())
        {
            Mission.Type first = Mission.Type.Story1;
            Mission.Type missionType = first + PlayerData.Instance.StorylineTicket;

            // Reverse search to prefer last redefined mission
            int missionIndex = -1;
            for (int i = Singleton.GameData.Missions.Length - 1; i >= 0; i--)
            {
                if (Singleton.GameData.Missions[i].Type == missionType)
                {
                    missionIndex = i;
                    break;
                }
            }

            // Skipped when no mission has the wanted type or one with that index is already
            // active.
            if ((missionIndex >= 0) && (!PlayerData.Instance.HasMission(missionIndex)))
            {
                PlayerData.Instance.QueueMission(missionIndex);
            }
        }
    }

    /// <summary>
    /// For each pool entry of the current act, gathers missions that are neither queued nor locked,
    /// fit the player's level, match the pool's type and difficulty and are not storyline types,
    /// then queues one of them.
    /// </summary>
    private void GenerateMissionPool()
    {
        GameData.Act act = Singleton.GameData.Acts[PlayerData.Instance.Act];

        for (int p = 0; p < act.PoolData.Length; p++)
        {
            GameData.PoolData pool = act.PoolData[p];

            List<int> indices = new List<int>();

            for (int i = 0; i < Singleton.GameData.Missions.Length; i++)
            {
                if (!PlayerData.Instance.IsMissionQueued(i) && !PlayerData.Instance.IsMissionLocked(i))
                {
                    GameData.MissionData mission = Singleton.GameData.Missions[i];

                    if ((Singleton.PlayerData.Level >= mission.MinLevel)
                        && (Singleton.PlayerData.Level <= mission.MaxLevel)
                        && (mission.Type == pool.Type)
                        && (mission.Difficulty == pool.Difficulty)
                        && (mission.Type < Mission.Type.Story1))
                    {
                        indices.Add(i);
                    }
                }
            }

            if (indices.Count > 0)
            {
                // Select least rear location
                int index = indices[0];
                // Keeps the candidate with the lowest rareness; the strict comparison keeps the
                // earlier index on ties. Example: indices [3, 7, 9] with 0.5, 0.2, 0.2 pick 7.
                float minRareness = PlayerData.Instance.GetQueuedLocationRarenessForMission(index);
                for (int i = 1; i < indices.Count; i++)
                {
                    float curRareness = PlayerData.Instance.GetQueuedLocationRarenessForMission(indices[i]);
                    if (curRareness < minRareness)
                    {
                        index = indices[i];
                        minRareness = curRareness;
                    }
                }

                PlayerData.Instance.QueueMission(index, true);
            }
        }
    }

    /// <summary>
    /// Rebuilds the act when starting fresh (continueCurrentAct false) or when the queue is empty:
    /// wipes missions and queue only when starting fresh, refreshes every location, selects the act
    /// whose Story equals the storyline ticket, and may regenerate the pool. The storyline mission
    /// and all stacked placements follow in either case.
    /// </summary>
    private void GeneratePlot(bool continueCurrentAct)
    {
        // Both flags are read before any cleanup, so they describe the state on entry.
        bool needToGenerateMissions = (PlayerData.Instance.GetNumQueuedMissions() == 0);
        bool needToInitMissionPool = !PlayerData.Instance.IsUpToDate;

        if (!continueCurrentAct || needToGenerateMissions)
        {
            if (!continueCurrentAct)
            {
                PlayerData.Instance.CleanupActiveMissions();
                PlayerData.Instance.CleanupQueue();
            }

            MapLocation[] locs = GetLocations();
            foreach (MapLocation l in locs)
            {
                l.PlotUpdate(true);
            }

            int index = 0;
            foreach (GameData.Act act in Singleton.GameData.Acts)
            {
                if (act.Story == PlayerData.Instance.StorylineTicket)
                {
                    // If no act matches the ticket, Act keeps its previous value and no pool is
                    // generated.
                    PlayerData.Instance.Act = index;

                    // Change level or reset act
                    if ((Singleton.PlayerData.StorylineProgress == 0 && (!continueCurrentAct || needToInitMissionPool))
                        || (PlayerData.Instance.StorylineTicket == Singleton.GameData.GetStorylineLength()))
                    {
                        GenerateMissionPool();
                    }

                    break;
                }

                index++;
            }
        }

        // Start next chapter
        if (PlayerData.Instance.IsReadyForStorylineMission())
        {
            GenerateStoryline();
        }

        AssignStackedMissions();
    }

    /// <summary>
    /// Returns the first pending ticket whose goal type the player does not currently hold, or -1
    /// when every pending ticket would duplicate a held goal or none are pending.
    /// </summary>
    private int GetPendingTicketReadyToUse()
    {
        for (int i = 0; i < PlayerData.Instance.NumPendingTickets; i++)
        {
            int pendingTicket = PlayerData.Instance.GetPendingTicket(i);
            GameData.GoalData goalData = Singleton.GameData.Goals[pendingTicket];

            // Non-existent goal - just use it
            if (!PlayerData.Instance.HasGoal(goalData.Type))
            {
                return pendingTicket;
            }
        }

        return -1;
    }

    /// <summary>
    /// Fills goals up to MaxNumGoals. Pending tickets are used first; fresh tickets come next, and
    /// a fresh ticket whose goal type is already held is parked as pending instead of being
    /// dropped, so a later call can use it.
    /// </summary>
    private void GenerateGoals()
    {
        // Prefer pending tickets
        while (PlayerData.Instance.GetNumGoals() < MaxNumGoals)
        {
            int pendingTicket = GetPendingTicketReadyToUse();
            if (pendingTicket == -1)
            {
                // break cycle if no pendingticket available for use
                break;
            }

            GameData.GoalData goalData = Singleton.GameData.Goals[pendingTicket];
            PlayerData.Instance.AddGoal(goalData.Generate(pendingTicket));
            // Removed once used, so the same ticket is not turned into a goal twice.
            PlayerData.Instance.RemovePendingTicket(pendingTicket);

            Debug.Log("New goal: " + goalData.Type + " Total goals: " + PlayerData.Instance.GetNumGoals());
        }

        // Finish the rest goals
        while (
            (PlayerData.Instance.GetNumGoals() < MaxNumGoals)
            && (PlayerData.Instance.Ticket < Singleton.GameData.Goals.Length)
            )
        {
            GameData.GoalData goalData = Singleton.GameData.Goals[PlayerData.Instance.Ticket];
            if (!PlayerData.Instance.HasGoal(goalData.Type))
            {
                PlayerData.Instance.AddGoal(goalData.Generate(PlayerData.Instance.Ticket));
                // Ticket advances in both branches, so this loop always ends by reaching
                // Goals.Length or MaxNumGoals.
                PlayerData.Instance.Ticket++;

                Debug.Log("New goal: " + goalData.Type + " Total goals: " + PlayerData.Instance.GetNumGoals());
            }
            else
            {
                Debug.Log("Pending ticket: " + PlayerData.Instance.Ticket + "(goal: " + goalData.Type + ")");

                PlayerData.Instance.AddPendingTicket(PlayerData.Instance.Ticket);
                PlayerData.Instance.Ticket++;
            }
        }

        // Refreshes the player info display when a CommonGUI child exists.
        CommonGUI cgui = GetComponentInChildren<CommonGUI>();
        if (cgui)
        {
            cgui.SendMessage("UpdatePlayerInfo");
        }
    }

    private void GenerateCumulativeGoal()
    {
        // The unconditional break makes this a single step: at most one cumulative goal is set and
        // the ticket advances by one per call.
        while (PlayerData.Instance.CumulativeTicket < Singleton.GameData.CumulativeGoals.Length)
        {
            GameData.CumulativeGoalData goalData = Singleton.GameData.CumulativeGoals[PlayerData.Instance.CumulativeTicket];
            PlayerData.Instance.SetCumulativeGoal(goalData.Generate());
            PlayerData.Instance.CumulativeTicket++;
            break;
        }

        CommonGUI cgui = GetComponentInChildren<CommonGUI>();
        if (cgui)
        {
            cgui.SendMessage("UpdatePlayerInfo");
        }
    }

    void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// Works out whether the plot must be rebuilt, then tops up survival, special hunt and
    /// storyline missions, places queued ones, and generates goals. The checks run in this order
    /// because GeneratePlot may change the act, queue and active missions the later checks read.
    /// </summary>
    void Start()
    {
        // Taken before any generation, so it reflects the saved queue and map.
        MapLocation[] locationsForQueuedMissions = GetAvailableLocationsForQueuedMissions();
        bool notUpToDate = !PlayerData.Instance.IsUpToDate;
        bool noAct = PlayerData.Instance.Act == -1;
        // Example: current act has Story 2 while the storyline ticket is 3, so the act is outdated
        // and GeneratePlot is called with continueCurrentAct false.
        bool actIsOutdated = !noAct && (Singleton.GameData.Acts[PlayerData.Instance.Act].Story < PlayerData.Instance.StorylineTicket);
        bool needToAssignQueued = (PlayerData.Instance.GetNumQueuedMissions() > 0) && (locationsForQueuedMissions.Length > 0);
        bool noMissions = !actIsOutdated && (PlayerData.Instance.GetNumQueuedMissions() == 0) && (PlayerData.Instance.GetNumRegularActiveMissions() == 0);

        if ((PlayerData.Instance.Act >= 0) && (PlayerData.Instance.Act < Singleton.GameData.Acts.Length))
        {
            int maxMissions = Singleton.GameData.Acts[PlayerData.Instance.Act].MaxMissions;
            // With a valid act this replaces the earlier value: placement is wanted whenever
            // regular active missions are below the act's MaxMissions, whatever the queue holds.
            needToAssignQueued = PlayerData.Instance.GetNumRegularActiveMissions() < maxMissions;
        }

        bool continueCurrentAct = false;
        if (!noAct && !actIsOutdated)
        {
            continueCurrentAct = true;
        }

        bool needToUpdatePlot = false;
        if (notUpToDate || noAct || actIsOutdated || needToAssignQueued || noMissions)
        {
            GeneratePlot(continueCurrentAct);
            PlayerData.Instance.IsUpToDate = true;
            needToUpdatePlot = true;
        }

        // Runs whether or not the plot was rebuilt, so a missing survival mission is regenerated
        // each time the map starts.
        if (!SurvivalIsAssigned(Mission.Type.SurvivalGates) && SurvivalIsEnabled())
        {
            GenerateSurvival(Mission.Type.SurvivalGates);
        }

        if (!SurvivalIsAssigned(Mission.Type.SurvivalArena) && SurvivalIsEnabled())
        {
            GenerateSurvival(Mission.Type.SurvivalArena);
        }

        // Generated only when the hunt is neither on the map nor in the queue.
        if (!SpecialHuntIsAssigned() && !SpecialHuntIsQueued() && SpecialHuntIsEnabled())
        {
            GenerateSpecialHunt();
        }

        if (PlayerData.Instance.IsReadyForStorylineMission())
        {
            GenerateStoryline();
            AssignStorylineMissions();
        }

        bool needToAssignMissions = PlayerData.Instance.GetNumQueuedMissions() > 0;
        // GeneratePlot already ends with AssignStackedMissions, so this runs only when the plot
        // was left alone.
        if (!needToUpdatePlot && needToAssignQueued && needToAssignMissions)
        {
            int missionsBefore = PlayerData.Instance.GetNumQueuedMissions();
            AssignStackedMissions();
            int missionsAfter = PlayerData.Instance.GetNumQueuedMissions();
            Debug.Log("Assigned " + (missionsBefore - missionsAfter) + " queued missions.");
        }

        bool needToGenerateGoals = (PlayerData.Instance.GetNumGoals() <= MaxNumGoals) && (PlayerData.Instance.Ticket < Singleton.GameData.Goals.Length);
        if (noAct || needToGenerateGoals)
        {
            GenerateGoals();
        }

        bool needToGenerateCumulativeGoal = !PlayerData.Instance.HasCumulativeGoal() && (PlayerData.Instance.CumulativeTicket < Singleton.GameData.CumulativeGoals.Length);
        if (noAct || needToGenerateCumulativeGoal)
        {
            GenerateCumulativeGoal();
        }

        Debug.Log(
            string.Format(
            "LEVEL: {0}, XP:{1}, NEXT:{2}, STORYLINE: {3}",
                PlayerData.Instance.Level,
                PlayerData.Instance.XP,
                PlayerData.Instance.NextLevelXP,
                PlayerData.Instance.StorylineTicket)
            );
    }

    void OnDestroy()
    {
        _instance = null;
    }

    /// <summary>
    /// Last valid mission index; -1 for an empty table, so the inclusive loops above run zero
    /// times.
    /// </summary>
    public int GetMaxMissionIndex()
    {
        return Singleton.GameData.Missions.Length - 1;
    }

    public GameData.MissionData GetMissionByIndex(int missionIndex)
    {
        return Singleton.GameData.Missions[missionIndex];
    }

    /// <summary>
    /// An unreceived special hunt gets its own button; every other mission is looked up by type.
    /// </summary>
    public GameObject GetMissionButton(int missionIndex)
    {
        if (!PlayerData.Instance.IsSpecialHuntReceived && (missionIndex == Singleton.ShopData.SpecialHunt.missionIndex))
        {
            return (SpecialHuntButton);
        }

        Mission.Type missionType = GetMissionByIndex(missionIndex).Type;

        return GetMissionButton(missionType);
    }

    /// <summary>
    /// Storyline types all use the Story1 entry; null when no MissionButton is configured for the
    /// type.
    /// </summary>
    public GameObject GetMissionButton(Mission.Type missionType)
    {
        if (Mission.IsStorylineMission(missionType))
        {
            missionType = Mission.Type.Story1;
        }

        foreach (MissionButton mbtn in MissionButtons)
        {
            if (mbtn.MissionType == missionType)
            {
                return mbtn.Button;
            }
        }

        return (null);
    }

    public Mission.Difficulty SelectedMissionDifficulty
    {
        // Difficulty and descriptor are looked up by location name, so they follow the location
        // recorded by ShowMissionDialogBox.
        get { return Singleton.PlayerData.GetMissionDifficulty(_selectedLocationName); }
    }

    public int SelectedMissionIndex
    {
        get
        {
            return _selectedMissionIndex;
        }
    }

    public GameData.MissionData SelectedMission
    {
        get
        {
            return GetMissionByIndex(_selectedMissionIndex);
        }
    }

    public GameData.MissionDescription SelectedMissionDescription
    {
        get
        {
            string descriptor = Singleton.PlayerData.GetMissionDescriptor(_selectedLocationName);
            return Singleton.GameData.GetMissionDescription(descriptor, _selectedMissionIndex);
        }
    }

    public GameData.SceneData SelectedMissionSceneDescription
    {
        get
        {
            return Singleton.GameData.GetMissionSceneDescription(_selectedMissionIndex);
        }
    }

    public string SelectedLocation
    {
        get { return _selectedLocationName; }
    }

    /// <summary>
    /// Records the selection before any popup opens, since popups receive this object and read the
    /// Selected* properties. Popup priority: locked storyline, critical infection for non-storyline
    /// missions, unreceived special hunt, then plain mission info. Example: progress 2 against
    /// Required 3 shows the locked popup.
    /// </summary>
    public void ShowMissionDialogBox(MapLocation location, int missionIndex)
    {
        // BroadcastMessage reaches this GameObject and all of its children.
        BroadcastMessage("RollupAllGoals");

        _selectedLocationName = location.gameObject.name;
        _selectedMissionIndex = missionIndex;

        GameData.MissionData mission = GetMissionByIndex(missionIndex);
        bool storyline = Mission.IsStorylineMission(mission.Type);
        if (storyline && (Singleton.PlayerData.StorylineProgress < Singleton.GameData.Acts[Singleton.PlayerData.Act].Required))
        {
            Debug.Log(string.Format(
                "Storyline mission #{0} is locked; it is required {1} missions to complete while player has only {2}",
                Singleton.PlayerData.StorylineTicket,
                Singleton.GameData.Acts[Singleton.PlayerData.Act].Required,
                Singleton.PlayerData.StorylineProgress
                )
                );

            Singleton.UI.PopupManager.ShowMissionLockedPopup(this, location);
        }
        else if (Singleton.GameData.InfectionLevel.Enabled &&
                Singleton.GameData.InfectionLevel.ZombieBombEnabled &&
                Singleton.PlayerData.IsInfectionLevelCritical() &&
                !storyline)
        {
            Singleton.UI.PopupManager.ShowInfectionLevelPopup(this, location);
        }
        else if (!Singleton.PlayerData.IsSpecialHuntReceived && (missionIndex == Singleton.ShopData.SpecialHunt.missionIndex))
        {
            Singleton.UI.PopupManager.ShowSpecialHuntPopup(this, location);
        }
        else
        {
            Singleton.UI.PopupManager.ShowMissionInfoPopup(this, location);
        }
    }

    public static MapNarrative Instance
    {
        get { return _instance; }
    }
}

/*
 * Keeps the player's saved progress and exposes it to the rest of the game: currencies, XP and
 * level, weapons, consumables, active and queued missions, goals, tickets, offers, infection level
 * and analytics events. Awake loads a Data object from an XML save file, or builds a starting
 * profile, then saves it and subscribes to game events that feed statistics and per-mission goal
 * progress. Almost every mutator only sets the _flush dirty flag, and Update writes the file on a
 * later frame when saving is allowed. Hard currency is split across several pools and, through the
 * currency manager, an external wallet.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zenmetor.RuntimeDataProtection;
using Zenmetor.Services;
using UnityEngine;
using Random = UnityEngine.Random;

public class PlayerData : MonoBehaviourAndLog
{
	/// <summary>
	/// When false, Update neither decays infection nor saves, unless SaveOnce has requested a
	/// single save.
	/// </summary>
	private bool _updateAllowed = true;
	private bool _saveOnce;
	/// <summary>
	/// Dirty flag set by most mutators; Update clears it and writes the file. Setters that skip it
	/// (CheatHardCurrency, InfectionLevel, LastPlayedMissionIndex and others) are persisted only by
	/// the next save that something else triggers.
	/// </summary>
	private bool _flush;

	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so it is null before the component wakes and after it
	/// is destroyed.
	/// </summary>
	private static PlayerData _instance = null;

	public static UnityEngine.Object saveLock = new UnityEngine.Object();

	private ICurrencyManager currencyManager;

	private Data _data = new Data();
	/// <summary>
	/// Static, so these counters are kept across PlayerData instances. Because the type is a
	/// struct, code here assigns its fields through the static field directly.
	/// </summary>
	private static SessionStatistics _session = new SessionStatistics(true);
	private MissionStatistics _missionStatistics = new MissionStatistics();

	/// <summary>
	/// Goal progress gathered during the current mission. It is not part of the save;
	/// ApplyLocalProgress merges it into the saved goals when a mission completes.
	/// </summary>
	private Dictionary<Goal.Type, int> _missionProgress = new Dictionary<Goal.Type, int>();

    private string _currentLocation = string.Empty;

    public String startFrom = string.Empty;
    
    public bool UpdateAllowed
    {
        get { return _updateAllowed;  }
        set { _updateAllowed = value; }
    }

    public void SaveOnce()
    {
        _saveOnce = true;
    }

	public static PlayerData Instance
	{
		get { return _instance; }
	}

    public bool IsUpToDate
    {
        // The saved hash is compared with the hash of the loaded game data; on a mismatch Load
        // discards active and queued missions.
        get { return _data.GameDataHashCode == Singleton.GameData.GameDataHashCode; }
        set
        {
            // True stamps the current game-data hash and false stores 0, which marks the save as
            // outdated on the next load.
            if (value) _data.GameDataHashCode = Singleton.GameData.GameDataHashCode;
            else _data.GameDataHashCode = 0;
            _flush = true;
        }
    }

	public int HardCurrency
	{
		get { return currencyManager.HardCurrency; }
	}

	public int TutorialHardCurrency
	{
		get { return currencyManager.TutorialHardCurrency;  }
		set
		{
			// The value before and after is the combined hard-currency total, so listeners see the
			// change in the total.
			int valueBefore = HardCurrency;
			currencyManager.TutorialHardCurrency = value;
			OnHardCurrencyChanged(valueBefore, HardCurrency);
			_flush = true;
		}
	}

	public int CheatHardCurrency
	{
		get { return currencyManager.CheatHardCurrency; }
		set
		{
			int valueBefore = HardCurrency;
			currencyManager.CheatHardCurrency = value;
			OnHardCurrencyChanged(valueBefore, HardCurrency);
		}
	}

	public int SoftCurrency
	{
		get { return _data.SoftCurrency; }
	}

	/// <summary>
	/// Positive or zero means the player can afford the amount; an unknown currency name returns
	/// -1, so IsEnoughMoney reports false for it.
	/// </summary>
	public int MoneyDelta(string currency, int money)
	{
		if (currency == "hard") return HardCurrency - money;
		if (currency == "soft") return SoftCurrency - money;
		return -1;
	}

	public bool IsEnoughMoney(String currency, int money)
	{
		return MoneyDelta(currency, money) >= 0;
	}

	/// <summary>
	/// Returns false without charging for an unknown currency or when the balance would drop below
	/// zero. Example: hard balance 5, price 7 gives 5 + (-7) = -2, so no debit.
	/// </summary>
	public bool PurchaseItem(String currency, int price, string description)
	{
		int delta = -price;

		switch (currency)
		{
			case "hard":
				if (HardCurrency + delta >= 0)
				{
					ChangeHardCurrency(delta, "DEBIT_IN_APP_PURCHASE", description);

					return true;
				}
				else return false;
			case "soft":
				if (SoftCurrency + delta >= 0)
				{
					ChangeSoftCurrency(delta, "DEBIT_SC", description);

					return true;
				}
				else return false;
		}
		return false;
	}

    public void ChangeHardCurrency(int amount, String type, string description)
    {
		// The total is read before and after the manager call so OnHardCurrencyChanged gets both
		// values, whichever pools the manager changed.
		int valueBefore = HardCurrency;

		currencyManager.ChangeHardCurrency(amount, type, description);

		OnHardCurrencyChanged(valueBefore, HardCurrency);

		_flush = true;
    }

    public void ChangeSoftCurrency(int amount, String type, string description)
    {
		int valueBefore = SoftCurrency;

		// With the wallet manager, a null type updates only the local soft balance and is not sent
		// to the wallet.
		currencyManager.ChangeSoftCurrency(amount, type, description);

		OnSoftCurrencyChanged(valueBefore, SoftCurrency);

		_flush = true;
    }

	/// <summary>
	/// The setter clamps to [0, MaxPlayerXP]. If the level rises it marks a level-up in progress,
	/// grants that level's soft-currency reward, logs analytics and resets LevelTime and
	/// InfectionLevel. It then flags a save and raises OnXPChanged.
	/// </summary>
	public int XP
	{
		get { return _data.Xp; }
		set
		{
			int _xp = _data.Xp;
			// Read before the store; Level returns the cached value, so this is the level for the
			// old XP.
			int lvlBefore = Level;
			_data.Xp = Mathf.Clamp(value, 0, Singleton.GameData.MaxPlayerXP);
            
            // Refreshes the cache that Level reads; any code that writes _data.Xp directly would
            // leave the cache stale.
            currLevel = GetLevel(_data.Xp);

            if (lvlBefore < currLevel)
            {
                _data.LevelUpState = (int)LevelUpStates.UpgradeInProgress;

                _session.Level = currLevel;

                // Only the reward of the final level is granted, even when one XP change skips
                // several levels. The null type keeps it out of the wallet mirror.
                ChangeSoftCurrency(Singleton.GameData.GetPlayerLevelData(currLevel).LevelUpSC, null, null);
                GameAnalytics.LogLevelAchieved(Level, _data.SoftCurrency, _data.HardCurrency); 
                GameAnalytics.LogLevelTime(Level, _data.LevelTime); 
                _data.LevelTime = 0;
                _data.InfectionLevel = 0;
            }
			_flush = true;
            
            Debug.Log("XP earned:" + (_data.Xp - _xp));

            OnXPChanged(_xp, _data.Xp);
		}
	}

	/// <summary>
	/// -1 means not yet computed; the Level getter fills it on first read.
	/// </summary>
	private int currLevel = -1;

	public int Level
	{
		get
		{
            return currLevel != -1 ? currLevel : currLevel = GetLevel(XP);
		}
	}

	public int NextLevelXP
	{
		get { return GetLevelXP(Level + 1); }
	}

	public int PrevLevelXP
	{
		get { return GetLevelXP(Level - 1); }
	}

	public int CurrLevelXP
	{
		get { return GetLevelXP(Level); }
	}

	/// <summary>
	/// Total XP needed to reach a level: the sum of PlayerLevels[level-1] down to PlayerLevels[1],
	/// so index 0 is never added. Example with NextLevelXP of 100 at [1] and 200 at [2]: level 3
	/// gives 200 + 100 = 300. Levels above MaxPlayerLevel return int.MaxValue, so NextLevelXP at
	/// the cap is unreachable.
	/// </summary>
	public int GetLevelXP(int level)
	{
		if (level > Singleton.GameData.MaxPlayerLevel) return int.MaxValue;

		int levelXP = 0;

		level--;

		for (; level > 0; level--)
			levelXP += Singleton.GameData.PlayerLevels[level].NextLevelXP;

		return levelXP;
	}

	/// <summary>
	/// Walks the table, adding each level's NextLevelXP while xp is at least the running total. It
	/// returns the level before the first threshold xp falls short of, or MaxPlayerLevel if it
	/// never does. With [0]=0, [1]=100, [2]=200 and xp 150, the running total goes 0, 100, 300, and
	/// at lvl 3 150 &lt; 300 returns 2. PlayerLevels must have at least MaxPlayerLevel + 1 entries.
	/// </summary>
	public int GetLevel(int xp)
	{
		int maxLevel = Singleton.GameData.MaxPlayerLevel;
		int levelXP = 0;

		for (int lvl = 0; lvl <= maxLevel; lvl++)
		{
			var levelData = Singleton.GameData.PlayerLevels[lvl];
			if (xp >= levelXP)
				levelXP += levelData.NextLevelXP;
			else return lvl - 1;
		}
		return maxLevel;
	}

    public int LevelUpState
    {
        get { return _data.LevelUpState; }
        set
        {
            _data.LevelUpState = value;
            _flush = true;
        }
    }

	public bool HasWeapon(string item)
	{
		return _data.Weapons.ContainsKey(item);
	}

	public void AddWeapon(string item)
	{
		// Owning a weapon is only key presence; the stored count stays 1 and a second add changes
		// nothing but the dirty flag.
		if (!_data.Weapons.ContainsKey(item))
			_data.Weapons.Add(item, 1);

		_flush = true;
	}

	public Slots RecentlyEquipped
	{
        get { return _data.RecentlyEquipped; }
        set { _data.RecentlyEquipped = value; }
	}

    public delegate void OnWeaponEquippedDelegate(string item);
    /// <summary>
    /// Starts as an empty lambda, so it can be invoked without a null check.
    /// </summary>
    public OnWeaponEquippedDelegate OnWeaponEquipped = (item) => { };


	public void EquipWeapon(Slots slot, string weapon)
	{
		// Weapons the player does not own are ignored silently, with no event and no save.
		if (!HasWeapon(weapon)) return;

		_data.EquippedWeapons[slot] = weapon;
        _data.RecentlyEquipped = slot;

        OnWeaponEquipped(weapon);

		_flush = true;
	}

	public bool IsEquipped(Slots slot, string item)
	{
		return _data.EquippedWeapons.ContainsKey(slot) && _data.EquippedWeapons[slot] == item;
	}

	public string GetEquippedItem(Slots slot)
	{
		if (!_data.EquippedWeapons.ContainsKey(slot)) return null;
		return _data.EquippedWeapons[slot];
	}

	public void AddConsumable(string item, int count)
	{
		if (_data.Consumables.ContainsKey(item))
			_data.Consumables[item] += count;
		else _data.Consumables.Add(item, count);
		_flush = true;
	}

	/// <summary>
	/// Clamps at zero. Example: 2 held and delta -5 stores 0, not -3.
	/// </summary>
	public void ChangeConsumableCount(string item, int delta)
	{
		int v = GetConsumableCount(item);
		v = v + delta;
		if (v < 0)
			v = 0;
		SetConsumableCount(item, v);
	}

	public void SetConsumableCount(string item, int count)
	{
		if (_data.Consumables.ContainsKey(item))
			_data.Consumables[item] = count;
		else _data.Consumables.Add(item, count);
		_flush = true;
	}

	public int GetConsumableCount(string item)
	{
		return _data.Consumables.ContainsKey(item) ? _data.Consumables[item] : 0;
	}

	/// <summary>
	/// Returns the saved dictionary itself, so changes made through it bypass the dirty flag.
	/// </summary>
	public XmlDictionary<string, int> GetConsumables()
	{
		return _data.Consumables;
	}


	public int GetNumQueuedMissions()
	{
		return _data.QueuedMissions.Count;
	}

	/// <summary>
	/// First in, first out; returns -1 when the queue is empty.
	/// </summary>
	public int PopMission()
	{
		if (GetNumQueuedMissions() > 0)
		{
			int dstMissionIndex = _data.QueuedMissions[0];
			_data.QueuedMissions.RemoveAt(0);
			_flush = true;
			return dstMissionIndex;
		}
		return -1;
	}

	public void QueueMission(int missionIndex, bool shuffle = false)
	{
		if (shuffle && _data.QueuedMissions.Count > 0)
		{
			// The upper bound of Unity's integer Random.Range is exclusive, so a shuffled mission
			// goes before some existing entry and is never placed last.
			int i = UnityEngine.Random.Range(0, _data.QueuedMissions.Count);
			_data.QueuedMissions.Insert(i, missionIndex);
		}
		else
		{
			_data.QueuedMissions.Add(missionIndex);
		}

		_flush = true;
	}

	public bool IsMissionQueued(int missionIndex)
	{
		foreach(int index in _data.QueuedMissions)
			if (index == missionIndex)
				return true;

		return false;
	}

	/// <summary>
	/// Share of queued missions whose location matches this mission's. Example: 2 matching out of 8
	/// queued gives 0.25. With an empty queue the float division is 0/0 and gives NaN.
	/// </summary>
	public float GetQueuedLocationRarenessForMission(int missionIndex)
	{
		var missionLocation = Singleton.GameData.Missions[missionIndex].Location;

		var count = 0;
		foreach (int index in _data.QueuedMissions)
		{
			var tmpMissionLocation = Singleton.GameData.Missions[index].Location;
			if (tmpMissionLocation == missionLocation)
				count++;
		}

		var p = (float)count / _data.QueuedMissions.Count;

		return p;
	}

	public void CleanupQueue()
	{
		_data.QueuedMissions.Clear();
		_flush = true;
	}

    public bool IsAchievementCompleted(GameData.AchievementData achievement)
    {
        return _data.Achievements.Contains(achievement.Id);
    }

    public void CompleteAchievement(GameData.AchievementData achievement)
    {
        _data.Achievements.Add(achievement.Id);
        _flush = true;
    }

    public int LastStartedLimitedTimeOfferVersion
    {
        get { return _data.LastStartedLimitedTimeOfferVersion; }
        set
        {
            _data.LastStartedLimitedTimeOfferVersion = value;
            _flush = true;
        }
    }

    public bool IsLimitedTimeOfferReceived
    {
        get { return _data.IsLimitedTimeOfferReceived; }
        set 
        {
            _data.IsLimitedTimeOfferReceived = value;
            _flush = true;
        }
    }

    public bool IsLimitedTimeOfferPopupShown
	{
		get { return _data.IsLimitedTimeOfferPopupShown; }
		set
		{
			_data.IsLimitedTimeOfferPopupShown = value;
			_flush = true;
		}
	}

    public DateTime LimitedTimeOfferStartTime
    {
        get { return _data.LimitedTimeOfferStartTime; }
        set
        {
            _data.LimitedTimeOfferStartTime = value;
            _flush = true;
        }
    }

	public int TutorialAnalyticsStep
	{
		get { return _data.TutorialAnalyticsStep;  }
		set
		{
			_data.TutorialAnalyticsStep = value;
			_flush = true;
		}
	}

	public bool FacebookLoggedInOnce
	{
		get { return _data.FacebookLoggedInOnce; }
		set
		{
			_data.FacebookLoggedInOnce = value;
			_flush = true;
		}
	}

    public int LastStartedSpecialHuntVersion
    {
        get { return _data.LastStartedSpecialHuntVersion; }
        set
        {
            _data.LastStartedSpecialHuntVersion = value;
            _flush = true;
        }
    }

    private bool _isSpecialHuntPlayed;
    public bool IsSpecialHuntPlayed
    {
        get { return _isSpecialHuntPlayed; }
        set { _isSpecialHuntPlayed = value; }
    }

    public bool IsSpecialHuntReceived
    {
        get { return _data.IsSpecialHuntReceived; }
        set
        {
            _data.IsSpecialHuntReceived = value;
            _flush = true;
        }
    }

    public DateTime SpecialHuntStartTime
    {
        get { return _data.SpecialHuntStartTime; }
        set
        {
            _data.SpecialHuntStartTime = value;
            _flush = true;
        }
    }

	public int TutorialState
	{
		get { return _data.TutorialState; }
		set { _data.TutorialState = value; _flush = true; }
	}

	public int Act
	{
		get { return _data.Act; }
		set { _data.Act = value; _flush = true; }
	}

	public int StorylineProgress
	{
		get { return _data.StorylineProgress; }
		set { _data.StorylineProgress = value; _flush = true; }
	}

    public int LastPlayedMissionIndex
    {
        get { return _data.LastPlayedMission; }
        set { _data.LastPlayedMission = value; }
    }

    public string CurrentLocation
    {
        get { return _currentLocation; }
        set { _currentLocation = value; }
    }

    public int CurrentMissionIndex
    {
        get { return HasMission(CurrentLocation) ? GetMission(CurrentLocation) : -1; }
    }

    public Mission.Type CurrentMissionType
    {
        get { return HasMission(CurrentLocation) ? GetCurrentMissionInfo().Type : Mission.Type.KillAll; }
    }

    public string CurrentMissionDescriptor 
    {
        get { return HasMission(CurrentLocation) ? GetMissionDescriptor(CurrentLocation) : string.Empty; }
    }
    
    public Mission.Difficulty CurrentMissionDifficulty 
    {
        get { return HasMission(CurrentLocation) ? GetMissionDifficulty(CurrentLocation) : Mission.Difficulty.Normal; }
    }

	public int StorylineTicket
	{
        get { return _data.StorylineTicket; }
		set
		{
            _data.StorylineTicket = Mathf.Clamp(value, 0, Singleton.GameData.GetStorylineLength());
			_flush = true;
		}
	}
    
    public int StartingBonusCollectedNumber
    {
        get { return _data.StartingBonusCollectedNumber; }
    }

    public float InfectionLevel
    {
        get
        {
            return _data.InfectionLevel;
        }
        set
        {
            _data.InfectionLevel = Mathf.Clamp(value, 0.0f, Singleton.GameData.InfectionLevel.Max);
        }
    }

	public bool PlayerReceivedTutorialHardCurrency
	{
		get
		{
			return _data.PlayerReceivedTutorialHardCurrency;
		}
		set
		{
			_data.PlayerReceivedTutorialHardCurrency = value;
			_flush = true;
		}
	}

    public float MinutesLeftTillInfectionLevel(float infectionLevel)
    {
        return Mathf.Max(0.0f, (_data.InfectionLevel - infectionLevel) * (1.0f / Singleton.GameData.InfectionLevel.DecreasePerMin));
    }

    public bool IsInfectionLevelCritical()
    {
        return _data.InfectionLevel + Singleton.GameData.GetCurrentPlayerLevelData().InfectionLevelPerMission >= Singleton.GameData.InfectionLevel.Max;
    }

    /// <summary>
    /// Counts active missions per usual mission type and returns the type with the fewest,
    /// including types with none. The strict comparison keeps the first type met during enumeration
    /// on a tie. If no type counts as usual, the Story25 default is returned.
    /// </summary>
    public Mission.Type RarestMissionType
    {
        get
        {
            var typeCount = new Dictionary<Mission.Type, int>();
            
            foreach (Mission.Type t in Enum.GetValues(typeof(Mission.Type)))
            {
                // Enum.GetValues can return the same numeric value twice when enum members share a
                // value; the key check avoids a duplicate-key exception.
                if (typeCount.ContainsKey(t))
                    continue;

                if (!Mission.IsUsualMission(t))
                    continue;

                typeCount.Add(t, 0);
            }

            foreach (var current in _data.ActiveMissions)
            {
                // Active missions of non-usual types are not counted.
                var type = Singleton.GameData.Missions[current.Value].Type;

                if (!typeCount.ContainsKey(type))
                    continue;

                typeCount[type]++;
            }

            var min = int.MaxValue;
            var currType = Mission.Type.Story25;

            foreach (var item in typeCount)
            {
                if (item.Value >= min)
                    continue;

                min = item.Value;
                currType = item.Key;
            }

            return currType;
        }
    }

    public bool IsMissionLocked(int missionIndex) 
    {
		return false;
    }

	/// <summary>
	/// Silently ignored when the location already has a mission. Seeds are keyed by mission index,
	/// not location, so the index is the link between the two dictionaries.
	/// </summary>
	public void AddMission(string location, int missionIndex, int generationSeed)
	{
		if (HasMission(location))
			return;

		_data.ActiveMissions.Add(location, missionIndex);
        _data.ActiveSeeds.Add(missionIndex, generationSeed);
		_flush = true;
	}

    public void RequeueMission(string location)
    {
        if (HasMission(location))
        {
            // The mission returns to the back of the queue, never to a random place.
            QueueMission(_data.ActiveMissions[location], false);
            // The seed is removed before the location entry because finding it needs
            // ActiveMissions[location].
            _data.ActiveSeeds.Remove(_data.ActiveMissions[location]);
            _data.ActiveMissions.Remove(location);
            _flush = true;
        }
        else
            Log("No mission at location: " + location);
    }

    public void RemoveMission(string location)
    {
        if (HasMission(location))
        {
            _data.ActiveSeeds.Remove(_data.ActiveMissions[location]);
            _data.ActiveMissions.Remove(location);
            _flush = true;
        }
        else
            Log("No mission at location: " + location);
    }

    public bool IsReadyForStorylineMission()
    {
        // Storyline completed 
        if (StorylineTicket >= Singleton.GameData.GetStorylineLength())
            return false;

        return true;
    }

	public bool HasMission(string location)
	{
		return _data.ActiveMissions.ContainsKey(location);
	}

	public bool HasMission(int missionIndex)
	{
		foreach(KeyValuePair<string,int> p in _data.ActiveMissions)
			if (p.Value == missionIndex)
				return true;
		return false;
	}

	public int GetMission(string location)
	{
		return HasMission(location) ? _data.ActiveMissions[location] : -1;
	}

    public int GetMissionGenerationSeed(string location)
    {
        // Returns 0 when the location has no mission.
        return HasMission(location) ? _data.ActiveSeeds[_data.ActiveMissions[location]] : 0;
    }

    public string GetMissionDescriptor(string location) 
    {
        if (HasMission(location))
        {
            int index = _data.ActiveMissions[location];
            int seed = _data.ActiveSeeds[index];
            return Singleton.GameData.GenerateMissionDescriptor(index, seed);
        }
        else
            return string.Empty;
    }

    /// <summary>
    /// A critical infection level forces Hard when both infection options are enabled. Otherwise
    /// difficulty comes from the mission seed when the pool setting allows it, and is Normal when
    /// it does not. The check goes through Singleton.PlayerData rather than this instance.
    /// </summary>
    public Mission.Difficulty GetMissionDifficulty(int missionIndex, int generationSeed) 
    {
        if (Singleton.GameData.InfectionLevel.Enabled &&
        	Singleton.GameData.InfectionLevel.InfectionAffectsDifficulty &&
        	Singleton.PlayerData.IsInfectionLevelCritical())
        {
        	return Mission.Difficulty.Hard;
        }
        else
        	if (Singleton.GameData.MissionPoolAffectsDifficulty)
	            return Singleton.GameData.GenerateMissionDifficulty(missionIndex, generationSeed);
            else
                return Mission.Difficulty.Normal;
    }

    public Mission.Difficulty GetMissionDifficulty(string location)
    {
        if(HasMission(location))
        {
            int missionIndex = _data.ActiveMissions[location];
            int generationSeed = _data.ActiveSeeds[missionIndex];
            return GetMissionDifficulty(missionIndex, generationSeed);
        }
        else 
            return Mission.Difficulty.Normal;
    }

    public GameData.MissionData GetCurrentMissionInfo()
    {
		return HasMission(CurrentLocation) ? Singleton.GameData.Missions[GetMission(CurrentLocation)] : null;
    }

    public GameData.SceneData GetCurrentSceneData() 
    {
        var missionData = Singleton.PlayerData.GetCurrentMissionInfo();
        return missionData != null ? Singleton.GameData.GetSceneData(missionData.Scene) : null;
    }

	/// <summary>
	/// Merges the mission's goal progress into the saved goals, records the mission as last
	/// completed, and removes it. The last-completed fields live only in memory and are not saved.
	/// </summary>
	public void CompleteMission(string location)
	{
		if (HasMission(location))
		{
            //Apply mission goals progress
            ApplyLocalProgress();
            
            _lastCompletedMissionLocation = location;
            _lastCompletedMission = _data.ActiveMissions[location];
            _lastCompletedMissionSeed = _data.ActiveSeeds[_data.ActiveMissions[location]];
            // Counts as a special hunt only while the hunt reward is still unclaimed and the index
            // matches the shop's hunt mission.
            _lastCompletedMissionIsSpecialHunt = !IsSpecialHuntReceived && _lastCompletedMission == Singleton.ShopData.SpecialHunt.missionIndex;
            _data.ActiveSeeds.Remove(_data.ActiveMissions[location]);
			_data.ActiveMissions.Remove(location);
			_flush = true;

            // Update session stats
            _session.MissionsCompleted++;
		}
        else
            Log("No mission in the location: " + location);
    }

	public int GetNumActiveMissions()
	{
		return _data.ActiveMissions.Count;
	}

    /// <summary>
    /// Subtracts survival and storyline missions from the active count.
    /// </summary>
    public int GetNumRegularActiveMissions()
    {
        int missionsNum = GetNumActiveMissions();

        foreach (var i in _data.ActiveMissions)
        {
            Mission.Type missionType = Singleton.GameData.Missions[i.Value].Type;

            if (Mission.IsSurvival(missionType) || Mission.IsStorylineMission(missionType))
                missionsNum--;
        }

        return missionsNum;
    }

	public void CleanupActiveMissions()
	{
		_data.ActiveMissions.Clear();
        _data.ActiveSeeds.Clear();
		_flush = true;
	}

    private string _lastCompletedMissionLocation = string.Empty;
    
    public string LastCompletedMissionLocation
    {
        get { return _lastCompletedMissionLocation; }
    }
    
    private int _lastCompletedMission = -1;

    public int LastCompletedMission
    {
        get { return _lastCompletedMission; }
    }

    private int _lastCompletedMissionSeed;

    public int LastCompletedMissionSeed
    {
        get { return _lastCompletedMissionSeed; }
    }

    private bool _lastCompletedMissionIsSpecialHunt;

    public bool LastCompletedMissionIsSpecialHunt
    {
        get { return _lastCompletedMissionIsSpecialHunt; }
    }

	public void CleanupLastCompletedMissionInfo()
	{
		_lastCompletedMissionLocation = string.Empty;
		_lastCompletedMission = -1;
        _lastCompletedMissionSeed = 0;
        _lastCompletedMissionIsSpecialHunt = false;
	}

	public int CumulativeTicket
	{
        get { return _data.CumulativeTicket; }
		set { _data.CumulativeTicket = value; _flush = true; }
	}

	public bool HasCumulativeGoal()
	{
		return _data.CumulativeGoals.Count > 0;
	}

	/// <summary>
	/// Only one cumulative goal is kept; SetCumulativeGoal replaces the list's single entry.
	/// </summary>
	public CumulativeGoal GetCumulativeGoal()
	{
		return HasCumulativeGoal() ? _data.CumulativeGoals[0] : null;
	}

	public void SetCumulativeGoal(CumulativeGoal cumulativeGoal)
	{
		_data.CumulativeGoals.Clear();
		_data.CumulativeGoals.Add(cumulativeGoal);
		_flush = true;
	}

	public void ProgressCumulativeGoal(int progression)
	{
		if (HasCumulativeGoal())
		{
			// The goal is read, changed and written back into the list.
			CumulativeGoal cumulativeGoal = _data.CumulativeGoals[0];
			cumulativeGoal.Progress += progression;
			_data.CumulativeGoals[0] = cumulativeGoal;
			_flush = true;
		}
		else
			throw new Exception(string.Format("Player has no cumulative goal"));
	}

	public void CleanupCumulativeGoal()
	{
		_data.CumulativeGoals.Clear();
		_flush = true;
	}

	public int NumPendingTickets
	{
		get { return _data.PendingTickets.Count; }
	}

	public int GetPendingTicket(int index)
	{
		return _data.PendingTickets[index];
	}

	public void AddPendingTicket(int ticket)
	{
		// Removing first moves an existing ticket to the end and keeps the list free of
		// duplicates.
		bool removed = _data.PendingTickets.Remove(ticket);
		_data.PendingTickets.Add(ticket);
		_flush = true;
	}

	public bool RemovePendingTicket(int ticket)
	{
		// Does not set the dirty flag, so the removal is saved only with the next save that
		// something else triggers.
		bool removed = _data.PendingTickets.Remove(ticket);
		return removed;
	}

	public int Ticket
	{
        get { return _data.Ticket; }
		set { _data.Ticket = value; _flush = true; }
	}

	public bool HasGoals()
	{
		return _data.Goals.Count > 0;
	}

	public int GetNumGoals()
	{
		return _data.Goals.Count;
	}

	public bool HasGoal(Goal.Type goalType)
	{
		return _data.Goals.ContainsKey(goalType);
	}
	
	public Goal GetGoal(Goal.Type goalType)
	{
		if (HasGoal(goalType))
			return _data.Goals[goalType];
		else
			throw new Exception(string.Format("Player has no goal {0}", goalType));
	}

	/// <summary>
	/// Returns null rather than an empty array when there are no goals.
	/// </summary>
	public Goal.Type[] GetGoals()
	{
		if (HasGoals())
		{
			Goal.Type[] goalTypes = new Goal.Type[_data.Goals.Count];
			Dictionary<Goal.Type, Goal>.Enumerator e = _data.Goals.GetEnumerator();
			int i = 0;
			while (e.MoveNext())
			{
				goalTypes[i] = e.Current.Key;
				i++;
			}
			return goalTypes;
		}
		else return null;
	}

	public void AddGoal(Goal goal)
	{
		// Adding a goal type that is already held throws; callers remove it first to replace it.
		if (!HasGoal(goal.GoalType))
		{
			_data.Goals[goal.GoalType] = goal;
			_flush = true;
		}
		else
			throw new Exception(string.Format("Player already has goal {0}", goal.GoalType));
	}

	public void RemoveGoal(Goal.Type goalType)
	{
		if (HasGoal(goalType))
		{
			_data.Goals.Remove(goalType);
			_flush = true;
		}
	}

	public void CleanupGoals()
	{
		_data.Goals.Clear();
		_flush = true;
	}

    public void CleanupLocalProgress()
    {
        _missionProgress.Clear();
    }

	public void NotifyGoalRewardReceived(Goal.Type goalType, int reward)
	{
		if (HasGoal(goalType))
		{
			Goal goal = GetGoal(goalType);
			// Lowers the outstanding reward by what was paid out, with a floor of 0. Example:
			// reward 10, paid 15 gives 0.
			goal.Reward = goal.Reward - reward;
            goal.Reward = goal.Reward < 0 ? 0 : goal.Reward;
			_data.Goals[goalType] = goal;
			_flush = true;
		}
	}

    public void ProgressGoal(Goal.Type goalType)
    {
        ProgressGoal(goalType, 1);
    }

	/// <summary>
	/// Only the in-memory tally changes; nothing is saved until CompleteMission applies it, and
	/// CleanupLocalProgress discards it, as when a mission ends without completing.
	/// </summary>
	public void ProgressGoal(Goal.Type goalType, int progression)
	{
        if (_missionProgress.ContainsKey(goalType))
				_missionProgress[goalType] = _missionProgress[goalType] + progression;
				else
				_missionProgress.Add(goalType, progression);
	}


    /// <summary>
    /// Adds each tally to its saved goal, capped at the goal's Target. Example: progress 8, target
    /// 10, tally 5 gives 10. Tallies for goal types the player does not hold are dropped, and the
    /// tally is cleared after applying.
    /// </summary>
    private void ApplyLocalProgress()
    {
    	foreach (KeyValuePair<Goal.Type, int> p in _missionProgress)
    	{
    		if (HasGoal(p.Key))
    		{
    			Goal goal = GetGoal(p.Key);
    			goal.Progress += p.Value;
    			goal.Progress = goal.Progress > goal.Target ? goal.Target : goal.Progress;
    			_data.Goals[p.Key] = goal;
    		}
    	}
    	CleanupLocalProgress();
    	_flush = true;
    }

    public Dictionary<string, ArenaGoalInfo> ArenaGoals 
    {
        get {
            return _data.ArenaGoals;
        }
    }

    public DateTime LastArenaDailyGoalReceived
    {
        get{
            return _data.LastArenaDailyGoalReceived;
        }
        set{
            _data.LastArenaDailyGoalReceived = value;
        }
    }

    public HashSet<string> CompletedArenaGoals
    {
        get { return _data.CompletedArenaGoals; }
    }

    public Dictionary<string, ArenaGoalInfo> LastCompletedArenaGoals = new Dictionary<string, ArenaGoalInfo>();

    /// <summary>
    /// The serialized save root written as XML. Field initializers are the values a new player
    /// starts from before FirstStart.
    /// </summary>
    public class Data
    {
        public int GameDataHashCode = 0;
		/// <summary>
		/// Only the locally held part of hard currency; the tutorial, cheat and wallet balances are
		/// added on top by the currency manager.
		/// </summary>
		public Encrypted<int> HardCurrency = 0;
		public Encrypted<int> TutorialHardCurrency = 0;
		public Encrypted<int> SoftCurrency = 0;
		public Encrypted<int> Xp = 0;
		public Slots RecentlyEquipped;

        public Encrypted<int> LevelUpState = (int)LevelUpStates.None;
		public XmlDictionary<string, int> Consumables = new XmlDictionary<string, int>();
		public XmlDictionary<string, int> Weapons = new XmlDictionary<string, int>();
		public XmlDictionary<Slots, string> EquippedWeapons = new XmlDictionary<Slots, string>();
		public XmlDictionary<string, int> ActiveMissions = new XmlDictionary<string, int>();
        /// <summary>
        /// Keyed by mission index, not location, and kept in step with ActiveMissions by
        /// AddMission, RemoveMission, RequeueMission and CompleteMission.
        /// </summary>
        public XmlDictionary<int, int> ActiveSeeds = new XmlDictionary<int, int>();
		public List<int> QueuedMissions = new List<int>();

		public XmlDictionary<Goal.Type, Goal> Goals = new XmlDictionary<Goal.Type, Goal>();
		public List<CumulativeGoal> CumulativeGoals = new List<CumulativeGoal>();

		public List<int> PendingTickets = new List<int>();

        public float InfectionLevel = 0.0f;
        /// <summary>
        /// DateTime ticks of the last infection decay step; Update uses the gap from this to the
        /// current time.
        /// </summary>
        public long LastInfectionLevelUpdateTime = 0;

		public PlayerStatistics Statistics = new PlayerStatistics();

        public int StartingBonusCollectedNumber = 0;

		public float PlayingTime = 0.0f;
        public float LevelTime = 0.0f;


		public bool PlayerReceivedTutorialHardCurrency = false;
        public int LastPlayedMission = -1;

        public int LastStartedLimitedTimeOfferVersion = -1;
        public bool IsLimitedTimeOfferReceived = false;
		public bool IsLimitedTimeOfferPopupShown = false;
        public DateTime LimitedTimeOfferStartTime = DateTime.MinValue;

        public int LastStartedSpecialHuntVersion = -1;
        /// <summary>
        /// Defaults to true, so the special-hunt checks treat a fresh profile as already rewarded
        /// until this is set false.
        /// </summary>
        public bool IsSpecialHuntReceived = true;
        public DateTime SpecialHuntStartTime = DateTime.MinValue;

		public int TutorialAnalyticsStep = -1;

		public bool FacebookLoggedInOnce = false;

        public HashSet<int> Achievements = new HashSet<int>();

		public Encrypted<int> Act = -1;
		public int StorylineProgress;

		public Encrypted<int> Ticket = 0;
		public Encrypted<int> CumulativeTicket = 0;
		public Encrypted<int> StorylineTicket = 0;

        public Encrypted<int> TutorialState = 0;

        public XmlDictionary<string, ArenaGoalInfo> ArenaGoals = new XmlDictionary<string, ArenaGoalInfo>();
        public DateTime LastArenaDailyGoalReceived = DateTime.MinValue;
        public HashSet<string> CompletedArenaGoals = new HashSet<string>();

		/// <summary>
		/// Non-repeatable analytics events not yet logged; Load fills it and
		/// TryLogAfterTutorialEvent removes each entry as it logs it.
		/// </summary>
		public List<GameAnalytics.AfterTutorialEvent> AfterTutorialEvents = new List<GameAnalytics.AfterTutorialEvent>();

        public bool UserHasRatedGame = false;
    }

    public class ArenaGoalInfo
    {
        public string type;
        public int counter;

        public ArenaGoalInfo()
        {
        }

        /// <summary>
        /// Returns -1 for an unknown type string.
        /// </summary>
        public static int LimitForType(string type, GameData.ArenaGoalsData goal)
        {
            return type == "a" ? goal.a
                : type == "b" ? goal.b
                : type == "c" ? goal.c
                : type == "d" ? goal.d
                : -1;
        }

        /// <summary>
        /// Type "a" always uses a modifier of 1.0; unknown types return -1.0.
        /// </summary>
        public static float RewardModForType(string type, GameData.ArenaGoalsData goal)
        {
            return type == "a" ? 1.0f
                : type == "b" ? goal.RewardB
                : type == "c" ? goal.RewardC
                : type == "d" ? goal.RewardD
                : -1.0f;
        }
    }

	public delegate void OnCurrencyChangedDelegate(int valueBefore, int valueNow);
	public OnCurrencyChangedDelegate OnHardCurrencyChanged = (a, b) => {};
	public OnCurrencyChangedDelegate OnSoftCurrencyChanged = (a, b) => {};

    public delegate void OnXPChangedDelegate(int valueBefore, int valueNow);
    public OnXPChangedDelegate OnXPChanged = (a, b) => {};

	private interface ICurrencyManager
	{
		int HardCurrency { get; }
		int TutorialHardCurrency { get; set; }
		int CheatHardCurrency { get; set; }
		int SoftCurrency { get; }

		void ChangeHardCurrency(int amount, string type, String description);
		void ChangeSoftCurrency(int amount, string type, String description);
	}

	/// <summary>
	/// Holds the hard-currency pools shared by both managers: saved local, saved tutorial and a
	/// cheat balance. The cheat balance is kept in the manager only and is not part of Data. Debits
	/// drain the pools in a fixed order before any remainder is handled by the subclass.
	/// </summary>
	private abstract class CurrencyManagerBase : ICurrencyManager
	{
		private PlayerData playerData;
		private Encrypted<int> cheatHardCurrency = 0;

		protected CurrencyManagerBase(PlayerData playerData)
		{
			this.playerData = playerData;
		}

		public abstract void ChangeHardCurrency(int amount, string type, String description);

		public virtual int HardCurrency
		{
			get
			{
				// The displayed hard-currency total is the sum of all three pools.
				var local = LocalHardCurrency;
				local += TutorialHardCurrency;
				local += CheatHardCurrency;

				return local;
			}
		}

		public virtual int TutorialHardCurrency
		{
			get { return Data.TutorialHardCurrency; }
			set { Data.TutorialHardCurrency = value; }
		}

		public virtual int CheatHardCurrency
		{
			get { return cheatHardCurrency; }
			set { cheatHardCurrency = value; }
		}

		public virtual int SoftCurrency
		{
			get { return Data.SoftCurrency; }
		}

		protected int LocalHardCurrency
		{
			get { return Data.HardCurrency; }
			set { Data.HardCurrency = value; }
		}

		private Data Data
		{
			get { return playerData._data; }
		}

		public virtual void ChangeSoftCurrency(int amount, string type, String description)
		{
			var value = Data.SoftCurrency + amount;

			Data.SoftCurrency = value;
		}

		/// <summary>
		/// Drains the cheat pool first, then tutorial, then saved local, and returns what is left
		/// unpaid. Example: cheat 2, tutorial 3, amount 4 takes 2 from cheat and 2 from tutorial
		/// and returns 0.
		/// </summary>
		protected int SubstractLocalHardCurrency(int amount)
		{
			int residue = amount;

			residue = Substract(cheatHardCurrency, residue);
			residue = Substract(Data.TutorialHardCurrency, residue);
			residue = Substract(Data.HardCurrency, residue);

			return residue;
		}

		/// <summary>
		/// Pools at zero or below are skipped; otherwise up to the pool's value is taken and the
		/// remainder returned.
		/// </summary>
		private static int Substract(Encrypted<int> val, int amount)
		{
			int residue = amount;

			if (val > 0)
			{
				int cheatToSubstract = Math.Min(val, residue);
				val.Set(val - cheatToSubstract);
				residue = residue - cheatToSubstract;
			}

			return residue;
		}
	}

	private class CurrencyLocalManager : CurrencyManagerBase
	{
		public CurrencyLocalManager(PlayerData playerData)
			: base(playerData)
		{
		}
		
		/// <summary>
		/// Credits go to the saved local pool. For debits, whatever the pools could not cover is
		/// taken from the local balance as well.
		/// </summary>
		public override void ChangeHardCurrency(int amount, string type, string description)
		{
			if (amount > 0)
			{
				LocalHardCurrency += amount;
			}
			else if (amount < 0)
			{
				int residue = SubstractLocalHardCurrency(-amount);
				if (residue > 0)
				{
					LocalHardCurrency -= residue;
				}
			}
		}
	}

	/// <summary>
	/// Adds an external wallet on top of the local pools. Credits of hard currency go to the
	/// wallet, debits use local pools first, and soft currency is kept locally and mirrored to the
	/// wallet.
	/// </summary>
	private class CurrencyGWalletManager : CurrencyManagerBase
	{
		public CurrencyGWalletManager(PlayerData playerData) 
			: base(playerData)
		{
		}

		public override int HardCurrency
		{
			get { 
				var gwalletHC = GWalletHelper.GetBalance();

				// int.MinValue from the wallet helper is counted as a zero balance, so the total
				// falls back to the local pools.
				if (gwalletHC == int.MinValue)
				{
					gwalletHC = 0;
				}

				var local = base.HardCurrency;

				return gwalletHC + local;
			}
		}

		public override void ChangeHardCurrency(int amount, string type, String description)
		{
			if (amount > 0)
			{
				// Positive hard currency is never added to the local pools with this manager; it
				// exists only in the wallet.
				GWalletHelper.AddCurrency(amount, type, description);
			}
			else if (amount < 0)
			{
				int residue = SubstractLocalHardCurrency(-amount);
				if (residue > 0)
				{
					GWalletHelper.SubtractCurrency(residue, type, description);
				}
			}
		}

		public override void ChangeSoftCurrency(int amount, string type, string description)
		{
			base.ChangeSoftCurrency(amount, type, description);

			// A null type marks an internal grant, such as a level-up or first-start top-up, that
			// is applied locally but not reported to the wallet.
			if (type == null)
			{
				return;
			}

			if (amount > 0)
			{
				GWalletHelper.AddSoftCurrency(amount, type, description);
			}
			else if (amount < 0)
			{
				GWalletHelper.SubtractSoftCurrency(-amount, type, description);
			}
		}
	}

	public enum Slots
	{
		handgun,
		shotgun,
		assault,
		sniper,
		exotic,
		melee
	}

    public struct SessionStatistics
    {
        public int Level;
        public int MissionsCompleted;

        /// <summary>
        /// The flag argument is ignored; it only allows a constructor that zeroes both fields
        /// explicitly.
        /// </summary>
        public SessionStatistics(bool flag)
        {
            Level = 0;
            MissionsCompleted = 0;
        }
    }


    public float PlayingTime { get { return _data.PlayingTime; } }
    public PlayerStatistics PlayerStatistics { get { return _data.Statistics; } }
    public MissionStatistics LastMissionStatistics { get { return _data.Statistics.MissionStatistics; } }
    /// <summary>
    /// Any recorded purchase in hard or soft currency counts.
    /// </summary>
    public bool IsDonator()
    {
        return _data.Statistics.HCPurchases.Count > 0 || _data.Statistics.SCPurchases.Count > 0; 
    }

    /// <summary>
    /// Repeatable events are always logged. A non-repeatable one is logged only while it is still
    /// scheduled in AfterTutorialEvents and is removed when logged, so it is logged once until the
    /// list is refilled.
    /// </summary>
    public void TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent afterTutorialEvent)
    {
        bool isRepeatable = GameAnalytics.IsRepeatableAfterTutorialEvent(afterTutorialEvent);

        bool isScheduled = _data.AfterTutorialEvents.Exists(
		                   	x => x == afterTutorialEvent);
        if (isRepeatable || isScheduled)
        {
            if (isScheduled) // Remove the scheduled event
            {
				var index = _data.AfterTutorialEvents.FindIndex(
								(GameAnalytics.AfterTutorialEvent x) => x == afterTutorialEvent);

				_data.AfterTutorialEvents.RemoveAt(index);
            }

			GameAnalytics.LogAfterTutorial(afterTutorialEvent);

			UnityEngine.Debug.Log("ATE Logged: " + afterTutorialEvent 
                + ", isRepeatable: " + isRepeatable
                + ", isScheduled: " + isScheduled);
        }
        else
        {
            UnityEngine.Debug.Log("ATE Declined: " + afterTutorialEvent);
        }
    }


    /// <summary>
    /// Returns a copy of the struct, so changes to the result do not reach the stored session.
    /// </summary>
    public static SessionStatistics Session { get { return _session; } }

    public bool HasUserRatedGame { get { return _data.UserHasRatedGame; } }
    public void HandleGameRated()
    {
        _data.UserHasRatedGame = true;
        _flush = true;
    }
    

	/// <summary>
	/// Deletes the save and reloads the first scene, so the next Awake finds no file and runs
	/// FirstStart.
	/// </summary>
	public void ResetProgress()
	{
		File.Delete(Path.Combine(StorageManager.PersistentDataPath, Const.SaveFileName));

		Application.LoadLevel(0);
	}

	/// <summary>
	/// Builds the starting profile: 3 hard currency, and soft currency topped up to exactly the
	/// level-1 reward. Example: reward 500 with 0 held adds 500. It then sets XP to 1, gives the
	/// starting consumable and weapons and equips them. Hard currency goes to the wallet under the
	/// wallet manager, while the soft top-up has a null type and stays local.
	/// </summary>
	private void FirstStart()
	{
		ChangeHardCurrency(3, "CREDIT_NEW_PLAYER_CURRENCY", "Initial credits");
		ChangeSoftCurrency(Singleton.GameData.GetPlayerLevelData(1).LevelUpSC - SoftCurrency, null, "First start");
		XP = 1;
		AddConsumable(Singleton.GameData.StartConsumable, Singleton.GameData.StartConsumableCount);
		AddWeapon(Singleton.GameData.StartHandgunWeapon);
		AddWeapon(Singleton.GameData.StartMeleeWeapon);
		EquipWeapon(Slots.melee, Singleton.GameData.StartMeleeWeapon);
		EquipWeapon(Slots.handgun, Singleton.GameData.StartHandgunWeapon);

        App.FirstGameLaunch = true;
		GameAnalytics.LogFirstStart(
			Singleton.GameData.StartMeleeWeapon,
			Singleton.GameData.StartHandgunWeapon,
			Singleton.GameData.StartConsumable, 
			Singleton.GameData.StartConsumableCount);

		_flush = true;
	}

	private string SaveDataPath
	{
		get { return Path.Combine(GameInfo.SaveDataPath, Const.SaveFileName); }
	}

	/// <summary>
	/// A missing or unreadable file is treated the same as a new player, and FirstStart overwrites
	/// _data with fresh defaults plus the starting kit; an unreadable file is kept as .unreadable.
	/// </summary>
	private void Load()
	{
		// Reaching the check below with false means a missing or unreadable save, which runs
		// FirstStart.
		bool starting = true;
		try
		{
			string path = SaveDataPath;
			if (File.Exists(path))
				_data = (Data)StorageManager.ReadXmlFromLocation(path, _data.GetType());
			else
				starting = false;
		}
		catch (Exception)
		{
			// The save that is there but cannot be read is copied aside, so the fresh one does not
			// destroy it.
			File.Copy(SaveDataPath, SaveDataPath + ".unreadable", true);
			// When the read throws, _data keeps its in-memory defaults.
			starting = false;
		}

		if (!starting)
			FirstStart();

        // Can't use local storage because the game was updated
        if (!IsUpToDate)
        {
            // Disable classic missions
            CleanupActiveMissions();
            CleanupQueue();
        }

		// Schedules every non-repeatable analytics event when the list is empty, such as for a new
		// profile.
		if (_data.AfterTutorialEvents.Count == 0)
        {
            Array afterTutorialEventValues = Enum.GetValues(typeof(GameAnalytics.AfterTutorialEvent));
            foreach (GameAnalytics.AfterTutorialEvent afterTutorialEvent in afterTutorialEventValues)
            {
				if (!GameAnalytics.IsRepeatableAfterTutorialEvent(afterTutorialEvent))
				{
					_data.AfterTutorialEvents.Add(afterTutorialEvent);
				}
			}
        }
	}

	private void Save()
	{
		string path = SaveDataPath;

		// The write is done under a static lock, so a write started from elsewhere under the same
		// lock cannot overlap it.
		lock (saveLock)
		{
			StorageManager.WriteXmlToLocation(path, path, _data);
		}
		AJavaTools.Backup.DataChanged();
	}

	/// <summary>
	/// Order matters: the instance and currency manager must exist before Load, because FirstStart
	/// uses them. Saving right after Load stores the new profile, cleanup or hash state at once.
	/// Event handlers are attached after that, so loading triggers none of them.
	/// </summary>
	private void Awake()
	{
		LogTo("Player.PlayerData");
		_instance = this;
		currencyManager = new CurrencyGWalletManager(this);
		ServicesManager.AddComponent<ServicesCurrencyListener>();
		Load();
		Save();
		Singleton.GameEvents.OnWeaponShot += PlayerStatistics.OnWeaponShot;
		Singleton.GameEvents.OnConsumableUsed += PlayerStatistics.OnConsumableUsed;
		Singleton.GameEvents.OnEnemyHit += PlayerStatistics.OnEnemyHit;
		Singleton.GameEvents.OnEnemyKill += PlayerStatistics.OnEnemyKill;
		Singleton.GameEvents.OnEnemySpawned += PlayerStatistics.OnEnemySpawned;
        Singleton.GameEvents.OnEnemyHeadshot += PlayerStatistics.OnEnemyHeadshot;
        Singleton.GameEvents.OnEnemyDismemberment += PlayerStatistics.OnEnemyDismemberment;
        Singleton.GameEvents.OnEnemyMutilated += PlayerStatistics.OnEnemyMutilated;
        Singleton.GameEvents.OnTaskCompleted += PlayerStatistics.OnTaskCompleted;
        Singleton.GameEvents.OnSupplyGathered += PlayerStatistics.OnSupplyGathered;
        Singleton.GameEvents.OnAmmoResupplied += PlayerStatistics.OnAmmoResupplied;
        Singleton.GameEvents.OnBonusCollected += PlayerStatistics.OnBonusCollected;
        Singleton.GameEvents.OnPlayerKill += PlayerStatistics.OnPlayerKill;
        Singleton.GameEvents.OnMissionStarted += PlayerStatistics.OnMissionStarted;
        Singleton.GameEvents.OnMissionCompleted += PlayerStatistics.OnMissionCompleted;
        Singleton.GameEvents.OnMissionFailed += PlayerStatistics.OnMissionFailed;
        Singleton.GameEvents.OnIAPPurchase += PlayerStatistics.OnIAPPurchase;
        Singleton.GameEvents.OnItemPurchase += PlayerStatistics.OnItemPurchase;
        // After each in-app purchase, records how many bonuses had been collected by then.
        Singleton.GameEvents.OnIAPPurchase += (bool isHC, int amount, Decimal price) => 
        {
            _data.StartingBonusCollectedNumber = PlayerStatistics.NumBonusCollected;
        };

        // Only hits and kills by the player count toward goals; other sources are ignored.
        Singleton.GameEvents.OnEnemyHeadshot += (source, unit, weapon, consumable) =>
		{
			if (source is Player)
				ProgressGoal(Goal.Type.Headshot);
		};

		Singleton.GameEvents.OnEnemyDismemberment += (source, unit, weapon, consumable, isLethal) =>
        {
            if (source is Player)
				ProgressGoal(Goal.Type.Dismember);
		};

		// Shots are counted by ammunition type. SMG and machine-gun shots count as assault-rifle
		// shots, while other ammunition and non-firearms count toward no shot goal.
		Singleton.GameEvents.OnWeaponShot += (source, weapon, amount) =>
        {
			if (!(source is Player)) return;

			if (weapon is Firearm)
			{
				switch ((weapon as Firearm).Ammunition)
				{
					case Weapon.AmmoType.PistolCartridge:
						ProgressGoal(Goal.Type.HandgunShots);
						break;
					case Weapon.AmmoType.ShotgunShell:
						ProgressGoal(Goal.Type.ShotgunShots);
						break;
					case Weapon.AmmoType.SMGCartridge:
					case Weapon.AmmoType.AssaultRifleCartridge:
					case Weapon.AmmoType.MGCartridge:
						ProgressGoal(Goal.Type.ASRShots);
						break;
					case Weapon.AmmoType.SniperRifleCartridge:
						ProgressGoal(Goal.Type.SniperShots);
						break;
				}
			}
		};

		// For kills, SMG ammunition counts as a handgun kill, grenades fired from firearms and all
		// launcher kills count as explosive kills, and machine-gun kills count toward no goal.
		// When no weapon is set, only grenade consumables count.
		Singleton.GameEvents.OnEnemyKill += (source, unit, weapon, consumable) =>
		{
			if (!(source is Player))
				return;
			if (weapon)
			{
				if (weapon is MeleeWeapon)
				{
					ProgressGoal(Goal.Type.MeleeKill);
				}
				else
				if (weapon is Firearm)
				{
					switch ((weapon as Firearm).Ammunition)
					{
						case Weapon.AmmoType.PistolCartridge:
						case Weapon.AmmoType.SMGCartridge:
							ProgressGoal(Goal.Type.HandgunKill);
							break;
						case Weapon.AmmoType.ShotgunShell:
							ProgressGoal(Goal.Type.ShotgunKill);
							break;
						case Weapon.AmmoType.AssaultRifleCartridge:
							ProgressGoal(Goal.Type.ASRKill);
							break;
						case Weapon.AmmoType.SniperRifleCartridge:
							ProgressGoal(Goal.Type.SniperKill);
							break;
						case Weapon.AmmoType.Grenade:
							ProgressGoal(Goal.Type.ExplodeKill);
							break;
					}
				}
				else
				if (weapon is Launcher)
				{
					ProgressGoal(Goal.Type.ExplodeKill);
				}
			}
			else
				if (consumable)
			{
				if (consumable is Grenade)
					ProgressGoal(Goal.Type.ExplodeKill);
			}
		};
		// Logs only while the location still holds the mission. The checks are exclusive: a
		// pending special hunt is logged as such even if its type is also a usual or survival
		// type.
		Singleton.GameEvents.OnMissionStarted += (locationName) => {
            //Analytics
            if (!HasMission(locationName)) 
                return;

            int index = GetMission(locationName);
            var type = Singleton.GameData.Missions[index].Type;

            bool isSpecialHuntMission = !IsSpecialHuntReceived && index == Singleton.ShopData.SpecialHunt.missionIndex;
            if (isSpecialHuntMission)
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.SpecialHuntStarted);
            }
            else if (Mission.IsUsualMission(type))
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.FirstPoolMissionStarted);
            }
            else if (Mission.IsSurvivalGates(type))
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.SurvivalModeStarted);
            }
            else if (Mission.IsSurvivalArena(type))
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.ArenaModeStarted);
            }
		};
		// Logs nothing once the location no longer holds the mission, so this handler must run
		// before CompleteMission removes it.
		Singleton.GameEvents.OnMissionCompleted += (locationName) => {

            // Analytics
            if (!HasMission(locationName))
            	return;

            int index = GetMission(locationName);
            var type = Singleton.GameData.Missions[index].Type;

            bool isSpecialHuntMission = !IsSpecialHuntReceived && index == Singleton.ShopData.SpecialHunt.missionIndex;
            if (isSpecialHuntMission)
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.SpecialHuntCompleted);
            }
            else if (Mission.IsUsualMission(type))
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.FirstPoolMissionCompleted);
            }
            else if (Mission.IsSurvivalGates(type))
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.SurvivalModeCompleted);
            }
            else if (Mission.IsSurvivalArena(type))
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.ArenaModeCompleted);
            }
		};
		// A failed survival or arena run is logged with the same completed events as a successful
		// one; failures of other mission types are not logged.
		Singleton.GameEvents.OnMissionFailed += (locationName, failureType, missionType) => {

			// Analytics
            if (!HasMission(locationName)) 
                return;

            if (Mission.IsSurvivalGates(missionType))
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.SurvivalModeCompleted);
            }
            else if (Mission.IsSurvivalArena(missionType))
            {
                TryLogAfterTutorialEvent(GameAnalytics.AfterTutorialEvent.ArenaModeCompleted);
            }
        };

        // Loading or first start can set the level without going through the XP level-up path, so
        // the session level is set here from the current level.
        _session.Level = Level;
	}

	private void OnDestroy()
	{
		_instance = null;
	}

	/// <summary>
	/// Each frame it counts play time and, when saving is allowed, decays infection and writes the
	/// save if anything is dirty.
	/// </summary>
	void Update()
	{
		// Dividing deltaTime by timeScale gives real elapsed time; while paused at a time scale of
		// 0 the timers stop and no division by zero happens.
		if (Time.timeScale > 0.0f)
		{
			_data.PlayingTime += Time.deltaTime / Time.timeScale;
            _data.LevelTime += Time.deltaTime / Time.timeScale;
		}

		if (_updateAllowed || _saveOnce)
		{
            // Update Infection level
            long currTicks = DateTime.Now.Ticks;
            
            // Elapsed wall-clock time since the last decay. On the first frame after a fresh start
            // the stored value is 0, so the gap is very large, and the InfectionLevel setter
            // clamps the result to 0.
            TimeSpan timeSpan = TimeSpan.FromTicks(currTicks - _data.LastInfectionLevelUpdateTime);
            
            double dTotalMinutes = timeSpan.TotalMinutes;
            
		    // A clock set backwards gives a negative gap; clamping to zero keeps infection from
		    // rising.
		    if (dTotalMinutes < 0) 
		    	dTotalMinutes = 0;

		    // Decay is linear in minutes. Example: DecreasePerMin 0.5 over 4 minutes lowers the
		    // level by 2, and the setter keeps it within [0, Max].
		    InfectionLevel -= ((float)(dTotalMinutes) * Singleton.GameData.InfectionLevel.DecreasePerMin);
		    
            // Stored every run but saved only with the next flush, so after a restart decay
            // resumes from the last saved time.
            _data.LastInfectionLevelUpdateTime = currTicks;

			if (_flush || _data.Statistics.Flush || _saveOnce)
			{
				// Flags are cleared before Save; if Save throws, the same changes are not retried
				// until something sets a flag again.
				_flush = false;
				_data.Statistics.Flush = false;
                _saveOnce = false;
				Save();
			}
		}
	}

    public void ForceSave()
    {
        Save();
    }
}

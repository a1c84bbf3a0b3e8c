/*
 * Keeps lifetime player statistics that are serialized to XML, alongside a MissionStatistics
 * object that gathers the events of the mission in progress. Gameplay event overrides record only
 * into that per-mission object. OnMissionStarted replaces it, and OnMissionCompleted or
 * OnMissionFailed log it to analytics and then fold it into the lifetime totals with Merge.
 * Purchase counters and in-app purchase tallies are updated directly on the lifetime object. The
 * mission-end and purchase handlers set Flush so that the caller knows the data has changed.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[XmlInclude(typeof(MissionStatistics))]
public class PlayerStatistics : MissionStatistics
{
	/// <summary>
	/// Holds only the mission in progress. It is not serialized and is replaced on every mission
	/// start.
	/// </summary>
	[XmlIgnore]
	public MissionStatistics MissionStatistics = new MissionStatistics();

	/// <summary>
	/// Change flag set by the mission-end and purchase handlers. It is not serialized, and nothing
	/// here clears it.
	/// </summary>
	[XmlIgnore]
	public bool Flush;

	/// <summary>
	/// Snapshot of PlayerData.PlayingTime taken when the mission starts.
	/// </summary>
	[XmlIgnore]
	public float MissionStartTime;

	/// <summary>
	/// Not serialized, so the streak is lost on reload as well as being reset on completion.
	/// </summary>
	[XmlIgnore]
	public int NumMissionsFailedInRow;

	public int NumMissionsCompleted;

	public int NumMissionsFailed;

	public int NumWeaponsPurchased;

	public int NumConsumablesPurchased;

	/// <summary>
	/// Key is (units bought, price in hundredths), and the value is how many times that exact
	/// bundle was bought. OnIAPPurchase fills it.
	/// </summary>
	public XmlDictionary<KeyValuePair<int, int>, int> SCPurchases = new XmlDictionary<KeyValuePair<int, int>, int>();

	public XmlDictionary<KeyValuePair<int, int>, int> HCPurchases = new XmlDictionary<KeyValuePair<int, int>, int>();

	[XmlIgnore]
	public bool LastPlayedMissionWasCompleted;

	[XmlIgnore]
	public bool LastPlayedMissionWasCompletedWithLowHP;

	/// <summary>
	/// Static, so it is shared by every instance. It holds the type name of the last unit that
	/// killed the player and is reported when a mission fails.
	/// </summary>
	[XmlIgnore]
	private static string _lastPlayerMurderer = string.Empty;

	[LocalizeByPropertyName]
	public int MissionsCompleted
	{
		get
		{
			return NumMissionsCompleted;
		}
	}

	[LocalizeByPropertyName]
	public int MissionsFailed
	{
		get
		{
			return NumMissionsFailed;
		}
	}

	[LocalizeByPropertyName]
	public int WeaponsPurchased
	{
		get
		{
			return NumWeaponsPurchased;
		}
	}

	[LocalizeByPropertyName]
	public int ConsumablesPurchased
	{
		get
		{
			return NumConsumablesPurchased;
		}
	}

	/// <summary>
	/// Sums units bought, adding each key's unit count times its purchase count. For example,
	/// {(100, 499): 3} gives 300.
	/// </summary>
	public int TotalSCPurchased()
	{
		int num = 0;
		foreach (KeyValuePair<KeyValuePair<int, int>, int> sCPurchase in SCPurchases)
		{
			num += sCPurchase.Key.Key * sCPurchase.Value;
		}
		return num;
	}

	public int TotalHCPurchased()
	{
		int num = 0;
		foreach (KeyValuePair<KeyValuePair<int, int>, int> hCPurchase in HCPurchases)
		{
			num += hCPurchase.Key.Key * hCPurchase.Value;
		}
		return num;
	}

	/// <summary>
	/// Turns stored hundredths back into currency, and both dictionaries add into the same captured
	/// total. For example, (100, 499) bought 3 times adds 4.99 × 3 = 14.97.
	/// </summary>
	public float TotalPricePaid()
	{
		float num = 0f;
		Action<KeyValuePair<KeyValuePair<int, int>, int>> action = delegate(KeyValuePair<KeyValuePair<int, int>, int> x)
		{
			num += x.Key.Value / 100f * x.Value;
		};
		foreach (KeyValuePair<KeyValuePair<int, int>, int> sCPurchase in SCPurchases)
		{
			action(sCPurchase);
		}
		foreach (KeyValuePair<KeyValuePair<int, int>, int> hCPurchase in HCPurchases)
		{
			action(hCPurchase);
		}
		return num;
	}

	/// <summary>
	/// Includes the score of the mission in progress, so the result is current before that mission
	/// has been merged.
	/// </summary>
	public int GetSurvivalGatesBestScore()
	{
		return Mathf.Max(SurvivalGatesBestScore, MissionStatistics.SurvivalScoreTotal());
	}

	public int GetSurvivalArenaBestScore()
	{
		return Mathf.Max(SurvivalArenaBestScore, MissionStatistics.ArenaScoreTotal());
	}

	/// <summary>
	/// These event overrides feed only the current mission; the lifetime totals receive the events
	/// when Merge runs at mission end.
	/// </summary>
	public override void OnWeaponShot(Character source, Weapon weapon, int numPellets)
	{
		MissionStatistics.OnWeaponShot(source, weapon, numPellets);
	}

	public override void OnConsumableUsed(Character source, Consumable consumable)
	{
		MissionStatistics.OnConsumableUsed(source, consumable);
	}

	public override void OnEnemyHit(Character source, Unit unit, Weapon weapon, Consumable consumable, float damage)
	{
		MissionStatistics.OnEnemyHit(source, unit, weapon, consumable, damage);
	}

	public override void OnEnemyKill(Character source, Unit unit, Weapon weapon, Consumable consumable)
	{
		MissionStatistics.OnEnemyKill(source, unit, weapon, consumable);
	}

	public override void OnEnemySpawned(Unit unit)
	{
		MissionStatistics.OnEnemySpawned(unit);
	}

	public override void OnEnemyHeadshot(Character source, Unit unit, Weapon weapon, Consumable consumable)
	{
		MissionStatistics.OnEnemyHeadshot(source, unit, weapon, consumable);
	}

	public override void OnEnemyDismemberment(Character source, Unit unit, Weapon weapon, Consumable consumable, bool isFatal)
	{
		MissionStatistics.OnEnemyDismemberment(source, unit, weapon, consumable, isFatal);
	}

	public override void OnEnemyMutilated(Character source, Unit unit, Weapon weapon, Consumable consumable)
	{
		MissionStatistics.OnEnemyMutilated(source, unit, weapon, consumable);
	}

	public override void OnTaskCompleted(Task task)
	{
		MissionStatistics.OnTaskCompleted(task);
	}

	public override void OnSupplyGathered(GameObject obj)
	{
		MissionStatistics.OnSupplyGathered(obj);
	}

	public override void OnPlayerKill(Player player, Unit unit)
	{
		// Unity's bool conversion of the unit is false for null or destroyed objects, which then
		// record "(unknown)".
		_lastPlayerMurderer = ((!unit) ? "(unknown)" : unit.GetType().Name);
		MissionStatistics.OnPlayerKill(player, unit);
	}

	/// <summary>
	/// Increments the lifetime counter and the current-mission counter directly.
	/// </summary>
	public void OnBonusCollected(bool isHard)
	{
		NumBonusCollected++;
		MissionStatistics.NumBonusCollected++;
		if (isHard)
		{
			NumHardBonusCollected++;
			MissionStatistics.NumHardBonusCollected++;
		}
	}

	public void OnFootstep()
	{
		DistanceTravelled++;
		MissionStatistics.DistanceTravelled++;
	}

	/// <summary>
	/// Starts a fresh per-mission record and clears the last-result flags. The mission index and
	/// the analytics event are recorded only when the location maps to a known mission.
	/// </summary>
	public void OnMissionStarted(string location)
	{
		MissionStatistics = new MissionStatistics();
		LastPlayedMissionWasCompleted = false;
		LastPlayedMissionWasCompletedWithLowHP = false;
		if (Singleton.PlayerData.HasMission(location))
		{
			Singleton.PlayerData.LastPlayedMissionIndex = Singleton.PlayerData.GetMission(location);
		}
		MissionStartTime = Singleton.PlayerData.PlayingTime;
		if (Singleton.PlayerData.HasMission(location))
		{
			GameAnalytics.LogMissionStarted(Singleton.GameData.Missions[Singleton.PlayerData.GetMission(location)].Type, Singleton.PlayerData.GetMission(location), Singleton.PlayerData.Level, Singleton.PlayerData.GetMissionDifficulty(location));
		}
	}

	/// <summary>
	/// The first completion ever, or any mission of type Story1 or later, resets storyline
	/// progress and issues a new ticket; every other completion only advances progress.
	/// </summary>
	public void OnMissionCompleted(string location)
	{
		// Evaluated before NumMissionsCompleted is incremented below, so this part is true only
		// for the very first completion.
		bool flag = NumMissionsCompleted == 0;
		if (Singleton.PlayerData.HasMission(location))
		{
			int mission = Singleton.PlayerData.GetMission(location);
			flag = flag || Singleton.GameData.Missions[mission].Type >= Mission.Type.Story1;
		}
		if (flag)
		{
			Singleton.PlayerData.StorylineProgress = 0;
			Singleton.PlayerData.StorylineTicket++;
		}
		else
		{
			Singleton.PlayerData.StorylineProgress++;
		}
		NumMissionsCompleted++;
		NumMissionsFailedInRow = 0;
		LastPlayedMissionWasCompleted = true;
		// Low HP means below 20% of total health, and it is false when the scene has no player.
		// For example, 15 of 100 is 0.15, which is true.
		LastPlayedMissionWasCompletedWithLowHP = (Scene.Player && Scene.Player.Health / Scene.Player.healthTotal < 0.2f);
		if (flag)
		{
			GameAnalytics.LogNextStoryMission();
		}
		// The pair key is (enemy key, item name), and IsConsumable is asked about the item. Only
		// kills of enemy kinds classed as special or uncommon are logged.
		foreach (KeyValuePair<KeyValuePair<string, string>, int> numEnemyKill in MissionStatistics.NumEnemyKills)
		{
			string key = numEnemyKill.Key.Key;
			string value = numEnemyKill.Key.Value;
			if (IsSpecial(key))
			{
				GameAnalytics.LogKillSpecialZombie(key, value, MissionStatistics.IsConsumable(value), numEnemyKill.Value);
			}
			else if (IsUncommon(key))
			{
				GameAnalytics.LogKillUncommonZombie(key, value, MissionStatistics.IsConsumable(value), numEnemyKill.Value);
			}
		}
		foreach (KeyValuePair<KeyValuePair<string, string>, int> numEnemyHeadshot in MissionStatistics.NumEnemyHeadshots)
		{
			string key2 = numEnemyHeadshot.Key.Key;
			string value2 = numEnemyHeadshot.Key.Value;
			GameAnalytics.LogHeadshot(key2, value2, MissionStatistics.IsConsumable(value2), numEnemyHeadshot.Value);
		}
		if (Singleton.PlayerData.HasMission(location))
		{
			GameAnalytics.LogMissionCompleted(Singleton.GameData.Missions[Singleton.PlayerData.GetMission(location)].Type, Singleton.PlayerData.GetMission(location), Singleton.PlayerData.Level, Singleton.PlayerData.GetMissionDifficulty(location));
		}
		// Runs after the analytics calls, so those calls see per-mission counts only.
		Merge(MissionStatistics);
		Flush = true;
	}

	public void OnMissionFailed(string location, GameEvents.MissionFailure failureType, Mission.Type missionType)
	{
		// A survival mission does not add to NumMissionsFailed, but every failure extends the
		// in-row streak.
		Singleton.PlayerData.IsSpecialHuntPlayed = false;
		if (!Mission.IsSurvival(missionType))
		{
			NumMissionsFailed++;
		}
		NumMissionsFailedInRow++;
		if (Singleton.PlayerData.HasMission(location))
		{
			if (Mission.IsSurvivalGates(Singleton.GameData.Missions[Singleton.PlayerData.GetMission(location)].Type))
			{
				// Wave data comes from PlayerData.LastMissionStatistics, not from this object's
				// MissionStatistics.
				GameAnalytics.LogSurvivalWaveCompleted(Singleton.PlayerData.Level, Singleton.PlayerData.LastMissionStatistics.NumWavesCompleted, Singleton.PlayerData.LastMissionStatistics.SurvivalScoreTotal(), Singleton.PlayerData.LastMissionStatistics.NumToolkitsPurchased);
			}
			GameAnalytics.LogMissionFailed(Singleton.GameData.Missions[Singleton.PlayerData.GetMission(location)].Type, Singleton.PlayerData.GetMission(location), Singleton.PlayerData.Level, failureType, _lastPlayerMurderer, Singleton.PlayerData.GetMissionDifficulty(location));
		}
		Merge(MissionStatistics);
		Flush = true;
	}

	public void OnIAPPurchase(bool isHC, int numberOfUnits, decimal price)
	{
		XmlDictionary<KeyValuePair<int, int>, int> xmlDictionary = isHC ? HCPurchases : SCPurchases;
		// The price is stored as truncated hundredths, so 4.99m becomes 499. A repeat of the same
		// bundle at the same price increments the existing count.
		KeyValuePair<int, int> key = new KeyValuePair<int, int>(numberOfUnits, (int)(price * 100m));
		if (xmlDictionary.ContainsKey(key))
		{
			xmlDictionary[key]++;
		}
		else
		{
			xmlDictionary.Add(key, 1);
		}
		Flush = true;
	}

	public void OnItemPurchase(string item)
	{
		// An unknown item, or one that is neither a weapon nor a consumable, changes no counter
		// but still sets Flush.
		CommonShopItem commonShopItemByItem = Singleton.ShopData.GetCommonShopItemByItem(item);
		if (commonShopItemByItem != null && commonShopItemByItem is WeaponShopItem)
		{
			NumWeaponsPurchased++;
		}
		else if (commonShopItemByItem != null && commonShopItemByItem is ConsumableShopItem)
		{
			NumConsumablesPurchased++;
		}
		Flush = true;
	}
}

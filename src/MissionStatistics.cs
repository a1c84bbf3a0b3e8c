/*
 * Accumulates per-mission combat and progress counters from the On... event handlers and derives
 * totals, accuracy, favourite weapons and survival scores from them. Hits, headshots,
 * dismemberments and player kills are keyed by a pair of enemy class name and weapon or consumable
 * name. Per-weapon totals are found by matching the pair's second string against the keys of
 * NumWeaponShots or NumConsumablesUsed. Slot-based figures look each weapon name up through
 * Singleton.ShopData. Merge folds one mission's object into a running one by summing counts and
 * keeping the best survival score per mode.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[LocalizeAllPropertiesByName]
public class MissionStatistics
{
	/// <summary>
	/// Points per kill, per special kill, per headshot and per dismemberment, used by the
	/// SurvivalScore methods. A special kill also counts in the general kill total, so it earns 100
	/// + 500. The per-kill value of 100 also caps Accuracy and AverageWeaponFirepower.
	/// </summary>
	private const int SurvivalPerZombieScore = 100;
	private const int SurvivalPerSpecialScore = 500;
	private const int SurvivalPerHeadshotScore = 110;
	private const int SurvivalPerDismembermentScore = 0;

	public int NumSurvivorsRescued;
	public int NumSuppliesGathered;
	public int NumAmmoResupplied;
	public int NumBonusCollected;
	public int NumHardBonusCollected;
	public int DistanceTravelled;

	/// <summary>
	/// Highest score seen per survival mode; Merge keeps the maximum across missions.
	/// </summary>
	public int SurvivalGatesBestScore;
	public int SurvivalArenaBestScore;

	/// <summary>
	/// These counters are not written to or read from XML, so they last only as long as the object,
	/// and Merge does not carry them over.
	/// </summary>
	[XmlIgnore]
	public int NumWavesCompleted;
	[XmlIgnore]
	public int NumToolkitsPurchased;

	/// <summary>
	/// Keyed by weapon GameObject name. Shots count pellets, so one blast of 8 pellets adds 8; the
	/// keys also serve as the list of fired weapons for every per-weapon total.
	/// </summary>
	public XmlDictionary<string, int> NumWeaponShots = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> WeaponDamage = new XmlDictionary<string, int>();

	/// <summary>
	/// Keyed by consumable class name; these keys are the consumable list that
	/// TotalNumConsumableKills matches kills against.
	/// </summary>
	public XmlDictionary<string, int> NumConsumablesUsed = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> ConsumablesDamage = new XmlDictionary<string, int>();

	/// <summary>
	/// The key is (enemy class name, weapon or consumable name); ForEachWeaponAndEnemy and the
	/// favourite-weapon methods match on the second string.
	/// </summary>
	public XmlDictionary<KeyValuePair<string, string>, int> NumEnemyHits = new XmlDictionary<KeyValuePair<string, string>, int>();
	public XmlDictionary<KeyValuePair<string, string>, int> NumEnemyHeadshots = new XmlDictionary<KeyValuePair<string, string>, int>();
	public XmlDictionary<KeyValuePair<string, string>, int> NumEnemyDismemberments = new XmlDictionary<KeyValuePair<string, string>, int>();
	/// <summary>
	/// Keyed by weapon or consumable name only, with no enemy side.
	/// </summary>
	public XmlDictionary<string, int> NumEnemyMutilations = new XmlDictionary<string, int>();
	/// <summary>
	/// Player kills, keyed the same way as NumEnemyHits.
	/// </summary>
	public XmlDictionary<KeyValuePair<string, string>, int> NumEnemyKills = new XmlDictionary<KeyValuePair<string, string>, int>();
	public XmlDictionary<string, int> NumEnemySpawns = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> NumTasksCompleted = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> NumPlayerKills = new XmlDictionary<string, int>();
	/// <summary>
	/// Keyed by enemy class name; these are kills made by non-player Human characters.
	/// </summary>
	public XmlDictionary<string, int> NumAssistedEnemyKills = new XmlDictionary<string, int>();

	/// <summary>
	/// True only for names already recorded as used in this object, found by a linear scan of the
	/// keys.
	/// </summary>
	public bool IsConsumable(string itemName)
	{
		foreach (KeyValuePair<string, int> pair in NumConsumablesUsed)
		{
			if (pair.Key == itemName)
				return true;
		}
		return false;
	}

	public bool IsWeapon(string itemName)
	{
		foreach (KeyValuePair<string, int> pair in NumWeaponShots)
		{
			if (pair.Key == itemName)
				return true;
		}
		return false;
	}

	/// <summary>
	/// Resolves the enemy class from its name and reports whether its direct base class is named
	/// Special. A class that derives from Special through another class does not match.
	/// </summary>
	public bool IsSpecial(string enemyName)
	{
		Type enemyType = Type.GetType(enemyName);

		// we make this a special case since it really should be
		// classified as uncommon based on color rank, not specials
		if (enemyType.Name == "PiperMinion")
			return false;

		return (enemyType.BaseType.Name == "Special");
	}

	public bool IsUncommon(string enemyName)
	{
		Type enemyType = Type.GetType(enemyName);

		// we make this a special case since it really should be
		// classified as uncommon based on color rank, not specials
		if (enemyType.Name == "PiperMinion")
			return true;

		// Matches the Uncommon class itself as well as its direct subclasses.
		return (enemyType.Name == "Uncommon" || enemyType.BaseType.Name == "Uncommon");
	}

	public int SurvivorsRescued
	{
		get
		{
			return NumSurvivorsRescued;
		}
	}

	public int SuppliesGathered
	{
		get
		{
			return NumSuppliesGathered;
		}
	}

	public int BonusCollected
	{
		get
		{
			return NumBonusCollected;
		}
	}

	/// <summary>
	/// Sums the pellets of every weapon whose shop slot is not melee. A null slot also passes,
	/// because the lifted != comparison with a null value yields true.
	/// </summary>
	public int TotalNumWeaponShots
	{
		get
		{
			int result = 0;
			foreach (KeyValuePair<string, int> pair in NumWeaponShots)
			{
				PlayerData.Slots? slot = Singleton.ShopData.GetWeaponShopItemByItem(pair.Key).slot;
				if (slot != PlayerData.Slots.melee || slot == null)
				{
					result += pair.Value;
				}
			}

			return result;
		}
	}

	public int TotalNumConsumablesUsed
	{
		get
		{
			int result = 0;
			foreach (KeyValuePair<string, int> pair in NumConsumablesUsed)
			{
				result += pair.Value;
			}

			return result;
		}
	}

	/// <summary>
	/// For each name in the first dictionary, passes the action the count of every pair-keyed entry
	/// whose second string is that name. Callers sum these counts through a closure over a local.
	/// </summary>
	void ForEachWeaponAndEnemy(XmlDictionary<string, int> weapons, XmlDictionary<KeyValuePair<string, string>, int> enemies, Action<int> action)
	{
		foreach (KeyValuePair<string, int> weaponPair in weapons)
		{
			foreach (KeyValuePair<KeyValuePair<string, string>, int> enemyKillPair in enemies)
			{
				if (weaponPair.Key == enemyKillPair.Key.Value)
				{
					action(enemyKillPair.Value);
				}
			}
		}
	}

	/// <summary>
	/// Same as the overload above, but skips names whose shop item slot differs from the given slot
	/// or is null.
	/// </summary>
	void ForEachWeaponAndEnemy(XmlDictionary<string, int> weapons, PlayerData.Slots slot, XmlDictionary<KeyValuePair<string, string>, int> enemies, Action<int> action)
	{
		foreach (KeyValuePair<string, int> weaponPair in weapons)
		{
			PlayerData.Slots? itemSlot = Singleton.ShopData.GetWeaponShopItemByItem(weaponPair.Key).slot;

			if (itemSlot != slot || itemSlot == null)
			{
				continue;
			}

			foreach (KeyValuePair<KeyValuePair<string, string>, int> enemyKillPair in enemies)
			{
				if (weaponPair.Key == enemyKillPair.Key.Value)
				{
					action(enemyKillPair.Value);
				}
			}
		}
	}

	public int TotalNumWeaponHits
	{
		get
		{
			int result = 0;
			// Melee is not listed, so hits are counted only for these ranged slots.
			var slotsToConsider = new PlayerData.Slots[] { PlayerData.Slots.assault, PlayerData.Slots.exotic, PlayerData.Slots.handgun, PlayerData.Slots.shotgun, PlayerData.Slots.sniper };

			foreach (var slot in slotsToConsider)
			{
				ForEachWeaponAndEnemy(NumWeaponShots, slot, NumEnemyHits, x => result += x);
			}

			return result;
		}
	}

	public int Accuracy
	{
		get
		{
			int shots = TotalNumWeaponShots;
			if (shots == 0)
				return 0;

			// Hits per shot as a percentage, truncated and capped at 100: 30 hits over 50 shots
			// gives 60.
			return Mathf.Min((int)(100.0f * TotalNumWeaponHits / shots), SurvivalPerZombieScore);
		}
	}

	public int TotalNumKills
	{
		get
		{
			// Assisted kills by Human allies count toward this total, and so toward
			// SurvivalScoreZombies.
			return TotalNumWeaponKills + TotalNumConsumableKills + TotalNumAssistedKills;
		}
	}

	public int TotalNumWeaponKills
	{
		get
		{
			int result = 0;

			ForEachWeaponAndEnemy(NumWeaponShots, NumEnemyKills, x => result += x);

			return result;
		}
	}

	public int TotalNumAssistedKills
	{
		get
		{
			int result = 0;
			foreach (KeyValuePair<string, int> enemyKillPair in NumAssistedEnemyKills)
			{
				result += enemyKillPair.Value;
			}

			return result;
		}
	}

	public int TotalNumConsumableKills
	{
		get
		{
			int result = 0;

			// Uses consumable names as the key list, so only kill entries whose second string
			// names a recorded consumable are counted here.
			ForEachWeaponAndEnemy(NumConsumablesUsed, NumEnemyKills, x => result += x);

			return result;
		}
	}

	public int TotalNumWeaponHeadshots
	{
		get
		{
			int result = 0;

			ForEachWeaponAndEnemy(NumWeaponShots, NumEnemyHeadshots, x => result += x);

			return result;
		}
	}

	public int TotalNumWeaponDismemberments
	{
		get
		{
			int result = 0;

			ForEachWeaponAndEnemy(NumWeaponShots, NumEnemyDismemberments, x => result += x);

			return result;
		}
	}

	public int TotalNumPlayerKills
	{
		get
		{
			int result = 0;
			foreach (KeyValuePair<string, int> pair in NumPlayerKills)
			{
				result += pair.Value;
			}

			return result;
		}
	}

	public int TotalNumSpecialKills
	{
		get
		{
			int result = 0;
			// Both player kills and assisted kills are tested with IsSpecial against the enemy
			// class name.
			foreach (KeyValuePair<KeyValuePair<string, string>, int> pair in NumEnemyKills)
			{
				if (IsSpecial(pair.Key.Key))
					result += pair.Value;
			}
			foreach (KeyValuePair<string, int> pair in NumAssistedEnemyKills)
			{
				if (IsSpecial(pair.Key))
					result += pair.Value;
			}

			return result;
		}
	}

	public int TotalWeaponDamage
	{
		get
		{
			int result = 0;
			foreach (KeyValuePair<string, int> pair in WeaponDamage)
			{
				result += pair.Value;
			}

			return result;
		}
	}

	public int AverageWeaponFirepower
	{
		get
		{
			int hits = TotalNumWeaponHits;
			if (hits == 0)
				return 0;

			// Average damage per ranged hit, truncated and capped at 100: 900 damage over 30 hits
			// gives 30.
			return Mathf.Min((int)(TotalWeaponDamage * 1.0f / hits), SurvivalPerZombieScore);
		}
	}

	public int TotalConsumablesDamage
	{
		get
		{
			int result = 0;
			foreach (KeyValuePair<string, int> pair in ConsumablesDamage)
			{
				result += pair.Value;
			}
			return result;
		}
	}

	/// <summary>
	/// Among the weapons of the slot that have fired at least once, picks the one with the most
	/// kills. bestKill starts at -1, so a fired weapon with zero kills can still win, and ties keep
	/// the first one enumerated. Returns its localized name from the shop item's nameId, or "-"
	/// when no weapon of the slot was fired.
	/// </summary>
	string GetFavoriteWeaponBySlot(PlayerData.Slots slot)
	{
		int bestKill = -1;
		string bestKillKey = string.Empty;
		foreach (KeyValuePair<string, int> shots in NumWeaponShots)
		{
			PlayerData.Slots? itemSlot = Singleton.ShopData.GetWeaponShopItemByItem(shots.Key).slot;

			if (itemSlot != slot || itemSlot == null)
			{
				continue;
			}

			int kills = 0;
			foreach (KeyValuePair<KeyValuePair<string, string>, int> killPair in NumEnemyKills)
			{
				if (killPair.Key.Value == shots.Key)
				{
					kills += killPair.Value;
				}
			}

			if (kills > bestKill)
			{
				bestKill = kills;
				bestKillKey = shots.Key;
			}
		}

		if (bestKillKey != string.Empty)
		{
			bestKillKey = Zenmetor.Localization.Strings.GetString(Singleton.ShopData.GetWeaponShopItemByItem(bestKillKey).nameId);
		}
		else
		{
			bestKillKey = "-";
		}

		return bestKillKey;
	}

	/// <summary>
	/// Gives the slot's top weapon's kills as a percentage of player weapon and consumable kills,
	/// with assisted kills excluded: 12 of 40 gives 30. Returns 0 when the top weapon has no kills.
	/// Otherwise the divisor includes those kills, so it is never zero.
	/// </summary>
	int GetFavoriteWeaponKillRateBySlot(PlayerData.Slots slot)
	{
		int bestKill = -1;
		foreach (KeyValuePair<string, int> shots in NumWeaponShots)
		{
			PlayerData.Slots? itemSlot = Singleton.ShopData.GetWeaponShopItemByItem(shots.Key).slot;

			if (itemSlot != slot || itemSlot == null)
			{
				continue;
			}

			int kills = 0;
			foreach (KeyValuePair<KeyValuePair<string, string>, int> killPair in NumEnemyKills)
			{
				if (killPair.Key.Value == shots.Key)
				{
					kills += killPair.Value;
				}
			}

			if (kills > bestKill)
			{
				bestKill = kills;
			}
		}

		if (bestKill > 0)
		{
			int killRate = (int)(100.0f * bestKill / (TotalNumWeaponKills + TotalNumConsumableKills));
			return killRate;
		}

		return 0;
	}

	public string FavoriteMeleeWeapon
	{
		get
		{
			return GetFavoriteWeaponBySlot(PlayerData.Slots.melee);
		}
	}

	public int FavoriteMeleeWeaponKillRate
	{
		get
		{
			return GetFavoriteWeaponKillRateBySlot(PlayerData.Slots.melee);
		}
	}

	public string FavoriteHandgunWeapon
	{
		get
		{
			return GetFavoriteWeaponBySlot(PlayerData.Slots.handgun);
		}
	}

	public int FavoriteHandgunWeaponKillRate
	{
		get
		{
			return GetFavoriteWeaponKillRateBySlot(PlayerData.Slots.handgun);
		}
	}

	public string FavoriteShotgunWeapon
	{
		get
		{
			return GetFavoriteWeaponBySlot(PlayerData.Slots.shotgun);
		}
	}

	public int FavoriteShotgunWeaponKillRate
	{
		get
		{
			return GetFavoriteWeaponKillRateBySlot(PlayerData.Slots.shotgun);
		}
	}

	public string FavoriteAssaultWeapon
	{
		get
		{
			return GetFavoriteWeaponBySlot(PlayerData.Slots.assault);
		}
	}

	public int FavoriteAssaultWeaponKillRate
	{
		get
		{
			return GetFavoriteWeaponKillRateBySlot(PlayerData.Slots.assault);
		}
	}

	public string FavoriteSniperWeapon
	{
		get
		{
			return GetFavoriteWeaponBySlot(PlayerData.Slots.sniper);
		}
	}

	public int FavoriteSniperWeaponKillRate
	{
		get
		{
			return GetFavoriteWeaponKillRateBySlot(PlayerData.Slots.sniper);
		}
	}

	public string FavoriteExoticWeapon
	{
		get
		{
			return GetFavoriteWeaponBySlot(PlayerData.Slots.exotic);
		}
	}

	public int FavoriteExoticWeaponKillRate
	{
		get
		{
			return GetFavoriteWeaponKillRateBySlot(PlayerData.Slots.exotic);
		}
	}

	public int SurvivalScoreZombies()
	{
		// Each kill scores 100, so 20 kills give 2000.
		return TotalNumKills * SurvivalPerZombieScore;
	}

	public int SurvivalScoreSpecials()
	{
		return TotalNumSpecialKills * SurvivalPerSpecialScore;
	}

	public int SurvivalScoreHeadshots()
	{
		return TotalNumWeaponHeadshots * SurvivalPerHeadshotScore;
	}

	public int SurvivalScoreDismemberments()
	{
		return TotalNumWeaponDismemberments * SurvivalPerDismembermentScore;
	}

	/// <summary>
	/// For 20 kills including 2 specials, plus 5 headshots, the total is 2000 + 1000 + 550 + 0 =
	/// 3550. Dismemberments add nothing while their weight is 0.
	/// </summary>
	public int SurvivalScoreTotal()
	{
		return SurvivalScoreZombies() + SurvivalScoreSpecials() + SurvivalScoreHeadshots() + SurvivalScoreDismemberments();
	}

	/// <summary>
	/// Returns the stored best arena score, which Merge reads from the per-mission object as that
	/// mission's arena result.
	/// </summary>
	public int ArenaScoreTotal()
	{
		return SurvivalArenaBestScore;
	}

	public int TotalNumSpawns()
	{
		int result = 0;
		foreach (KeyValuePair<string, int> pair in NumEnemySpawns)
		{
			result += pair.Value;
		}

		return result;
	}

	/// <summary>
	/// Skips names that have no shop item, and compares the item's Slot member.
	/// </summary>
	public int GetWeaponShotsBySlot(PlayerData.Slots slot)
	{
		int result = 0;
		foreach (KeyValuePair<string, int> pair in NumWeaponShots)
		{
			WeaponShopItem item = Singleton.ShopData.GetWeaponShopItemByItem(pair.Key);

			if (item != null && item.Slot == slot)
			{
				result += pair.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Kill entries whose second string has no shop item are skipped.
	/// </summary>
	public int GetEnemyKillsBySlot(PlayerData.Slots slot)
	{
		int result = 0;
		foreach (KeyValuePair<KeyValuePair<string, string>, int> pair in NumEnemyKills)
		{
			WeaponShopItem item = Singleton.ShopData.GetWeaponShopItemByItem(pair.Key.Value);

			if (item != null && item.Slot == slot)
			{
				result += pair.Value;
			}
		}
		return result;
	}

	/// <summary>
	/// Adds val to an existing count, or creates the key with val; the Merge overloads rely on this
	/// to sum counts key by key.
	/// </summary>
	void Add(XmlDictionary<string, int> dst, string key, int val)
	{
		if (dst.ContainsKey(key))
			dst[key] = dst[key] + val;
		else
			dst.Add(key, val);
	}

	void Merge(XmlDictionary<string, int> dst, XmlDictionary<string, int> src)
	{
		foreach (var pair in src)
			Add(dst, pair.Key, pair.Value);
	}

	void Add(XmlDictionary<KeyValuePair<string, string>, int> dst, KeyValuePair<string, string> key, int val)
	{
		if (dst.ContainsKey(key))
			dst[key] = dst[key] + val;
		else
			dst.Add(key, val);
	}

	void Merge(XmlDictionary<KeyValuePair<string, string>, int> dst, XmlDictionary<KeyValuePair<string, string>, int> src)
	{
		foreach (var pair in src)
			Add(dst, pair.Key, pair.Value);
	}

	/// <summary>
	/// Folds a finished mission's statistics into this running total. Enemy spawns, the bonus
	/// counters and the XmlIgnore counters are not merged.
	/// </summary>
	public void Merge(MissionStatistics missionStatistics)
	{
		Merge(NumWeaponShots, missionStatistics.NumWeaponShots);
		Merge(WeaponDamage, missionStatistics.WeaponDamage);

		Merge(NumConsumablesUsed, missionStatistics.NumConsumablesUsed);
		Merge(ConsumablesDamage, missionStatistics.ConsumablesDamage);

		Merge(NumEnemyHits, missionStatistics.NumEnemyHits);
		Merge(NumEnemyKills, missionStatistics.NumEnemyKills);
		Merge(NumEnemyHeadshots, missionStatistics.NumEnemyHeadshots);
		Merge(NumEnemyDismemberments, missionStatistics.NumEnemyDismemberments);
		Merge(NumEnemyMutilations, missionStatistics.NumEnemyMutilations);
		Merge(NumTasksCompleted, missionStatistics.NumTasksCompleted);
		Merge(NumPlayerKills, missionStatistics.NumPlayerKills);
		Merge(NumAssistedEnemyKills, missionStatistics.NumAssistedEnemyKills);

		NumSurvivorsRescued += missionStatistics.NumSurvivorsRescued;
		NumSuppliesGathered += missionStatistics.NumSuppliesGathered;
		NumAmmoResupplied += missionStatistics.NumAmmoResupplied;
		DistanceTravelled += missionStatistics.DistanceTravelled;

		// The mode is read from the current Scene.Mission at the time of the call, and only that
		// mode's best score is updated.
		if (Scene.Mission.IsSurvivalGates())
			SurvivalGatesBestScore = Mathf.Max(SurvivalGatesBestScore, missionStatistics.SurvivalScoreTotal());
		else if (Scene.Mission.IsSurvivalArena())
			SurvivalArenaBestScore = Mathf.Max(SurvivalArenaBestScore, missionStatistics.ArenaScoreTotal());
	}

	public virtual void OnWeaponShot(Character source, Weapon weapon, int numPellets)
	{
		// Unity objects convert to false when null or destroyed, so calls without a weapon are
		// ignored; only player shots count.
		if (source is Player && weapon)
			Add(NumWeaponShots, weapon.gameObject.name, numPellets);
	}

	public virtual void OnConsumableUsed(Character source, Consumable consumable)
	{
		if (source is Player && consumable)
			Add(NumConsumablesUsed, consumable.GetType().Name, 1);
	}

	public virtual void OnEnemyHit(Character source, Unit unit, Weapon weapon, Consumable consumable, float damage)
	{
		if (source is Player && unit && (weapon || consumable))
		{
			string unitName = unit.GetType().Name;
			// The weapon name wins over the consumable name when both are given; the check above
			// means the empty fallback is not reached.
			string weaponName = weapon ? weapon.gameObject.name : consumable ? consumable.GetType().Name : string.Empty;
			Add(NumEnemyHits, new KeyValuePair<string, string>(unitName, weaponName), 1);

			if (weapon)
				Add(WeaponDamage, weaponName, Mathf.CeilToInt(damage));

			if (consumable)
				Add(ConsumablesDamage, weaponName, Mathf.CeilToInt(damage));
		}
	}

	public virtual void OnEnemyKill(Character source, Unit unit, Weapon weapon, Consumable consumable)
	{
		// There is no player check here. Player kills go to NumEnemyKills per enemy and weapon,
		// kills by any other Human go to assisted kills per enemy, and other sources are ignored.
		if (unit && (weapon || consumable))
		{
			string unitName = unit.GetType().Name;
			string weaponName = weapon ? weapon.gameObject.name : consumable ? consumable.GetType().Name : string.Empty;
			if (source is Player)
			{
				Add(NumEnemyKills, new KeyValuePair<string, string>(unitName, weaponName), 1);
			}
			else if (source is Human)
			{
				Add(NumAssistedEnemyKills, unitName, 1);
			}
		}
	}

	public virtual void OnEnemySpawned(Unit unit)
	{
		if (unit)
		{
			string unitName = unit.GetType().Name;
			Add(NumEnemySpawns, unitName, 1);
		}
	}

	public virtual void OnEnemyHeadshot(Character source, Unit unit, Weapon weapon, Consumable consumable)
	{
		if (source is Player && unit && (weapon || consumable))
		{
			string unitName = unit.GetType().Name;
			string weaponName = weapon ? weapon.gameObject.name : consumable ? consumable.GetType().Name : string.Empty;
			Add(NumEnemyHeadshots, new KeyValuePair<string, string>(unitName, weaponName), 1);
		}
	}

	public virtual void OnEnemyDismemberment(Character source, Unit unit, Weapon weapon, Consumable consumable, bool isFatal)
	{
		// The dismemberment is counted only while the unit's NumDismemberedParts is still zero.
		if (source is Player && unit && unit.NumDismemberedParts == 0 && (weapon || consumable))
		{
			string unitName = unit.GetType().Name;
			string weaponName = weapon ? weapon.gameObject.name : consumable ? consumable.GetType().Name : string.Empty;
			Add(NumEnemyDismemberments, new KeyValuePair<string, string>(unitName, weaponName), 1);
		}
	}

	public virtual void OnEnemyMutilated(Character source, Unit unit, Weapon weapon, Consumable consumable)
	{
		if (source is Player && unit && (weapon || consumable))
		{
			string weaponName = weapon ? weapon.gameObject.name : consumable ? consumable.GetType().Name : string.Empty;
			Add(NumEnemyMutilations, weaponName, 1);
		}
	}

	public virtual void OnTaskCompleted(Task task)
	{
		// Every task is also counted by its type name. A KillAll task in a survival mission counts
		// as a wave unless it is a CustomTask.
		if (task.type == Task.Type.RescueSurvivor)
		{
			NumSurvivorsRescued++;
		}
		else if (task.type == Task.Type.KillAll && Scene.Mission.IsSurvival() && !(task is CustomTask))
		{
			NumWavesCompleted++;
		}

		Add(NumTasksCompleted, task.type.ToString(), 1);
	}

	public virtual void OnSupplyGathered(GameObject obj)
	{
		NumSuppliesGathered++;
	}

	public virtual void OnAmmoResupplied(GameObject obj)
	{
		NumAmmoResupplied++;
	}

	public virtual void OnPlayerKill(Player player, Unit unit)
	{
		// A null unit is recorded under "(unknown)".
		Add(NumPlayerKills, unit ? unit.GetType().Name : "(unknown)", 1);
	}
}

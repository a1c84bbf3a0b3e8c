/*
 * Holds the game's design tables (acts, missions, storyline entries, player levels, waves,
 * achievements, scenes, audio presets and more) as one Unity component, and answers lookups over
 * them. Awake reduces part of the data to a chained hash code and builds the lookup maps that
 * later queries read: custom and arena waves, arena goals, per-prefab character settings,
 * recommendation checkers and audio presets. Awake has to run before those queries, because until
 * then the maps are empty and the checker array is null. Rewards, wave settings and
 * recommendations also depend on the current player level in Singleton.PlayerData and the active
 * Scene.Mission. Mission descriptors and difficulties are chosen by taking a caller's seed modulo
 * the number of candidates.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using System.Text;

using UnityEngine;

using System.Xml.Serialization;

public class GameData : MonoBehaviour
{
	public enum MissionLocation
	{
		Any,
		RedLab,
		GreenLab,
		BlueLab,
		YellowArea,
		OrangeArea,
		TealArea,
		AmberArea,
		GoldenArea,
	}

	/// <summary>
	/// Only Story, Required and MaxMissions take part in the data hash; PoolData is not hashed.
	/// </summary>
	[Serializable]
	public class Act
	{
		public int Story;
		public int Required;
		public int MaxMissions = 1;
		public PoolData[] PoolData;
	}

	[Serializable]
	public class PoolData
	{
		public Mission.Type Type = Mission.Type.KillAll;
		public string Difficulty = "1";
	}

	[Serializable]
	public class MissionData
	{
		/// <summary>
		/// Descriptor is matched as a substring against MissionDescriptions, Difficulty is scanned
		/// for the digits 1, 2 and 3, and Scene must name an entry in Scenes whenever
		/// recommendation rules are checked for this mission.
		/// </summary>
		public MissionLocation Location;
		public int MinLevel = 1;
		public int MaxLevel = 1;
		public string Descriptor = string.Empty;
		public string Scene = string.Empty;
		public Mission.Type Type = Mission.Type.KillAll;
		public string Difficulty = "1";
	}

	[Serializable]
	public class ItemRecommendationRule
	{
		/// <summary>
		/// MinLevel and MaxLevel are inclusive bounds on the player level. MissionTypes is a
		/// comma-separated list of Mission.Type names, matched case-insensitively, and an empty
		/// string accepts any type. SceneType.All applies no indoor or outdoor filter.
		/// </summary>
		public string ShopItem = string.Empty;
		public int MinLevel = 1;
		public int MaxLevel = 1;
		public SceneType SceneType = SceneType.All;
		public string MissionTypes = string.Empty;
	}

	/// <summary>
	/// Wraps one recommendation rule and parses its mission-type list once, so each Check call
	/// compares enum values and never parses strings.
	/// </summary>
	class ItemRecommendationRuleChecker
	{
		ItemRecommendationRule _rule;
		Mission.Type[] _types;

		/// <summary>
		/// Enum.Parse throws on any name that is not a Mission.Type, so a bad list fails when the
		/// rules are prepared in Awake. "KillAll,,Rescue" gives two types, because empty entries
		/// are dropped.
		/// </summary>
		public ItemRecommendationRuleChecker(ItemRecommendationRule rule)
		{
			_rule = rule;
			if (_rule.MissionTypes.Length > 0)
			{
				string[] typeNames = rule.MissionTypes.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				_types = new Mission.Type[typeNames.Length];
				for (int i = 0; i < typeNames.Length; ++i)
					_types[i] = (Mission.Type)Enum.Parse(typeof(Mission.Type), typeNames[i], true);
			}
		}

		/// <summary>
		/// A rule passes only when the player level, mission type and scene kind all fit and the
		/// item is not a weapon that is already available for equipment.
		/// </summary>
		public bool Check(MissionData mission)
		{
			// Example: with MinLevel 3 and MaxLevel 5, levels 3 to 5 pass and level 6 is rejected.
			if (Singleton.PlayerData.Level > _rule.MaxLevel || Singleton.PlayerData.Level < _rule.MinLevel)
				return false;

			// _types stays null when MissionTypes is empty, and that skips this filter entirely.
			if (_types != null && !Array.Exists(_types, (Mission.Type t) => { return t == mission.Type; }))
				return false;

			// The mission's Scene must exist in Scenes, because GetSceneData returns null for an
			// unknown name and the field access would then throw.
			bool isOutdoor = Singleton.GameData.GetSceneData(mission.Scene).IsOutdoor != 0;
			if ((_rule.SceneType == SceneType.Indoor && isOutdoor) || (_rule.SceneType == SceneType.Outdoor && !isOutdoor))
				return false;

			WeaponShopItem weapon = ShopItem as WeaponShopItem;
			if (weapon != null && weapon.IsAvailableForEquipment())
				return false;

			return true;
		}

		/// <summary>
		/// Looked up through ShopData on every access, so it reflects the shop configuration
		/// current at that moment.
		/// </summary>
		public ShopConfigItem ShopItem
		{
			get { return Singleton.ShopData.GetShopItem(_rule.ShopItem); }
		}
	}

	[Serializable]
	public class StorylineData
	{
		public int RewardHC;
		public int PlayerXP = 1;
		public MissionLocation Location;
		public string Descriptor = string.Empty;
		public string Scene = string.Empty;
		public string Voiceover = string.Empty;
	}

	[Serializable]
	public class MissionDescription
	{
		public string Descriptor = string.Empty;
		[Localize]
		public string Title = string.Empty;
		[Localize]
		public string Description = string.Empty;
	}

	[Serializable]
	public class CumulativeGoalData
	{
		[Localize]
		public string Title = string.Empty;
		public int Target = 1;
		public int Reward = 1;

		/// <summary>
		/// Copies only Target and Reward into the goal; Title is left behind.
		/// </summary>
		public CumulativeGoal Generate()
		{
			return new CumulativeGoal() { Target = Target, Reward = Reward };
		}
	}

	[Serializable]
	public class GoalData
	{
		public Goal.Type Type;
		public int Target = 1;
		public int Reward = 1;

		/// <summary>
		/// Each generated goal starts at zero progress and carries the caller's ticket.
		/// </summary>
		public Goal Generate(int ticket)
		{
			Goal goal = new Goal();
			goal.Ticket = ticket;
			goal.GoalType = Type;
			goal.Target = Target;
			goal.Reward = Reward;
			goal.Progress = 0;
			return goal;
		}
	}

	/// <summary>
	/// Entries are indexed directly by level number, so PlayerLevels[0] describes level 0. GetLevel
	/// and MaxPlayerXP add up NextLevelXP across the array.
	/// </summary>
	[Serializable]
	public class PlayerLevelData
	{
		public int Level = 1;
		public int NextLevelXP = 1;

		public int GetItemsXP;
		public int GetItemsSC;
		public int KillAllXP;
		public int KillAllSC;
		public int RescueXP;
		public int RescueSC;
		public int EscortXP;
		public int EscortSC;
		public int StorylineXP;
		public int StorylineSC;
		public int LevelUpSC;
		public int UnlockedLocations;

		public int InfectionLevelPerMission;
	}

	[Serializable]
	public class WaveData
	{
		public int Specials;
		public int SmallCommon = 5;
		public int MediumCommon = 10;
		public float UncommonChance = 30f;

		public int Tier2Common = 10;
		public int Tier2Uncommon = 10;
		public int Tier2Special = 10;

		public int Statics = 20;
	}

	[Serializable]
	public class AchievementData
	{
		public enum AchievementId
		{
			character_save_survivors,
			storyline_rescue_events,
			items_collect_resources,
			combat_kill_enemies,
			combat_kill_special_enemies,
			combat_kill_enemies_with_dismemberment,
			items_collect_treasures,
			combat_kill_enemies_with_headshot,
			combat_proficiency_assault_rifles,
			combat_proficiency_exotics,
			combat_proficiency_melee,
			combat_proficiency_pistols,
			combat_proficiency_shotguns,
			combat_proficiency_sniper_rifles,
			combat_accumulated_shots_pistols,
			combat_accumulated_shots_shotguns,
			combat_accumulated_shots_sniper_rifles,
			combat_accumulated_shots_assault_rifles,
			combat_accumulated_shots_exotics,
			items_buy_weapons,
		}

		public int Id;
		public string GameCenterId = string.Empty;
		[Localize]
		public string Name = string.Empty;
		[Localize]
		public string Description = string.Empty;
		[Localize]
		public string EarnedDescription = string.Empty;
		public int Points = 1;
		public int Count = 1;
		public string Icon = string.Empty;
	}

	[Serializable]
	public class DailyBonusData
	{
		public int SoftCurrency;
		public int HardCurrency;
		public string Item = string.Empty;
		public string AlternativeItem = string.Empty;
	}

	[Serializable]
	public class CustomWaveData
	{
		public int Id;
		public string Bank = string.Empty;
		public float Delay;
		public int ZombieCount;
		public int VisiblePercent;
		public float UncommonChance;
		public float MinDistance;
		public float MaxDistance;
		public float Tempo = 1;
		public string Special = string.Empty;
		public string Survivor = string.Empty;

		public int Tier2Common = 10;
		public int Tier2Uncommon = 10;
		public int Tier2Special = 10;
	}

	[Serializable]
	public class ArenaWavesData
	{
		public int Wave;
		public string Variation;
		public float Delay;
		public int CommonAmount;
		public int CommonTier;
		public string Uncommon;
		public int UncommonTier;
		public string Special;
		public int SpecialTier;
		public float Tempo;
		public float BonusChance;
		public string BonusType;
	}

	[Serializable]
	public class ArenaGoalsData
	{
		public string Id;
		public string Order;
		[Localize]
		public string Name;
		public string Save;
		public int a;
		public int b;
		public int c;
		public int d;
		public int Score;
		public int Xp;
		public int Soft;
		public int Hard;
		public float RewardB;
		public float RewardC;
		public float RewardD;
	}

	[Serializable]
	public class SceneData
	{
		public string Scene;
		/// <summary>
		/// Any nonzero value counts as outdoor in recommendation checks.
		/// </summary>
		public int IsOutdoor;
		public string ImagePath;
		public int UnlockLevel;
		[Localize]
		public string Title;
	}

	[Serializable]
	public class CharData
	{
		public string prefab;
		public int tier;
		public string component;
		public string field;
		public string value;
	}

	[Serializable]
	public class AudioSourcePreset
	{
		public int Priority;
		public string Sound = string.Empty;
		public float DopplerLevel = 1f;
		public AudioRolloffMode Rolloff = AudioRolloffMode.Linear;
		public float MinDistance = 5f;
		public float MaxDistance = 25f;
		public float Pitch = 1f;
		public float PanLevel = 1f;

		/// <summary>
		/// Capture and Apply move the same seven settings in opposite directions, so capturing a
		/// configured source and applying the result to another source copies those settings.
		/// </summary>
		public void Capture(AudioSource src)
		{
			DopplerLevel = src.dopplerLevel;
			Rolloff = src.rolloffMode;
			MinDistance = src.minDistance;
			MaxDistance = src.maxDistance;
			Pitch = src.pitch;
			PanLevel = src.panLevel;
			Priority = src.priority;
		}

		public void Apply(AudioSource dest)
		{
			dest.dopplerLevel = DopplerLevel;
			dest.rolloffMode = Rolloff;
			dest.minDistance = MinDistance;
			dest.maxDistance = MaxDistance;
			dest.pitch = Pitch;
			dest.panLevel = PanLevel;

			dest.priority = Priority;
		}
	}

	public enum LoadingScreenType
	{
		Any,
		BeforeLevel,
		AfterLevel
	}

	[Serializable]
	public class LoadingScreenDescriptor
	{
		public LoadingScreenType Type;
		public bool IsMissionPredefined;
		public Mission.Type PredefinedMission;
		public string PicturePath;
		public bool ShowAtLevelUpPopup;

		public int UnlockLevel;

		[Localize]
		public string WhiteHeader;
		[Localize]
		public string WhiteText;
		[Localize]
		public string RedHeader;
		[Localize]
		public string RedText;
		public bool IsSpecial;
	}

	[Serializable]
	public class RewardInfo
	{
		public int XPPerZombie;
		public int XPPerSpecial;
		public int XPPerHeadshot;
		public int XPPerDismemberment;

		public int SCPerZombie;
		public int SCPerSpecial;
		public int SCPerHeadshot;
		public int SCPerDismemberment;
	}

	[Serializable]
	public class InfectionLevelInfo
	{
		public bool Enabled = true;
		public bool CanPlayWithoutBomb;
		public float Max = 8;
		public float DecreasePerMin = 1;
		public bool ZombieBombEnabled = true;
		public bool InfectionAffectsDifficulty = true;
	}

	[Serializable]
	public class StringAndFloat
	{
		public string s;
		public float f;
	}


	[Serializable]
	public class FloatAndFloat
	{
		public float a;
		public float b;
	}

	[Serializable]
	public class CollectBonus
	{
		[Serializable]
		public class BonusInfo
		{
			public StringAndFloat[] chances;
			public float[] chancesToRepeat;
			public int minLevelForXpBonus;
			public FloatAndFloat[] distribXp;
			public FloatAndFloat[] distribSoft;
			public StringAndFloat[] distribConsumables;
		}

		public StringAndFloat[] firstConsumables;
		public int hardBonus;
		public BonusInfo[] bonusInfos;
	}

	[Serializable]
	public class ArenaConf
	{
		public int scoreCommon = 10;
		public int scoreUncommon = 30;
		public int scoreSpecial = 100;
		public int overkillHead = 60;
		public int overkillDismember = 60;
		public int overkillHands = 50;
		public float overkillSecondMod = 2f;
		public int softCommon = 1;
		public int softUncommon = 3;
		public int softSpecial = 10;
		public int softHead = 5;
		public int softDismember = 5;
	}

	public enum SceneType
	{
		Outdoor,
		Indoor,
		All
	}

	public Act[] Acts = null;
	public MissionData[] Missions = null;
	public StorylineData[] Storyline = null;
	public MissionDescription[] MissionDescriptions = null;
	public bool MissionPoolAffectsDifficulty = true;
	public ItemRecommendationRule[] ItemRecommendationRules = null;

	public CumulativeGoalData[] CumulativeGoals = null;
	public GoalData[] Goals = null;

	public WaveData[] Waves = null;
	public WaveData[] WavesHard = null;
	public WaveData[] WavesStoryline = null;

	public PlayerLevelData[] PlayerLevels = null;

	public AchievementData[] Achievements = null;

	public DailyBonusData[] DailyBonus = null;

	public CustomWaveData[] CustomWaves = null;

	public ArenaWavesData[] ArenaWaves = null;
	public ArenaGoalsData[] ArenaGoals = null;

	public SceneData[] Scenes = null;

	public CharData[] CharConf = null;

	public AudioSourcePreset[] AudioSourcePresets = null;
	public LoadingScreenDescriptor[] LoadingScreenDescriptors = null;

	public int[] RateMeLevels = null;
	public RewardInfo RewardUsual = null;
	public RewardInfo RewardSurvivalGates = null;
	public InfectionLevelInfo InfectionLevel = null;

	public ArenaConf arenaConf;

	public Mission.Type Ckz1BannerShowAfterLevel = Mission.Type.Story2;

	public bool DefibrillatorOnFailEnabled = true;

	public string StartConsumable = "Defibrillator";
	public int StartConsumableCount = 1;
	public string StartHandgunWeapon = "Uzi1";
	public string StartMeleeWeapon = "BaseballBat1";

	public float DamageModifierFromSpecialToSurvivor = 0.5f;
	public float DamageModifierFromSpecialToGates = 0.5f;

	public int FacebookRewardHC = 10;

	public string TutorialDemoWeaponShopId = "AssaultRifle4";

	/// <summary>
	/// The initializer supplies this value only until Unity's serialized data for the component
	/// replaces it. The second BonusInfo is left with default (null or zero) fields.
	/// </summary>
	public CollectBonus collectBonus = new CollectBonus()
	{
		firstConsumables = new StringAndFloat[] { new StringAndFloat { s = "MedkitLarge", f = 2 }, new StringAndFloat { s = "GrenadeBeacon", f = 2 } },
		hardBonus = 1,
		bonusInfos = new CollectBonus.BonusInfo[] {
				new CollectBonus.BonusInfo () { 
					chances = new StringAndFloat[]{ 
						new StringAndFloat{s="xp", f=45f},
						new StringAndFloat{s="soft", f=45f},
						new StringAndFloat{s="consumable", f=10f}
					}, 
					chancesToRepeat = new float[]{ 100f, 15f, 5f }, 
					minLevelForXpBonus = 4, 
					distribXp = new FloatAndFloat[]{ 
						new FloatAndFloat (){ a = 25f, b = 10f },
						new FloatAndFloat (){ a = 10f, b = 20f },
						new FloatAndFloat (){ a = 5f, b = 70f }
					},
					distribSoft = new FloatAndFloat[]{
						new FloatAndFloat (){ a = 25f, b = 10f },
						new FloatAndFloat (){ a = 10f, b = 20f },
						new FloatAndFloat (){ a = 5f, b = 70f }
					},
					distribConsumables = new StringAndFloat[]{
						new StringAndFloat(){ s = "MedkitLarge", f = 25f },
						new StringAndFloat(){ s = "GrenadeBeacon", f = 12.5f },
						new StringAndFloat(){ s = "GrenadeExplosive", f = 12.5f },
						new StringAndFloat(){ s = "DamageBoost", f = 25f },
						new StringAndFloat(){ s = "Defibrillator", f = 25f },
					}
				},
				new CollectBonus.BonusInfo ()
			}
	};
	
	public float difficultyHardRewardXpMod = 2;
	public float difficultyHardRewardScMod = 2;
	
	public float difficultyHardCollectXpMod = 2;
	public float difficultyHardCollectScMod = 2;

	/// <summary>
	/// Bank name, then wave id in ascending order, then every CustomWaveData row with that bank and
	/// id, kept in data order.
	/// </summary>
	Dictionary<string, SortedList<int, List<CustomWaveData>>> _wavesMap = new Dictionary<string, SortedList<int, List<CustomWaveData>>>();

	/// <summary>
	/// Wave number, then Variation, then the arena wave rows in data order. CreateWavesMap rebuilds
	/// it, so it is marked non-serialized.
	/// </summary>
	[System.NonSerialized]
	public Dictionary<int, Dictionary<string, List<ArenaWavesData>>> arenaWaves = new Dictionary<int, Dictionary<string, List<ArenaWavesData>>>();

	/// <summary>
	/// The key pairs a prefab name with a tier, and struct equality compares both parts. Component
	/// name, then field name, lead to the value string from CharConf.
	/// </summary>
	[System.NonSerialized]
	public Dictionary<KeyValuePair<string, int>, Dictionary<string, Dictionary<string, string>>> charConfMap = new Dictionary<KeyValuePair<string, int>, Dictionary<string, Dictionary<string, string>>>();

	/// <summary>
	/// Arena goals keyed by Id, built in CreateWavesMap.
	/// </summary>
	[System.NonSerialized]
	public Dictionary<string, ArenaGoalsData> arenaGoals = new Dictionary<string, ArenaGoalsData>();


	/// <summary>
	/// Computed once in Awake, so later changes to the arrays do not change it.
	/// </summary>
	int _gameDataHashCode;
	ItemRecommendationRuleChecker[] _recommendationRules;

	/// <summary>
	/// Maps a sound name to its index in AudioSourcePresets.
	/// </summary>
	Dictionary<string, int> _audioSourcePresetMap = new Dictionary<string, int>();

	/// <summary>
	/// The hash is computed first, directly from the serialized arrays. CustomWaves, ArenaWaves,
	/// ArenaGoals, CharConf, ItemRecommendationRules and the hashed arrays must be non-null, or
	/// this throws.
	/// </summary>
	void Awake()
	{
		_gameDataHashCode = GetGameDataHashCode ();

		CreateWavesMap ();
		CreateCharConfMap ();
		PrepareRecommendationRules ();
		BuildAudioSourcePresetMap ();
	}

	/// <summary>
	/// Groups CustomWaves by bank and id, creating each level on first sight. It then builds the
	/// arena maps with LINQ, where ToDictionary throws if two ArenaGoals share an Id.
	/// </summary>
	void CreateWavesMap()
	{
		foreach (CustomWaveData waveData in CustomWaves)
		{
			SortedList<int, List<CustomWaveData>> bank;
			// TryGetValue leaves bank null when the name is missing, and the null check below
			// relies on that.
			_wavesMap.TryGetValue(waveData.Bank, out bank);
			if(bank == null)
			{
				bank = new SortedList<int, List<CustomWaveData>>();
				_wavesMap.Add(waveData.Bank, bank);
			}

			List<CustomWaveData> waves;
			bank.TryGetValue(waveData.Id, out waves);
			if(waves == null)
			{
				waves = new List<CustomWaveData>();
				bank.Add(waveData.Id, waves);
			}

			waves.Add(waveData);
		}
		// построение словаря для арены
		arenaWaves = ArenaWaves.GroupBy(w => w.Wave).ToDictionary(g => g.Key, g => g.GroupBy(v => v.Variation).ToDictionary(gg => gg.Key, gg => gg.ToList()));
		// построение словаря для целей арены
		arenaGoals = ArenaGoals.ToDictionary(g => g.Id, g => g);
	}

	/// <summary>
	/// An unknown bank or id gives a new empty list, so callers can iterate without a null check. A
	/// found list is the stored one, and adding to it changes the map.
	/// </summary>
	public List<CustomWaveData> GetCustomWaves(string bankName, int waveId)
	{
		SortedList<int, List<CustomWaveData>> bank;
		_wavesMap.TryGetValue(bankName, out bank);
		if(bank != null)
		{
			List<CustomWaveData> waves;
			bank.TryGetValue(waveId, out waves);
			if(waves != null)
				return waves;
		}

		return new List<CustomWaveData>();
	}

	/// <summary>
	/// Three nested dictionaries are filled in one pass, each level created the first time its key
	/// appears.
	/// </summary>
	void CreateCharConfMap()
	{
		foreach(CharData cd in CharConf)
		{
			KeyValuePair<string, int> prefabKey = new KeyValuePair<string, int>(cd.prefab, cd.tier);
			Dictionary<string, Dictionary<string, string>> compMap;
			if(!charConfMap.TryGetValue(prefabKey, out compMap))
			{
				charConfMap.Add(prefabKey, compMap = new Dictionary<string, Dictionary<string, string>>());
			}

			Dictionary<string, string> fieldMap;
			if(!compMap.TryGetValue(cd.component, out fieldMap))
			{
				compMap.Add(cd.component, fieldMap = new Dictionary<string, string>());
			}

			// When the same prefab, tier, component and field appear twice, the first value is
			// kept and later ones are ignored.
			if(!fieldMap.ContainsKey(cd.field))
			{
				fieldMap.Add(cd.field, cd.value);
			}
		}
	}

	/// <summary>
	/// One checker per rule, in the same order, so recommendation ranking follows the order of
	/// ItemRecommendationRules.
	/// </summary>
	void PrepareRecommendationRules()
	{
		_recommendationRules = new ItemRecommendationRuleChecker[ItemRecommendationRules.Length];
		for(int i = 0; i < ItemRecommendationRules.Length; ++i)
			_recommendationRules[i] = new ItemRecommendationRuleChecker(ItemRecommendationRules[i]);
	}

	/// <summary>
	/// Walks the rules in order and counts distinct matching shop items, returning the item that
	/// brings the count to rank. Example: matches A, A, B with rank 2 give A (rank 1), A again
	/// (already in the set, rank stays 1), then B (rank 0), so B is returned. With rank 0 or less
	/// the counter never reaches zero, so null is returned.
	/// </summary>
	public ShopConfigItem GetRecommendedItem(MissionData mission, int rank)
	{
		HashSet<ShopConfigItem> ci = new HashSet<ShopConfigItem>();

		for(int i = 0; i < _recommendationRules.Length; ++i)
		{
			if(_recommendationRules[i].Check(mission))
			{
				ShopConfigItem sci = _recommendationRules[i].ShopItem;
				// HashSet.Add is false for an item already counted, so repeated items do not use
				// up rank.
				if(ci.Add(sci))
					rank--;

				if(rank == 0)
					return sci;
			}
		}

		return null;
	}

	/// <summary>
	/// Sums, for each character, its code times 31 XOR-ed with the number of characters after it,
	/// because ^ binds looser than * and -.
	/// </summary>
	int HashCode(string s)
	{
		int hashCode = 0;
		// Example: "12" gives (49*31)^1 = 1518 plus (50*31)^0 = 1550, for 3068. An empty string
		// gives 0, and a null string throws.
		for(int i = 0; i < s.Length; i++)
			hashCode += s[i] * 31 ^ s.Length - (i + 1);
		return hashCode;
	}

	/// <summary>
	/// Same formula over a StringBuilder, used for the final pass without building one more string.
	/// </summary>
	int HashCode(StringBuilder s)
	{
		int hashCode = 0;
		for(int i = 0; i < s.Length; i++)
			hashCode += s[i] * 31 ^ s.Length - (i + 1);
		return hashCode;
	}

	/// <summary>
	/// Appends the decimal hash of each field, then the hash of everything appended so far, so each
	/// value affects every later step. Only Acts, Missions, Storyline, MissionDescriptions and
	/// MissionPoolAffectsDifficulty contribute; waves, levels and the other tables do not change
	/// the result.
	/// </summary>
	int GetGameDataHashCode()
	{
		StringBuilder allData = new StringBuilder(string.Empty);

		foreach(Act a in Acts)
		{
			allData.Append(HashCode(a.Story.ToString()));
			allData.Append(HashCode(a.Required.ToString()));
			allData.Append(HashCode(a.MaxMissions.ToString()));
			// Hashing the whole buffer after each record makes the result depend on record order,
			// not only on the values.
			allData.Append(HashCode(allData.ToString()));
		}

		foreach(MissionData m in Missions)
		{
			allData.Append(HashCode(m.MinLevel.ToString()));
			allData.Append(HashCode(m.MaxLevel.ToString()));
			allData.Append(HashCode(m.Scene));
			allData.Append(HashCode(m.Descriptor));
			allData.Append(HashCode(m.Difficulty));
			allData.Append(HashCode(m.Type.ToString()));
			allData.Append(HashCode(allData.ToString()));
		}

		foreach(StorylineData s in Storyline)
		{
			allData.Append(HashCode(s.PlayerXP.ToString()));
			allData.Append(HashCode(s.Descriptor));
			allData.Append(HashCode(s.Scene));
			allData.Append(HashCode(allData.ToString()));
		}

		foreach(MissionDescription m in MissionDescriptions)
		{
			allData.Append(HashCode(m.Descriptor));
			allData.Append(HashCode(m.Title));
			allData.Append(HashCode(m.Description));
			allData.Append(HashCode(allData.ToString()));
		}

		allData.Append(HashCode(MissionPoolAffectsDifficulty.ToString()));
		allData.Append(HashCode(allData.ToString()));

		// The final value depends on the complete accumulated text.
		return HashCode(allData);
	}

	/// <summary>
	/// Value cached by Awake.
	/// </summary>
	public int GameDataHashCode
	{
		get { return _gameDataHashCode; }
	}

	/// <summary>
	/// Linear search for an exact scene name; returns the first match, or null when none matches.
	/// </summary>
	public SceneData GetSceneData(string sceneName)
	{
		return Array.Find (Scenes, (SceneData loc) => { return loc.Scene == sceneName; });
	}

	/// <summary>
	/// Exact match on Descriptor, first hit or null.
	/// </summary>
	public MissionData GetMissionData(string missionName)
	{
		return Array.Find(Missions, (MissionData m)=>{return m.Descriptor == missionName;});
	}

	/// <summary>
	/// Levels are indexed from 0, so three entries give a maximum level of 2.
	/// </summary>
	public int MaxPlayerLevel
	{
		get { return PlayerLevels.Length - 1; }
	}

	/// <summary>
	/// Adds NextLevelXP across all entries, the last one included. Example: 100, 200 and 300 give
	/// 600.
	/// </summary>
	public int MaxPlayerXP
	{
		get
		{
			int maxXP = 0;

			for (int i = 0; i < PlayerLevels.Length; i++)
			{
				maxXP += PlayerLevels[i].NextLevelXP;
			}

			return maxXP;
		}
	}

	/// <summary>
	/// Base XP comes from the row at index playerLevel, chosen by mission type. SurvivalGates gives
	/// 0, while SurvivalArena and every other type, storyline ones included, use StorylineXP.
	/// playerLevel must be within PlayerLevels.
	/// </summary>
	public int GetRewardXP(int playerLevel, Mission.Type missionType, Mission.Difficulty difficulty, bool isSpecialHunt)
	{
		int xp;

		switch (missionType)
		{
			case (Mission.Type.GetItems):
				xp = PlayerLevels [playerLevel].GetItemsXP;
				break;
			case (Mission.Type.KillAll):
				xp = PlayerLevels [playerLevel].KillAllXP;
				break;
			case (Mission.Type.Rescue):
				xp = PlayerLevels [playerLevel].RescueXP;
				break;
			case (Mission.Type.Escort):
				xp = PlayerLevels [playerLevel].EscortXP;
				break;
			case (Mission.Type.SurvivalGates):
				xp = 0;
				break;
			case (Mission.Type.SurvivalArena):
				xp = PlayerLevels [playerLevel].StorylineXP;
				break;
			default:
				xp = PlayerLevels [playerLevel].StorylineXP;
				break;
		}

		// Rounds up after scaling. Example: 15 XP with modifier 1.5 gives 22.5, so 23.
		if (difficulty == Mission.Difficulty.Hard)
		{
			xp = Mathf.CeilToInt(xp * difficultyHardRewardXpMod);
		}

		// A special hunt returns the fixed 90 and ignores the table value and the difficulty
		// scaling.
		return isSpecialHunt ? 90 : xp;
	}

	/// <summary>
	/// Same selection as GetRewardXP but over the soft-currency columns, scaled by
	/// difficultyHardRewardScMod.
	/// </summary>
	public int GetRewardSC(int playerLevel, Mission.Type missionType, Mission.Difficulty difficulty, bool isSpecialHunt)
	{
		int sc;

		switch (missionType)
		{
			case (Mission.Type.GetItems):
				sc = PlayerLevels [playerLevel].GetItemsSC;
				break;
			case (Mission.Type.KillAll):
				sc = PlayerLevels [playerLevel].KillAllSC;
				break;
			case (Mission.Type.Rescue):
				sc = PlayerLevels [playerLevel].RescueSC;
				break;
			case (Mission.Type.Escort):
				sc = PlayerLevels [playerLevel].EscortSC;
				break;
			case (Mission.Type.SurvivalGates):
				sc = 0;
				break;
			case (Mission.Type.SurvivalArena):
				sc = PlayerLevels [playerLevel].StorylineSC;
				break;
			default:
				sc = PlayerLevels [playerLevel].StorylineSC;
				break;
		}

		if (difficulty == Mission.Difficulty.Hard)
		{
			sc = Mathf.CeilToInt(sc * difficultyHardRewardScMod);
		}

		// Both branches return sc, so the special-hunt flag does not change the result.
		return isSpecialHunt ? sc : sc;
	}

	/// <summary>
	/// Index equals level number, so playerLevel must be between 0 and MaxPlayerLevel.
	/// </summary>
	public PlayerLevelData GetPlayerLevelData(int playerLevel)
	{
		return PlayerLevels [playerLevel];
	}

	public PlayerLevelData GetCurrentPlayerLevelData()
	{
		return GetPlayerLevelData(Singleton.PlayerData.Level);
	}

	/// <summary>
	/// Storyline missions use WavesStoryline by 1-based storyline number, so storyline 1 reads
	/// index 0. Other missions pick hard or normal waves by effective player level.
	/// </summary>
	public WaveData GetCurrentPlayerLevelWaveData()
	{
		if (Scene.Mission.IsStorylineMission())
		{
			return WavesStoryline [Scene.Mission.GetStorylineNumber() - 1];
		}
		else
		{
			// The level is shifted to 0-based and clamped: level 1 reads index 0, and a level
			// above the array length reads the last index of Waves.
			return (Scene.Mission.IsHard()? WavesHard: Waves) [Mathf.Clamp (Mission.GetEffectivePlayersLevel () - 1, 0, Waves.Length - 1)];
		}
	}

	/// <summary>
	/// When the final mission is disabled, the last Storyline entry is not counted.
	/// </summary>
	public int GetStorylineLength ()
	{
		return QualitySetter.FinalMissionEnabled? Storyline.Length : Storyline.Length - 1;
	}

	public string GetMissionVoiceover(int missionIndex)
	{
		if (IsStorylineMission(missionIndex))
		{
			return GetMissionStoryline (missionIndex).Voiceover;
		}

		return string.Empty;
	}

	/// <summary>
	/// Story1 maps to index 0, and the types that follow map in enum order. A type before Story1
	/// gives a negative index and throws.
	/// </summary>
	public StorylineData GetMissionStoryline (Mission.Type missionType)
	{
		int idx = (int)missionType - (int)Mission.Type.Story1;
		return Storyline[idx];
	}

	/// <summary>
	/// Returns null for non-storyline missions, otherwise the entry offset from Story1 by the
	/// mission's type.
	/// </summary>
	public StorylineData GetMissionStoryline(int missionIndex)
	{
		if (IsStorylineMission(missionIndex))
		{
			int idx = (int)Missions [missionIndex].Type - (int)Mission.Type.Story1;
			return Storyline[idx];
		}

		return null;
	}

	/// <summary>
	/// Null when the mission's Scene is not in Scenes.
	/// </summary>
	public SceneData GetMissionSceneDescription(int missionIndex)
	{
		return GetSceneData (Missions [missionIndex].Scene);
	}

	/// <summary>
	/// Returns the first entry whose Descriptor equals the given text exactly, or null.
	/// </summary>
	public MissionDescription GetMissionDescription(string descriptor, int missionIndex)
	{
		for (int i = 0; i < MissionDescriptions.Length; i++)
		{
			if (descriptor == MissionDescriptions[i].Descriptor)
			{
				return MissionDescriptions[i];
			}
		}

		return null;
	}

	public static bool IsStorylineMission(Mission.Type type)
	{
		// Range check over enum order: every type declared between Story1 and Story25 counts as
		// storyline.
		return type >= Mission.Type.Story1 && type <= Mission.Type.Story25;
	}

	/// <summary>
	/// missionIndex must be a valid index into Missions.
	/// </summary>
	public bool IsStorylineMission (int missionIndex)
	{
		return IsStorylineMission (Missions [missionIndex].Type);
	}

	/// <summary>
	/// Collects every MissionDescriptions descriptor that contains the mission's Descriptor as a
	/// substring, then picks one by seed, so the same seed always gives the same choice.
	/// </summary>
	public string GenerateMissionDescriptor (int missionIndex, int generationSeed) 
	{
		MissionData data = Missions [missionIndex];

		List<string> result = new List<string>();

		for (int i = 0; i < Singleton.GameData.MissionDescriptions.Length; i++)
		{
			if (Singleton.GameData.MissionDescriptions [i].Descriptor.Contains(data.Descriptor))
			{
				result.Add(Singleton.GameData.MissionDescriptions [i].Descriptor);
			}
		}

		if (result.Count == 0)
		{
			Debug.Log("Invalid mission descriptor: " + data.Descriptor);
		}

		// Example: three candidates and seed 7 give index 1. C# % keeps the sign of the seed, so
		// the seed must be non-negative.
		if (result.Count > 0)
			return result[generationSeed % result.Count];
		
		return "INVALID_DESCRIPTOR";
	}

	/// <summary>
	/// Candidate difficulties come from digits in the Difficulty string, and the seed picks among
	/// them as in GenerateMissionDescriptor.
	/// </summary>
	public Mission.Difficulty GenerateMissionDifficulty (int missionIndex, int generationSeed)
	{
		MissionData data = Missions [missionIndex];

		// 1 - normal
		// 2,3 - hard

		List<Mission.Difficulty> result = new List<Mission.Difficulty>();

		// Contains matches digits anywhere, so "1,2" or "12" yield Normal then Hard, and seed 5
		// picks Hard. "3" yields only Hard.
		if (data.Difficulty.Contains("1"))
		{
			result.Add(Mission.Difficulty.Normal);
		}

		if (data.Difficulty.Contains("2") || data.Difficulty.Contains("3"))
		{
			result.Add(Mission.Difficulty.Hard);
		}

		if (result.Count == 0)
		{
			Debug.Log("Invalid mission difficulty: " + data.Difficulty);
		}

		if (result.Count > 0)
			return result[generationSeed % result.Count];

		return Mission.Difficulty.Normal;
	}

	public void Check()
	{
		
	}

	/// <summary>
	/// Walks the levels, adding each NextLevelXP to a running threshold, and returns the level
	/// before the first threshold the xp falls short of. If xp reaches every threshold, the maximum
	/// level is returned.
	/// </summary>
	public int GetLevel(int xp)
	{
		int maxLevel = MaxPlayerLevel;
		int level = 0;
		for (int i = 0; i <= maxLevel; i++)
		{
			PlayerLevelData plData = PlayerLevels[i];
			// Trace with NextLevelXP 100, 200, 300 and xp 150: 150 ≥ 0 gives 100, 150 ≥ 100 gives
			// 300, 150 < 300 returns 1. With xp 50 the result is 0, and negative xp returns -1.
			if (xp >= level)
			{
				level += plData.NextLevelXP;
			}
			else
			{
				return i - 1;
			}
		}
		return maxLevel;
	}

	void CheckData()
	{
		for (int i = 0; i < PlayerLevels.Length; i++)
		{
		}

		for (int i = 0; i < Missions.Length; i++)
		{
		}

		CheckRecommendedWeapons();
	}

	void CheckRecommendedWeapons()
	{
		foreach (var i in ItemRecommendationRules)
		{
		}
	}

	/// <summary>
	/// A null array leaves the map empty. Two presets with the same Sound make Dictionary.Add
	/// throw.
	/// </summary>
	void BuildAudioSourcePresetMap()
	{
		if (AudioSourcePresets != null)
		{
			for (int i = 0; i < AudioSourcePresets.Length; i++)
			{
				_audioSourcePresetMap.Add(AudioSourcePresets[i].Sound, i);
			}
		}
	}

	/// <summary>
	/// Returns the preset registered for the exact sound name, or logs the name and returns null.
	/// </summary>
	public AudioSourcePreset GetAudioSourcePreset (string sound)
	{
		int idx = -1;

		if (_audioSourcePresetMap.TryGetValue(sound, out idx))
		{
			return AudioSourcePresets [idx];
		}

		Debug.Log ("NO AUDIO SOURCE PRESET FOR " + sound);

		return null;
	}
}

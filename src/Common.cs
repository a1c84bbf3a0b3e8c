/*
 * Holds small scene behaviours and the mission reward types. Reward objects work out experience
 * and currency in their constructors from the current mission and the last mission statistics.
 * GiveRewards later applies those amounts to the shared PlayerData singleton. Spawn scenarios turn
 * inspector settings or game-data wave rows into spawn sequences, then hand off to
 * SpawnScenario.Generate. The remaining components react to Unity messages such as OnActivate,
 * OnUse, OnSpawn and trigger callbacks: they move, show, open or load things, refill ammunition
 * and send analytics events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Object = UnityEngine.Object;
using Type = System.Type;

public class MissionConfig : MonoBehaviour
{
	public bool spawnStatics = true;
	public int maxUnits = -1;
}

/// <summary>
/// Base reward: subclasses fill experience and softCurrency in their constructors, while
/// hardCurrency starts from the mission's bonus hard currency.
/// </summary>
public class MissionReward
{
	public MissionReward()
	{
		// This runs before any subclass constructor body, so subclasses can add to this value, as
		// ArenaMissionReward does.
		hardCurrency = Scene.Mission.bonusHardCurrency;
	}

	public virtual void GiveRewards()
	{
		// The flag belongs to the instance, so one object pays out at most once, but a new
		// instance pays again.
		if (rewardsGiven)
			return;

		rewardsGiven = true;

		PlayerData.Instance.XP += experience;
		PlayerData.Instance.ChangeSoftCurrency(softCurrency, null, "Mission reward");
		PlayerData.Instance.ChangeHardCurrency(hardCurrency, "CREDIT_IN_GAME_AWARD", "Mission reward");

		if (AJavaTools.Properties.IsBuildAmazon())
			Zenmetor.Plugins.ASocial.Amazon.Sync("Level Up " + PlayerData.Instance.CurrentLocation, "AUTO_RESOLVE_TO_CLOUD");

		// CompleteMission must read CurrentLocation before the next step clears it; with an empty
		// location, completion is skipped but the amounts above are still paid.
		if (PlayerData.Instance.CurrentLocation != string.Empty)
			PlayerData.Instance.CompleteMission(PlayerData.Instance.CurrentLocation);

		PlayerData.Instance.CurrentLocation = string.Empty;
		PlayerData.Instance.SaveOnce();
	}

	public int experience;
	public int softCurrency;
	public int hardCurrency;

	bool rewardsGiven = false;
}

/// <summary>
/// Builds the reward from the per-event rates in a GameData.RewardInfo and the counts in
/// LastMissionStatistics; the parameterless constructor uses the usual rates.
/// </summary>
public class BasicMissionReward : MissionReward
{
	public BasicMissionReward() : this(Singleton.GameData.RewardUsual) {}

	public BasicMissionReward(GameData.RewardInfo reward)
	{
		var stats = Singleton.PlayerData.LastMissionStatistics;

		int numHeadshots = stats.TotalNumWeaponHeadshots;
		int numDismemberments = stats.TotalNumWeaponDismemberments;
		int numKills = stats.TotalNumKills;
		int numSpecialKills = stats.TotalNumSpecialKills;

		// Experience is base plus bonus, where the bonus sums kills, special kills, headshots,
		// dismemberments and a crate share of the base.
		experienceBase = Scene.Mission.ExperienceBase();
		experienceKills = numKills * reward.XPPerZombie;
		experienceSpecialsKills = numSpecialKills * reward.XPPerSpecial;
		experienceHeadshots = numHeadshots * reward.XPPerHeadshot;
		experienceDismembered = numDismemberments * reward.XPPerDismemberment;
		// The crate share rounds up: a base of 101 at 15 percent gives 15.15, which becomes 16.
		experienceCrates = Mathf.CeilToInt(experienceBase * Scene.Mission.bonusExperiencePercent / 100.0f);
		experienceBonus = experienceSpecialsKills + experienceCrates + experienceKills + experienceHeadshots + experienceDismembered;

		experience = experienceBase + experienceBonus;

		// Soft currency mirrors the experience calculation, using the SC rates and
		// bonusSoftCurrencyPercent.
		softCurrencyBase = Scene.Mission.SoftCurrencyBase();
		softCurrencyKills = numKills * reward.SCPerZombie;
		softCurrencySpecialsKills = numSpecialKills * reward.SCPerSpecial;
		softCurrencyHeadshots = numHeadshots * reward.SCPerHeadshot;
		softCurrencyDismembered = numDismemberments * reward.SCPerDismemberment;
		softCurrencyCrates = Mathf.CeilToInt(softCurrencyBase * Scene.Mission.bonusSoftCurrencyPercent / 100.0f);
		// Like experience, the soft bonus includes the kill and special-kill amounts.
		softCurrencyBonus = softCurrencySpecialsKills + softCurrencyCrates + softCurrencyKills + softCurrencyDismembered + softCurrencyHeadshots;

		softCurrency = softCurrencyBase + softCurrencyBonus;
	}

	/// <summary>
	/// The parts are stored next to the totals; GiveRewards reads only experience, softCurrency and
	/// hardCurrency.
	/// </summary>
	public int experienceBase;
	public int experienceBonus;
	public int experienceKills;
	public int experienceSpecialsKills;
	public int experienceDismembered;
	public int experienceHeadshots;
	public int experienceCrates;

	public int softCurrencyBase;
	public int softCurrencyBonus;
	public int softCurrencyKills;
	public int softCurrencySpecialsKills;
	public int softCurrencyDismembered;
	public int softCurrencyHeadshots;
	public int softCurrencyCrates;
}

/// <summary>
/// Same calculation as BasicMissionReward, but with the survival-gates rates from GameData.
/// </summary>
public class SurvivalGatesMissionReward : BasicMissionReward
{
	public SurvivalGatesMissionReward() : base(Singleton.GameData.RewardSurvivalGates) {}
}

/// <summary>
/// Arena payout: totals come from ArenaWaves, and the mission's crate percentage of base experience
/// and soft currency is added on top.
/// </summary>
public class ArenaMissionReward : MissionReward
{
	public ArenaMissionReward(ArenaWaves arena)
	{
		experience = arena.xpTotal + Mathf.CeilToInt(Scene.Mission.ExperienceBase() * Scene.Mission.bonusExperiencePercent / 100.0f);
		softCurrency = arena.softTotal + Mathf.CeilToInt(Scene.Mission.SoftCurrencyBase() * Scene.Mission.bonusSoftCurrencyPercent / 100.0f);

		// This adds to the bonus set by the base constructor, so hard currency ends up as
		// bonusHardCurrency plus arena.hardTotal.
		hardCurrency += arena.hardTotal;
	}

	public override void GiveRewards()
	{
		base.GiveRewards();
	}
}

/// <summary>
/// Moves the target from its pose at activation to this object's pose over duration seconds,
/// interpolating position and rotation.
/// </summary>
public class MoveObject : MonoBehaviour
{
	public GameObject what;
	public float speed = 0.0f;
	public float duration = 3f;

	private bool moving = false;

	private GameObject original;
	private CountdownTimer movementTimer;

	void Awake()
	{
	}

	void OnActivate()
	{
		// Stops other movers that are currently driving the same object, so only this one moves it
		// from now on; a stopped mover leaves the object where it is.
		foreach (MoveObject movement in Util.FindObjectsOfType<MoveObject>())
		{
			if (movement.moving == true && movement.what == what)
				movement.Stop();
		}

		moving = true;

		// The start pose lives in a temporary child GameObject, which Stop destroys.
		original = new GameObject("OriginalPlace");
		original.transform.parent = transform;
		original.transform.position = what.transform.position;
		original.transform.rotation = what.transform.rotation;

		// A zero duration is derived from distance over speed, and the result is written back into
		// duration: 12 units at speed 4 gives 3 seconds.
		if (duration == 0.0f)
			duration = Vector3.Distance(original.transform.position, transform.position) / speed;

		movementTimer = new CountdownTimer(duration);
	}

	private void Move(float progress)
	{
		what.transform.position = Vector3.Lerp(original.transform.position, transform.position, progress);
		what.transform.rotation = Quaternion.Lerp(original.transform.rotation, transform.rotation, progress);
	}

	private void Stop()
	{
		moving = false;
		Destroy(original);
	}

	void Update()
	{
		if (moving == true)
		{
			if (movementTimer.IsRunning())
			{
				Move(movementTimer.Progress());
			}
			else
			{
				// When the timer ends, the object is snapped to the exact end pose before Stop
				// destroys the start marker that Move reads.
				Move(1.0f);
				Stop();
			}
		}
	}
}

/// <summary>
/// Bundles visitor and area into one object, because SendMessageUpwards passes a single argument.
/// </summary>
public class AreaVisitInfo
{
	public Character visitor;
	public GameObject area;

	public AreaVisitInfo(Character visitor_, GameObject area_) {visitor = visitor_; area = area_;}
}

public class OnEnter : MonoBehaviour
{
	void OnTriggerEnter(Collider collider)
	{
		// Only colliders that carry a Human component count; all other objects are ignored.
		Character human = collider.GetComponent<Human>();
		if (human)
			SendMessageUpwards("OnEnterArea", new AreaVisitInfo(human, gameObject));
	}
	void OnTriggerExit(Collider collider)
	{
		Character human = collider.GetComponent<Human>();
		if (human)
			SendMessageUpwards("OnLeaveArea", new AreaVisitInfo(human, gameObject), SendMessageOptions.DontRequireReceiver);
	}

	void OnActivate()
	{
	}
}

/// <summary>
/// Loads a level when the Player enters this trigger.
/// </summary>
public class OnEnterLoadLevel : MonoBehaviour
{
	public string levelToLoad = string.Empty;

	public bool WillLoad { get { return enabled && (levelToLoad != string.Empty); } }

	void Start()
	{
	}

	void OnTriggerEnter(Collider collider)
	{
		// Unity sends trigger messages even to disabled components, so WillLoad checks the enabled
		// state here.
		if (WillLoad == false)
			return;

		// The load fires only when the Player component sits on the collider's own GameObject.
		if (collider.gameObject.GetComponent<Player>())
			Singleton.Loader.LoadLevel(levelToLoad);
	}
}

public class OpenDoor : MonoBehaviour
{
	public ManualDoor door;

	void OnActivate()
	{
		door.Open();
	}
}

public class Path_ : MonoBehaviour {

	void OnActivate() {
		// An object named Path registers every node that DoForHierarchy visits; the level start
		// and end markers register only themselves; any other name does nothing.
		if (name == "Path")
			Util.DoForHierarchy(gameObject, false, (node) => {
			Scene.PlayerProgress.AddPoint(node);
			return false;
		});
		else if (name == "$LevelStart" || name == "~LevelEnd")
			Scene.PlayerProgress.AddPoint(gameObject);
	}
}

/// <summary>
/// Cycles the child Survivors between resting and walking along this object's forward axis,
/// switching their AI off while they walk.
/// </summary>
public class PeriodicMovement : MonoBehaviour
{
	public float stayForwardTimeMin = 3.0f;
	public float stayForwardTimeMax = 10.0f;
	public float stayBackwardTimeMin = 10.0f;
	public float stayBackwardTimeMax = 30.0f;
	public float firstStayTime = 5.0f;

	private bool moving = false;
	private bool forward = false;

	private CountdownTimer timer;

	/// <summary>
	/// The cycle opens with a rest of firstStayTime. Forward starts as true, and Update flips it
	/// before the first walk, so that walk goes backward.
	/// </summary>
	void Start()
	{
		forward = true;
		timer = new CountdownTimer(firstStayTime);

		foreach (Survivor survivor in gameObject.GetComponentsInChildren(typeof(Survivor)))
		{
			Singleton.Visual.HideOutline(survivor.gameObject);
		}

		// Each survivor stops colliding with the object named Building_Side_Windows.
		new List<Survivor>(gameObject.GetComponentsInChildren<Survivor>())
			.ForEach(s => {
			Physics.IgnoreCollision(s.collider, Util.Find("Building_Side_Windows").collider);
		});
	}

	void Update () 
	{
		// While moving, every child survivor is driven at speed 1 each frame, along forward or its
		// opposite.
		if (moving)
		{
			(new List<Survivor>(gameObject.GetComponentsInChildren<Survivor>()))
				.ForEach(s =>
				{
				s.Speed = 1.0f;
				s.Direction = (forward ? 1 : -1) * transform.forward;            
			});
		}

		// Rest over: start a 4 second walk in the flipped direction with AI off. The timer is now
		// running, so the next check cannot also fire in this frame.
		if (!moving && !timer.IsRunning())
		{
			moving = true;
			timer.Run(4.0f);
			forward = !forward;

			EnableAi(false);
		}
		// Walk over: rest for a random time taken from the range of the side just reached, with AI
		// on only at the forward side. Trace: rest 5 s, walk back 4 s, rest 10 to 30 s with AI
		// off, walk forward 4 s, rest 3 to 10 s with AI on, then repeat.
		if (moving && !timer.IsRunning())
		{
			moving = false;
			timer.Run(forward ? Util.Range(stayForwardTimeMin, stayForwardTimeMax) : Util.Range(stayBackwardTimeMin, stayBackwardTimeMax));
			
			EnableAi(forward);
		}
	}

	void EnableAi(bool enable)
	{
		foreach (Survivor survivor in gameObject.GetComponentsInChildren(typeof(Survivor)))
		{
			survivor.EnableAi(enable);
		}
	}
}

public class PlaySound : UniversalAction
{
	public string sound = string.Empty;
	public bool loop = false;
	public bool is3d = false;

	protected override void Play()
	{
		if (is3d == false)
			SoundManager.Play(sound, loop);
		else
			SoundManager.Play(sound, transform.position, 5f, 25f, loop);
	}
}

/// <summary>
/// Ammo pickup: on use it refills weapons by the chosen mode, shows a message, raises events and
/// analytics, then removes itself.
/// </summary>
public class ResupplyAmmo : MonoBehaviour
{
	public enum ResupplyWhat
	{
		Current,
		Recommended,
		All,
		Balanced
	}

	public ResupplyWhat resupply = ResupplyWhat.All;
	/// <summary>
	/// A non-negative value picks an ammo type and overrides the mode; the default -1 means no
	/// specific type.
	/// </summary>
	public Weapon.AmmoType resupplySpecific = (Weapon.AmmoType) (-1);
	public float amount = 0.5f;

	void OnUse()
	{
		Player player = Scene.Player;

		Scene.Mission.ReportAction(WaitForAction.Type.CollectAmmo, string.Empty);

		// сначала проверяем на патроны конкретного типа
		if ((int)resupplySpecific >= 0)
		{
			// Every weapon with that ammo type goes through Resupply, so weapons that share a type
			// each receive a share.
			foreach (GameObject weapon in player.Inventory.Weapons)
			{
				if (weapon.GetComponent<Weapon>().Ammunition == resupplySpecific)
					Resupply(weapon.GetComponent<Weapon>(), amount);
			}
		}
		else
		{
			// Current and Recommended act the same here: both refill only the equipped weapon
			// through Resupply.
			if (resupply == ResupplyWhat.Current || resupply == ResupplyWhat.Recommended)
			{
				Resupply(player.Inventory.Weapon.GetComponent<Weapon>(), amount);
			}
			else if (resupply == ResupplyWhat.All)
			{
				ResupplyAll(player.Inventory, amount);
			}
			else if (resupply == ResupplyWhat.Balanced)
			{
				// получаем количество слотов оружия, по которым есть, что пополнять
				int weaponSlotsCount = 0;
				foreach (Weapon weapon in player.Inventory.WeaponsBySlot)
				{
					if (weapon != null && !(weapon is MeleeWeapon) && weapon.GetMaxAmmo() > 0)
						weaponSlotsCount++;
				}

				// ресурс пополнения боеприпасов делится на количество слотов для стимуляции смены оружия
				float amountByWeapon = 1.0f;
				// The coefficient is 1 / n^1.5. With 3 counted slots and amount 0.5, each weapon
				// gets 0.5 / 5.196, about 0.096 of its maximum. With one slot it stays 0.5; with
				// none, the amount is used unchanged.
				if (weaponSlotsCount > 0)
					amountByWeapon = 1.0f / Mathf.Pow(weaponSlotsCount, 1.5f);

				Debug.Log(string.Format("Resupply targets: {0} resupply coefficient {1}", weaponSlotsCount, amount * amountByWeapon));

				ResupplyAll(player.Inventory, amount * amountByWeapon);
			}
		}

		SoundManager.Play("resupply", false);

		// Only the All mode picks the longer message, even when a specific ammo type was refilled.
		string message = resupply == ResupplyWhat.All ?
			Zenmetor.Localization.Strings.GetString("Ammo resupplied for all weapons!") :
				Zenmetor.Localization.Strings.GetString("Ammo resupplied!");
		Singleton.UI.Hud.ShowInfo(message);

		Singleton.GameEvents.OnAmmoResupplied.Invoke(gameObject);

		// With no mission for the current location, analytics falls back to Story1 and id -1.
		Mission.Type missionType = Mission.Type.Story1;
		int missionId = -1;
		if (Singleton.PlayerData.HasMission(Singleton.PlayerData.CurrentLocation))
		{
			missionId = Singleton.PlayerData.GetMission(Singleton.PlayerData.CurrentLocation);
			missionType = Singleton.GameData.Missions[missionId].Type;
		}
		GameAnalytics.CacheLogAmmoCrateFound(missionType, missionId, Singleton.PlayerData.Level);

		Invoke("Used", 0);
	}

	void Used()
	{
		// An object that also carries a TimerFromTrigger is kept; any other one disappears through
		// ActivateItem.
		if (!GetComponent<TimerFromTrigger>())
			GetComponent<ActivateItem>().Disappear();
	}

	void OnActivate()
	{
	}

	/// <summary>
	/// Adds the rounded-up fraction of maximum ammo through AddTotalAmmo: a maximum of 90 at 0.096
	/// gives about 8.7, so 9.
	/// </summary>
	public static void Resupply(Weapon weapon, float amountPercent)
	{
		weapon.AddTotalAmmo(Mathf.CeilToInt(weapon.GetMaxAmmo() * amountPercent));
	}

	/// <summary>
	/// Uses the same rounding, based on clip size and passed to AddAmmo.
	/// </summary>
	public static void ResupplyClip(Weapon weapon, float amountPercent)
	{
		weapon.AddAmmo(Mathf.CeilToInt(weapon.GetAmmoClipSize() * amountPercent));
	}

	/// <summary>
	/// Calls both Resupply and ResupplyClip for the first weapon of each ammo type, in inventory
	/// order; later weapons with that type are skipped.
	/// </summary>
	public static void ResupplyAll(HumanInventory inventory, float amountPercent)
	{
		HashSet<Weapon.AmmoType> resuppliedTypes = new HashSet<Weapon.AmmoType>();
		
		foreach (GameObject weapon in inventory.Weapons)
		{
			Weapon w = weapon.GetComponent<Weapon>();
			if (resuppliedTypes.Contains(w.Ammunition))
				continue;

			Resupply(w, amountPercent);
			ResupplyClip(w, amountPercent);

			resuppliedTypes.Add(w.Ammunition);
		}
	}
}

/// <summary>
/// Builds a wave from rows of a named custom-wave bank in GameData; every sequence uses the row's
/// distances, delay and tempo.
/// </summary>
public class ScenarioCustomWave : SpawnScenario
{
	public string BankName = "SV_1";
	public int WaveId = 1;

	public CustomInterpolators.EASING_TYPE TimeDistributionType = CustomInterpolators.EASING_TYPE.ExpInOut3;

	public void OnActivate()
	{
		Generate();
	}

	protected override void Generate()
	{
		IEnumerable<GameData.CustomWaveData> waveData = Singleton.GameData.GetCustomWaves(BankName, WaveId);
		foreach (GameData.CustomWaveData waveDatum in waveData)
		{
			int cZombiesCountTotal = waveDatum.ZombieCount;

			// The visible count rounds down and the rest spawns out of sight: 17 zombies at 30
			// percent give 5.1, so 5 visible and 12 invisible.
			int cVisibleZombies = Mathf.FloorToInt(waveDatum.VisiblePercent * 0.01f * cZombiesCountTotal);
			int cInvisibleZombies = cZombiesCountTotal - cVisibleZombies;

			AddSpawnSequence(cVisibleZombies, Scene.Spawner.CommonOrUncommonZombie(
					waveDatum.UncommonChance, waveDatum.Tier2Common, waveDatum.Tier2Uncommon),
					null, null, Spawner.PointDesc.Visible(waveDatum.MinDistance, waveDatum.MaxDistance),
					waveDatum.Delay, waveDatum.Tempo, TimeDistributionType);
			AddSpawnSequence(cInvisibleZombies, Scene.Spawner.CommonOrUncommonZombie(
					waveDatum.UncommonChance, waveDatum.Tier2Common, waveDatum.Tier2Uncommon),
					null, null, Spawner.PointDesc.Invisible(waveDatum.MinDistance, waveDatum.MaxDistance),
					waveDatum.Delay, waveDatum.Tempo, TimeDistributionType);

			// Each name returned by Util.MakeChoice adds one special zombie; names match
			// case-insensitively, and Enum.Parse throws if a name matches no SpecialType.
			if (waveDatum.Special.Length > 0)
			{
				foreach (string specialTypeName in Util.MakeChoice(waveDatum.Special))
				{
					Spawner.SpecialType specialType = (Spawner.SpecialType)System.Enum.Parse(typeof(Spawner.SpecialType),
						specialTypeName, true);
					AddSpawnSequence(1, Scene.Spawner.SpecialZombie(specialType, waveDatum.Tier2Special),
						null, null, Spawner.PointDesc.Invisible(waveDatum.MinDistance, waveDatum.MaxDistance),
						waveDatum.Delay, waveDatum.Tempo, TimeDistributionType);
				}
			}

			if (waveDatum.Survivor.Length > 0)
			{
				Spawner.SurvivorType survivorType = (Spawner.SurvivorType)System.Enum.Parse(typeof(Spawner.SurvivorType),
					waveDatum.Survivor, true);

				AddSpawnSequence(1, Scene.Spawner.Survivor(), null, PostSpawn(survivorType), Spawner.PointDesc.Invisible(waveDatum.MinDistance,
					waveDatum.MaxDistance), waveDatum.Delay, waveDatum.Tempo, TimeDistributionType);
			}
		}
		
		// Runs after every sequence has been added, so the base sees the whole wave.
		base.Generate();
	}

	/// <summary>
	/// The returned callback empties the start weapon list of an unarmed survivor and leaves other
	/// types unchanged.
	/// </summary>
	Action<GameObject> PostSpawn(Spawner.SurvivorType survivorType)
	{
		return o =>
		{
			if (survivorType == Spawner.SurvivorType.SurvivorUnarmed)
			{
				// у девушки не должно быть оружия
				o.GetComponent<HumanInventory>().startWeapons = new HumanInventory.StartWeapon[0];
			}
		};
	}
}

/// <summary>
/// Inspector-driven wave that splits a level-based zombie count across front, back, visible and
/// remaining zones, plus optional specials.
/// </summary>
public class ScenarioWave : SpawnScenario
{
	public enum Difficulty
	{
		Zero = 0,
		One,
		Small,
		Medium,
	}

	public float initialDelay = 0;
	public Difficulty difficulty = Difficulty.Medium;
	public float specialQuantity = 0.1f;
	public Spawner.SpecialType specialType;
	public float tempo = 1;
	public bool showNotice = true;
	public CustomInterpolators.EASING_TYPE TimeDistributionType;

	public SpawnPoint[] specificPoints = new SpawnPoint[0];
	public float PercentFront = 40;
	public float PercentBack = 30;
	public float PercentVisible = 20;
	public int pointsFront = 1;
	public int pointsBack = 1;
	public float rangeMin = 5f;

	/// <summary>
	/// These are built once in Awake, so later changes to pointsFront, pointsBack or rangeMin have
	/// no effect on them.
	/// </summary>
	private Spawner.PointDesc descFront;
	private Spawner.PointDesc descBack;
	private Spawner.PointDesc descVisible;
	private Spawner.PointDesc descOther;
	private Spawner.PointDesc descSpec;

	private int zombiesQuantity = -1;
	private int specialQuantityActual = -1;

	/// <summary>
	/// When set, OnActivate is ignored and only OnActivateManual starts the wave.
	/// </summary>
	[System.NonSerialized]
	public bool manualActivate = false;

	protected override void Awake()
	{
		base.Awake();
		descFront = Spawner.PointDesc.InvisibleAhead(pointsFront, rangeMin);
		descBack = Spawner.PointDesc.InvisibleBehind(pointsBack, rangeMin);
		descVisible = Spawner.PointDesc.VisibleAhead(-1);
		descOther = Spawner.PointDesc.Invisible(Mathf.Min(pointsFront, pointsBack), rangeMin);
		// Specific points, when given, replace every zone descriptor in Generate.
		descSpec = specificPoints.Length > 0 ? Spawner.PointDesc.SpecificPoints(specificPoints) : null;
	}

	public void OnActivate()
	{
		if (!manualActivate)
			Generate();
	}

	public void OnActivateManual()
	{
		Generate();
	}

	/// <summary>
	/// The result is cached on first use, so Generate and OnSpawn agree; an unmapped difficulty
	/// yields -1, which is not cached.
	/// </summary>
	public int GetQuantity()
	{
		if (zombiesQuantity >= 0)
			return zombiesQuantity;

		var wave = Singleton.GameData.GetCurrentPlayerLevelWaveData();
		zombiesQuantity =
			(difficulty == Difficulty.Zero ? 0 :
			(difficulty == Difficulty.One ? 1 :
			(difficulty == Difficulty.Small ? wave.SmallCommon :
			(difficulty == Difficulty.Medium ? wave.MediumCommon : -1))));

		return zombiesQuantity;
	}

	public int GetSpecialQuantity()
	{
		if (specialQuantityActual >= 0)
			return specialQuantityActual;

		return specialQuantityActual = Util.RoundToIntProb(specialQuantity);
	}

	protected override void Generate()
	{
		int cZombiesCountTotal = GetQuantity();
		int cZombiesSpecialTotal = GetSpecialQuantity();

		// Whatever the three percentages leave goes to the other zone; a sum over 100 only logs a
		// warning.
		float percentRest = 100.0f - PercentFront - PercentBack - PercentVisible;
		if (percentRest < 0)
			log.Warn(gameObject, "sum of percents above 100 (is {0}) for '{1}'", new object[] { percentRest, name });

		// Each zone rounds down, and zOther takes the rest, including rounding losses: 7 zombies
		// at 40/30/20 give 2, 2, 1 and 2.
		int zFront = Mathf.FloorToInt(PercentFront / 100 * cZombiesCountTotal);
		int zBack = Mathf.FloorToInt(PercentBack / 100 * cZombiesCountTotal);
		int zVisible = Mathf.FloorToInt(PercentVisible / 100 * cZombiesCountTotal);
		int zOther = cZombiesCountTotal - zFront - zBack - zVisible;

		Invoke("OnSpawn", initialDelay);

		AddSpawnSequence(zFront, Scene.Spawner.CommonOrUncommonZombie(), null, null, descSpec != null ? descSpec : descFront,
			initialDelay, tempo, TimeDistributionType);
		AddSpawnSequence(zBack, Scene.Spawner.CommonOrUncommonZombie(), null, null, descSpec != null ? descSpec : descBack,
			initialDelay, tempo, TimeDistributionType);
		AddSpawnSequence(zVisible, Scene.Spawner.CommonOrUncommonZombie(), null, null, descSpec != null ? descSpec : descVisible,
			initialDelay, tempo, TimeDistributionType);
		AddSpawnSequence(zOther, Scene.Spawner.CommonOrUncommonZombie(), null, null, descSpec != null ? descSpec : descOther,
			initialDelay, tempo, TimeDistributionType);

		if (specialQuantity > 0)
		{
			// All specials share one zone, drawn with the zone percentages as weights, unless
			// specific points are set.
			var desc = Util.RandomByWeights(new Dictionary<Spawner.PointDesc, float>
				{
					{ descFront, PercentFront },
					{ descBack, PercentBack },
					{ descVisible, PercentVisible },
					{ descOther, percentRest },
				});
			AddSpawnSequence(specialQuantityActual, Scene.Spawner.SpecialZombie(specialType), null, null, descSpec != null ? descSpec : desc,
				initialDelay, tempo, TimeDistributionType);
		}

		base.Generate();
	}

	void OnSpawn()
	{
		// The alert and the sound need at least four zombies; music and every survivor are
		// notified for a wave of any size.
		if (zombiesQuantity >= 4)
		{
			if (showNotice)
				Singleton.UI.Hud.ShowAlert(Zenmetor.Localization.Strings.GetString("Incoming zombies!"));

			SoundManager.Play("Piper/wave", false);
		}

		// The special count passed here is the configured fraction cast to int, not the rolled
		// count.
		MusicManager.OnSpawn(zombiesQuantity, (int)specialQuantity);

		foreach (Survivor survivor in Scene.Survivors)
			survivor.OnWaveStarted();
	}
}

/// <summary>
/// Logs an analytics event on activation; only the tutorial step type is handled.
/// </summary>
public class SendAnalytics : MonoBehaviour
{
	public enum AnalyticsEventTypes
	{
		TutorialStepCompleted,
	}

	public AnalyticsEventTypes AnalyticsEventType;
	public Tutorial.AnalyticEvents TutorialStep;

	void Awake()
	{

	}

	void OnActivate()
	{
		switch (AnalyticsEventType)
		{
			case AnalyticsEventTypes.TutorialStepCompleted:
				GameAnalytics.LogTutorialStepCompleted(TutorialStep);
				break;
		}
	}
}

public class ShakeCamera : MonoBehaviour
{
	void OnEffect()
	{
		Scene.Camera.Shake(2.0f, 0.3f, 5.0f, 2.0f);
	}
}

/// <summary>
/// Asks the player to confirm leaving: Quit exits the mission, and Continue runs an empty action.
/// </summary>
public class ShopOrExit : MonoBehaviour
{
	void OnActivate()
	{
		PopupInfo popup = new PopupInfo();
		popup.Title = Zenmetor.Localization.Strings.GetString("Quit?");
		popup.Message = Zenmetor.Localization.Strings.GetString("Wanna quit?");
		popup.AddButton(Zenmetor.Localization.Strings.GetString("Quit"), () => Scene.Mission.ExitMission());
		popup.AddButton(Zenmetor.Localization.Strings.GetString("Continue"), () => {});
		Singleton.UI.PopupManager.ShowPopup(popup);
	}
}

/// <summary>
/// Activates the target and, if liveSpan is zero or more, destroys it that many seconds later; the
/// default -1 keeps it.
/// </summary>
public class ShowObject : MonoBehaviour
{
	public GameObject what;
	public float liveSpan = -1.0f;

	void Awake()
	{
	}

	void OnActivate()
	{
		what.active = true;

		if (liveSpan >= 0.0f)
		{
			Destroy(what, liveSpan);
		}
	}
}

public class ShowPopup : MonoBehaviour
{
	public enum MissionPopupType
	{
		SurvivalBetweenWaves,
	}

	public MissionPopupType PopupType;

	void Awake()
	{
		
	}

	void OnActivate()
	{
		switch (PopupType)
		{
			case MissionPopupType.SurvivalBetweenWaves:
				// A fresh reward is built here, so the popup reflects the latest mission
				// statistics.
				Singleton.UI.PopupManager.ShowSurvivalModeBetweenPopup(new SurvivalGatesMissionReward());
				break;
		}
	}
}

/// <summary>
/// Door that opens on OnSpawn and closes itself autoCloseTime seconds after its last opening.
/// </summary>
public class SpawnDoor : Door
{
	public float autoCloseTime = 4.0f;

	public void OnSpawn()
	{
		Open();
	}

	protected override void Update()
	{
		// A zero lastOpeningTime means no close is pending. Resetting it after Close makes the
		// close run once per opening, and it happens before base.Update in the same frame.
		if (lastOpeningTime != 0 && Time.time - lastOpeningTime >= autoCloseTime)
		{
			Close();
			lastOpeningTime = 0;
		}

		base.Update();
	}
}


/// <summary>
/// These attributes carry no data; AttributeUsage limits each one to fields, to fields and
/// properties, or to classes.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizeAttribute : System.Attribute
{}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class LocalizeByPropertyNameAttribute : System.Attribute
{}

[AttributeUsage(AttributeTargets.Class)]
public class LocalizeAllPropertiesByNameAttribute : System.Attribute
{}

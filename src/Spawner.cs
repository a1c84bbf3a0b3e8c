/*
 * Picks spawn points, creates characters on them and tracks living units against a unit cap.
 * PointDesc filters SmartSpawnPoints by visibility, route side, path distance and rank.
 * FindSpawnPoint refreshes point data at most once per frame, widens the radius when nothing
 * matches, sorts by distance and picks at random inside a rank window. The producer methods return
 * Func<SpawnInfo> closures that choose a prefab and a tier. The static NextCharacterTier carries
 * that tier to PreSetupCharacter, so it is set just before each instantiation. Init fills the
 * point list and the static-zombie slots that UpdateStatics fills and clears while the player
 * moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Spawner : MonoBehaviourAndLog {

	/// <summary>
	/// Spawn object description
	/// </summary>
	public class PointDesc {

		/// <summary>
		/// AHEAD and BEHIND are tested against the point's IsAheadPlayerPath; a point in an
		/// undetermined state passes either.
		/// </summary>
		public enum PointRelativeToRoute { AHEAD, BEHIND, ANY };

		/// <summary>
		/// The Any factories set no rank and no radius limits; the Nearest factories set
		/// NearestRank 0, which makes FindSpawnPoint return only the single nearest match.
		/// </summary>
		public static PointDesc AnyVisible() {
			return new PointDesc(true);
		}
		public static PointDesc AnyInvisible() {
			return new PointDesc(false);
		}
		public static PointDesc NearestVisible() {
			return new PointDesc(true, PointRelativeToRoute.ANY, 0);
		}
		public static PointDesc NearestInvisible() {
			return new PointDesc(false, PointRelativeToRoute.ANY, 0);
		}

		public static PointDesc AnyVisibleAhead() {
			return new PointDesc(true, PointRelativeToRoute.AHEAD);
		}
		public static PointDesc AnyInvisibleAhead() {
			return new PointDesc(false, PointRelativeToRoute.AHEAD);
		}
		public static PointDesc NearestVisibleAhead() {
			return new PointDesc(true, PointRelativeToRoute.AHEAD, 0);
		}
		public static PointDesc NearestInvisibleAhead() {
			return new PointDesc(false, PointRelativeToRoute.AHEAD, 0);
		}

		public static PointDesc AnyVisibleBehind() {
			return new PointDesc(true, PointRelativeToRoute.BEHIND);
		}
		public static PointDesc AnyInvisibleBehind() {
			return new PointDesc(false, PointRelativeToRoute.BEHIND);
		}
		public static PointDesc NearestVisibleBehind() {
			return new PointDesc(true, PointRelativeToRoute.BEHIND, 0);
		}
		public static PointDesc NearestInvisibleBehind() {
			return new PointDesc(false, PointRelativeToRoute.BEHIND, 0);
		}

		public static PointDesc Visible(float minRadius, float maxRadius) {
			return new PointDesc(true, PointRelativeToRoute.ANY, -1, -1, minRadius, maxRadius);
		}
		/// <summary>
		/// NearestRank n lets FindSpawnPoint choose among the n nearest matches; for example, rank
		/// 3 allows sorted indices 0 to 2.
		/// </summary>
		public static PointDesc Visible(int nearestRank) {
			return new PointDesc(true, PointRelativeToRoute.ANY, nearestRank, -1, 0, float.MaxValue);
		}

		public static PointDesc VisibleAhead(int nearestRank) {
			return new PointDesc(true, PointRelativeToRoute.AHEAD, nearestRank, -1, 0, float.MaxValue);
		}
		public static PointDesc VisibleBehind(int nearestRank) {
			return new PointDesc(true, PointRelativeToRoute.BEHIND, nearestRank, -1, 0, float.MaxValue);
		}

		public static PointDesc Invisible(float minRadius, float maxRadius) {
			return new PointDesc(false, PointRelativeToRoute.ANY, -1, -1, minRadius, maxRadius);
		}
		/// <summary>
		/// These invisible variants take a lower distance bound but leave the upper bound open, so
		/// the radius-widening retries in FindSpawnPoint stop after one pass.
		/// </summary>
		public static PointDesc Invisible(int nearestRank, float minRadius) {
			return new PointDesc(false, PointRelativeToRoute.ANY, nearestRank, -1, minRadius, float.MaxValue);
		}

		public static PointDesc InvisibleAhead(int nearestRank, float minRadius) {
			return new PointDesc(false, PointRelativeToRoute.AHEAD, nearestRank, -1, minRadius, float.MaxValue);
		}
		public static PointDesc InvisibleBehind(int nearestRank, float minRadius) {
			return new PointDesc(false, PointRelativeToRoute.BEHIND, nearestRank, -1, minRadius, float.MaxValue);
		}

		public static PointDesc SpecificPoints(SpawnPoint[] points) {
			return new PointDesc(points);
		}

		public int NearestRank { get; private set; }
		public int FarthestRank { get; private set; }
		/// <summary>
		/// FindSpawnPoint uses this to decide whether retrying with a larger radius can change the
		/// result.
		/// </summary>
		public bool MaxRadiusIsValid() {
			return _maxRadius != float.MaxValue;
		}

		public SpawnPoint[] GetSpecificPoints() {
			return _specificPoints;
		}

		float _minRadius;
		float _maxRadius;
		bool _visible;
		PointRelativeToRoute _relativeToRoute;

		/// <summary>
		/// The empty array keeps GetSpecificPoints non-null for descriptions built without points.
		/// </summary>
		SpawnPoint[] _specificPoints = new SpawnPoint[0];

		public PointDesc(bool visible, PointRelativeToRoute relativeToRoute, int nearestRank, int farthestRank, float minRadius, float maxRadius) {
			_minRadius = minRadius;
			_maxRadius = maxRadius;
			_visible = visible;
			_relativeToRoute = relativeToRoute;
			NearestRank = nearestRank;
			FarthestRank = farthestRank;
		}

		PointDesc(bool visible) : this(visible, PointRelativeToRoute.ANY) { }
		PointDesc(bool visible, PointRelativeToRoute relativeToRoute) : this(visible, relativeToRoute, -1, -1) { }
		PointDesc(bool visible, PointRelativeToRoute relativeToRoute, int nearestRank) : this(visible, relativeToRoute, nearestRank, -1) { }
		PointDesc(bool visible, PointRelativeToRoute relativeToRoute, int nearestRank, int farthestRank) : this(visible, relativeToRoute, nearestRank, farthestRank, 0, float.MaxValue) { }

		PointDesc(bool visible, PointRelativeToRoute relativeToRoute, float minRadius, float maxRadius) : this(visible, relativeToRoute, -1, -1, minRadius, maxRadius) { }

		PointDesc(SpawnPoint[] points) {
			_specificPoints = points;
		}

		/// <summary>
		/// pathDistance is assigned before any rejection so the out value is always set.
		/// maxRadiusAdd only raises the upper bound: with _maxRadius 30 and maxRadiusAdd 20, points
		/// up to 50 pass.
		/// </summary>
		public bool Check(SmartSpawnPoint point, float maxRadiusAdd, out float pathDistance) {
			pathDistance = point.GetApproximateDistanceFromPlayer();

			if(!point.Enabled)
				return false;

			// An invisible spawn needs a point the player cannot see that is also not a
			// visible-spawn point.
			if(!_visible) {
				if(point.PlayerCanSee || point.IsVisibleSpawn())
					return false;
			}
			// A visible spawn needs a visible-spawn point whose visible spawning currently works.
			if(_visible) {
				if(!point.IsVisibleSpawn())
					return false;
				if(!point.IsVisibleSpawnWorking())
					return false;
			}

			if(pathDistance < _minRadius)
				return false;
			if(pathDistance > _maxRadius + maxRadiusAdd)
				return false;

			// Undetermined points skip both route tests, so they match AHEAD and BEHIND alike.
			if(_relativeToRoute == PointRelativeToRoute.BEHIND && point.IsAheadPlayerPath && !point.IsUndeterminedRelativeState)
				return false;
			if(_relativeToRoute == PointRelativeToRoute.AHEAD && !point.IsAheadPlayerPath && !point.IsUndeterminedRelativeState)
				return false;

			return true;
		}

		/// <summary>
		/// Relaxes exactly one condition per call, in a fixed order: route side, visibility,
		/// nearest rank, farthest rank, min radius, then max radius. Once all are relaxed, further
		/// calls change nothing. Relaxing visibility sets _visible to false, which makes Check
		/// require an invisible point.
		/// </summary>
		public void ExpandConditions() {
			if(_relativeToRoute != PointRelativeToRoute.ANY) {
				_relativeToRoute = PointRelativeToRoute.ANY;
				return;
			}
			if(_visible) {
				_visible = false;
				return;
			}
			if(NearestRank >= 0) {
				NearestRank = -1;
				return;
			}
			if(FarthestRank >= 0) {
				FarthestRank = -1;
				return;
			}
			if(_minRadius > 0) {
				_minRadius = 0;
				return;
			}
			if(_maxRadius < float.MaxValue) {
				_maxRadius = float.MaxValue;
				return;
			}
		}

		/// <summary>
		/// Yields text such as "invisible, relative:ahead".
		/// </summary>
		public override string ToString() {
			return string.Format("{0}visible, relative:{1}", _visible ? string.Empty : "in", _relativeToRoute.ToString().ToLower());
		}

	}

	/// <summary>
	/// The tier is not applied here; Spawn, AddToHell and UpdateStatics copy it into
	/// NextCharacterTier before instantiating the prefab.
	/// </summary>
	public class SpawnInfo {
		public GameObject prefab;
		public int tier;
		public SpawnInfo(GameObject prefab_, int tier_) {
			prefab = prefab_;
			tier = tier_;
		}
	}

	SmartSpawnPoint[] _spawnPoints;
	/// <summary>
	/// Counts against maxUnits. Entries are added in Init and PostSpawn, and PostSpawn's destroy
	/// callback removes them.
	/// </summary>
	HashSet<Character> _spawnedUnits = new HashSet<Character>();

	/// <summary>
	/// Cleared in Update, so UpdateSpawnPointsData does its work at most once per frame.
	/// </summary>
	bool _spawnPointsDataUpdated;

	/// <summary>
	/// Lazily built maps from resource name to random weight.
	/// </summary>
	Dictionary<string, float> _commonZombies;
	Dictionary<string, float> _uncommonZombies;

	/// <summary>
	/// The names are loaded as resources through ToString, so they must match prefab names. Any
	/// comes first and Total comes last so that a random range over them skips both.
	/// </summary>
	public enum SpecialType {
		Any,
		Piper,
		Charger,
		PiperMinion,
		Thrower,
		PiperBoss,
		Bomber,
		Spitter,
		// -- total
		Total
	}

	public enum UncommonType {
		Any,
		Uncommon1,
		Uncommon2,
		Uncommon3,
		// -- total
		Total
	}

	public enum SurvivorType {
		SurvivorUnarmed,
		SurvivorArmed,
	}

	/// <summary>
	/// -1 means no tier is pending. PreSetupCharacter reads it once and then resets it.
	/// </summary>
	private static int NextCharacterTier = -1;


	/// <summary>
	/// A mission value of zero or more overrides the quality setting; for example, a mission
	/// maxUnits of -1 falls back to Singleton.Quality.ZombiesLimit.
	/// </summary>
	int maxUnits {
		get { return Scene.Mission && Scene.Mission.Config && Scene.Mission.Config.maxUnits >= 0 ? Scene.Mission.Config.maxUnits : Singleton.Quality.ZombiesLimit; }
	}

	#region Resources

	public GameObject GetCharacter(string name) {
		return Singleton.Cache.PerResourceCache.Load(name);
	}

	/// <summary>
	/// The set is chosen on first access from NewZombies and is not rebuilt afterwards. All weights
	/// are equal, so the pick is uniform.
	/// </summary>
	Dictionary<string, float> commonZombies {
		get {
			if(_commonZombies == null) {
				_commonZombies = Singleton.Quality.NewZombies
					? new Dictionary<string, float>() { { "Zombie3", 1f }, { "Zombie4", 1f }, { "Zombie5", 1f } }
					: new Dictionary<string, float>() { { "Zombie1", 1f }, { "Zombie2", 1f } };
			}
			return _commonZombies;
		}
	}

	Dictionary<string, float> uncommonZombies {
		get {
			if(_uncommonZombies == null) {
				_uncommonZombies = new Dictionary<string, float>() { { "Uncommon1", 1f }, { "Uncommon2", 1f }, { "Uncommon3", 1f } };
			}
			return _uncommonZombies;
		}
	}

	#endregion

	#region Spawn Source

	/// <summary>
	/// Loads every common and uncommon name once so that later spawns hit the resource cache.
	/// </summary>
	public void PreLoadCharacters() {
		foreach(var kv in commonZombies) {
			GetCharacter(kv.Key);
		}
		foreach(var kv in uncommonZombies) {
			GetCharacter(kv.Key);
		}
	}

	/// <summary>
	/// Wave data is read once here and captured in the closure; each call of the returned producer
	/// reuses these chances.
	/// </summary>
	public Func<SpawnInfo> CommonOrUncommonZombie() {
		GameData.WaveData data = Singleton.GameData.GetCurrentPlayerLevelWaveData();
		return CommonOrUncommonZombie(data.UncommonChance, (float)data.Tier2Common, (float)data.Tier2Uncommon);
	}

	// uncommon chance, common tier 2 chance, uncommon tier 2 chance
	public Func<SpawnInfo> CommonOrUncommonZombie(float uncommonChance, float commonTier2Chance, float uncommonTier2Chance) {
		// Each call first rolls uncommon or common, then rolls tier 2 with the chance for that
		// same pool.
		return () => {
			bool uncommon = Util.Chance(uncommonChance);
			return new SpawnInfo(GetCharacter(Util.RandomByWeights(uncommon ? uncommonZombies : commonZombies)), Util.Chance(uncommon ? uncommonTier2Chance : commonTier2Chance) ? 2 : 1);
		};
	}

	public Func<SpawnInfo> SpecialZombie(SpecialType specialType) {
		GameData.WaveData data = Singleton.GameData.GetCurrentPlayerLevelWaveData();
		return SpecialZombie(specialType, (float)data.Tier2Special);
	}

	public Func<SpawnInfo> SpecialZombie(SpecialType specialType, float tier2Chance) {
		return () => {
			// For Any, the special type is drawn from a random integer range whose upper bound is
			// excluded, so Total keeps the last type in the draw.
			string n = specialType == SpecialType.Any ? ((SpecialType)UnityEngine.Random.Range(1, (int)SpecialType.Total)).ToString() : specialType.ToString();
			return new SpawnInfo(GetCharacter(n), Util.Chance(tier2Chance) ? 2 : 1);
		};
	}

	public Func<SpawnInfo> UncommonZombie(UncommonType uncommonType, float tier2Chance) {
		return () => {
			// Draws from Uncommon1 to Uncommon3 in the same way as the special draw above.
			string n = uncommonType == UncommonType.Any ? ((UncommonType)UnityEngine.Random.Range(1, (int)UncommonType.Total)).ToString() : uncommonType.ToString();
			return new SpawnInfo(GetCharacter(n), Util.Chance(tier2Chance) ? 2 : 1);
		};
	}

	/// <summary>
	/// Survivors are always tier 1.
	/// </summary>
	public Func<SpawnInfo> Survivor() {
		return () => {
			return new SpawnInfo(GetCharacter(Util.RandomFrom("Survivor1", "Survivor2a", "Survivor2b", "Survivor3")), 1);
		};
	}

	#endregion

	void Awake() {
		LogTo("Spawn.Spawner");
	}

	/// <summary>
	/// Does nothing outside game scenes. Zombies already in the scene are counted toward the cap.
	/// Every point is initialised before the mission prewarm and before the static slots are built.
	/// </summary>
	public void Init() {
		if(!Loader.IsGameScene())
			return;

		_spawnedUnits.Clear();
		foreach(var zombie in FindSceneObjectsOfType(typeof(Zombie)) as Zombie[]) {
			_spawnedUnits.Add(zombie);
		}

		_spawnPoints = FindSceneObjectsOfType(typeof(SmartSpawnPoint)) as SmartSpawnPoint[];
		foreach(var sp in _spawnPoints) {
			sp.Init();
		}

		if(Scene.Mission) {
			Scene.Mission.PreWarmSpawn();
		}

		InitStatics();

		Singleton.FpsCounter.debugInfo += () => string.Format("attacking/all zombies: {0}/{1}, specials: {2}, humans: {3}\n", Scene.AttackingZombies.Count, Scene.Zombies.Count, Scene.Specials.Count, Scene.Humans.Count)
			+ string.Format("progress: {0}/{1}\n", Scene.PlayerProgress.CurrentPathIndex, Scene.PlayerProgress.GetPath().Count - 1)
			+ string.Format("enemies killed: {0}/{1}", Singleton.PlayerData.LastMissionStatistics.TotalNumKills, Singleton.PlayerData.LastMissionStatistics.TotalNumSpawns());
	}

	/// <summary>
	/// Queues of inactive, pre-created objects keyed by prefab name plus custom data. AddToHell
	/// always uses null custom data, so GetFromHell finds those objects only when customData is
	/// null.
	/// </summary>
	Dictionary<KeyValuePair<string, object>, Queue<GameObject>> hellPool = new Dictionary<KeyValuePair<string, object>, Queue<GameObject>>();

	/// <summary>
	/// Calls the producer once per item, so every pooled object gets its own prefab and tier roll.
	/// </summary>
	public void AddToHell(Func<SpawnInfo> what, int quantity) {
		for(int i = 0; i < quantity; i++) {
			AddToHell(what());
		}
	}

	/// <summary>
	/// All pooled objects are created at one cached spawn point, then deactivated and parented
	/// under "/Hell"; without a point, nothing is pooled.
	/// </summary>
	void AddToHell(SpawnInfo what) {
		if(!anyNavPoint) {
			anyNavPoint = Util.FindObjectOfType<SmartSpawnPoint>().gameObject;
		}
		if(!anyNavPoint)
			return;
		// The pending tier is set right before Instantiate so that PreSetupCharacter can consume
		// it for this object.
		NextCharacterTier = what.tier;
		var obj = Instantiate(what.prefab, anyNavPoint.transform.position, Quaternion.identity) as GameObject;
		obj.SetActiveRecursively(false);
		obj.SetParent(Util.FindOrCreate("/Hell"));
		object custom = null;
		var key = new KeyValuePair<string, object>(what.prefab.name, custom);
		if(!hellPool.ContainsKey(key))
			hellPool[key] = new Queue<GameObject>();
		hellPool[key].Enqueue(obj);
	}

	/// <summary>
	/// Dequeues in FIFO order, moves the object only when a position is given, and reactivates it.
	/// Returns null when the key is unknown or its queue is empty.
	/// </summary>
	public GameObject GetFromHell(string name, object customData, Vector3? position) {
		var key = new KeyValuePair<string, object>(name, customData);
		if(hellPool.ContainsKey(key) && hellPool[key].Count > 0) {
			var obj = hellPool[key].Dequeue();
			if(position.HasValue) {
				obj.transform.position = position.Value;
			}
			obj.SetActiveRecursively(true);
			return obj;
		}
		return null;
	}

	public bool IsOverpopulated() {
		return _spawnedUnits.Count >= maxUnits;
	}

	/// <summary>
	/// Consumes the pending tier once. If AddToHell set 2, this character gets tier 2, and the next
	/// one defaults to tier 1 unless a new tier is set.
	/// </summary>
	public static void PreSetupCharacter(Character character) {
		int tier = 1;
		if(NextCharacterTier > 0) {
			tier = NextCharacterTier;
			NextCharacterTier = -1;
		}
		character.tier = tier;
	}

	/// <summary>
	/// Registers the character for cap counting and for removal on destroy. The enemy-spawned event
	/// fires only for Unit instances.
	/// </summary>
	public void PostSpawn(Character character) {
		_spawnedUnits.Add(character);
		character.RegisterOnDestroy(OnSpawnedUnitDestroyed);

		if(character is Unit) {
			Singleton.GameEvents.OnEnemySpawned(character as Unit);
		}
	}

	/// <summary>
	/// Returns null when the point is null, when the cap is reached, when a visible-spawn point is
	/// not working, or when the point's own Spawn fails. preSpawn runs only after the first three
	/// checks pass. spawnInfo must not be null, because its prefab is read first.
	/// </summary>
	public GameObject Spawn(SpawnScenario source, SpawnPoint spawnPoint, SpawnInfo spawnInfo, Action preSpawn, Action<GameObject> postSpawn, bool chasing, bool summoned) {

		var prefab = spawnInfo.prefab;

		if(spawnPoint == null)
			return null;

		log.Info(spawnPoint.gameObject, "trying to spawn '{0}'", prefab.name);

		if(IsOverpopulated())
			return null;

		var smartSp = spawnPoint as SmartSpawnPoint;
		if(smartSp != null && smartSp.IsVisibleSpawn() && !smartSp.IsVisibleSpawnWorking())
			return null;

		if(preSpawn != null)
			preSpawn();

		// Set immediately before spawnPoint.Spawn so the new character picks up this tier.
		NextCharacterTier = spawnInfo.tier;
		var go = spawnPoint.Spawn(prefab);
		if(!go)
			return null;

		log.Info(spawnPoint.gameObject, "spawned '{0}'", prefab.name);

		PostSpawn(go.GetComponent<Character>());

		if(postSpawn != null)
			postSpawn(go);
		var unit = go.GetComponent<Unit>();
		if(unit) {
			// Zombies still appearing are not told to chase.
			if(chasing && unit is Zombie && !unit.IsAppearing())
				(unit as Zombie).Chase();
			if(summoned && unit is Zombie)
				(unit as Zombie).WasSummoned();
			// A spawned unit with KillBoss is moved under the source scenario's parent, and
			// OnSpawnedKillBoss is sent upward; missing receivers are allowed.
			if(source != null && unit.GetComponent<KillBoss>()) {
				Util.SetParent(unit.gameObject, source.gameObject.GetParent());
				unit.SendMessageUpwards("OnSpawnedKillBoss", unit.gameObject, SendMessageOptions.DontRequireReceiver);
			}
		}
		return go;
	}

	public void OnSpawnedUnitDestroyed(Character character) {
		_spawnedUnits.Remove(character);
	}

	#region Statics

	/// <summary>
	/// One static-zombie slot. used stays true after its zombie dies, so that slot is refilled only
	/// after UpdateStatics repools it.
	/// </summary>
	class StaticSpawn {
		public Vector3 position;
		public int nearestPathIndex;
		public enum NearWall { No, Sit, Lean };
		public NearWall nearWall;
		public Vector3 wallNormal;
		public Zombie zombie;
		public bool used;
	}

	List<StaticSpawn> staticSpawns = new List<StaticSpawn>();
	/// <summary>
	/// Both counters stay -1 when statics are disabled. The slot list is then empty, so
	/// UpdateStatics returns early.
	/// </summary>
	int staticsTotal = -1;
	int staticsLeft = -1;

	/// <summary>
	/// Makes up to three attempts per player-path point. Each attempt samples within 8 units (24
	/// outdoors) and snaps to the navmesh within 3. The snap direction approximates a wall normal,
	/// and spots near dynamic obstacles are rejected.
	/// </summary>
	private void InitStatics() {
		if(Scene.Mission && !Scene.Mission.Config.spawnStatics)
			return;

		staticsTotal = Singleton.GameData.GetCurrentPlayerLevelWaveData().Statics;
		staticsLeft = staticsTotal;

		var sceneData = Singleton.PlayerData.GetCurrentSceneData();
		bool outdoor = sceneData != null ? sceneData.IsOutdoor != 0 : false;

		float coef = (outdoor ? 3 : 1);
		float mlSize = 8 * coef;
		int nummody = 0;
		for(int i = 0; i < Scene.PlayerProgress.GetPath().Count; i++) {
			for(int j = 0; j <= 2; j++) {
				var p = Scene.PlayerProgress.GetPath()[i];
				var pos = p + Util.RandomInCircle() * Util.Range(0, mlSize);
				NavMeshHit navHit;
				NavMesh.SamplePosition(pos, out navHit, 3, -1);
				if(!navHit.hit)
					continue;
				var wallnormal = Util.ZeroY(navHit.position - pos);
				wallnormal = wallnormal.magnitude > 0.001f ? wallnormal.normalized : Vector3.zero;
				pos = navHit.position;
				bool finded = wallnormal != Vector3.zero;
				var nearobj = Physics.OverlapSphere(pos + Vector3.up * 1, 0.5f, 1 << Const.LayerDynamicObstacle);
				if(nearobj.Length > 0)
					continue;
				bool stickwall = false;
				bool sit = false;
				bool stand = false;
				if(finded) {
					// Short rays at heights 0.5 and 1.5 into the wall decide sitting or leaning.
					// Either hit makes the spot wall-bound.
					sit = Physics.Raycast(pos + Vector3.up * 0.5f, -wallnormal, 1, 1 << Const.LayerDefault);
					stand = Physics.Raycast(pos + Vector3.up * 1.5f, -wallnormal, 1, 1 << Const.LayerDefault);
					stickwall = sit || stand;
				}
				// True once wall-bound slots are at least 20% of the list; for example, 2 of 10
				// gives 0.2. An empty list counts as true.
				bool modyless = staticSpawns.Count != 0 ? nummody / (float)staticSpawns.Count >= 0.2f : true;
				// Free spots, and wall spots once the 20% share is reached, are shifted away from
				// the wall. The first navmesh-clear try turns the spot into a free one.
				if((finded && !stickwall) || (stickwall && modyless)) {
					for(int a = 0; a < 3; a++) {
						// The offset is 0.1 along the normal plus up to 3 units in a direction
						// within 80 degrees of it.
						Vector3 npos = pos + wallnormal * 0.1f + Quaternion.Euler(0, Util.Range(-80, 80), 0) * wallnormal * Util.Range(0, 3);
						NavMesh.Raycast(pos, npos, out navHit, -1);
						bool free = !navHit.hit;
						if(free) {
							stickwall = false;
							pos = npos;
							break;
						}
					}
				}
				float rmin = 3;
				bool so_close = true;
				// so_close stays true only when the spot is at least 3 units from each of the last
				// six accepted slots.
				for(int r = 0; r < Mathf.Min(6, staticSpawns.Count); r++) {
					if(Vector3.Distance(pos, staticSpawns[staticSpawns.Count - 1 - r].position) < rmin) {
						so_close = false;
						break;
					}
				}
				if(!so_close)
					continue;
				// Lean if the upper ray hit, otherwise Sit if only the lower ray hit.
				staticSpawns.Add(new StaticSpawn() { position = pos, nearestPathIndex = i, nearWall = !stickwall ? StaticSpawn.NearWall.No : stand ? StaticSpawn.NearWall.Lean : StaticSpawn.NearWall.Sit, wallNormal = stickwall ? wallnormal : Vector3.zero });
				if(stickwall)
					nummody++;
			}
		}

		Singleton.FpsCounter.debugInfo += () => string.Format("statics pool: {0} ({1})", staticsLeft, staticsTotal);
	}

	/// <summary>
	/// Throttled through Util.DoRarelyReal. Repools distant or surplus statics, then fills hidden
	/// slots ahead of the player.
	/// </summary>
	private void UpdateStatics() {
		if(staticSpawns.Count == 0 || !Util.DoRarelyReal(this, "update_statics", 2))
			return;

		// repool too far statics
		foreach(var sp in staticSpawns) {
			if(sp.zombie != null) {
				// A zombie is repooled when the cap is reached, or when it is over 10 units away
				// at a path index the player has passed. It must also not be attacking and must be
				// hidden from the camera.
				if(_spawnedUnits.Count >= maxUnits || (Vector3.Distance(sp.position, Scene.Player.transform.position) > 10 && sp.nearestPathIndex < Scene.PlayerProgress.CurrentPathIndex)) {
					if(!sp.zombie.IsAttacking(null) && Util.AnyObstacles(Scene.MainCamera.transform.position, sp.zombie.transform.position + Vector3.up * Scene.Player.Height() / 2)) {
						GameObject.Destroy(sp.zombie.gameObject);
						sp.zombie = null;
						sp.used = false;
					}
				}
			}
		}

		// spawn behind
		var clone = new List<StaticSpawn>(staticSpawns);
		Util.Shuffle(clone);
		var needspawn = new List<StaticSpawn>();
		foreach(var sp in clone) {
			// Spawning needs fewer than half the cap in use and a remaining share above 1 -
			// (progress / 0.8 + 0.1). With progress 0.4 the bound is 0.4, so 20 total statics need
			// more than 8 left. With staticsTotal 0, the NaN comparison fails and the loop stops.
			if(_spawnedUnits.Count < maxUnits * 0.50f &&
				(staticsLeft / (float)staticsTotal) > (1 - (Scene.PlayerProgress.CurrentPathIndex / (float)(Scene.PlayerProgress.GetPath().Count - 1) / 0.8f + 0.1f))) {
				// A slot qualifies when it is empty and unused, 10 to 20 units from the player, up
				// to 10 path indices ahead, and hidden from the camera.
				if(sp.zombie == null && !sp.used &&
					Util.InSegment(Vector3.Distance(sp.position, Scene.Player.transform.position), 10, 20) &&
					sp.nearestPathIndex > Scene.PlayerProgress.CurrentPathIndex &&
					sp.nearestPathIndex <= Scene.PlayerProgress.CurrentPathIndex + 10 &&
					Util.AnyObstacles(Scene.MainCamera.transform.position, sp.position + Vector3.up * Scene.Player.Height() / 2)) {
					staticsLeft--;
					needspawn.Add(sp);
				}
			} else
				break;
		}
		foreach(var sp in needspawn) {
			// Wave data is read afresh for each static spawn.
			var spInfo = CommonOrUncommonZombie()();
			NextCharacterTier = spInfo.tier;
			GameObject go = Instantiate(spInfo.prefab, sp.position, Quaternion.Euler(0f,Util.Range(0,360), 0f)) as GameObject;
			go.transform.parent = Scene.Groups.Statics;
			var zmb = go.GetComponent<Zombie>();
			// Lean slots lean toward the wall half the time and sit otherwise. Sit slots always
			// sit facing away from the wall.
			if(go.GetComponent<Zombie>() && sp.nearWall != StaticSpawn.NearWall.No) {
				if(Util.Chance(50) && sp.nearWall == StaticSpawn.NearWall.Lean) {
					zmb.Lean();
					zmb.transform.forward = -sp.wallNormal;
				} else {
					zmb.Sit();
					zmb.transform.forward = sp.wallNormal;
				}
			}
			sp.zombie = go.GetComponent<Zombie>();
			sp.used = true;
			PostSpawn(sp.zombie);
		}
	}

	#endregion

	/// <summary>
	/// Statics are updated first, then the flag is cleared so the next FindSpawnPoint refreshes
	/// point data.
	/// </summary>
	void Update() {
		UpdateStatics();
		_spawnPointsDataUpdated = false;
	}

	void UpdateSpawnPointsData() {
		if(_spawnPointsDataUpdated)
			return;

		if(_spawnPoints == null)
			return;

		foreach(var sp in _spawnPoints) {
			sp.UpdateData(Scene.Player);
		}

		_spawnPointsDataUpdated = true;
	}

	/// <summary>
	/// Tries up to five passes with the radius raised by 0, 10, 20, 30 and 40. It stops at the
	/// first pass with matches, or after one pass when the radius is unbounded.
	/// </summary>
	public SmartSpawnPoint FindSpawnPoint(PointDesc description) {
		UpdateSpawnPointsData();

		List<KeyValuePair<float, SmartSpawnPoint>> filteredSpawnPoints = new List<KeyValuePair<float, SmartSpawnPoint>>();
		for(int i = 0; i < 5; i++) {
			filteredSpawnPoints.Clear();
			float pathDistance;
			foreach(var sp in _spawnPoints) {
				if(!description.Check(sp, i * 10, out pathDistance))
					continue;
				filteredSpawnPoints.Add(new KeyValuePair<float, SmartSpawnPoint>(pathDistance, sp));
			}
			if(filteredSpawnPoints.Count > 0)
				break;
			if(!description.MaxRadiusIsValid())
				break;
		}

		if(filteredSpawnPoints.Count == 0)
			return null;

		// Sorts by ascending path distance, using the sign of the difference as the comparer
		// result.
		filteredSpawnPoints.Sort((a, b) => (int)Mathf.Sign(a.Key - b.Key));

		// FarthestRank f keeps the last f entries and NearestRank n keeps the first n. With 8
		// matches and FarthestRank 2, indices 6 and 7 remain. When both limits give an empty
		// window, Range(k, k) returns k.
		int minIndex = description.FarthestRank >= 0 ? filteredSpawnPoints.Count - description.FarthestRank : 0;
		int maxIndex = description.NearestRank >= 0 ? description.NearestRank : filteredSpawnPoints.Count;
		minIndex = Mathf.Clamp(minIndex, 0, maxIndex);
		maxIndex = Mathf.Clamp(maxIndex, minIndex, filteredSpawnPoints.Count);
		return filteredSpawnPoints[UnityEngine.Random.Range(minIndex, maxIndex)].Value;
	}

	/// <summary>
	/// Negative skin quality disables skinned renderers. The Renderer pass runs last and includes
	/// SkinnedMeshRenderer, so ZombieRender decides their final enabled state.
	/// </summary>
	public void UpdateZombieSettings() {
		foreach(var zombie in FindSceneObjectsOfType(typeof(Zombie)) as Zombie[]) {
			zombie.gameObject.SetActiveRecursively(Singleton.Settings.ZombieUpdate);
			foreach(var a in zombie.gameObject.GetComponentsInChildren<Animation>())
				a.enabled = Singleton.Settings.ZombieAnimations;
			foreach(var a in zombie.gameObject.GetComponentsInChildren<SkinnedMeshRenderer>()) {
				if(Singleton.Settings.ZombieSkinQuality >= 0)
					a.quality = (SkinQuality)Singleton.Settings.ZombieSkinQuality;
				a.enabled = Singleton.Settings.ZombieSkinQuality >= 0;
			}
			foreach(var a in zombie.gameObject.GetComponentsInChildren<Renderer>())
				a.enabled = Singleton.Settings.ZombieRender;
		}
	}

	GameObject anyNavPoint;

	/// <summary>
	/// Yellow marks a lean slot, orange a sit slot and white a free slot. The label shows "*" for
	/// lean or "**" for sit, then "!" for a live zombie, "+" for used or "." for free.
	/// </summary>
	private void OnDrawGizmos() {
		if(!Application.isPlaying)
			return;

		foreach(var sp in staticSpawns) {
			bool sit = sp.nearWall == StaticSpawn.NearWall.Sit;
			bool stand = sp.nearWall == StaticSpawn.NearWall.Lean;
			Gizmos.color = stand ? Color.yellow : sit ? new Color(1, 0.5f, 0) : Color.white;
			Gizmos.DrawSphere(sp.position, 0.2f);
			Util.LabelInEditor(sp.position + Vector3.up * 0.2f * 2, (stand ? "*" : sit ? "**" : string.Empty) + (sp.zombie ? "!" : sp.used ? "+" : "."));
			Debug.DrawLine(sp.position, sp.position + sp.wallNormal);
		}
	}
}

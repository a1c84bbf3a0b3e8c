/*
 * Scene-wide registry for one loaded level. Awake creates the managers and grouping objects and
 * stores this component in a static instance; Init must run afterwards to connect the camera,
 * mission, spawner, projectiles and player. Static properties then hand those out, reading the
 * instance directly, so they throw when no Scene exists; Exists lets callers check first.
 * Characters are registered in static sets by type through AddChar and RemoveChar, and the
 * filtered properties build a new set of enabled, active, non-dying members on every read. The
 * Nearby helpers run a physics sphere query and either collect matching components or stop at the
 * first one.
 */
using System;
using System.Collections.Generic;
using static Logging;
using Object = UnityEngine.Object;

public class Scene : MonoBehaviourAndLog
{
    public class SceneGroups
    {
        public UnityEngine.Transform Ragdolls;
		public UnityEngine.Transform Spawned;
		public UnityEngine.Transform Statics;
        public UnityEngine.Transform Projectiles;

		/// <summary>
		/// Each construction creates four new root GameObjects, one per group, and keeps their
		/// transforms.
		/// </summary>
		public SceneGroups()
		{
			Ragdolls = new UnityEngine.GameObject("Ragdolls").transform;
			Spawned = new UnityEngine.GameObject("Spawned").transform;
			Statics = new UnityEngine.GameObject("Statics").transform;
            Projectiles = new UnityEngine.GameObject("Projectiles").transform;
		}
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy; every static accessor below goes through it.
	/// </summary>
	private static Scene instance = null;


	public static bool Exists()
	{
		return instance != null;
	}

	private Spawner _spawner;
    private PlayerProgress _playerProgress;
    private EffectsManager _effectsManager;
    private RagdollManager _ragdollManager;
    private MusicManager _musicManager;
    private SoundManager _soundManager;
    private ProjectileManager _projectileManager;
    private Mission _mission;
    private MiniZombieCamera _camera;
    private UnityEngine.Camera _mainCamera;
    private Player _player;
    private SceneGroups _groups;

    /// <summary>
    /// Static registries fed by AddChar and RemoveChar. A character is placed in every set whose
    /// type it can be cast to, so one object may sit in several sets.
    /// </summary>
    public static HashSet<Character> characters = new HashSet<Character>();
    public static HashSet<Zombie> zombies = new HashSet<Zombie>();
    public static HashSet<Unit> enemies = new HashSet<Unit>();
    public static HashSet<Special> specials = new HashSet<Special>();
    public static HashSet<Human> humans = new HashSet<Human>();
    public static HashSet<Survivor> survivors = new HashSet<Survivor>();


    void Awake()
    {
        LogTo("Game.Scene");
        // Assigned before the components are added, so their Awake callbacks, which Unity runs
        // inside AddComponent, already see Exists() as true.
        instance = this;

        _spawner = gameObject.AddComponent<Spawner>();
        _playerProgress = gameObject.AddComponent<PlayerProgress>();
        _soundManager = Util.CreateGameObject("SoundManager").GetComponent<SoundManager>();
        _soundManager.transform.parent = transform;
        // The quality setting chooses between two manager prefabs by name.
        _effectsManager = Util.CreateGameObject(
            (Singleton.Quality.HitEffectsOnScene ? "EffectsManager" : "EffectsManagerLowQuality")
        ).GetComponent<EffectsManager>();
        _effectsManager.transform.parent = transform;
        _ragdollManager = Util.CreateGameObject("RagdollManager").GetComponent<RagdollManager>();
        _ragdollManager.transform.parent = transform;
        // The music manager is created from the same prefab name whatever the quality setting.
        _musicManager = Util.CreateGameObject("MusicManagerLowQuality").GetComponent<MusicManager>();
        _musicManager.transform.parent = transform;
        _projectileManager = Util.CreateGameObject("ProjectileManager").GetComponent<ProjectileManager>();
        _projectileManager.transform.parent = transform;

        _groups = new SceneGroups();
    }

    /// <summary>
    /// Needs Awake to have run and a main camera carrying MiniZombieCamera. It registers debug text
    /// providers, initialises the mission parts, spawner and projectiles, finds the player, removes
    /// lights and preloads characters, in that order.
    /// </summary>
    public void Init()
    {
        _camera = UnityEngine.Camera.main.GetComponent<MiniZombieCamera>();
	    _mainCamera = this._camera.camera;

        if (Util.BuildTag() != "NOT_TAGGED")
        {
            Singleton.FpsCounter.debugInfo += () => {
                return String.Format("build: {0}", Util.BuildTag());
            };
        }

        // These delegates build their text when invoked rather than now, so they report the level,
        // time and player position current at that moment.
        Singleton.FpsCounter.debugInfo += () => {
            return String.Format("level: {0} ({1}), time: {2}", Singleton.PlayerData.Level, Mission.GetEffectivePlayersLevel(), Util.IsoTime());
        };

        Singleton.FpsCounter.debugInfo += () => {
            return String.Format("map: {0}, pos: {1}",
                UnityEngine.Application.loadedLevelName,
                Player ? Player.transform.position.ToString("0") : "-"
            );
        };

	    _mission = Util.FindObjectOfType<Mission>();
	    // Mission and player progress are initialised only when the level contains a Mission;
	    // otherwise Scene.Mission stays null.
	    if (_mission)
	    {
	        _mission.Init();
	        _playerProgress.Init();
	    }

		_spawner.Init();
        _projectileManager.Init();
        _player = Util.FindObjectOfType<Player>();

        OptimizeSceneForQuality();
        Preload();
    }

    /// <summary>
    /// Destroys every Light component found in the scene, whatever the quality setting.
    /// </summary>
    private void OptimizeSceneForQuality()
    {
        Object[] sceneLights = Object.FindSceneObjectsOfType(typeof(UnityEngine.Light));
        foreach (Object l in sceneLights) {
            Object.Destroy(l);
        }
    }

    private void Preload()
    {
        Character.PreLoad();
        Singleton.Cache.PerPrefabCache.PreLoad(Singleton.Cache.PerResourceCache.Load("CharInfo"), 16, 10);
        Spawner.PreLoadCharacters();
    }

    public static Scene inst
    {
        get { return instance; }
    }

	public static Spawner Spawner
	{
		get { return instance._spawner; }
	}

    public static PlayerProgress PlayerProgress
    {
        get { return instance._playerProgress; }
    }

    public static EffectsManager EffectsManager
    {
        get { return instance._effectsManager; }
    }

    public static RagdollManager RagdollManager
    {
        get { return instance._ragdollManager; }
    }

    public static ProjectileManager ProjectileManager
    {
        get { return instance._projectileManager; }
    }

	public static Mission Mission
	{
		get { return instance._mission; }
	}

	public static Player Player
	{
		get { return instance._player; }
	}

	public static MiniZombieCamera Camera
	{
		get { return instance._camera; }
	}

    public static UnityEngine.Camera MainCamera
    {
        get { return instance._mainCamera; }
    }

    public static SceneGroups Groups
    {
        get { return instance._groups; }
    }

    public static void AddChar(Character character)
    {
        AddRemoveChar(character, true);
    }

    public static void RemoveChar(Character character)
    {
        AddRemoveChar(character, false);
    }

    /// <summary>
    /// Membership is decided by runtime casts, so a single call can touch several sets. HashSet Add
    /// ignores duplicates and Remove of a missing item does nothing, so repeated calls leave the
    /// sets unchanged.
    /// </summary>
    private static void AddRemoveChar(Character character, bool add)
    {
        if (add)
            characters.Add(character);
        else
            characters.Remove(character);
 
        Zombie zombie = character as Zombie;
        if (zombie) {
            if (add)
                zombies.Add(zombie);
            else
                zombies.Remove(zombie);
        }

        Unit unit = character as Unit;
        if (unit)
        {
            if (add)
                enemies.Add(unit);
            else
                enemies.Remove(unit);
        }

        Special special = character as Special;
        if (special)
        {
            if (add)
                specials.Add(special);
            else
                specials.Remove(special);
        }

        Human human = character as Human;
        if (human)
        {
            if (add)
                humans.Add(human);
            else
                humans.Remove(human);
        }

        Survivor survivor = character as Survivor;
        if (survivor)
        {
            if (add)
                survivors.Add(survivor);
            else
                survivors.Remove(survivor);
        }
    }

    /// <summary>
    /// With excludeDead false the dying check is skipped, and only the enabled and active tests
    /// apply.
    /// </summary>
    public static bool FilterChar(Character c, bool excludeDead)
    {
        return
            c.enabled &&
            c.gameObject.active &&
            (excludeDead ? !c.IsDying() : true)
        ;
    }

    /// <summary>
    /// Builds a fresh set on each call, so callers can change the result without touching the
    /// registry; dying characters are always excluded. The cost grows with the size of the registry
    /// on every property read.
    /// </summary>
    private static HashSet<T> FilterChars<T>(HashSet<T> from) where T : Character
    {
        HashSet<T> result = new HashSet<T>();
        foreach (T c in from)
        {
            if (FilterChar(c, true)) result.Add(c);
        }

        return result;
    }

    /// <summary>
    /// The caller's predicate runs only for characters that already pass FilterChar, because
    /// &amp;&amp; short-circuits.
    /// </summary>
    static private HashSet<T> FilterChars<T>(HashSet<T> from, Func<T, bool> filter) where T : Character
    {
        HashSet<T> result = new HashSet<T>();
        foreach (T c in from)
        {
            if (FilterChar(c, true) && filter(c))
                result.Add(c);
        }

        return result;
    }


    public static HashSet<Character> Chars
    {
        get { return FilterChars(characters); }
    }

    /// <summary>
    /// Returns the static set itself, including disabled and dying characters, so changing it
    /// changes the registry.
    /// </summary>
    public static HashSet<Character> CharsAll
    {
        get { return characters; }
    }

    public static HashSet<Zombie> Zombies
    {
        get { return FilterChars(zombies); }
    }

    public static HashSet<Zombie> AttackingZombies
    {
        get { return FilterChars(zombies, c => c.IsAttacking(null)); }
    }

    public static HashSet<Unit> Enemies
    {
        get { return FilterChars(enemies); }
    }

    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this keeps zombies that are attacking plus every
    /// Special, whatever its attack state.
    /// </summary>
    public static HashSet<Unit> AttackingEnemies
    {
        get {
            return FilterChars(enemies, c =>
                c is Zombie && (c as Zombie).IsAttacking(null) ||
                c is Special
            );
        }
    }

    public static HashSet<Special> Specials
    {
        get { return FilterChars(specials); }
    }

    public static HashSet<Human> Humans
    {
        get { return FilterChars(humans); }
    }

    public static HashSet<Survivor> Survivors
    {
        get { return FilterChars(survivors); }
    }


    /// <summary>
    /// Runs one sphere query and passes each hit collider's GameObject to action in the order
    /// returned, stopping as soon as action returns false. Objects with several colliders are
    /// passed once per collider.
    /// </summary>
    public static void FindNearby(UnityEngine.Vector3 center, float distance, int layerMask, Func<UnityEngine.GameObject, bool> action)
    {
        UnityEngine.Collider[] allColliders = UnityEngine.Physics.OverlapSphere(center, distance, layerMask);
        foreach (UnityEngine.Collider c in allColliders) {
            if (!action(c.gameObject))
                break;
        }
    }

    /// <summary>
    /// The list does not remove duplicates, so an object hit through several colliders adds its
    /// component several times.
    /// </summary>
    public static List<T> Nearby<T>(UnityEngine.Vector3 center, float distance, int layerMask) where T : UnityEngine.Component
    {
        List<T> nearby = new List<T>();
        FindNearby(center, distance, layerMask, (UnityEngine.GameObject g) =>
        {
            T c = g.GetComponent<T>();
            if (c) nearby.Add(c);

            return true;
        });

        return nearby;
    }

    /// <summary>
    /// Returns the first matching component in query order, or null when none matches.
    /// </summary>
    public static T NearbyAny<T>(UnityEngine.Vector3 center, float distance, int layerMask) where T : UnityEngine.Component
    {
        T result = null;
        FindNearby(center, distance, layerMask, (UnityEngine.GameObject g) =>
        {
            T c = g.GetComponent<T>();
            if (c)
            {
                result = c;
                return false;
            }

            return true;
        });

        return result;
    }

    /// <summary>
    /// Character overload: searches only the hitable layer, turned into a mask by shifting 1 left
    /// by the layer index, and drops disabled, inactive or dying characters.
    /// </summary>
    public static List<C> Nearby<C>(UnityEngine.Vector3 center, float distance) where C : Character
    {
        List<C> nearby = new List<C>();
        FindNearby(center, distance, 1 << Const.LayerHitable, (UnityEngine.GameObject g) =>
        {
            C c = g.GetComponent<C>();
            if (c && FilterChar(c, true))
                nearby.Add(c);

            return true;
        });

        return nearby;
    }

    /// <summary>
    /// Stops at the first hitable character that passes FilterChar, or returns null.
    /// </summary>
    public static C NearbyAny<C>(UnityEngine.Vector3 center, float distance) where C : Character
    {
        C result = null;
        FindNearby(center, distance, 1 << Const.LayerHitable, (UnityEngine.GameObject g) =>
        {
            C c = g.GetComponent<C>();
            if (c && FilterChar(c, true))
            {
                result = c;
                return false;
            }

            return true;
        });

        return result;
    }

    /// <summary>
    /// Clearing the instance makes Exists() false, which BulletCamera checks before touching the
    /// scene camera.
    /// </summary>
    void OnDestroy()
    {
	    instance = null;
    }
}

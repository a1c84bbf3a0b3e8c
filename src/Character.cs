/*
 * Base behaviour for game characters: it runs a timed state machine, moves the body through a
 * CharacterController, draws a floating health bar and status icon, applies damage, and turns a
 * dying character into a ragdoll, a mutilation effect or a plain removal. Awake registers the
 * character with Scene, applies per-tier settings to clones and builds the CharInfo overlay. Start
 * adds a shadow and swaps in random texture variants. Each Update advances the state timer, calls
 * Animate and UpdateMovement, and refreshes the overlay. Damage flows through OnDamage,
 * ModifyDamage and then OnHurt or OnDying, and entering Dying in ChangeState creates the ragdoll
 * or mutilation before the state becomes Dead; the PlayAnimationAndAddTime family lengthens
 * nextStateDelay so a timed state lasts as long as its clip.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Zenmetor.Localization;

using static Util;


/// <summary>
/// Behaviour also depends on runtime type tests such as this is Human, this is Unit, this is
/// Survivor or this is Bomber, not only on virtual overrides, so a new subclass may change paths in
/// ChangeState, ModifyDamage, CreateRagdoll and the damage hooks.
/// </summary>
public class Character : MonoBehaviourAndLog
{
    // mass kilograms
    public float mass = 70;
    /// <summary>
    /// Maximum health: Awake starts health here, the Health setter caps at it, and Update divides
    /// health by it for the bar fill.
    /// </summary>
    public float healthTotal = 500;

    public GameObject RagdollPrefab;
    /// <summary>
    /// Added to the controller radius in Radius(), which sets the health bar width and is
    /// subtracted in GetIntermediateRange.
    /// </summary>
    public float navigationRadiusIncrement;
    /// <summary>
    /// While true, Update lifts the overlay to 1.15 times Height() and turns it to the camera every
    /// frame.
    /// </summary>
    protected bool updateCharInfoPosition = true;
    protected GameObject targetToAttack;
    /// <summary>
    /// While true, UpdateMovement adds Physics.gravity * deltaTime to each frame's motion.
    /// </summary>
    protected bool affectedByGravity = true;

    /// <summary>
    /// Clip names picked at random in OnHurt (PainSound) and OnDying (DeathSound) when
    /// _hitSoundsOnCharacter is set; Awake walks both arrays with foreach when precaching, so they
    /// must be non-null then.
    /// </summary>
    public string[] PainSound;
    public string[] DeathSound;

    /// <summary>
    /// Not serialized; for clones Awake pairs it with the object name as the key into charConfMap,
    /// for scene-placed objects it is forced to 0, and a value above 1 turns on the burning eyes.
    /// </summary>
    [NonSerialized]
    public int tier;

    /// <summary>
    /// When Net, PlayAnimationAndAddTime still plays the clip but does not add its length to
    /// nextStateDelay.
    /// </summary>
    protected InputFrom sourceOfInput = InputFrom.User;

    /// <summary>
    /// Starts as an empty lambda so OnDestroy can invoke it even when nothing registered.
    /// </summary>
    private System.Action<Character> notifyOnDestroy = (a) => {};

    public enum InputFrom
    {
        None,
        User,
        Net,
        Bot,
    }

    /// <summary>
    /// Raised from ChangeState after the state fields are updated and before Animate(true), so
    /// handlers already see the new state.
    /// </summary>
    public delegate void OnStateChanged(State fromState, State toState);

    /// <summary>
    /// Force applied to pushed rigidbodies in OnControllerColliderHit.
    /// </summary>
    private const float pushObjectForce = 800f;
    /// <summary>
    /// Crossfade seconds used by the animation helpers whenever a negative fade duration is passed.
    /// </summary>
    private const float defaultFade = 0.3f;

    // basic gameplay states
    public enum State
    {
        None,
        Appearing,
        Moving,
        Reloading,  // special move
        Pain,  // special move
        Melee,
        Throwing,
        Dying,
        Dead,

        // units states
        Staying,
        Sitting,  // special mode
        StandingUp,  // special mode
        Leaning,  // special mode
        Wandering,
        Chasing,
        Running,

        Summoning,
        Preparing,
        Exploding,

        Using,
        Feared,
    }
    /// <summary>
    /// Only ChangeState assigns it, copying the old value and its progress into previousState and
    /// previousStateProgress first.
    /// </summary>
    protected State state;
    /// <summary>
    /// State Update moves to once timeSpentInState reaches nextStateDelay; None turns the automatic
    /// transition off.
    /// </summary>
    protected State nextState;
    protected State previousState;
    /// <summary>
    /// Seconds before nextState is entered; ChangeState sets it and PlayAnimationAndAddTime adds
    /// clip durations on top.
    /// </summary>
    protected float nextStateDelay;
    protected float timeSpentInState;
    protected int updatesDoneInState;
    /// <summary>
    /// Fraction 0..1 of nextStateDelay elapsed, recomputed in Update only while nextState is set; a
    /// zero delay counts as 1 at once.
    /// </summary>
    protected float stateProgress;
    protected float previousStateProgress;

    /// <summary>
    /// Can drop below zero because OnDamage subtracts from the field directly, bypassing the
    /// setter.
    /// </summary>
    protected float health;

    /// <summary>
    /// Key is "materialName:originalTextureName", value the variant texture VariousTextures picked;
    /// ReplaceTextures reads it so cut limbs keep the same look.
    /// </summary>
    private Dictionary<string, Texture2D> textureMapping = new Dictionary<string, Texture2D>();

    /// <summary>
    /// Seconds the bar stays up under ShowHealth.Usual; OnHurt sets 3, Update counts it down and
    /// zeroes it when the bar hides.
    /// </summary>
    protected float showHealthTime;
    /// <summary>
    /// Usual shows the bar only while showHealthTime is positive and never for Player, Always
    /// ignores the timer, Never keeps it hidden.
    /// </summary>
    protected enum ShowHealth
    {
        Usual,
        Never,
        Always,
    }
    protected ShowHealth showHealth;

    protected float speed;
    protected Vector3 direction;

	/// <summary>
	/// Overlay taken from PerPrefabCache in Awake, parented to this object and handed back to the
	/// cache in OnDestroy.
	/// </summary>
	protected CharInfo _charInfo;
    private GameObject charInfo;

    /// <summary>
    /// The names double as Resources paths for the icon texture loaded in SetCharStatus.
    /// </summary>
    protected enum CharStatus
    {
        None,
        Summoning,
        WasSummoned,
    }
    private CharStatus charStatus;
    /// <summary>
    /// While running and the character is not dying, Update shows and fades the status icon.
    /// </summary>
    protected CountdownTimer statusTimer;

    /// <summary>
    /// Set by HideForOneFrame; the next Update clears it and makes the character visible again.
    /// </summary>
    private bool _hiddenForOneFrame;
	private bool _hidden;
	private GameObject _shadow;
    /// <summary>
    /// Hip and two leg bones gathered on the first CreateShadow call; index 0 gets the larger
    /// occluder radius.
    /// </summary>
    private List<GameObject> shadowOccluders = new List<GameObject>();
	protected CharacterController characterController;

    /// <summary>
    /// Projectiles stuck into this body; LateUpdate counter-scales them and CreateRagdoll moves
    /// them onto the ragdoll's bones.
    /// </summary>
    private List<GameObject> piercedProjectiles = new List<GameObject>();
    /// <summary>
    /// Candidate attach points for Pierce, filled in Awake; left empty for Survivor, so Pierce
    /// returns false for them.
    /// </summary>
    private List<Transform> piercingControlles = new List<Transform>();

    /// <summary>
    /// Non-null only while an outline is shown; Update removes the outline when the timer stops or
    /// the character is dying.
    /// </summary>
    private CountdownTimer outlineTimer;
    /// <summary>
    /// Set by OnDying when a chance roll succeeds or the hit mutilates, and by ChangeState when a
    /// ragdoll can spawn.
    /// </summary>
    protected bool needRagdoll;
    /// <summary>
    /// When set, Update spawns the ragdoll once stateProgress reaches 0.33, and the offscreen Dying
    /// cleanup in Update is skipped.
    /// </summary>
    private bool radgollDelayed;

    /// <summary>
    /// Saved by OnDying so ChangeState(Dying) can hand it to CreateRagdoll or Mutilate; null for a
    /// death without damage info.
    /// </summary>
    private DamageInfo lastDamageInfo;

    protected bool _localHitEffects = true;
    /// <summary>
    /// Computed in Awake; gates pain and death sounds and their preloading.
    /// </summary>
    private bool _hitSoundsOnCharacter;
    
    /// <summary>
    /// Each DelayedDamage call dequeues the oldest entry, whichever Invoke fired it.
    /// </summary>
    private Queue<DamageInfo> delayedDamages = new Queue<DamageInfo>();

    /// <summary>
    /// The setter caps at healthTotal but sets no lower bound.
    /// </summary>
    public float Health
    {
        get
        {
            return health;
        }
        set
        {
            health = Mathf.Min(value, healthTotal);
        }
    }

    public float Speed
    {
        get
        {
            return speed;
        }
        set
        {
            speed = value;
        }
    }
    
    public Vector3 Direction
    {
        get
        {
            return direction;
        }
        set
        {
            direction = value;
        }
    }

    public void SetSourceOfInput(InputFrom source)
    {
        sourceOfInput = source;
    }

    /// <summary>
    /// Callbacks run at the end of OnDestroy, after the character has been removed from Scene.
    /// </summary>
    public void RegisterOnDestroy(System.Action<Character> func)
    {
        notifyOnDestroy += func;
    }
    
    private event OnStateChanged _onStateChanged = (fromState, toState) => {};
    public void RegisterOnStateChanged(OnStateChanged onStateChanged)
    {
        _onStateChanged += onStateChanged;
    }

    /// <summary>
    /// Per base texture name, the variant numbers and their weights handed to RandomByWeights; for
    /// zombie_1 the variants 1, 2 and 3 carry 2, 1 and 1.
    /// </summary>
    static Dictionary<string, Dictionary<string, float>> variousTextures = new Dictionary<string, Dictionary<string, float>>()
    {
        {
            "zombie_1", new Dictionary<string, float> { { "1", 2f }, { "2", 1f }, { "3", 1f } }
        },
        {
            "zombie_2", new Dictionary<string, float> { { "1", 2f }, { "2", 1f }, { "3", 1f } }
        },
        {
            "zombie_3", new Dictionary<string, float> { { "1", 2f }, { "2", 1f }, { "3", 0.5f } }
        },
        {
            "zombie_4", new Dictionary<string, float> { { "1", 1f }, { "2", 1f } }
        },
        {
            "zombie_5", new Dictionary<string, float> { { "1", 1f }, { "2", 1f } }
        },
        {
            "uncommon_1", new Dictionary<string, float> { { "1", 1f } }
        },
        {
            "uncommon_2", new Dictionary<string, float> { { "1", 1f } }
        },
        {
            "survivor_1", new Dictionary<string, float> { { "1", 1f }, { "2", 1f } }
        },
        {
            "survivor_2a", new Dictionary<string, float> { { "1", 1f } }
        },
        {
            "survivor_2b", new Dictionary<string, float> { { "1", 1f } }
        },
    };
    /// <summary>
    /// Suffixes for a whole-body texture and for split body and head textures; VariousTextures
    /// walks them in reverse and PreLoad walks them in this order.
    /// </summary>
    static string[] variousTexturesPostfixes = { "", "_body", "_head" };
    /// <summary>
    /// Groups whose chosen variant is remembered for the rest of one VariousTextures call, so a
    /// zombie_1 body and head get the same variant number.
    /// </summary>
    static HashSet<string> variousTexturesSync = new HashSet<string>() { "zombie_1", "zombie_2" };


    /// <summary>
    /// Runs only with NewZombies quality; for each zombie or uncommon variant it tries names such
    /// as zombie_3_2, zombie_3_2_body and zombie_3_2_head in turn and warms TexturesReplacer with
    /// the first that loads and its _nm map.
    /// </summary>
    public static void PreLoad()
    {
        if (!Singleton.Quality.NewZombies)
        {
            return;
        }

        foreach (var textureGroup in variousTextures)
        {
            if (!textureGroup.Key.ToLower().StartsWith("zombie") &&
                !textureGroup.Key.ToLower().StartsWith("uncommon"))
            {
                continue;
            }
            
            foreach (var texture in textureGroup.Value)
            {
                string newStart = textureGroup.Key + "_" + texture.Key;
                foreach (var postfix in variousTexturesPostfixes)
                {
                    string result = newStart + postfix;
                    Texture2D res = Resources.Load(result) as Texture2D;
                    if (res != null)
                    {
                        TexturesReplacer.GetTexture(result);
                        var bumped = result + "_nm";
                        var bumpedRes = Resources.Load(bumped);
                        TexturesReplacer.GetTexture(bumped);
                        // Stops at the first postfix found, so for a variant with both _body and
                        // _head only the _body texture is warmed here.
                        break;
                    }
                }
            }
        }
    }



    /// <summary>
    /// Strips a postfix and an optional "_1" from each main texture name to find its group, picks a
    /// variant and swaps the main and bump textures. Example: "zombie_1_1_head" becomes
    /// "zombie_1_1", then "zombie_1"; a pick of "3" gives "zombie_1_3_head", and the body later
    /// reuses "zombie_1_3".
    /// </summary>
    private void VariousTextures()
    {
        Dictionary<string, string> mapping = new Dictionary<string, string>();
        foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>())
        {
            // Reading renderer.material gives this renderer its own material instance, so the swap
            // does not change other characters that share the asset.
            var material = renderer.material;
            if (!material || !material.mainTexture)
            {
                continue;
            }
            var tex = material.mainTexture;
            
            var texName = tex.name;
            string postfix = null;
            foreach (var variousTexturesPostfix in variousTexturesPostfixes.Reverse())
            {
                if (texName.EndsWith(variousTexturesPostfix))
                {
                    // The empty postfix matches every name, so the postfixes are tried in
                    // reverse order, and the more specific suffixes are reached before it.
                    RemovePostfix(ref texName, variousTexturesPostfix);
                    postfix = variousTexturesPostfix;
                    break;
                }
            }
            if (postfix == null)
            {
                continue;
            }

            // Base textures are named with a "_1" variant, which is removed to reach the group
            // key.
            TryRemovePostfix(ref texName, "_1");
            if (!variousTextures.ContainsKey(texName))
            {
                continue;
            }
            
            string newStart;
            string newName;

            // A synced group already chosen on this character reuses its variant instead of
            // rolling again.
            if (mapping.ContainsKey(texName))
            {
                newName = mapping[texName] + postfix;
            }
            else
            {
                newStart = texName + "_" + RandomByWeights(variousTextures[texName]);
                newName = newStart + postfix;

                if (variousTexturesSync.Where(s => newStart.StartsWith(s)).ToList().Count > 0)
                {
                    mapping[texName] = newStart;
                }
            }

            // Stored under the pre-swap material and texture names, which ReplaceTextures later
            // matches on another object's renderers.
            var repl = TexturesReplacer.GetTexture(newName);
            if (!repl)
            {
                continue;
            }
            textureMapping[material.name + ":" + tex.name] = repl;

            material.SetTexture("_MainTex", repl);

            // The normal map is only replaced for shaders whose name contains "bump", using the
            // same "_nm" name PreLoad warms.
            if (material.shader.name.ToLower().Contains("bump"))
            {
                var nrm = TexturesReplacer.GetTexture(newName + "_nm");
                material.SetTexture("_BumpMap", nrm);
            }
        }
    }

    /// <summary>
    /// Applies the variants recorded in textureMapping to another object; OnDismember calls it for
    /// cut-off limbs.
    /// </summary>
    protected void ReplaceTextures(GameObject obj)
    {
        foreach (var renderer in obj.GetComponentsInChildren<Renderer>())
        {
            var material = renderer.material;
            if (!material || !material.mainTexture)
            {
                continue;
            }
            var fullName = material.name + ":" + material.mainTexture.name;
            if (textureMapping.ContainsKey(fullName))
            {
                material.mainTexture = textureMapping[fullName];
            }
        }
    }
    
	/// <summary>
	/// Adds the controller's local center offset to the world position without applying rotation or
	/// scale.
	/// </summary>
	public Vector3 Center()
	{
		return transform.position + characterController.center;
	}

	/// <summary>
	/// Height fraction above the feet: with a 1.8 controller height, 0.5 gives a point 0.9 above
	/// transform.position.
	/// </summary>
	public Vector3 PartialHeight(float progressToTop)
	{
		return transform.position + Vector3.up * characterController.height * progressToTop;
	}

	public Vector3 Eyes()
	{
		// With a 1.8 height, eyes sit 1.53 above the feet.
		return PartialHeight(0.85f);
	}

	public virtual float Height()
	{
		return characterController.height;
	}

    public float Radius()
    {
        return characterController.radius + navigationRadiusIncrement;
    }

    public bool LocalHitEffects()
    {
        return _localHitEffects;
    }

	/// <summary>
	/// The setter acts only on a change and toggles the whole hierarchy except objects named
	/// CharInfo, so the overlay keeps its own visibility.
	/// </summary>
	public bool Hidden
	{
		get
		{
			return _hidden;
		}
		set
		{
			if (_hidden != value)
			{
				_hidden = value;
                Util.SetGameObjectVisible(gameObject, !_hidden, new HashSet<string>() { "CharInfo" });
            }
		}
	}

    /// <summary>
    /// Each eye is toggled only if a child with that name exists; Awake turns them on for tier
    /// above 1.
    /// </summary>
    protected void ShowBurningEyes(bool flag)
    {
        GameObject eye;
        eye = Util.FindChildInHierarchy(gameObject, "RightEye");
        if (eye)
        {
            eye.renderer.enabled = flag;
        }
        eye = Util.FindChildInHierarchy(gameObject, "LeftEye");
        if (eye)
        {
            eye.renderer.enabled = flag;
        }
    }
    
    /// <summary>
    /// Order matters: piercing points are collected before the overlay is parented, so overlay
    /// transforms never become pierce targets.
    /// </summary>
    protected virtual void Awake()
    {
        LogTo("Char.Base");

        InitPiercingControllers();

        transform.position += Vector3.up * 0.001f;

        Spawner.PreSetupCharacter(this);

        // Only instantiated copies get tier settings, keyed by the name without "(Clone)" and the
        // tier.
        if (gameObject.name.EndsWith("(Clone)"))
        {
            gameObject.RemoveClonePostfix();
            var key = new KeyValuePair<string, int>(gameObject.name, tier);
            if (Singleton.GameData.charConfMap.ContainsKey(key))
            {
                gameObject.ModifyValues(Singleton.GameData.charConfMap[key]);
            }
        }
        else
        {
            tier = 0;
        }

        ShowBurningEyes(tier > 1);

        // The controller may sit on a child object instead of the root.
        characterController = GetComponent<CharacterController>();
        if (!characterController)
        {
            characterController = GetComponentInChildren<CharacterController>();
        }
        
        health = healthTotal;
        
        Scene.AddChar(this);

        // The overlay's parts all start hidden; Update decides each frame which to show.
        _charInfo = Singleton.Cache.PerPrefabCache.Instantiate(Singleton.Cache.PerResourceCache.Load("CharInfo"), 16).GetComponent<CharInfo>();
        _charInfo.gameObject.RemoveClonePostfix();
        _charInfo.transform.parent = gameObject.transform;

        SetHealthBarColor();
        _charInfo.HealthBar.Hide(true);
        _charInfo.StatusIcon.Hide(true);
        _charInfo.BasicText.Hide(true);
        _charInfo.QuickText.Hide(true);

        // Picks the SkinnedMeshRenderer closest to the root: depth counts steps up to it, the
        // first renderer found at each depth is kept, and the smallest depth wins. Update uses it
        // to tell whether a dying body is offscreen.
        var sortedList = new SortedList<int, SkinnedMeshRenderer>();
        foreach (var rend in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            var depth = 0;
            for (var parent = rend.gameObject; parent != gameObject && parent != null; parent = parent.GetParent())
            {
                depth++; 
            }
            if (!sortedList.ContainsKey(depth))
            {
                sortedList.Add(depth, rend);
            }
        }
        skinRenderer = sortedList.Count >=1 ? sortedList.First().Value : null;

        gameObject.RemoveClonePostfix();
        
        // Humans always get character sounds; other characters only when HitSoundsOnScene is set.
        _hitSoundsOnCharacter = Singleton.Quality.HitSoundsOnScene || this is Human;
        if (_hitSoundsOnCharacter && Singleton.Quality.PrecacheSoundEffects)
        {
            foreach (var resource in PainSound)
            {
                SoundManager.PreloadInBackground(resource);
            }
            foreach (var resource in DeathSound)
            {
                SoundManager.PreloadInBackground(resource);
            }
        }

        if (Singleton.Quality.RagdollsOnScene && RagdollPrefab)
        {
            Scene.RagdollManager.Preinstance(RagdollPrefab);
        }
	}

    /// <summary>
    /// A character that starts in Appearing gets no shadow here; ChangeState creates it when it
    /// leaves Appearing.
    /// </summary>
    protected virtual void Start()
    {
		if (state != State.Appearing)
		{
			_shadow = CreateShadow(gameObject);
		}

        VariousTextures();
    }

    /// <summary>
    /// The Singleton.Exists check avoids touching the cache when the singleton is gone;
    /// notifyOnDestroy runs after removal from Scene.
    /// </summary>
    protected virtual void OnDestroy()
	{
	    if (Singleton.Exists() && _charInfo)
	    {
	        Singleton.Cache.PerPrefabCache.Destroy(_charInfo.gameObject);
	    }
	    Scene.RemoveChar(this);
        notifyOnDestroy(this);
	}

    /// <summary>
    /// Parented characters send the message to their ancestors, root-level ones to the mission; a
    /// missing receiver is not an error.
    /// </summary>
    private void ReportUpwards(string method, object arg)
    {
        if (transform.parent != null)
        {
            SendMessageUpwards(method, arg, SendMessageOptions.DontRequireReceiver);
        }
        else if (Scene.Mission != null)
        {
            Scene.Mission.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
        }
    }

	protected void ChangeState(State newState)
	{
		ChangeState(newState, State.None, 0);
	}

	protected void ChangeState(State newState, State nextState_)
	{
		ChangeState(newState, nextState_, 0);
	}

	/// <summary>
	/// Saves the previous state, resets the timer and counters, raises the change event and calls
	/// Animate(true) before the Dying or Dead side effects. Entering Dying can call CreateRagdoll,
	/// which itself enters Dead and destroys the object, so a nested change happens inside this
	/// call.
	/// </summary>
	protected virtual void ChangeState(State newState, State nextState_, float nextStateDelay_)
	{
	    // Checks the state being left, so the shadow appears when leaving Appearing.
	    if (state == State.Appearing && !_shadow)
	    {
	        _shadow = CreateShadow(gameObject);
	    }

	    previousState = state;
	    previousStateProgress = stateProgress;

        state = newState;
        nextState = nextState_;
        nextStateDelay = nextStateDelay_;
        timeSpentInState = 0;
        updatesDoneInState = 0;
        stateProgress = 0f;

        _onStateChanged(previousState, newState);

        Animate(true);

        if (newState == State.Dying)
        {
            ReportUpwards("OnCharacterDying", this.gameObject);
            if (!(this is Human))
            {
                // A ragdoll needs a prefab, ragdoll quality and free capacity in the manager; it
                // takes precedence over mutilation.
                var ragdoll = RagdollPrefab != null && Singleton.Quality.RagdollsOnScene && Scene.RagdollManager.CanSpawnRagdoll;
                var mutilated = lastDamageInfo != null && lastDamageInfo.mutilated;

                if (ragdoll)
                {
                    needRagdoll = true;
                    if (needRagdoll)
                    {
                        CreateRagdoll(lastDamageInfo);
                    }
                    else
                    {
                        radgollDelayed = true;
                    }
                }
                else if (mutilated)
                {
                    Mutilate(lastDamageInfo);
                }
            }
        }
        else if (newState == State.Dead)
        {
            ReportUpwards("OnCharacterDead", this.gameObject);
            // Humans are not handed to RagdollManager when dead.
            if (!(this is Human))
            {
                RagdollManager.instance.ManageCharacter(this);
            }
        }
	}

    /// <summary>
    /// Calls the one-argument overload, so the new state gets no follow-up and nextState becomes
    /// None.
    /// </summary>
    protected virtual void proceedToNextState()
    {
        ChangeState(nextState);
    }

    /// <summary>
    /// Re-runs the first-frame animation for a character that already has a state.
    /// </summary>
    protected virtual void OnActivate()
	{
		if (state != State.None)
		{
			Animate(true);
		}
	}



    protected virtual void Update()
	{
        // A delayed ragdoll passes no damage info, so CreateRagdoll uses SuicideAnimator.
        if (radgollDelayed && stateProgress >= 0.33f)
        {
            CreateRagdoll(null);
        }

        // A dying non-Human whose main skinned mesh is offscreen skips the ragdoll: a ground
        // effect is placed under the hip bone, then the character goes Dead and is destroyed.
        // Unity defers Destroy to the end of the frame, so the rest of Update still runs.
        if (state == State.Dying && !radgollDelayed && (skinRenderer != null) && !this.skinRenderer.isVisible && !(this is Human))
		{
            RaycastHit hit;
			var hipBone = FindObjectWithTagInHierarchy(gameObject, "HipBone");
			// Casts 2 units down from 0.1 above the hip against obstacles, and lifts the effect
			// 0.01 along the surface normal.
			if (hipBone && Physics.Raycast(hipBone.transform.position + Vector3.up * 0.1f, Vector3.down, out hit, 2f, Const.LayerMaskObstacles))
			{
				EffectsManager.instance.OnRagdollSleep(hit.point + hit.normal * 0.01f);
			}

			ChangeState(State.Dead);
			Destroy(gameObject);
		}

		timeSpentInState += Time.deltaTime;
		updatesDoneInState++;

        // With a 2 s delay, after 0.5 s stateProgress is 0.25 and at 2 s proceedToNextState runs;
        // a zero delay gives 1 and switches on the first Update.
        if (nextState != State.None)
        {
            stateProgress = nextStateDelay == 0f ? 1f : Mathf.Clamp01(timeSpentInState / nextStateDelay);
            if (timeSpentInState >= nextStateDelay)
            {
			    proceedToNextState();
            }
        }

		Animate(false);

		UpdateMovement();
        
        if (updateCharInfoPosition)
        {
            // With a 1.8 height the overlay sits 2.07 above the feet.
            _charInfo.transform.localPosition = new Vector3(0f, Height() * 1.15f, 0f); 
            _charInfo.transform.RotateToCamera();
        }
        
        showHealthTime -= Time.deltaTime;
        // Under Usual the bar never shows for Player, even right after a hit.
        var healthShown = showHealth == ShowHealth.Always || (showHealth == ShowHealth.Usual && showHealthTime > 0f && !(this is Player));
        if (healthShown)
        {
            if (!_charInfo.HealthBar.renderer.enabled)
            {
                _charInfo.HealthBar.Hide(false);
            }

            _charInfo.HealthBar.Value = health / healthTotal;

            // y is 200 divided by the on-screen pixel length of one world unit along the camera's
            // right at the overlay, so the bar keeps a steady screen height; if one unit spans 100
            // pixels, y is 2. The x scale makes the bar as wide as the character's diameter.
            var y = 200f / (Scene.MainCamera.WorldToScreenPoint(_charInfo.transform.position) - Scene.MainCamera.WorldToScreenPoint(_charInfo.transform.position + Scene.MainCamera.transform.right)).magnitude;
            _charInfo.HealthBarParent.transform.localScale = new Vector3(Radius() * 2f * 1f / _charInfo.HealthBar.width, y, 1f);
        }
        else
        {
            if (_charInfo.HealthBar.renderer.enabled)
            {
                _charInfo.HealthBar.Hide(true);
            }
            // Zeroed while hidden, so the countdown does not run far below zero.
            showHealthTime = 0f;
        }

        var showStatus = statusTimer != null && statusTimer.IsRunning() && !IsDying();
        if (showStatus)
        {
            if (!_charInfo.StatusIcon.renderer.enabled)
            {
                _charInfo.StatusIcon.Hide(false);
            }

            var statusProgress = statusTimer.Progress();
            // Alpha fades in over the first tenth of the timer and out over the last tenth (a
            // Progress() of 0.05 gives 0.5); in between, 1.2 plus a cosine of period 0.5 s is
            // clamped, so alpha stays at 1 and dips to 0.2 once every half second.
            _charInfo.StatusIcon.SetColor(new Color(1f, 1f, 1f, statusProgress < 0.1f ? statusProgress / 0.1f : statusProgress > 0.9f ? (1f - statusProgress) / 0.1f : Mathf.Clamp01(1.2f + Mathf.Cos(Time.time % 0.5f / 0.5f * 2f * Mathf.PI))));
        }
        else
        if (_charInfo.StatusIcon.renderer.enabled)
        {
            _charInfo.StatusIcon.Hide(true);
        }

        if (outlineTimer != null)
        {
            if (!outlineTimer.IsRunning() || IsDying())
            {
                Singleton.Visual.HideOutline(gameObject);
                outlineTimer = null;
            }
        }

        if (_hiddenForOneFrame)
        {
            _hiddenForOneFrame = false;
            Hidden = false;
        }
	}

    /// <summary>
    /// Runs after animation has moved the bones, so the counter-scale uses this frame's parent
    /// scale.
    /// </summary>
    protected virtual void LateUpdate()
    {
        MaintainPiercedProjectiles();
    }

	/// <summary>
	/// Moves by speed * direction plus gravity, then overwrites speed and direction with the actual
	/// displacement, so collisions change them. Example: speed 3 forward and deltaTime 0.02 give
	/// 0.06 forward and about 0.196 down; if the ground stops the downward part, the measured speed
	/// stays near 3.
	/// </summary>
	protected virtual void UpdateMovement()
	{
        Debug.DrawLine(Center(), Center() + speed * direction);
		Vector3 motion = speed * direction * Time.deltaTime;
		if (affectedByGravity)
		{
			// Gravity is added as a displacement each frame, not accumulated, so a fall runs at a
			// steady speed equal to the gravity magnitude.
			motion += Physics.gravity * Time.deltaTime;
		}
		var originalPosition = transform.position;

		bool useUnityCharacterController = true;
		if (useUnityCharacterController)
		{
			characterController.Move(motion);
		}
		else
		{
			motion = ZeroY(motion);
			transform.position += ZeroY(motion);
			var agent = GetComponent<NavMeshAgent>();
			agent.Move(ZeroY(motion));
			agent.speed = 0f;
            agent.updatePosition = true;
		}

        speed = (transform.position - originalPosition).magnitude / Time.deltaTime;
        direction = (transform.position - originalPosition).normalized;
	}

	/// <summary>
	/// Finds the hip and two leg bones by a fixed path first, then by name suffix, and returns null
	/// if any is missing. The shadow is placed 0.05 above the feet, turned -90 degrees about its
	/// right axis and parented to the character; with complex shadows the hip occluder gets radius
	/// 0.45 and the legs 0.2.
	/// </summary>
	private GameObject CreateShadow(GameObject biped)
	{
	    GameObject shadow = null;
	    if (shadowOccluders.Count == 0)
	    {
            var occluder1 = Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone") ?? Util.FindCustomChild(this, n => n.name.ToLower().EndsWith("hip_bone"));
	        var occluder2 = Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone/Bip01R_thigh_Bone/Bip01R_leg_Bone/Bip01R_foot_Bone") ?? Util.FindCustomChild(this, n => n.name.ToLower().EndsWith("l_leg_bone"));
	        var occluder3 = Util.QuickFindChild(this, "Point01/HIP_locator/Bip01hip_Bone/Bip01L_thigh_Bone/Bip01L_leg_Bone/Bip01L_foot_Bone") ?? Util.FindCustomChild(this, n => n.name.ToLower().EndsWith("r_leg_bone"));
	        shadowOccluders.Add(occluder1);
            shadowOccluders.Add(occluder2);
            shadowOccluders.Add(occluder3);
        }
	    foreach (var occluder in shadowOccluders)
	    {
	        if (!occluder)
	        {
	            return null;
            }
	    }

        var prefab = (Singleton.Quality.ComplexShadows ? Resources.Load("Shadow") : Resources.Load("SimpleShadow")) as GameObject;
	    if (prefab)
	    {
	        shadow = Instantiate(prefab) as GameObject;
            shadow.transform.position = biped.transform.position;
            shadow.transform.position += Vector3.up * 0.05f;
            shadow.transform.eulerAngles = biped.transform.eulerAngles;
            shadow.transform.Rotate(shadow.transform.right, -90, Space.World);
            shadow.transform.parent = biped.transform;

            if (Singleton.Quality.ComplexShadows)
            {
                var oclud = shadow.GetComponent<OcclusionController>();
                for (var i = 0; i < 3; i++)
                {
                    oclud.AddOccluder(shadowOccluders[i].transform, i == 0 ? 0.45f : 0.2f);
                }
            }
	    }
        return shadow;
	}

    /// <summary>
    /// Moves an existing shadow onto the ragdoll: it is unparented first so the world pose can be
    /// set, then reparented, and its occluders are rebuilt from the ragdoll's bones with weights
    /// 0.5, 0.25 and 0.25.
    /// </summary>
    private void ReuseShadow(GameObject biped, GameObject shadow)
    {
        shadow.transform.parent = null;
        shadow.transform.position = biped.transform.position;
        shadow.transform.eulerAngles = biped.transform.eulerAngles;
        shadow.transform.Rotate(shadow.transform.right, -90, Space.World);
        shadow.transform.parent = biped.transform;

        var oclud = shadow.GetComponent<OcclusionController>();
        if (oclud)
        {
            oclud.Cleanup();
            oclud.SetAdaptiveMode(true);
            GameObject occluder;
            occluder = Util.FindCustomChild(biped, n => n.name.EndsWith("hip_Bone"));
            oclud.AddOccluder(occluder.transform, 0.5f);
            occluder = Util.FindCustomChild(biped, n => n.name.EndsWith("L_leg_Bone"));
            oclud.AddOccluder(occluder.transform, 0.25f);
            occluder = Util.FindCustomChild(biped, n => n.name.EndsWith("R_leg_Bone"));
            oclud.AddOccluder(occluder.transform, 0.25f);
        }
    }

    protected string PlayAnimationAndAddTime(params string[] animations)
    {
        return PlayAnimationAndAddTime(1f, animations);
    }

    protected string PlayAnimationAndAddTime(float speed, params string[] animations)
    {
        return PlayAnimationAndAddTime(-1f, speed, animations);
    }

    protected string PlayAnimationAndAddTime(float fadeDuration, float speed, params string[] animations)
    {
        return PlayAnimationAndAddTime(false, fadeDuration, speed, animations);
    }

    /// <summary>
    /// Plays a clip and adds its duration, length over absolute speed, to nextStateDelay; a queued
    /// clip subtracts the crossfade overlap. Example: a 1.2 s clip at speed 2 adds 0.6 s, or 0.3 s
    /// when queued with the 0.3 default fade.
    /// </summary>
    protected string PlayAnimationAndAddTime(bool queued, float fadeDuration, float speed, params string[] animations)
    {
        if (fadeDuration < 0f)
        {
            fadeDuration = defaultFade;
        }
        var selectedAnimation = PlayAnimation(queued, fadeDuration, speed, animations);
        // A missing clip adds no time and returns an empty string.
        if (selectedAnimation == string.Empty)
        {
            return string.Empty;
        }

        if (sourceOfInput != InputFrom.Net)
        {
            var timeToAdd = Mathf.Abs(animation[selectedAnimation].length / animation[selectedAnimation].speed);
            nextStateDelay += timeToAdd - (queued ? Mathf.Min(fadeDuration, timeToAdd) : 0f);
        }
        return selectedAnimation;
    }

	protected string PlayAnimation(params string[] animations)
	{
		return PlayAnimation(1f, animations);
	}

	protected string PlayAnimation(float speed, params string[] animations)
	{
		return PlayAnimation(-1f, speed, animations);
	}

	protected string PlayAnimation(float fadeDuration, float speed, params string[] animations)
	{
		return PlayAnimation(false, fadeDuration, speed, animations);
	}

	/// <summary>
	/// Picks one name at random, sets its speed and plays or crossfades it; returns an empty string
	/// if the clip does not exist.
	/// </summary>
	protected string PlayAnimation(bool queued, float fadeDuration, float speed, params string[] animations)
	{
		if (fadeDuration < 0f)
		{
			fadeDuration = defaultFade;
		}
		var selectedAnimation = animations.RandomFrom();
		if (!animation[selectedAnimation])
		{
			return string.Empty;
		}
		animation[selectedAnimation].speed = speed;

		// A clip already weighted in is rewound so it restarts instead of continuing.
		if (!queued && animation[selectedAnimation].weight > 0f)
		{
			animation.Rewind(selectedAnimation);
		}

		// A zero fade plays at once; any other value crossfades over that many seconds.
		if (fadeDuration != 0f)
		{
			if (!queued)
			{
				animation.CrossFade(selectedAnimation, fadeDuration);
			}
			else
			{
				animation.CrossFadeQueued(selectedAnimation, fadeDuration);
			}
		}
		else
		{
			if (!queued)
			{
				animation.Play(selectedAnimation);
			}
			else
			{
				animation.PlayQueued(selectedAnimation);
			}
		}
		return selectedAnimation;
	}

	protected string PlayAnimationQueued(params string[] animations)
	{
		return PlayAnimation(true, -1f, 1f, animations);
	}

	protected string PlayAnimationQueuedAndAddTime(params string[] animations)
	{
        return PlayAnimationAndAddTime(true, -1f, 1f, animations);
	}

	/// <summary>
	/// Hook for subclasses: firstRun is true from ChangeState and OnActivate, false on every
	/// Update.
	/// </summary>
	protected virtual void Animate(bool firstRun)
	{
		if (firstRun)
		{
		}
	}

    /// <summary>
    /// An active outline is removed before the new one is shown, and the timer restarts with the
    /// new duration.
    /// </summary>
    public void Outline(float duration, Color color)
    {
        if (outlineTimer != null)
        {
            Singleton.Visual.HideOutline(gameObject);
        }
        Singleton.Visual.ShowOutline(gameObject, color, 0);
        outlineTimer = new CountdownTimer(duration);
    }

	protected void SetHealthBarColor()
	{
        SetHealthBarColor(false);
	}

	/// <summary>
	/// Checks are in order and the first match wins: weak, then Special, Unit, Human, and gold for
	/// anything else.
	/// </summary>
	protected void SetHealthBarColor(bool weak)
	{
        Color color = weak ? new Color(0.82f, 0.10f, 0.7f) :  // pink
            GetComponent<Special>() ? new Color(0.95f, 0.25f, 0.1f) :  // vivid-orange
            GetComponent<Unit>() ? new Color(0.92f, 0.1f, 0.1f) :  // vivid-red
            GetComponent<Human>() ? new Color(0.2f, 0.75f, 1f) :  // blue
            new Color(1f, 0.79f, 0.01f);  // gold
        _charInfo.HealthBar.SetColor(color);
	}
    
	/// <summary>
	/// The icon texture is loaded from Resources by the enum name, such as "Summoning".
	/// </summary>
	protected void SetCharStatus(CharStatus status, float duration)
	{
	    charStatus = status;
	    _charInfo.StatusIcon.SetTexture(Resources.Load(charStatus.ToString()) as Texture2D);
		statusTimer = new CountdownTimer(duration);
	}

    private SkinnedMeshRenderer skinRenderer;

    /// <summary>
    /// Called after the pose copy and projectile transfer, before the shadow is reused and hit
    /// impulses are applied.
    /// </summary>
    protected virtual void OnCreateRagdoll(GameObject ragdoll)
	{
	}

	/// <summary>
	/// Recursively copies world position and rotation onto the child of the same name; branches
	/// with no match are skipped.
	/// </summary>
	protected void SynchronizeHierarchy(Transform src, Transform dst)
	{
        dst.position = src.position;
        dst.eulerAngles = src.eulerAngles;

		for (int i = 0, l = src.GetChildCount(); i < l; i++)
		{
			var srcChild = src.GetChild(i);
			if (!srcChild)
			{
				continue;
			}
			var dstChild = dst.FindChild(srcChild.name);
		    if (!dstChild)
		    {
                continue;
            }
            if (dstChild.name != srcChild.name)  // FindChild() sometimes returns something astonishing!
		    {
                continue;
            }
		    SynchronizeHierarchy(srcChild, dstChild);
        }
	}

    public virtual bool CanBeHurt()
    {
        return state != State.Dying && state != State.Dead;
    }

    /// <summary>
    /// Order matters: the damage booster multiplies first, so the Human-versus-Human cap still
    /// gives at most 1; a 40 hit boosted 1.5 times to 60 is cut to 1.
    /// </summary>
    protected virtual float ModifyDamage(float damage, DamageInfo info)
	{
		if (info.source is Human)
		{
            var damageBooster = info.source.GetComponent<DamageBooster>();
            if (damageBooster)
            {
		        damage *= damageBooster.conf.damageBoost;
            }
		}

		if (this is Survivor && info.source is Special)
		{
		    damage *= Singleton.GameData.DamageModifierFromSpecialToSurvivor;
		}

        if (this is Human && info.source is Human)
        {
            damage = Mathf.Min(1f, damage);
        }

		if (this is Gate && info.source is Special)
		{
		    damage *= Singleton.GameData.DamageModifierFromSpecialToGates;
		}

		return damage;
	}

    public bool IsDying()
    {
        return state == State.Dying || state == State.Dead;
    }

    public bool IsDyingOrAppearing()
    {
        return IsDying() || state == State.Appearing;
    }

    public bool IsDead()
    {
        return state == State.Dead;
    }

    public bool IsAppearing()
    {
        return state == State.Appearing;
    }

    public bool IsMeleeing()
    {
        return state == State.Melee;
    }

    public virtual void OnHeadshot(DamageInfo info)
    {
    }

    public virtual void OnDamage(DamageInfo info)
    {
        OnDamage(info, 0f);
    }

    /// <summary>
    /// A nonzero delay on a non-Human queues the hit and returns; CanBeHurt is checked only when it
    /// lands. Humans ignore the delay. Infinite damage sets health to 0 directly and leaves
    /// actualDamage unset, and health at or below 0 goes to OnDying.
    /// </summary>
    public virtual void OnDamage(DamageInfo info, float delay)
    {
        if (delay != 0f && !(this is Human))
        {
            delayedDamages.Enqueue(info);
            Invoke("DelayedDamage", delay);
            return;
        }

        if (!CanBeHurt())
        {
            return;
        }

        if (info.damage != float.PositiveInfinity)
        {
            info.actualDamage = ModifyDamage(info.damage, info);
            health -= info.actualDamage;
        }
        else
        {
            health = 0f;
        }

        if (health > 0f)
        {
            OnHurt(info);
        }
        else
        {
            OnDying(info);
        }
    }

    /// <summary>
    /// Called by name through Invoke from OnDamage; it runs with no delay, so the hit applies at
    /// once.
    /// </summary>
    private void DelayedDamage()
    {
        OnDamage(delayedDamages.Dequeue());
    }

    /// <summary>
    /// BasicText messages are limited to one per 2 s for each character through DoRarely;
    /// ReportDamage has no limit.
    /// </summary>
    protected virtual void Report(string text)
    {
        if (_charInfo.BasicText)
        {
            Report(_charInfo.BasicText.gameObject, text);
        }
    }

    protected void ReportDamage(string text)
    {
        if (_charInfo.QuickText)
        {
            Report(_charInfo.QuickText.gameObject, text);
        }
    }

    /// <summary>
    /// Clones the template text next to it, 0.3 lower for Player, and gives the clone a MiniScript
    /// with 2 s, a callback that keeps it facing the camera and one that destroys it.
    /// </summary>
    private void Report(GameObject obj, string text)
    {
        if (_charInfo.BasicText && obj == _charInfo.BasicText.gameObject)
        {
            if (!Util.DoRarely(this, "report_delay", 2.0f))
            {
                return;
            }
        }

        var originalReport = Instantiate(obj) as GameObject;
        var report = originalReport.GetComponent<SpriteText>();
        report.transform.parent = obj.transform.parent;
        report.transform.localPosition = obj.transform.localPosition + (this is Player ? new Vector3(0f, -0.3f, 0f) : Vector3.zero);

        report.Text = text;
        
        report.gameObject.AddComponent<MiniScript>().Charge(2f, null, null, (script) => {
            script.transform.RotateToCamera();
        }, (script) => {
            Destroy(script.gameObject);
        });
        report.transform.RotateToCamera();
        
        report.Hide(false);
        report.renderer.enabled = true;
        
        GUIUtils.RunAllAnimations(originalReport);
    }
    
    /// <summary>
    /// Effect, sound and, for Units, a mutilation event; an explosion from a consumable credits no
    /// weapon. The character then goes Dead and is destroyed with no ragdoll.
    /// </summary>
    protected void Mutilate(DamageInfo info)
    {
        if (Scene.EffectsManager)
        {
            Scene.EffectsManager.DrawBodyblow(transform.position);
        }
        SoundManager.Play("skill_shot_2", 2000, false);

        if (this is Unit)
        {
            if (info is ExplosionInfo)
            {
                var consumable = (info as ExplosionInfo).consumable;
                Weapon weapon = consumable ? null : info.source is Human ? (info.source as Human).Inventory.Weapon : null;
                Singleton.GameEvents.OnEnemyMutilated(info.source, this as Unit, weapon, consumable);
            }
            else
            {
                Weapon weapon = info.source is Human ? (info.source as Human).Inventory.Weapon : null;
                Singleton.GameEvents.OnEnemyMutilated(info.source, this as Unit, weapon, null);
            }
        }

        ChangeState(State.Dead);
        Destroy(gameObject);
    }

    /// <summary>
    /// Spawns the ragdoll at the character's pose, copies momentum, bone poses and pierced
    /// projectiles, runs a hit-specific animator, then enters Dead and destroys the character.
    /// </summary>
    protected void CreateRagdoll(DamageInfo info)
    {
		var ragdoll = Scene.RagdollManager.Instantiate(RagdollPrefab);
        ragdoll.transform.position = gameObject.transform.position;
        ragdoll.transform.rotation = gameObject.transform.rotation;
		ragdoll.transform.parent = Scene.Groups.Ragdolls;

        Vector3 momentum = Vector3.zero;
        var agent = GetComponent<NavMeshAgent>();
        if (agent)
        {
            momentum = agent.velocity;
        }
        // Agent velocity is copied only above 2 units per second, at 75%: a velocity of 4 gives
        // each rigidbody 3.
        if (momentum.magnitude > 2f)
        {
		    var rigs = ragdoll.GetComponentsInChildren<Rigidbody>();
		    foreach (var rig in rigs)
		    {
			    rig.velocity = momentum * 0.75f;
		    }
        }

        if (!(this is Bomber))
        {
            SynchronizeHierarchy(transform, ragdoll.transform);
        }

        SynchronizePiercedProjectiles(ragdoll);

        OnCreateRagdoll(ragdoll);

        if (_shadow)
        {
            ReuseShadow(ragdoll, _shadow);
        }

        // Without damage info the body gets the small SuicideAnimator push; a dismemberment event
        // fires when at least one limb was cut.
        if (info != null)
        {
            int result = 0;
            if (info is HitInfo)
            {
                result = DamageAnimator(this, ragdoll, info as HitInfo, momentum.magnitude > 2f);
            }
            else if (info is ExplosionInfo)
            {
                result = ExplosionAnimator(this, ragdoll, info as ExplosionInfo);
            }
            if (result > 0 && this is Unit)
            {
                Singleton.GameEvents.OnEnemyDismemberment(info.source, this as Unit, info.source is Human ? (info.source as Human).Inventory.Weapon : null, null, true);
            }
        }
        else
        {
            SuicideAnimator(ragdoll);
        }

		ChangeState(State.Dead);
        Destroy(gameObject);
    }

    /// <summary>
    /// Chooses a leg reaction from the weapon, applies the hit momentum to the ragdoll body nearest
    /// the hit point, may cut a limb, and returns how many limbs it cut.
    /// </summary>
    private static int DamageAnimator(Character character, GameObject ragdoll, HitInfo info, bool deriveVelocity)
    {
        int dismemberedLimbsCount = 0;

        Weapon weapon = null;
        if (info.source is Human)
        {
            weapon = (info.source as Human).Inventory.Weapon;
        }

        float horizontalImpactChance = 0f;
        if (weapon)
        {
            if (weapon.IsMeleeWeapon() || weapon.IsLauncher())
            {
                horizontalImpactChance = 100f;
            }
            else if (weapon.IsFirearm())
            {
                switch (weapon.IsFirearm().Ammunition)
                {
                    case Weapon.AmmoType.SniperRifleCartridge:
                    case Weapon.AmmoType.ShotgunShell:
                    case Weapon.AmmoType.Bolt:
                        horizontalImpactChance = 100f;
                        break;

                    case Weapon.AmmoType.AssaultRifleCartridge:
                    case Weapon.AmmoType.MGCartridge:
                        horizontalImpactChance = 50f;
                        break;

                    default:
                        horizontalImpactChance = 25f;
                        break;
                }
            }
        }

        // A ragdoll already moving with the agent's momentum gets no leg kick.
        if (deriveVelocity)
        {
            horizontalImpactChance = 0;
        }

        if (Chance(horizontalImpactChance))
        {
            // Reverses the horizontal momentum and tilts it 45 degrees up: momentum (10,0,0) gives
            // about (-0.707,0.707,0). Thighs get 2 units per second and shins 4 along it.
            Vector3 flyDir = -info.momentum;
            flyDir.y = 0;
            flyDir.Normalize();
            flyDir.y = 1f;
            flyDir.Normalize();
            var upperLegL = ragdoll.FindChildInHierarchy("Bip01L_thigh_Bone");
            if (upperLegL)
            {
                upperLegL.rigidbody.velocity = 2 * flyDir;
            }
            var upperLegR = ragdoll.FindChildInHierarchy("Bip01R_thigh_Bone");
            if (upperLegR)
            {
                upperLegR.rigidbody.velocity = 2 * flyDir;
            }
            var lowerLegL = ragdoll.FindChildInHierarchy("Bip01L_leg_Bone");
            if (lowerLegL)
            {
                lowerLegL.rigidbody.velocity = 4 * flyDir;
            }
            var lowerLegR= ragdoll.FindChildInHierarchy("Bip01R_leg_Bone");
            if (lowerLegR)
            {
                lowerLegR.rigidbody.velocity = 4 * flyDir;
            }
        }
        else if (deriveVelocity)
        {
            var lowerLegL = ragdoll.FindChildInHierarchy("Bip01L_leg_Bone");
            var lowerLegR = ragdoll.FindChildInHierarchy("Bip01R_leg_Bone");
            if (lowerLegL)
            {
                lowerLegL.rigidbody.drag = UnityEngine.Random.Range(2f, 3f);
            }
            if (lowerLegR)
            {
                lowerLegR.rigidbody.drag = UnityEngine.Random.Range(2f, 3f);
            }
        }
        else
        {
            var lowerLegL = ragdoll.FindChildInHierarchy("Bip01L_leg_Bone");
            var lowerLegR = ragdoll.FindChildInHierarchy("Bip01R_leg_Bone");

            if (lowerLegL)
            {
                lowerLegL.rigidbody.drag = UnityEngine.Random.Range(2f, 3f);
            }
            if (lowerLegR)
            {
                lowerLegR.rigidbody.drag = UnityEngine.Random.Range(2f, 3f);
            }
            
            var jointL = lowerLegL ? lowerLegL.GetComponent<CharacterJoint>() : null;
            var jointR = lowerLegR ? lowerLegR.GetComponent<CharacterJoint>() : null;
            // Left shin with Chance(33), otherwise right with Chance(50), otherwise neither.
            var joint = Chance(33) ? jointL : Chance(50) ? jointR : null;
            if (joint)
            {
                var angle = Chance(50) ? -90 : -45;
                var limit = joint.lowTwistLimit;
                limit.limit = angle;
                joint.lowTwistLimit = limit;
            }
        }
        
		// Looks within 0.5 of the hit point on the ragdoll layer and keeps the closest collider
		// that has a rigidbody.
		var nearbyRigidbodies = Physics.OverlapSphere(info.hitPoint, 0.5f, 1 << Const.LayerRagdoll);
		var minDistance = float.MaxValue;
		Collider rig = null;
		foreach (var nearbyRigidbody in nearbyRigidbodies)
		{
		    if (!nearbyRigidbody.rigidbody)
		    {
                continue;
            }

            var curDistance = (info.hitPoint - nearbyRigidbody.gameObject.transform.position).sqrMagnitude;
			if (curDistance < minDistance)
			{
				minDistance = curDistance;
				rig = nearbyRigidbody;
			}
		}
		if (rig)
        {
            if (!rig.rigidbody.isKinematic)
            {
                rig.rigidbody.velocity += info.momentum / rig.rigidbody.mass;
            }
			var joint = rig.gameObject.GetComponent<CharacterJoint>();
			if (joint)
			{
			    joint.connectedBody.velocity += info.momentum / joint.connectedBody.mass;
			}
			// A mutilating hit cuts at the spine and raises a mutilation event, and that cut is
			// not counted in the return value; otherwise defragChance may cut the hit body.
			if (info.mutilated)
			{
                var dismemberment = ragdoll.GetComponent<Dismemberment>();
                if (dismemberment)
                {
                    dismemberment.Dismember(dismemberment.SpineBone);
                    if (character is Unit)
                    {
                        var mutilatingWeapon = info.source is Human ? (info.source as Human).Inventory.Weapon : null;
                        Singleton.GameEvents.OnEnemyMutilated(info.source, character as Unit, mutilatingWeapon, null);
                    }
                }
			}
			else if (Chance(info.defragChance))
			{
			    var dismemberment = ragdoll.GetComponent<Dismemberment>();
			    if (dismemberment)
			    {
		    	    dismemberment.Dismember(rig.rigidbody.gameObject);
		        	dismemberedLimbsCount++;
    			}
			}
		}

        // Distance to the camera, or 9999.9 with no scene camera, is passed to TimeControl.
        float distance = Scene.Exists() && Scene.Camera ? (character.transform.position - Scene.Camera.transform.position).magnitude : 9999.9f;
        Singleton.TimeControl.ThisIsSparta(distance);
        return dismemberedLimbsCount;
    }

    /// <summary>
    /// Pushes every body away from the epicenter and may cut each one off, and returns the count
    /// cut.
    /// </summary>
    private static int ExplosionAnimator(Character character, GameObject ragdoll, ExplosionInfo info)
    {
        int dismemberedLimbsCount = 0;

        var rigs = ragdoll.GetComponentsInChildren<Rigidbody>();
        foreach (var rig in rigs)
        {
            // translation

            Vector3 v = rig.collider.bounds.center - info.epicenter;  // world space
            Vector3 vhat = v.normalized;

            // With radius 5 and a body 2 away, the ratio 0.4 becomes 0.6 and then about 0.88; the
            // push weight is 0.22 level with the epicenter and 0.88 straight above, and turns
            // negative below it, which reverses the push.
            float weight = Mathf.Clamp(v.magnitude / info.radius, 0f, 1f);
            weight = 1f - weight;
            weight = Mathf.Pow(weight, 0.25f);
            weight = weight * 0.25f + weight * Vector3.Dot(vhat, Vector3.up) * 0.75f;

            if (!rig.isKinematic)
            {
                // The velocity is set outright rather than added, and kinematic bodies are left
                // alone.
                rig.velocity = vhat * (info.momentum.magnitude * weight / rig.mass);  // no more forces given to rigs!
            }

            // dismemberment
            weight = Mathf.Clamp(v.magnitude / info.radius, 0f, 1f);
            weight = Mathf.Pow(weight, 0.33f);
            var chanceToDismember = 1.00f * (1 - weight) + 0.01f * weight;
            if (UnityEngine.Random.Range(0f, 1f) <= chanceToDismember)
            {
                if (ragdoll.GetComponent<Dismemberment>())
                {
                    ragdoll.GetComponent<Dismemberment>().DismemberInstantly(rig.gameObject);
                    dismemberedLimbsCount++;
                }
            }
        }

        float distance = Scene.Exists() && Scene.Camera ? (character.transform.position - Scene.Camera.transform.position).magnitude : 9999.9f;
        Singleton.TimeControl.ThisIsSparta(distance);
        return dismemberedLimbsCount;
    }
    
    /// <summary>
    /// Each non-kinematic body gets 0.5 to 0.7 upward plus a RandomInCircle offset scaled 0.1 to
    /// 0.2.
    /// </summary>
    private static void SuicideAnimator(GameObject ragdoll)
    {
		var rigs = ragdoll.GetComponentsInChildren<Rigidbody>();
        foreach (var rig in rigs)
        {
            if (!rig.isKinematic)
            {
                rig.velocity = Vector3.up * Util.Range(0.5f, 0.7f) + Util.RandomInCircle() * Util.Range(0.1f, 0.2f);
            }
        }
    }

    /// <summary>
    /// Not while Appearing or already in Pain.
    /// </summary>
    protected virtual bool CanBePained(DamageInfo info)
    {
		return state != State.Appearing && state != State.Pain;
    }

    protected virtual bool CanBeStunned(DamageInfo info)
    {
        return info.stunned && CanBePained(info);
    }

    /// <summary>
    /// Shows the health bar for 3 s on real damage, plays a pain sound at most once per second, and
    /// may stun; the hit event reports info.damage, not actualDamage.
    /// </summary>
    protected virtual void OnHurt(DamageInfo info)
    {
        if (info.actualDamage > 0f)
        {
            showHealthTime = 3f;
        }

        if (_hitSoundsOnCharacter &&
            PainSound != null && PainSound.Length > 0 &&
            Util.DoRarely(this, "CHAR_PAIN", 1f))
        {
            SoundManager.PlayExclusive(PainSound[UnityEngine.Random.Range(0, PainSound.Length)], transform.position, 5f, 25f, false);
        }

        if (CanBeStunned(info))
        {
            // Returns to the current state afterwards; with no time added to nextStateDelay, such
            // as by PlayAnimationAndAddTime, Update goes back on the next frame.
            ChangeState(State.Pain, state, 0f);
        }

        if (this is Unit)
        {
            Singleton.GameEvents.OnEnemyHit(info.source, this as Unit, info.source is Human ? (info.source as Human).Inventory.Weapon : null, null, info.damage);
        }
    }

    /// <summary>
    /// Raises hit and kill events, and headshot ones for a head hit; then decides whether a ragdoll
    /// is wanted and enters Dying with Dead as the immediate next state. info may be null.
    /// </summary>
    protected virtual void OnDying(DamageInfo info)
    {
        showHealthTime = 0f;

        if (_hitSoundsOnCharacter && 
            DeathSound != null && DeathSound.Length > 0)
        {
            SoundManager.Play(DeathSound[UnityEngine.Random.Range(0, DeathSound.Length)], transform.position, 5f, 25f, false);
        }

        if (info != null)
        {
            if (this is Unit)
            {
                if (info is ExplosionInfo)
                {
                    var consumable = (info as ExplosionInfo).consumable;
                    Weapon weapon = consumable ? null : info.source is Human ? (info.source as Human).Inventory.Weapon : null;
                    Singleton.GameEvents.OnEnemyHit(info.source, this as Unit, weapon, consumable, info.damage);
                    Singleton.GameEvents.OnEnemyKill(info.source, this as Unit, weapon, consumable);
                }
                else
                {
                    Weapon weapon = info.source is Human ? (info.source as Human).Inventory.Weapon : null;
                    Singleton.GameEvents.OnEnemyHit(info.source, this as Unit, weapon, null, info.damage);
                    Singleton.GameEvents.OnEnemyKill(info.source, this as Unit, weapon, null);
                }

                if (info.hitZone == DamageInfo.HitZone.Head)
                {
                    OnHeadshot(info);
                    if (this is Unit)
                    {
                        Singleton.GameEvents.OnEnemyHeadshot(info.source, this as Unit, info.source is Human ? (info.source as Human).Inventory.Weapon : null, null);
                    }
                    if (Singleton.UI.Hud)
                    {
                        Singleton.UI.Hud.ShowNotifier(Strings.GetString("Headshot!"));
                    }
                }
            }

            // The rolls short-circuit, so ragdollChance is not rolled once defragChance succeeds.
            if (Chance(info.defragChance) ||
                Chance(info.ragdollChance) ||
                info.mutilated)
            {
                needRagdoll = true;
            }
        }

        lastDamageInfo = info;
        ChangeState(State.Dying, State.Dead, 0f);
    }

    /// <summary>
    /// Gives a cut-off limb the same texture variants as the body.
    /// </summary>
    protected virtual void OnDismember(GameObject limb)
	{
		ReplaceTextures(limb);
	}

	/// <summary>
	/// Turns only around the vertical axis, at most angularSpeed degrees per second.
	/// </summary>
	protected void RotateTo(Vector3 point, float angularSpeed)
	{
		var tp = point - transform.position;
		tp = ZeroY(tp);
        
        bool useUnityCharacterController = true;
        if (!useUnityCharacterController)
        {
            transform.rotation = Quaternion.LookRotation(tp);
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(tp), Time.deltaTime * angularSpeed);
        }
	}

	/// <summary>
	/// Pushes non-kinematic rigidbodies horizontally along the move direction with pushObjectForce;
	/// hits while moving mainly downward, with y below -0.3 as when landing on a crate, push
	/// nothing.
	/// </summary>
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		Rigidbody body = hit.collider.attachedRigidbody;
		if (!body || body.isKinematic)
        {
            return;
        }

		if (hit.moveDirection.y < -0.3f)
        {
            return;
        }
		
		Vector3 push = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);
		push *= pushObjectForce;
		
		body.AddForce(push);
	}
    
    /// <summary>
    /// Update restores visibility on the next frame.
    /// </summary>
    public void HideForOneFrame()
    {
        _hiddenForOneFrame = true;
        Hidden = true;
    }

	protected virtual void OnDrawGizmos()
	{
	    if (!Application.isPlaying)
	    {
	        return;
	    }
        // Tier 1 adds no suffix, so a tier 2 unit in Chasing with a 45.3% timer reads "Unit_t2:
        // Chasing (45%)".
        string text = string.Format("{0}{1}: {2}", GetType().Name, tier == 1 ? string.Empty : "_t" + tier, state.ToString());
        if (nextStateDelay > 0f)
        {
            text += string.Format(" ({0:00}%)", 100f * stateProgress);
        }
	    if (this is Bot)
	    {
	        text += string.Format(", {0}, {1}", (this as Bot).Mode_, (this as Bot).Status_);
	    }
        if (this is Unit && (this as Unit).Obstacled)
        {
            text += string.Format(" *");
        }
		Util.LabelInEditor(transform.position + transform.up * Height(), text);
	}
	
	/// <summary>
	/// Gap between the two surfaces: the center distance minus both radii, with the target radius
	/// taken from Character, then renderer bounds, then 0.1. At 5 apart with radii 0.5 and 0.4 it
	/// gives 4.1; overlaps give negative values.
	/// </summary>
	protected float GetIntermediateRange(GameObject target)
	{
		return (target.transform.position - transform.position).magnitude - Radius() - (target.GetComponent<Character>() ? target.GetComponent<Character>().Radius() : target.renderer ? target.renderer.bounds.extents.magnitude : 0.1f);
    }

    /// <summary>
    /// Collects every transform in the hierarchy that has a parent and is not named Point01.
    /// </summary>
    private void InitPiercingControllers()
    {
        if (this is Survivor)
        {
            return;
        }
        foreach (var child in GetComponentsInChildren<Transform>())
        {
            if (child.parent && child.name != "Point01")
            {
                piercingControlles.Add(child);
            }
        }
    }

    /// <summary>
    /// Sets each projectile's local scale to the inverse of its parent's world scale, so a parent
    /// scaled 2 gives 0.5 and the projectile keeps unit world size.
    /// </summary>
    private void MaintainPiercedProjectiles()
    {
        foreach (var projectile in piercedProjectiles)
        {
            var parentScale = projectile.transform.parent.lossyScale;
            Vector3 revertedScale = parentScale;
            revertedScale.x = 1 / revertedScale.x;
            revertedScale.y = 1 / revertedScale.y;
            revertedScale.z = 1 / revertedScale.z;
            projectile.transform.localScale = revertedScale;
        }
    }

    /// <summary>
    /// Reparents each projectile to the ragdoll bone with the same name, then clears the list so
    /// LateUpdate no longer scales them.
    /// </summary>
    private void SynchronizePiercedProjectiles(GameObject ragdoll)
    {
        foreach (var projectile in piercedProjectiles)
        {
            var ragdollParent = Util.FindChildInHierarchy(ragdoll, projectile.transform.parent.name);
            if (ragdollParent)
            {
                projectile.transform.parent = ragdollParent.transform;
            }
        }
        piercedProjectiles.Clear();
    }

    /// <summary>
    /// Attaches the projectile to the nearest piercing point by squared distance, earlier points
    /// winning ties, and snaps it to that point's origin rather than the hit point; returns false
    /// when there are none.
    /// </summary>
    public bool Pierce(GameObject projectile, Vector3 hitPoint)
    {
        Transform closest = null;
        foreach (var piercingController in piercingControlles)
        {
            if (closest)
            {
                if ((closest.position - hitPoint).sqrMagnitude <= (piercingController.position - hitPoint).sqrMagnitude)
                    continue;
            }
            closest = piercingController;
        }
        if (closest)
        {
            projectile.transform.position = closest.position;
            projectile.transform.parent = closest;
            piercedProjectiles.Add(projectile);
            return true;
        }
        return false;
    }
}

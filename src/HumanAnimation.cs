/*
 * Drives a humanoid's legacy Unity Animation component from the owner Human's movement and combat
 * state. Start sets layers, wrap modes and bone masks for every weapon's clip set, and SetWeapon
 * picks which of those clips the string fields name, using the weapon's animation prefix. Each
 * frame, Update cross-fades the locomotion, idle, strafe and shoot clips named by those fields.
 * LateUpdate then rotates the already posed spine for three effects: a learned orientation
 * correction, aiming at the owner's target, and short decaying lean reactions queued by
 * AnimateDamage. Awake must run before Start, because Start uses the bones Awake finds.
 */
using UnityEngine;

public class HumanAnimation : MonoBehaviourAndLog
{
    /// <summary>
    /// Ground speeds that one normal-speed playback of each locomotion clip matches. Update divides
    /// the measured speed by these to get the playback speed; for example, moving forward at 8
    /// gives a run speed of 8 / 4.0 = 2.
    /// </summary>
    private const float runAnimSpeed = 4.0f;
    private const float walkAnimSpeed = 1.42f;
    private const float slowInjuredWalkAnimSpeed = 0.67f;
    private const float fastInjuredWalkAnimSpeed = 2.4f;
    private const float strafeAnimSpeed = 1.0f;
    /// <summary>
    /// An owner whose baseSpeed is at or below 2.5 counts as injured. Such an owner uses the
    /// fast_injured_walk clip and never gets the run blend, whatever its speed.
    /// </summary>
    public const float crippledMaxBaseSpeed = 2.5f;
    /// <summary>
    /// Cross-fade time in seconds for the run, walk, idle, leg-idle and strafe blends in Update.
    /// </summary>
    private const float fadeLength = 0.3f;

    /// <summary>
    /// One queued damage lean. tilt is the direction the spine leans toward, phase runs from 0 up
    /// to π, and weight is sin(phase), later normalised against all active entries in LateUpdate.
    /// </summary>
    private struct PainActuator
    {
        public bool enabled;
        public Vector3 tilt;
        public float phase;
        public float weight;
    }

    /// <summary>
    /// Forward speed above which an uninjured owner blends the run clip instead of the walk clip.
    /// </summary>
    public float walkSpeed = 4.0f;
    /// <summary>
    /// Fade time for the shoot pose. IsReadyToShoot waits until this blend passes 0.99, so this
    /// value also sets how long firing takes to become possible.
    /// </summary>
    public float shootPrepareTimeSec = 0.5f;
    /// <summary>
    /// Read once in Awake to size the ring of pain actuators. AnimateDamage and LateUpdate also use
    /// it as the array length, so it should only be set before Awake.
    /// </summary>
    public int maxPainActuators = 8;

    private Human _owner;
    private Weapon _weapon; 
    private HumanWeapon _humanWeapon;
    /// <summary>
    /// Hides the inherited Component.animation property. Awake caches it once.
    /// </summary>
    private new Animation animation;

    private Transform _hip;
    private Transform _spine;
    private Transform _lineOfSight;
    /// <summary>
    /// Ramps from 0 to 1 at 2 per second while aiming is active, so the full aim correction arrives
    /// after 0.5 s. It drops straight back to 0 when aiming stops.
    /// </summary>
    private float _proceduralAimWeight = 0.0f;
    /// <summary>
    /// Running mean of the spine's measured turn (x) and tilt (y). It is sampled while the
    /// correction branch in LateUpdate is inactive, and the moving correction steers the spine back
    /// toward it.
    /// </summary>
    private Vector2 _tiltAndTurnOrtho = Vector2.zero;
    /// <summary>
    /// Smoothed aim angles that carry over between frames: x is the turn and y is the tilt.
    /// </summary>
    private Vector2 _tiltAndTurn = Vector2.zero;
    private PainActuator[] _painActuators;
    /// <summary>
    /// Write position in the pain-actuator ring. It wraps to 0 at maxPainActuators.
    /// </summary>
    private int _nextPainActuatorId = 0;
    /// <summary>
    /// Count of enabled pain actuators. LateUpdate skips all pain work when it is 0.
    /// </summary>
    private int _numActivePainActuators = 0;
    private bool _orthopedistEnabled = false;
    /// <summary>
    /// Number of samples averaged into _tiltAndTurnOrtho. Sampling stops at 8, and the moving
    /// correction needs at least 1 sample.
    /// </summary>
    private int _tiltAndTurnOrthoStep = 0;
    private bool _aimingEnabled = false;

    /// <summary>
    /// Clip names used until SetWeapon replaces them. SetWeapon never changes _leg_idle.
    /// </summary>
    private string _run = "carbine_run";
    private string _walk = "carbine_walk";
    private string _idle = "carbine_idle";
    private string _leg_idle = "leg_idle";
    private string _shoot = "carbine_shoot";
    private string _draw = "carbine_draw";
    private string _reload = "carbine_reload";
    /// <summary>
    /// These three stay empty except for a multi-pellet "shotgun" firearm. For that weapon,
    /// SetWeapon fills them and empties _reload.
    /// </summary>
    private string _reloadStart = string.Empty;
    private string _reloadCycle = string.Empty;
    private string _reloadEnd = string.Empty;

    /// <summary>
    /// Clip names to play in order for one reload. A multi-pellet "shotgun" firearm gets a start
    /// clip, one loop per shell to load and an end clip. Example: clip size 8, 3 loaded, 2 in
    /// backpack gives numCycles 5, clamped to 2, so the result is [start, loop, loop, end]. A full
    /// clip gives [start, end]. Every other case returns just _reload.
    /// </summary>
    public string[] ReloadingSequence
    {
        get
        {
            string[] simpleRes = new string[] { _reload };
            
            if (_weapon)
            {
                var fa = _weapon as Firearm;
                if (fa && fa.NumPellets > 1 && fa.AnimationPrefix == "shotgun")
                {
                    int numCycles = fa.GetAmmoClipSize() - fa.GetAmmoInClip();

                    // A negative backpack count is not used as a limit, so the cycle count stays
                    // at the free room in the clip.
                    if (fa.GetAmmoInBackpack() >= 0)
                    {
                        numCycles = numCycles > fa.GetAmmoInBackpack() ?
                            fa.GetAmmoInBackpack() : numCycles;
                    }

                    // The two extra slots hold the start clip at index 0 and the end clip at the
                    // last index.
                    string[] res = new string[2 + numCycles];
                    res[0] = _reloadStart;
                    for (int i = 0; i < numCycles; i++)
                    {
                        res[i + 1] = _reloadCycle;
                    }
                    res[res.Length - 1] = _reloadEnd;

                    return res;
                }
                else
                {
                    return simpleRes;
                }
            }
            else
            {
                return simpleRes;
            }
        }
    }

    /// <summary>
    /// Caches the owner components and three rig bones by fixed path. The spine and line_of_sight
    /// lookups may come back null and are stored as null, while the hip lookup's transform is taken
    /// directly.
    /// </summary>
    private void Awake()
    {
        this.LogTo("Char.Human.HumanAnimation");
        _owner = GetComponent<Human>();
        _humanWeapon = GetComponent<HumanWeapon>();
        animation = base.animation;
        _weapon = null;
        // The array length is fixed here from maxPainActuators' current value.
        _painActuators = new PainActuator[maxPainActuators];

        _hip = Util.QuickFindChild(this, "Bip01hip_Bone").transform;
        GameObject go = Util.QuickFindChild(this, "Bip01hip_Bone/Bip01spine_Bone");
        _spine = go ? go.transform : null;
        go = Util.QuickFindChild(this, "Bip01hip_Bone/Bip01spine_Bone/Bip01chest_Bone/line_of_sight");
        _lineOfSight = go ? go.transform : null;
    }

	// Use this for initialization
	private void Start ()
    {
        // Looping is the default for every clip that is not given another wrap mode below.
        animation.wrapMode = WrapMode.Loop;

        // default loop animations
        {
            // Layer -1 puts the full-body looping clips beneath the layer 0 melee leg clips and
            // the layer 1/2 upper-body clips. Higher layers take their weight first wherever they
            // are blended in.
            animation["carbine_run"].layer = -1;
            animation["carbine_walk"].layer = -1;
            animation["sawn_shotgun_run"].layer = -1;
            animation["sawn_shotgun_walk"].layer = -1;
            animation["Arbalest_run"].layer = -1;
            animation["Arbalest_walk"].layer = -1;
            animation["pistols_run"].layer = -1;
            animation["pistols_walk"].layer = -1;
            animation["machinegun_walk"].layer = -1;
            animation["machinegun_run"].layer = -1;
            animation["strafe_right"].layer = -1;
            animation["strafe_left"].layer = -1;
            animation["carbine_idle"].layer = -1;
            animation["sawn_shotgun_idle"].layer = -1;
            animation["Arbalest_idle"].layer = -1;
            animation["pistols_idle"].layer = -1;
            animation["machinegun_idle"].layer = -1;
            animation["fast_injured_walk"].layer = -1;
            animation["rpg_walk"].layer = -1;
            animation["rpg_run"].layer = -1;
            animation["rpg_idle"].layer = -1;
            animation["melee_walk"].layer = -1;
            animation["melee_run"].layer = -1;
            animation["melee_idle"].layer = -1;
            animation["leg_idle"].layer = -1;

            // leg_idle is restricted to the hip itself (non-recursive) and both whole thighs. It
            // therefore poses only the legs and can stay under the shoot pose when Update fades
            // the full idle out.
            animation["leg_idle"].AddMixingTransform(_hip, false);
            animation["leg_idle"].AddMixingTransform(
                transform.Find("Bip01hip_Bone/Bip01L_thigh_Bone"));
            animation["leg_idle"].AddMixingTransform(
                transform.Find("Bip01hip_Bone/Bip01R_thigh_Bone"));
        }

        // single shot animations
        {
            // Draw, death and stand-up clips play once instead of looping.
            animation["carbine_draw"].wrapMode = WrapMode.Once;
            animation["sawn_shotgun_draw"].layer = -1;
            animation["pistols_draw"].wrapMode = WrapMode.Once;
            animation["machinegun_draw"].wrapMode = WrapMode.Once;
            animation["death"].wrapMode = WrapMode.Once;
            animation["stand_up"].wrapMode = WrapMode.Once;
        }

        // single, multi-layer animations
        {
            // Each weapon's shoot, reload and draw clips sit on layer 1 and are masked to the
            // spine and its children, so the upper body plays over the locomotion legs. A shoot
            // clip with speed 0 stays frozen until SetWeapon gives firearms a rate-based speed.
            // ClampForever holds the last frame after OnWeaponShot rewinds and replays it.
            animation["carbine_shoot"].layer = 1;
            animation["carbine_shoot"].wrapMode = WrapMode.ClampForever;
            animation["carbine_shoot"].speed = 0.0f;
            animation["carbine_shoot"].AddMixingTransform(_spine); 
            animation["carbine_reload"].layer = 1;
            animation["carbine_reload"].wrapMode = WrapMode.Once;
            animation["carbine_reload"].speed = 1.0f;
            animation["carbine_reload"].AddMixingTransform(_spine); 
            animation["carbine_draw"].layer = 1;
            animation["carbine_draw"].wrapMode = WrapMode.Once;
            animation["carbine_draw"].speed = 1.0f;
            animation["carbine_draw"].AddMixingTransform(_spine); 

            animation["sawn_shotgun_shoot"].layer = 1;
            animation["sawn_shotgun_shoot"].wrapMode = WrapMode.ClampForever;
            animation["sawn_shotgun_shoot"].speed = 0.0f;
            animation["sawn_shotgun_shoot"].AddMixingTransform(_spine); 
            animation["sawn_shotgun_reload"].layer = 1;
            animation["sawn_shotgun_reload"].wrapMode = WrapMode.Once;
            animation["sawn_shotgun_reload"].speed = 1.0f;
            animation["sawn_shotgun_reload"].AddMixingTransform(_spine); 
            animation["sawn_shotgun_draw"].layer = 1;
            animation["sawn_shotgun_draw"].wrapMode = WrapMode.Once;
            animation["sawn_shotgun_draw"].speed = 1.0f;
            animation["sawn_shotgun_draw"].AddMixingTransform(_spine); 

            // The Arbalest, rpg, launcher and shotgun shoot clips run at speed 1 from the start,
            // unlike the speed-0 shoot clips of the other sets.
            animation["Arbalest_shoot"].layer = 1;
            animation["Arbalest_shoot"].wrapMode = WrapMode.ClampForever;
            animation["Arbalest_shoot"].speed = 1.0f;
            animation["Arbalest_shoot"].AddMixingTransform(_spine); 
            animation["Arbalest_reload"].layer = 1;
            animation["Arbalest_reload"].wrapMode = WrapMode.Once;
            animation["Arbalest_reload"].speed = 1.0f;
            animation["Arbalest_reload"].AddMixingTransform(_spine); 
            animation["Arbalest_draw"].layer = 1;
            animation["Arbalest_draw"].wrapMode = WrapMode.Once;
            animation["Arbalest_draw"].speed = 1.0f;
            animation["Arbalest_draw"].AddMixingTransform(_spine); 

            animation["machinegun_shoot"].layer = 1;
            animation["machinegun_shoot"].wrapMode = WrapMode.ClampForever;
            animation["machinegun_shoot"].speed = 0.0f;
            animation["machinegun_shoot"].AddMixingTransform(_spine); 
            animation["machinegun_reload"].layer = 1;
            animation["machinegun_reload"].wrapMode = WrapMode.Once;
            animation["machinegun_reload"].speed = 1.0f;
            animation["machinegun_reload"].AddMixingTransform(_spine); 
            animation["machinegun_draw"].layer = 1;
            animation["machinegun_draw"].wrapMode = WrapMode.Once;
            animation["machinegun_draw"].speed = 1.0f;
            animation["machinegun_draw"].AddMixingTransform(_spine); 

            animation["pistols_shoot"].layer = 1;
            animation["pistols_shoot"].wrapMode = WrapMode.ClampForever;
            animation["pistols_shoot"].speed = 0.0f;
            animation["pistols_shoot"].AddMixingTransform(_spine); 
            animation["pistols_reload"].layer = 1;
            animation["pistols_reload"].wrapMode = WrapMode.Once;
            animation["pistols_reload"].speed = 1.0f;
            animation["pistols_reload"].AddMixingTransform(_spine); 
            animation["pistols_draw"].layer = 1;
            animation["pistols_draw"].wrapMode = WrapMode.Once;
            animation["pistols_draw"].speed = 1.0f;
            animation["pistols_draw"].AddMixingTransform(_spine); 

            animation["ams_shoot"].layer = 1;
            animation["ams_shoot"].wrapMode = WrapMode.ClampForever;
            animation["ams_shoot"].speed = 0.0f;
            animation["ams_shoot"].AddMixingTransform(_spine); 
            animation["ams_reload"].layer = 1;
            animation["ams_reload"].wrapMode = WrapMode.Once;
            animation["ams_reload"].speed = 1.0f;
            animation["ams_reload"].AddMixingTransform(_spine); 
            animation["ams_draw"].layer = 1;
            animation["ams_draw"].wrapMode = WrapMode.Once;
            animation["ams_draw"].speed = 1.0f;
            animation["ams_draw"].AddMixingTransform(_spine); 

            animation["bolt_rifle_shoot"].layer = 1;
            animation["bolt_rifle_shoot"].wrapMode = WrapMode.ClampForever;
            animation["bolt_rifle_shoot"].speed = 0.0f;
            animation["bolt_rifle_shoot"].AddMixingTransform(_spine); 
            animation["bolt_rifle_reload"].layer = 1;
            animation["bolt_rifle_reload"].wrapMode = WrapMode.Once;
            animation["bolt_rifle_reload"].speed = 1.0f;
            animation["bolt_rifle_reload"].AddMixingTransform(_spine); 
            animation["bolt_rifle_draw"].layer = 1;
            animation["bolt_rifle_draw"].wrapMode = WrapMode.Once;
            animation["bolt_rifle_draw"].speed = 1.0f;
            animation["bolt_rifle_draw"].AddMixingTransform(_spine); 

            animation["rpg_draw"].layer = 1;
            animation["rpg_draw"].wrapMode = WrapMode.Once;
            animation["rpg_draw"].speed = 1.0f;
            animation["rpg_draw"].AddMixingTransform(_spine); 
            animation["rpg_shoot"].layer = 1;
            animation["rpg_shoot"].wrapMode = WrapMode.ClampForever;
            animation["rpg_shoot"].speed = 1.0f;
            animation["rpg_shoot"].AddMixingTransform(_spine); 
            animation["rpg_reload"].layer = 1;
            animation["rpg_reload"].wrapMode = WrapMode.Once;
            animation["rpg_reload"].speed = 1.0f;
            animation["rpg_reload"].AddMixingTransform(_spine); 

            // Launcher clips are optional and are set up only when the rig has launcher_draw.
            // Every other clip here is indexed without a presence check.
            if (animation.GetClip("launcher_draw"))
            {
                animation["launcher_draw"].layer = 1;
                animation["launcher_draw"].wrapMode = WrapMode.Once;
                animation["launcher_draw"].speed = 1.0f;
                animation["launcher_draw"].AddMixingTransform(_spine); 
                animation["launcher_shoot"].layer = 1;
                animation["launcher_shoot"].wrapMode = WrapMode.ClampForever;
                animation["launcher_shoot"].speed = 1.0f;
                animation["launcher_shoot"].AddMixingTransform(_spine);
                animation["launcher_reload"].layer = 1;
                animation["launcher_reload"].wrapMode = WrapMode.Once;
                animation["launcher_reload"].speed = 1.0f;
                animation["launcher_reload"].AddMixingTransform(_spine); 
            }

            animation["shotgun_draw"].layer = 1;
            animation["shotgun_draw"].wrapMode = WrapMode.Once;
            animation["shotgun_draw"].speed = 1.0f;
            animation["shotgun_draw"].AddMixingTransform(_spine); 
            animation["shotgun_shoot"].layer = 1;
            animation["shotgun_shoot"].wrapMode = WrapMode.ClampForever;
            animation["shotgun_shoot"].speed = 1.0f;
            animation["shotgun_shoot"].AddMixingTransform(_spine);
            // The shotgun reload start and loop clips hold their last frame, and only the end clip
            // plays once, matching the start/loop/end order that ReloadingSequence returns.
            animation["shotgun_reload_start"].layer = 1;
            animation["shotgun_reload_start"].wrapMode = WrapMode.ClampForever;
            animation["shotgun_reload_start"].speed = 1.0f;
            animation["shotgun_reload_start"].AddMixingTransform(_spine); 
            animation["shotgun_reload_loop"].layer = 1;
            animation["shotgun_reload_loop"].wrapMode = WrapMode.ClampForever;
            animation["shotgun_reload_loop"].speed = 1.0f;
            animation["shotgun_reload_loop"].AddMixingTransform(_spine);
            animation["shotgun_reload_end"].layer = 1;
            animation["shotgun_reload_end"].wrapMode = WrapMode.Once;
            animation["shotgun_reload_end"].speed = 1.0f;
            animation["shotgun_reload_end"].AddMixingTransform(_spine); 

            animation["throw"].layer = 1;
            animation["throw"].wrapMode = WrapMode.Once;
            animation["throw"].speed = 1.0f;
            animation["throw"].AddMixingTransform(_spine); 

            animation["melee_draw"].layer = 1;
            animation["melee_draw"].wrapMode = WrapMode.Once;
            animation["melee_draw"].speed = 1.0f;
            animation["melee_draw"].AddMixingTransform(_spine); 
            // Melee and chainsaw attacks use layer 2, above draw and shoot, masked to the spine.
            // Each matching _leg clip sits on layer 0 with no mask, so it drives the whole body
            // beneath the higher layers.
            animation["melee_attack1"].layer = 2;
            animation["melee_attack1"].wrapMode = WrapMode.ClampForever;
            animation["melee_attack1"].speed = 1f;
            animation["melee_attack1"].AddMixingTransform(_spine); 
            animation["melee_attack1_leg"].layer = 0;
            animation["melee_attack1_leg"].wrapMode = WrapMode.Once;
            animation["melee_attack1_leg"].speed = 1f;
            animation["melee_attack2"].layer = 2;
            animation["melee_attack2"].wrapMode = WrapMode.ClampForever;
            animation["melee_attack2"].speed = 1f;
            animation["melee_attack2"].AddMixingTransform(_spine); 
            animation["melee_attack2_leg"].layer = 0;
            animation["melee_attack2_leg"].wrapMode = WrapMode.Once;
            animation["melee_attack2_leg"].speed = 1f;
            animation["melee_attack3"].layer = 2;
            animation["melee_attack3"].wrapMode = WrapMode.ClampForever;
            animation["melee_attack3"].speed = 1f;
            animation["melee_attack3"].AddMixingTransform(_spine); 
            animation["melee_attack3_leg"].layer = 0;
            animation["melee_attack3_leg"].wrapMode = WrapMode.Once;
            animation["melee_attack3_leg"].speed = 1f;

            animation["chainsaw_draw"].layer = 1;
            animation["chainsaw_draw"].wrapMode = WrapMode.Once;
            animation["chainsaw_draw"].speed = 1.0f;
            animation["chainsaw_draw"].AddMixingTransform(_spine); 
            animation["chainsaw_attack"].layer = 2;
            animation["chainsaw_attack"].wrapMode = WrapMode.ClampForever;
            animation["chainsaw_attack"].speed = 1f;
            animation["chainsaw_attack"].AddMixingTransform(_spine); 
            animation["chainsaw_attack_leg"].layer = 0;
            animation["chainsaw_attack_leg"].wrapMode = WrapMode.Once;
            animation["chainsaw_attack_leg"].speed = 1f;
            animation["chainsaw_attack2"].layer = 2;
            // Unlike the other attack clips, chainsaw_attack2 loops on its upper-body layer.
            animation["chainsaw_attack2"].wrapMode = WrapMode.Loop;
            animation["chainsaw_attack2"].speed = 1f;
            animation["chainsaw_attack2"].AddMixingTransform(_spine); 
            animation["chainsaw_attack2_leg"].layer = 0;
            animation["chainsaw_attack2_leg"].wrapMode = WrapMode.Once;
            animation["chainsaw_attack2_leg"].speed = 1f;
        }

        // Keeps all layer -1 clips in step by normalised time, so walk, run and strafe blends stay
        // in phase. Stop then leaves everything at rest until Update's blends fade clips in.
        animation.SyncLayer(-1);
        animation.Stop();
    }

    /// <summary>
    /// Drops the clips named by the current fields to weight 0 with no fade. SetWeapon calls it
    /// before renaming those fields, because Update only blends the newly named clips and would
    /// otherwise leave old ones at their last weight. The presence checks cover names such as "run"
    /// or "idle" that may not exist on the rig.
    /// </summary>
    private void ResetWeaponAnimation()
    {
        if (animation[_run])
        {
            animation.Blend(_run, 0.0f, 0.0f);
        }
        if (animation[_walk])
        {
            animation.Blend(_walk, 0.0f, 0.0f);
        }
        if (animation[_idle])
        {
            animation.Blend(_idle, 0.0f, 0.0f);
        }
        if (animation[_leg_idle])
        {
            animation.Blend(_leg_idle, 0.0f, 0.0f);
        }
        if (animation[_shoot])
        {
            animation.Blend(_shoot, 0.0f, 0.0f);
        }
        if (animation[_draw])
        {
            animation.Blend(_draw, 0.0f, 0.0f);
        }
        if (_weapon)
        {
            _weapon.ResetAnimations();
        }
    }

	// Update is called once per frame
	private void Update ()
    {
        // While external animation is disallowed or the game is paused, blend targets stay as last
        // set.
        if (!_owner.AllowExternalAnimation() || TimeControl.IsPaused())
        {
            return;
        }

        Weapon.OperationType op = Weapon.OperationType.OneHanded;
        if (_weapon)
        {
            op = _weapon.Operation;
        }

        float speed = _owner.Speed;
        Vector3 dir = _owner.Direction;

        // Treats near-zero speeds as standing still, so tiny drift does not fade idle out.
        if (Mathf.Abs(speed) < 0.01f)
        {
            speed = 0.0f;
        }

        // Splits the owner's velocity into forward and sideways parts relative to facing. Example:
        // speed 4 heading 45° to the front-right gives forward ≈ 2.83 and right ≈ 2.83.
        float forwardSpeed = Vector3.Dot(dir, transform.forward) * speed;
        float absForwardSpeed = Mathf.Abs(forwardSpeed);

        float rightSpeed = Vector3.Dot(dir, transform.right) * speed;
        float absRightSpeed = Mathf.Abs(rightSpeed);

        // When sideways motion dominates, run/walk weight is scaled by forward/sideways; for
        // example, forward 1 and right 3 gives 1/3. The division only happens when the divisor is
        // strictly larger than another non-negative value, so it is never zero.
        float strafeWeightMod = 1.0f;
        if (absForwardSpeed < absRightSpeed)
        {
            strafeWeightMod = absForwardSpeed / absRightSpeed;
        }

        // The mirror case: strafe weight is scaled by sideways/forward when forward motion
        // dominates.
        float runWalkWeightMod = 1.0f;
        if (absRightSpeed < absForwardSpeed)
        {
            runWalkWeightMod = absRightSpeed / absForwardSpeed;
        }

        // Only forward motion counts as moving for run and walk, so pure sideways motion gives
        // both clips weight 0 and leaves the strafe clips alone.
        bool man_is_moving = (absForwardSpeed > 0.0f);
        bool man_is_injured = _owner.baseSpeed <= crippledMaxBaseSpeed;
        bool man_is_running = (absForwardSpeed > walkSpeed) && !man_is_injured;
        // Zero forward speed counts as forward for choosing the strafe clip's direction.
        bool forward_fwd = (forwardSpeed >= 0.0f);
        bool right_fwd = (rightSpeed > 0);
        bool man_is_strafing = (absRightSpeed > 0.0f);

        // The target shoot weight is 0 or 1. The Blend fade over shootPrepareTimeSec turns it into
        // a gradual raise of the weapon.
        float shoot_weight = ((_owner.WantToShoot || _owner.IsInDanger) &&
            !man_is_running && _weapon && !_weapon.IsMelee()) ? 1.0f : 0.0f;

        string walk_name = man_is_injured ? "fast_injured_walk" : _walk;
        float inv_walk_speed = man_is_injured ? fastInjuredWalkAnimSpeed : walkAnimSpeed;

        {   // animation
            // Run and walk are mutually exclusive. Playback speed keeps the sign of forwardSpeed,
            // so moving backward plays the clip in reverse.
            float _weight = man_is_moving && man_is_running ? 1.0f * strafeWeightMod : 0.0f;
            animation.Blend(_run, _weight, fadeLength);
            animation[_run].speed = forwardSpeed / runAnimSpeed;
            _weight = man_is_moving && !man_is_running ? 1.0f * strafeWeightMod : 0.0f;
            animation.Blend(walk_name, _weight, fadeLength);
            animation[walk_name].speed = forwardSpeed / inv_walk_speed;
            // Idle gets full weight only when speed is not positive, meaning fully still.
            _weight = speed > 0.0f ? 0.0f : 1.0f;
            float _leg_weight = 0.0f;
            {
                // Both branches give leg_idle the shoot weight when standing. Reloading removes
                // idle entirely, while aiming only scales idle by (1 − shoot weight), so the legs
                // stay posed under the raised weapon.
                if (_owner.IsReloading)
                {
                    _weight = 0.0f;
                    _leg_weight = speed > 0.0f ? 0.0f : shoot_weight;
                }
                else
                {
                    _weight *= 1.0f - shoot_weight;
                    _leg_weight = speed > 0.0f ? 0.0f : shoot_weight;
                }
            }
            animation.Blend(_idle, _weight, fadeLength);
            animation.Blend(_leg_idle, _leg_weight, fadeLength);

            // The strafe clip is chosen by the combined signs: right-and-forward or
            // left-and-backward picks strafe_right, and the other two combinations pick
            // strafe_left. With backward motion the clip runs reversed; for example, forward −1
            // and right −2 selects strafe_right at speed 2 / 1 × −1 = −2.
            _weight =
                (man_is_strafing && ((right_fwd && forward_fwd) || ((!right_fwd && !forward_fwd)))) ?
                1.0f * runWalkWeightMod : 0.0f;
            animation.Blend("strafe_right", _weight, fadeLength);
            animation["strafe_right"].speed = absRightSpeed / strafeAnimSpeed * (forward_fwd ? 1.0f : -1.0f);

            _weight =
                (man_is_strafing && ((!right_fwd && forward_fwd) || (right_fwd && !forward_fwd))) ?
                1.0f * runWalkWeightMod : 0.0f;
            animation.Blend("strafe_left", _weight, fadeLength);
            animation["strafe_left"].speed = absRightSpeed / strafeAnimSpeed * (forward_fwd ? 1.0f : -1.0f);

            // Only ranged weapons blend the shoot pose, and it fades to 0 during a reload.
            if (_weapon && !_weapon.IsMelee())
            {
                animation.Blend(_shoot, !_owner.IsReloading ? shoot_weight : 0.0f, shootPrepareTimeSec);
            }
        }
	}

    /// <summary>
    /// Runs after animation has sampled this frame's pose, so the spine rotations here stack on top
    /// of it. The order is correction, then aim, then pain lean.
    /// </summary>
    private void LateUpdate()
    {
        if (!animation.isPlaying || TimeControl.IsPaused())
        {
            return;
        }

        // Smoothing fraction per frame is 1 / inv_smooth_coef. Standing still it is 4·dt, about
        // 0.067 at 60 fps. While moving the coefficient is 1, so the aim angles jump straight to
        // their target.
        float inv_smooth_coef = 0.25f / Time.deltaTime;
        if (_owner.Speed > 0.01f)
            inv_smooth_coef = 1.0f;

        // While moving with a ranged weapon and at least one sample taken, this measures the
        // spine's current turn and tilt. It then rotates the spine by the difference from the
        // stored average, which brings the measured angles back to what was averaged at other
        // times.
        if (_orthopedistEnabled && _owner.Speed > 0.01f &&
           _tiltAndTurnOrthoStep > 0 && _weapon && !_weapon.IsMelee())
        {
            // procedural tilt and turn prevoid by ortho step
            Vector3 _forward_ = _spine.forward.normalized;
            // The spine's right and up are taken negated. The same flipped axes are used by the
            // aim and pain code below, so all angles share one sign convention.
            Vector3 _right_ = (_spine.right * -1.0f).normalized;
            Vector3 _up_ = (_spine.up * -1.0f).normalized;
            Vector3 _p_forward_ = _spine.parent.forward.normalized;
            Vector3 _p_right_ = (_spine.parent.right * -1.0f).normalized;
            Vector3 _p_up_ = (_spine.parent.up * -1.0f).normalized;
            _p_forward_ = _spine.parent.parent.right.normalized;
            _p_right_ = _spine.parent.parent.up.normalized;
            _p_up_ = _spine.parent.parent.forward.normalized;

            // O and P are the grandparent bone's up axis projected into the spine's right-forward
            // and up-right planes. Each is measured from the spine's right axis by GetAngle.
            Vector3 O = _right_ * Vector3.Dot(_right_, _p_right_) +
                        _forward_ * Vector3.Dot(_forward_, _p_right_);
            Vector3 P = _up_ * Vector3.Dot(_up_, _p_right_) +
                        _right_ * Vector3.Dot(_right_, _p_right_);
            O.Normalize();
            P.Normalize();

            Vector2 vec2 = Vector2.zero;
            vec2.x = Firearm.GetAngle(O, _right_, _up_);             // around up
            vec2.y = Firearm.GetAngle(P, _right_, _forward_);        // around forward
            Vector2 vec2_o = vec2 - _tiltAndTurnOrtho;
            _spine.Rotate(_up_, -vec2_o.x, Space.World);
            _spine.Rotate(_forward_, -vec2_o.y, Space.World);
        } 
        else if (_orthopedistEnabled && _tiltAndTurnOrthoStep < 8)
        {
            // remember procedural tilt and turn for avoid it in future
            Vector3 _forward_ = _spine.forward.normalized;
            Vector3 _right_ = (_spine.right * -1.0f).normalized;
            Vector3 _up_ = (_spine.up * -1.0f).normalized;
            Vector3 _p_forward_ = _spine.parent.forward.normalized;
            Vector3 _p_right_ = (_spine.parent.right * -1.0f).normalized;
            Vector3 _p_up_ = (_spine.parent.up * -1.0f).normalized;
            _p_forward_ = _spine.parent.parent.right.normalized;
            _p_right_ = _spine.parent.parent.up.normalized;
            _p_up_ = _spine.parent.parent.forward.normalized;

            Vector3 O = _right_ * Vector3.Dot(_right_, _p_right_) +
                        _forward_ * Vector3.Dot(_forward_, _p_right_);
            Vector3 P = _up_ * Vector3.Dot(_up_, _p_right_) +
                        _right_ * Vector3.Dot(_right_, _p_right_);
            O.Normalize();
            P.Normalize();

            Vector2 vec2 = Vector2.zero;
            vec2.x = Firearm.GetAngle(O, _right_, _up_);             // around up
            vec2.y = Firearm.GetAngle(P, _right_, _forward_);        // around forward

            // Incremental mean: sample n sets mean = ((n − 1)·mean + sample) / n. Example: samples
            // 10 then 20 give 10, then (10 + 20) / 2 = 15. Nothing in this class resets the step,
            // so after 8 samples the reference stays fixed.
            ++_tiltAndTurnOrthoStep;
            if (_tiltAndTurnOrthoStep > 1)
            {
                _tiltAndTurnOrtho = ((float)(_tiltAndTurnOrthoStep - 1) * _tiltAndTurnOrtho + vec2) / (float)_tiltAndTurnOrthoStep;
            }
            else
            {
                _tiltAndTurnOrtho = vec2;
            }
        }

        // Aiming applies only when it is enabled, the owner wants to shoot or is in danger, no
        // reload is in progress and the weapon is ranged. Any other case zeroes the weight and
        // smoothed angles, so the next aim eases in from scratch.
        if (_aimingEnabled)
        {
            // procedural aiming
            if ((_owner.WantToShoot || _owner.IsInDanger) && !_owner.IsReloading && _weapon && !_weapon.IsMelee())
            {
                Vector3 _position_ = _spine.position;
                Vector3 _forward_ = _spine.forward.normalized;
                Vector3 _right_ = (_spine.right * -1.0f).normalized;
                Vector3 _up_ = (_spine.up * -1.0f).normalized;

                // The target direction is measured from the first barrel, not from the spine.
                Transform barrel = _humanWeapon.GetBarrel(0);
                Vector3 shootTo = _owner.ShootingTo - barrel.position;
                Vector3 shootTo_n = shootTo.normalized;

                // With a line_of_sight bone, the angles are measured in that bone's frame, using
                // its −up as the aiming ray. Otherwise the spine's own flipped axes are used.
                if (_lineOfSight)
                {
                    Vector3 _ray_right_ = _lineOfSight.right.normalized;
                    Vector3 _ray_forward_ = _lineOfSight.forward.normalized;
                    Vector3 _ray_up_ = -_lineOfSight.up.normalized;
                    Vector3 _ray_position_ = _lineOfSight.position;

                    // The cosine between target and ray, clamped at 0, removes the correction for
                    // targets 90° or more off the ray. It scales the angle both before smoothing
                    // and again in Rotate, so at 60° off the settled correction is 0.5 × 0.5 =
                    // 0.25 of the angle.
                    float ray_dot_weight = Vector3.Dot(shootTo_n, _ray_up_);
                    ray_dot_weight = ray_dot_weight < 0.0f ? 0.0f : ray_dot_weight;
                    Vector3 PP = _ray_right_ * Vector3.Dot(_ray_right_, shootTo_n) +
                                 _ray_up_ * Vector3.Dot(_ray_up_, shootTo_n);
                    PP.Normalize();
                    float procedAngle = Firearm.GetAngle(PP, _ray_up_, _ray_forward_) * ray_dot_weight;
                    // Exponential smoothing: the new value is old·(1 − f) + target·f, with f = 1 /
                    // inv_smooth_coef.
                    _tiltAndTurn.y = _tiltAndTurn.y * (1.0f - 1.0f / inv_smooth_coef) + procedAngle * (1.0f / inv_smooth_coef);
                    procedAngle = _tiltAndTurn.y;
                    _spine.Rotate(_right_, -procedAngle * _proceduralAimWeight * ray_dot_weight, Space.World); // tilt

                    // The axes are read again because the tilt just rotated the spine, and the
                    // turn must be measured and applied about its new forward axis.
                    _position_ = _spine.position;
                    _forward_ = _spine.forward.normalized;
                    _right_ = (_spine.right * -1.0f).normalized;
                    _up_ = (_spine.up * -1.0f).normalized;
                    PP = _ray_forward_ * Vector3.Dot(_ray_forward_, shootTo_n) +
                         _ray_up_ * Vector3.Dot(_ray_up_, shootTo_n);
                    PP.Normalize();
                    procedAngle = Firearm.GetAngle(PP, _ray_up_, _ray_right_) * ray_dot_weight;
                    _tiltAndTurn.x = _tiltAndTurn.x * (1.0f - 1.0f / inv_smooth_coef) + procedAngle * (1.0f / inv_smooth_coef);
                    procedAngle = _tiltAndTurn.x;
                    _spine.Rotate(_forward_, -procedAngle * _proceduralAimWeight * ray_dot_weight, Space.World); // turn

                    // Debug lines draw the aim ray in red and the line to the target in green;
                    // they only show in the editor's views.
                    Debug.DrawRay(_lineOfSight.position, -_lineOfSight.up * 2.0f, Color.red);
                    Debug.DrawLine(_lineOfSight.position, _owner.ShootingTo, Color.green);
                }
                else
                {
                    // Without line_of_sight, the clamped cosine is applied only once, at the
                    // Rotate calls.
                    float dot_weight = Vector3.Dot(shootTo_n, _up_);
                    dot_weight = dot_weight < 0.0f ? 0.0f : dot_weight;
                    Vector3 OO = _forward_ * Vector3.Dot(_forward_, shootTo_n) +
                                 _up_ * Vector3.Dot(_up_, shootTo_n);
                    OO.Normalize();
                    float procedAngle = Firearm.GetAngle(OO, _up_, _right_);
                    _tiltAndTurn.y = _tiltAndTurn.y * (1.0f - 1.0f / inv_smooth_coef) + procedAngle * (1.0f / inv_smooth_coef);
                    procedAngle = _tiltAndTurn.y;
                    _spine.Rotate(_right_, -procedAngle * _proceduralAimWeight * dot_weight, Space.World); // tilt

                    _position_ = _spine.position;
                    _forward_ = _spine.forward.normalized;
                    _right_ = (_spine.right * -1.0f).normalized;
                    _up_ = (_spine.up * -1.0f).normalized;
                    OO = _right_ * Vector3.Dot(_right_, shootTo_n) +
                         _up_ * Vector3.Dot(_up_, shootTo_n);
                    OO.Normalize();
                    procedAngle = Firearm.GetAngle(OO, _up_, _forward_);
                    _tiltAndTurn.x = _tiltAndTurn.x * (1.0f - 1.0f / inv_smooth_coef) + procedAngle * (1.0f / inv_smooth_coef);
                    procedAngle = _tiltAndTurn.x;
                    _spine.Rotate(_forward_, -procedAngle * _proceduralAimWeight * dot_weight, Space.World); // turn
                }

                // Ramps at 2 per second, capped at 1.
                _proceduralAimWeight += 2.0f * Time.deltaTime;
                _proceduralAimWeight = _proceduralAimWeight > 1.0f ? 1.0f : _proceduralAimWeight;
            } else
            {
                _proceduralAimWeight = 0.0f; // switch off
                _tiltAndTurn = Vector2.zero;
            }
        }
        else
        {
            _proceduralAimWeight = 0.0f; // switch off
            _tiltAndTurn = Vector2.zero;
        }

        if (_numActivePainActuators > 0)
        {
            // fullWeight starts at 1 for the upright Vector3.up base. Normalising by it blends the
            // leans with upright; one actuator at weight 1 pulls the mean halfway toward its tilt.
            float fullWeight = 1.0f;
            for (int i = 0; i < maxPainActuators; ++i)
            {
                if (_painActuators[i].enabled)
                {
                    // Phase advances at 2π·(1 − phase/π)^0.45 per second: 2π·dt per frame at phase
                    // 0, slowing as it nears π. The weight sin(phase) rises to 1 at π/2 and falls
                    // back, and the actuator switches off at π.
                    float painImpulse = Mathf.Pow(1.0f - _painActuators[i].phase / Mathf.PI, 0.45f);
                    _painActuators[i].phase += painImpulse * Time.deltaTime * Mathf.PI / 0.5f;

                    if (_painActuators[i].phase < Mathf.PI)
                    {
                        _painActuators[i].weight = Mathf.Sin(_painActuators[i].phase);
                        fullWeight += _painActuators[i].weight;
                    }
                    else
                    {
                        _painActuators[i].enabled = false;
                        --_numActivePainActuators;
                    }
                }
            }

            // Only actuators still enabled after the phase update contribute. If every one has
            // just ended, the mean stays straight up and both tilt angles come out from an upright
            // vector.
            Vector3 meanTilt = Vector3.up;
            for (int i = 0; i < maxPainActuators; ++i)
            {
                if (_painActuators[i].enabled)
                {
                    _painActuators[i].weight *= 1.0f / fullWeight;
                    meanTilt += _painActuators[i].tilt * _painActuators[i].weight;
                }
            }
            meanTilt.Normalize();

            Vector3 _position_ = _spine.position;
            Vector3 _forward_ = _spine.forward.normalized;
            Vector3 _right_ = (_spine.right * -1.0f).normalized;
            Vector3 _up_ = (_spine.up * -1.0f).normalized;

            // Splits the mean tilt into the world forward-up and right-up planes and measures each
            // part from up. The two angles then rotate the spine about its own forward and flipped
            // up axes.
            Vector3 OO = Vector3.forward * Vector3.Dot(Vector3.forward, meanTilt) +
                Vector3.up * Vector3.Dot(Vector3.up, meanTilt);
            Vector3 PP = Vector3.right * Vector3.Dot(Vector3.right, meanTilt) +
                Vector3.up * Vector3.Dot(Vector3.up, meanTilt);
            OO.Normalize();
            PP.Normalize();

            float tiltX = Firearm.GetAngle(OO, Vector3.up, Vector3.right);
            float tiltZ = Firearm.GetAngle(PP, Vector3.up, Vector3.forward);

            _spine.Rotate(_forward_, tiltX, Space.World);
            _spine.Rotate(_up_, tiltZ, Space.World);
        }
    }

    /// <summary>
    /// Rewinds the shoot clip so a ranged shot replays it from the first frame at its rate-based
    /// speed. Melee weapons leave it untouched.
    /// </summary>
    public void OnWeaponShot()
    {
        if (_weapon.IsMelee())
        {
            return;
        }

        animation[_shoot].time = 0.0f;
    }

    /// <summary>
    /// Queues a lean: up is rotated 45° ± 15° about an axis perpendicular to both up and
    /// damageDirOs, tilting it within the plane of those two vectors. The result is stored as the
    /// new actuator's tilt.
    /// </summary>
    public void AnimateDamage(Vector3 damageDirOs)
    {
        Vector3 rotAxis = Vector3.Cross(Vector3.up, damageDirOs);
        Quaternion rot = Quaternion.AngleAxis(45.0f + Random.Range(-15.0f, 15.0f), rotAxis);
        Matrix4x4 mat;
        mat = new Matrix4x4();
        mat.SetTRS(Vector3.zero, rot, Vector3.one);
        
        // The count rises only when the slot was free. Once all slots are busy, the next hit
        // overwrites the oldest one and restarts it at phase 0; with 8 slots, the ninth hit
        // replaces slot 0.
        if (!_painActuators[_nextPainActuatorId].enabled)
        {
            ++_numActivePainActuators;
        }

        _painActuators[_nextPainActuatorId].enabled = true;
        _painActuators[_nextPainActuatorId].tilt = mat.MultiplyVector(Vector3.up);
        _painActuators[_nextPainActuatorId].phase = 0.0f;
        _painActuators[_nextPainActuatorId].weight = 0.0f;

        ++_nextPainActuatorId;
        _nextPainActuatorId = _nextPainActuatorId >= maxPainActuators ? 0 : _nextPainActuatorId; 
    }

    /// <summary>
    /// Resets the old weapon's clips, then rebuilds every clip name. With no weapon the names are
    /// the plain defaults; otherwise they come from the weapon's prefix. The resulting names must
    /// exist on the Animation component, because later code indexes them directly.
    /// </summary>
    public void SetWeapon(Weapon weapon)
    {
        ResetWeaponAnimation();

        _weapon = weapon;
        _run = "run";
        _walk = "carbine_walk";
        _idle = "idle";
        _shoot = "carbine_shoot";
        _draw = "carbine_draw";
        _reload = "carbine_reload";
        _reloadStart = string.Empty;
        _reloadCycle = string.Empty;
        _reloadEnd = string.Empty;
        if (_weapon)
        {
            _run = _weapon.AnimationPrefix + "_run";
            _walk = _weapon.AnimationPrefix + "_walk";
            _idle = _weapon.AnimationPrefix + "_idle";
            _shoot = _weapon.AnimationPrefix + "_shoot";
            _draw = _weapon.AnimationPrefix + "_draw";
            _reload = _weapon.AnimationPrefix + "_reload";

            var fa = _weapon as Firearm;
            if (fa)
            {
                // speed = length × RateOfFire makes one playback last length / speed = 1 /
                // RateOfFire seconds. Example: a 0.5 s clip at rate 10 gets speed 5 and plays in
                // 0.1 s.
                animation[_shoot].speed = animation[_shoot].length * fa.RateOfFire;

                // This test must stay identical to the one in ReloadingSequence, which relies on
                // these three names.
                if (fa.NumPellets > 1 && fa.AnimationPrefix == "shotgun")
                {
                    _reload = string.Empty;
                    _reloadStart = _weapon.AnimationPrefix + "_reload_start";
                    _reloadCycle = _weapon.AnimationPrefix + "_reload_loop";
                    _reloadEnd = _weapon.AnimationPrefix + "_reload_end";
                }
            } 

            // Rewinds the draw clip so its next play starts at the beginning; it is not played
            // here.
            animation[_draw].time = 0.0f;
        }
    }

    /// <summary>
    /// Melee weapons are always ready. A ranged weapon is ready once the shoot pose has blended
    /// past 0.99, or whenever the owner is Hidden. Without a weapon the answer is false.
    /// </summary>
    public bool IsReadyToShoot()
    {
        if (_weapon && _weapon.IsMelee())
        {
            return true;
        }
        if (_weapon)
        {
            return animation[_shoot].weight > 0.99f || _owner.Hidden;
        }
        return false;
    }

    /// <summary>
    /// Turning this off stops both sampling and correction, but keeps the collected average and
    /// sample count.
    /// </summary>
    public bool ProceduralOrthopedistEnabled
    {
        set { _orthopedistEnabled = value; }
        get { return _orthopedistEnabled; }
    }

    /// <summary>
    /// Turning this off zeroes the aim weight and smoothed angles on the next LateUpdate.
    /// </summary>
    public bool ProceduralAimingEnabled
    {
        set { _aimingEnabled = value; }
        get { return _aimingEnabled; }
    }

    /// <summary>
    /// After OnWeaponShot rewinds the shoot clip this is false, and it turns true once the clip's
    /// time passes 99% of its length; a Hidden owner always reports true.
    /// </summary>
    public bool IsShootingAnimationCompleted
    {
        get
        {
            return animation[_shoot].time > animation[_shoot].length * 0.99f || _owner.Hidden;
        }
    }

    /// <summary>
    /// Name of the current weapon's draw clip, which SetWeapon has already rewound.
    /// </summary>
    public string DrawAnimationName
    {
        get
        {
            return _draw;
        }
    }
}

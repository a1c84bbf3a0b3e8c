/*
 * Drives a computer-controlled companion each frame. Update runs UpdateAi only while the inherited
 * state is Moving, Reloading or Melee, and while Using it just turns toward the item. UpdateAi
 * picks a destination by mode and re-paths over the navmesh to a next corner kept in point. It
 * then swaps between melee and a remembered ranged slot, re-ranks nearby hurtable units and keeps
 * the first one TargetSuitable accepts. Finally it sets speed, direction, rotation and the
 * shooting flags for base.Update to act on. OnEnteredActivateItem stores an item, UpdateAi walks
 * to it and enters Using, and ChangeState calls the item's Use when Using ends.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Zenmetor.Localization;

using UnityEngine;

public class Bot : Human
{
    public enum Mode
    {
        Idle,           // makes nothing to do with mission
        MakeMission,    // execute current mission
        GotoGate,       // blindly run to unconditional destruction...
        FollowCharacter // defend target as hard as you can
    }

    public enum Status
    {
        Staying,    // bot stays on the place
        Moving,     // bot goes somewhere
        Engaging,   // bot stays and attacks
        EngagingAndMoving, // bot goes somewhere and attacks
    }

    /// <summary>
    /// Base period in seconds for idle glancing; the actual period k is scaled by a
    /// position-derived factor in [0.5, 1.5), so it falls between 4 and 12 seconds.
    /// </summary>
    private const float inIdleRotateEvery = 8.0f;
    /// <summary>
    /// Sentinel cast from -1 meaning no ranged slot has been remembered before a switch to melee.
    /// </summary>
    private const PlayerData.Slots noShootingWeapon = (PlayerData.Slots)(-1);

    protected Mode mode         = Mode.Idle;
    private Status status       = Status.Staying;
    private float  lastMovementTime;
    private float  lastEngagementTime;
    /// <summary>
    /// Character followed in FollowCharacter mode and used for the keep-distance check while
    /// shooting; Start sets it to the scene player.
    /// </summary>
    private Character target;

    /// <summary>
    /// Distance the follower tries to hold from target, measured along the line from target back
    /// toward the bot.
    /// </summary>
    public float keepRange          = 3.0f;
    public float keepRangeWhileShooting = 6.0f;
    /// <summary>
    /// Hysteresis multiplier: a bot that is Staying or Engaging only starts moving once target is
    /// keepRange * 1.3 away (3.9 with defaults), while a moving bot keeps going until it is under
    /// 3.
    /// </summary>
    public float moveCloserThreshold = 1.3f;
    /// <summary>
    /// Widens the too-close distance while moving, so a bot pushed off the target keeps backing off
    /// a little past the point where it started.
    /// </summary>
    public float moveFartherThreshold = 1.1f;
    public float shootingRange      = 15.0f;
    public float rotationSpeed      = 3.0f * 90.0f;
    public float aimingRotationSpeed    = 120.0f;
    public float timeBeforeRotation = 3.0f; // start rotate if after this time NPC is still 
    public float ChanceToMelee      = 50.0f; // chance % of choosing melee vs ranged

    // update
    private Vector3 point;
    private Unit enemy;
    private bool AiEnabled = true;
    ActivateItem activateItem; // link to an ActivateItem the bot is going to activate now
    /// <summary>
    /// Last horizontal distance to activateItem, or -1 when no sample exists; a distance that stops
    /// shrinking is taken as arrival.
    /// </summary>
    float lastRangeToActivateItem;

    /// <summary>
    /// Ranged slot saved when switching to melee so the bot can switch back once melee is done.
    /// </summary>
    private PlayerData.Slots shootingWeapon = noShootingWeapon;
    
    public Mode Mode_
    {
        get { return mode; }
    }
    public bool IsFollowing()
    {
        return mode == Mode.FollowCharacter;
    }
    public Status Status_
    {
        get { return status; }
    }

    /// <summary>
    /// Every bot starts with grenade beacons and large medkits in its inventory.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        Inventory.AddConsumable("GrenadeBeacon", 40, false);
        Inventory.AddConsumable("MedkitLarge", 100, false);

        LogTo("Char.Bot");
    }

    protected override void Start()
    {
        base.Start();

        target = Scene.Player;
    }

    /// <summary>
    /// Picks a reach from the weapon, capped by shootingRange. Ranged weapons use a finite
    /// MaxAutofireDistance; melee uses both radii plus meleeAttackDistance. For example, an
    /// autofire distance of 20 is capped to 15. The unit is then rejected if a sphere cast from eye
    /// to eye hits an obstacle or any character other than this bot and the unit.
    /// </summary>
    private bool TargetSuitable(Unit unit)
    {
        float suitableRange = shootingRange;
        if (Inventory.Weapon != null)
        {
            if (!(Inventory.Weapon is MeleeWeapon))
            {
                float maxAutoFire = Inventory.Weapon.MaxAutofireDistance;
                if (!float.IsInfinity(maxAutoFire))
                {
                    // we are using ranged weapon
                    suitableRange = maxAutoFire;
                }
            }
            else
            {
                // we are using melee
                suitableRange = Radius() + unit.Radius() + meleeAttackDistance;
            }            
        }
        suitableRange = Mathf.Min(suitableRange, shootingRange); // cap it

        // not within shooting range
        if (Vector3.Distance(unit.Center(), Center()) > suitableRange)
            return false;

        // cannot observe target
        Vector3 segment = unit.Eyes() - Eyes();
        // SphereCastAll returns every hit along the segment in no set order, so any single
        // blocking hit rejects the unit wherever it lies on the line.
        RaycastHit[] hits = Physics.SphereCastAll(Eyes(), 0.2f, segment, segment.magnitude, Const.LayerMaskObstacles | Const.LayerMaskAllHitable);

        foreach (RaycastHit hit in hits)
        {
            GameObject go = hit.collider.gameObject;
            // Gate colliders never block sight, so bots can engage enemies past the gate.
            if (go.GetComponent<Gate>())
                continue;
            if ((1 << go.layer & Const.LayerMaskObstacles) != 0)
                return false;
            Character ch = Util.FindComponentUpwards<Character>(go);
            // The bot's own colliders and the target's do not count as blockers; any other
            // character between them does.
            if (ch.gameObject != gameObject && ch.gameObject != unit.gameObject)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Called before UpdateAi recomputes movement and shooting, so values from the last frame never
    /// carry over.
    /// </summary>
    private void Reset() // reset movement and shooting
    {
        speed = 0.0f;
        wantToShoot = false;
        isShooting  = false;
    }

    protected override void Update()
    {
        // AI only steers in these states; in Pain, Feared and the others the base class keeps full
        // control. While Using, the bot only turns around Y toward the item.
        if (state == State.Moving || state == State.Reloading || state == State.Melee)
            UpdateAi();
        else if (state == State.Using)
        {
            transform.rotation = Util.OnlyY(Quaternion.RotateTowards(
                transform.rotation, 
                Quaternion.LookRotation(activateItem.transform.position - transform.position),
                Time.deltaTime * rotationSpeed)
            );
        }

        // Runs after the AI so the base update acts on the speed, direction and shooting flags set
        // this frame.
        base.Update();
    }

    void UpdateAi()
    {
        // do not update AI if we have disabled it
        if (!AiEnabled)
            return;

        // Set when the bot is too close to target. It forces an immediate repath and prevents
        // Engaging, so the bot keeps moving while it shoots.
        bool forceMove = false;

        // Defaults to the bot's own position, so a mission with no task or goal makes it path to
        // where it stands.
        Vector3 pointToGo = transform.position;
        if (mode == Mode.Idle)
        {
            status = Status.Staying;
        }
        else if (mode == Mode.MakeMission)
        {
            status = Status.Moving;

            if (Scene.Mission)
            {
                Task task = Scene.Mission.GetCurrentTask();
                if (task)
                {
                    GameObject goal = task.GetTarget();
                    if (goal)
                        pointToGo = goal.transform.position;
                }
            }
        }
        else if (mode == Mode.GotoGate)
        {
            Gate gateComponent = Util.FindObjectOfType<Gate>();
            GameObject gate = gateComponent ? gateComponent.gameObject : null;
            if (gate)
            {
                pointToGo = gate.transform.position;

                status = Status.Moving;

                // destroy self if near enough to Gate
                if (GetIntermediateRange(gate) < 1.0f)
                {
                    // Returns at once so no steering or shooting is applied to an object already
                    // scheduled for destruction.
                    Destroy(gameObject);
                    return;
                }
            }
        }
        else if (mode == Mode.FollowCharacter)
        {
            if (activateItem)
            {
                pointToGo = activateItem.transform.position;
                status = Status.Moving;

                // The item is only used when Scene.NearbyAny finds no Unit within radius + 1.5 ×
                // melee distance. Otherwise the distance sample is reset, so the arrival check
                // restarts after the fight.
                if (Scene.NearbyAny<Unit>(Center(), Radius() + meleeAttackDistance * 1.5f) == null)
                {
                    // Use distance grows with body size; a radius of 0.5 gives 0.85 m.
                    float rangeToUse = Radius() * 1.1f + 0.3f;
                    float curRangeToActivateItem = Util.ZeroY(transform.position - activateItem.transform.position).magnitude;
                    // Uses the item when inside rangeToUse, or within 2 m beyond it if the bot
                    // stopped closing in or is nearly halted. With rangeToUse 0.85, a sample of
                    // 2.4 m after 2.5 m keeps walking, and 2.4 m after 2.4 m starts use. With no
                    // previous sample (-1), only the speed test can trigger early use.
                    if (curRangeToActivateItem < rangeToUse || (curRangeToActivateItem < rangeToUse + 2.0f && ((lastRangeToActivateItem >= 0.0f && curRangeToActivateItem >= lastRangeToActivateItem) || speed < base.baseSpeed * 0.1f)))
                    {
                        speed = 0;
                        // Enters Using with Moving as the state to return to; ChangeState calls
                        // BeginUse on the item.
                        ChangeState(State.Using, State.Moving);
                        return;
                    }
                    else
                    {
                        lastRangeToActivateItem = curRangeToActivateItem;
                    }
                }
                else
                {
                    lastRangeToActivateItem = -1.0f;
                }
            }
            else
            {
            
            Debug.DrawLine(target.transform.position, target.transform.position + Vector3.up, new Color(1.0f, 0.0f, 0.0f));
            Vector3 delta = target.transform.position - transform.position;
            // Distance at which the two bodies would touch, plus a 0.1 m margin; two radii of 0.5
            // give 1.1.
            float clashRange = Radius() + target.Radius() + 0.1f;
            bool isStatusGood = status == Status.Staying || status == Status.Engaging;
            // A staying bot backs off under 1.1 in that example, a moving one keeps backing until
            // 1.21.
            float move_far_threshold = clashRange * (isStatusGood ? 1.0f : moveFartherThreshold);

            if (delta.magnitude >= keepRange * (isStatusGood ? moveCloserThreshold : 1))
            {
                // keep distance to target
                status = Status.Moving;
                // delta points from the bot to target, so negating it places the goal keepRange in
                // front of target on the bot's side.
                Vector3 deltaToMove = delta.normalized * -keepRange;
                pointToGo = target.transform.position + deltaToMove;
            }
            else if (delta.magnitude < move_far_threshold)
            {
                // too close to target; clashing will occur
                forceMove = true;
                status = Status.Moving;
                // Retreats to move_far_threshold from target along the same line, away from it.
                Vector3 deltaToMove = delta.normalized * -move_far_threshold;
                pointToGo = target.transform.position + deltaToMove;
            }
            else
            {
                status = Status.Staying; // we are okay, just stay
            }
            }
        }
        else
        {
            // Reached only for a Mode value added without a branch here; the AI does nothing that
            // frame.
            Debug.Assert(false, name + ": there is non-supported AI mode set: " + mode);
            return;
        }

        // move to point if there is point 'pointToGo'
        if (mode != Mode.Idle)
        {
            // Repaths on the 'repath' timer, when forced, or once the bot is within 0.1 m
            // horizontally of the current corner, so the next corner is fetched promptly.
            if (Util.DoRarely(this, "repath", 0.5f) || forceMove || Util.ZeroY(point - transform.position).magnitude < 0.1f)
            {
                NavMeshPath path;
                // SamplePosition may move pointToGo onto the navmesh by ref. If that or
                // pathfinding fails, the bot stops, draws an orange line for one second and skips
                // enemy selection this frame.
                if (!Util.SamplePosition(ref pointToGo) || !Util.FindPath(transform.position, pointToGo, out path))
                {
                    Reset();
                    Debug.DrawLine(transform.position, pointToGo, new Color(1.0f, 0.5f, 0.0f), 1);
                    return;
                }

                // Takes the first corner more than 0.1 m away horizontally; if every corner is
                // that close, point ends on the last one.
                for (int i = 0; i < path.corners.Length; ++i)
                {
                    point = path.corners[i];

                    if (Util.ZeroY(point - transform.position).magnitude < 0.1f)
                        continue;

                    break;
                }
            }
        }

        // weapon and spirit choosing
        if ((state != State.Reloading) && (Inventory.Weapon != null) && Util.DoRarely(this, "change_weapon_check", 0.3f))
        {
            // if we have melee weapon, enemy is close, and some of chances pulls it - we use melee 
            if ((Inventory.MeleeWeapon != null) && (Inventory.Weapon != Inventory.MeleeWeapon) && (Scene.NearbyAny<Unit>(Center(), Radius() + meleeAttackDistance * 0.8f) != null))
            {
                // Switches to melee when the current weapon is out of ammo, or when the
                // ChanceToMelee roll on the 'melee' key succeeds.
                if (Inventory.Weapon.IsAmmoEmpty() || Util.ChancePerTime(ChanceToMelee, this, "melee", 1.0f))
                {
                    shootingWeapon = Inventory.GetCurrentSlot();
                    Inventory.SetCurrentSlot(PlayerData.Slots.melee);
                    // Touches the same 'perform_melee' key that gates the switch back to the
                    // ranged slot below.
                    Util.DoRarely(this, "perform_melee", 0.0f); // fire one-time!
                }
            }
            else if ((Inventory.Weapon == Inventory.MeleeWeapon) && (shootingWeapon != noShootingWeapon)
                && (!Inventory.WeaponsBySlot[(int)shootingWeapon].IsAmmoEmpty()) // take into account only if we have weapon to fire
                && (!Inventory.MeleeWeapon.IsPerformingAttack) // take into account melee only if we finished prev attack
                && Util.DoRarely(this, "perform_melee", 1.5f))
            {
                // shootingWeapon is kept after restoring, so a later melee switch overwrites it
                // with whatever slot is current then.
                Inventory.SetCurrentSlot(shootingWeapon);
            }
        }

        // need to find new enemy?
        if (enemy && enemy.IsDying())
            enemy = null;

        if (Util.DoRarely(this, "find_new_enemy", 0.9f) || (Util.DoRarely(this, "check_for_obstacles", 0.3f) && enemy && !TargetSuitable(enemy)))
        {
            // Candidates are gathered out to 1.2× shootingRange, but TargetSuitable caps reach at
            // shootingRange, so the outer band is always rejected.
            float shootingRangeFar = shootingRange * 1.2f;
            List<KeyValuePair<Unit, float>>    distances = new List<KeyValuePair<Unit, float>>();
            foreach (Unit unit in Scene.Nearby<Unit>(Center(), shootingRangeFar))
            {
                if (!unit.CanBeHurt()) // no sense to shoot at the target that cannot be hurted
                    continue; 

                // Score is distance plus angle/90, so turning 90° costs as much as one extra
                // metre. A unit 5 m straight ahead scores 5; one 4.5 m directly behind scores 6.5
                // and is tried second.
                float distanceFactor = Vector3.Distance(unit.Center(), Center()) + (1.0f / 90.0f) * Mathf.Abs(Vector3.Angle(transform.forward, unit.Center() - Center()));
                distances.Add(new KeyValuePair<Unit, float>(unit, distanceFactor));
            }
            distances.Sort(delegate(KeyValuePair<Unit, float> a, KeyValuePair<Unit, float> b) {
                return a.Value < b.Value ? -1 : (a.Value > b.Value ? 1 : 0); 
            });

            // The closest-scoring suitable unit wins; if none qualifies, enemy keeps its previous
            // value.
            foreach (var p in distances)
            {
                Unit unit = p.Key;
                
                if (TargetSuitable(unit))
                {
                    enemy = unit;
                    break;
                }
            }
        }

        Reset();

        // speed and rotation
        if (enemy != null && Inventory.Weapon != null)
        {
            // This local quaternion hides the target field, which is reached as this.target below;
            // aiming turns only around Y.
            Quaternion target = Util.OnlyY(Quaternion.LookRotation(enemy.Center() - Eyes()));
            transform.rotation = Quaternion.RotateTowards(transform.rotation, target, Time.deltaTime * aimingRotationSpeed);

            // Stands still to shoot when idle, or when not forced, near the followed character and
            // the enemy is not Special; otherwise it shoots while moving.
            if (mode == Mode.Idle || 
                (!forceMove && this.target != null && !(enemy is Special) && ((this.target.transform.position - transform.position).magnitude <= keepRangeWhileShooting)))
            {
                status = Status.Engaging;
            }
            else
            {
                status = Status.EngagingAndMoving;
            }

            if (state != State.Reloading)
            {
                wantToShoot = true;
                lastEngagementTime = Time.time;

                if (GetComponent<HumanAnimation>().IsReadyToShoot())
                {
                    if (Inventory.Weapon != null && (Inventory.Weapon != Inventory.MeleeWeapon || (Vector3.Distance(Center(), enemy.Center()) < meleeAttackDistance)))
                    {
                        // The bot fires only when facing within about 17.3° of the aim rotation,
                        // which is the length of (10,10,10), sqrt(300).
                        if (Vector3.Angle(transform.rotation * Vector3.forward, target * Vector3.forward) 
                            < new Vector3(10, 10, 10).magnitude)
                        {
                            isShooting = true;
                        }
                    }
                }

                shootingTo = enemy.Eyes();
                Debug.DrawLine(Center(), shootingTo, new Color(1.0f, 0.0f, 1.0f));
            }
        }

        // An unarmed bot with an enemy within 4 m calls for help at most on the 'report_fear'
        // timer. It then halts and turns Feared, returning to Moving afterwards, and skips
        // movement this frame.
        if (enemy && Inventory.Weapon == null && Vector3.Distance(enemy.transform.position, transform.position) < 4.0f && Util.DoRarely (this, "report_fear", 20.0f))
        {
            Report(Util.RandomFrom(Strings.GetString("Enemy attacking us!"), Strings.GetString("Please defend me!"),
                Strings.GetString("I need your help!"), Strings.GetString("Evil beasts incoming!"),
                Strings.GetString("Help, they are gonna eat me!"))
            );
            speed = 0;
            ChangeState(State.Feared, State.Moving);
            return;
        }

        // handle movement and rotation
        if (status == Status.Moving || status == Status.EngagingAndMoving)
        {
            lastMovementTime = Time.time;

            // Caps speed at the distance to point divided by the frame time, so one frame's step
            // cannot overshoot the corner. For example, 0.05 m left at 0.02 s gives 2.5 if
            // baseSpeed is higher.
            speed = Mathf.Min(baseSpeed, (point - transform.position).magnitude / Time.deltaTime);

            Debug.DrawLine(transform.position, point, new Color(0.0f, 0.0f, 0.5f));

            Vector3 delta = Util.ZeroY(point - transform.position);
            direction     = delta.normalized;

            // While EngagingAndMoving the aiming code owns rotation, so the bot strafes facing the
            // enemy while direction still moves it.
            if (status != Status.EngagingAndMoving && delta != Vector3.zero)
            {
                transform.rotation = Util.OnlyY(Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(delta), Time.deltaTime * rotationSpeed));
            }

            Debug.DrawLine(transform.position, pointToGo, new Color(0.0f, 1.0f, 0.0f));
        }
        else if (status == Status.Staying)
        {
            // Time since the bot last moved or engaged. A negative timeBeforeRotation disables
            // idle glancing.
            float idleTime = Time.time - Mathf.Max(lastMovementTime, lastEngagementTime);
            if (timeBeforeRotation >= 0.0f && idleTime >= timeBeforeRotation)
            {
                // shift derives from position, so bots standing at different spots look around in
                // different directions and at different rhythms.
                float shift = 1000 * Mathf.Abs(transform.position.x + transform.position.z);
                float k     = inIdleRotateEvery * ((shift % 1.0f) + 0.5f);
                // The target yaw changes only each time ceil(time / k) steps up, so the bot turns
                // to a new heading every k seconds and holds it between steps.
                transform.rotation = Util.OnlyY(Quaternion.RotateTowards(
                    transform.rotation, 
                    Quaternion.Euler(0.0f, shift * Mathf.CeilToInt(Time.time / k) * k, 0.0f),
                    Time.deltaTime * rotationSpeed
                ));
            }

            // A follower idle for at least 45 s urges the player on, at most once per 45 s of the
            // 'talk' timer.
            if (mode == Mode.FollowCharacter && idleTime >= 45.0f && Util.DoRarely(this, "talk", 45.0f))
            {
                Report(Util.RandomFrom(Strings.GetString("Ok, lets move out"), Strings.GetString("Time to move"), Strings.GetString("We must go..."),
                    Strings.GetString("Are we waiting for something specific?"), Strings.GetString("It is dangerous here..."),
                    Strings.GetString("We have a little time, lets go!"), Strings.GetString("Creepy..."), Strings.GetString("I am scared"),
                    Strings.GetString("All these zombies really piss me off")));
            }
        }
        else
        {
            Debug.Assert(false, name + ": there is non-supported AI status set: " + status);
        }
    }

    /// <summary>
    /// These checks run before base.ChangeState, so state still holds the old value. Entering Using
    /// starts the item; leaving Using calls Use and clears the item, stops the use animation and
    /// shows the weapon again.
    /// </summary>
    protected override void ChangeState (State newState, State nextState_, float nextStateDelay_)
    {
        if (newState == State.Pain)
            speed = 0;

		if (newState == State.Using)
			activateItem.BeginUse();


        if (state == State.Using)
        {
			activateItem.Use();
			activateItem = null;
			
            animation.Stop();

            HumanWeapon weap = GetComponent<HumanWeapon>();
            weap.ShowWeapon(true);
        }

        base.ChangeState (newState, nextState_, nextStateDelay_);
    }

    /// <summary>
    /// Adds a pain line at most once per 15 s of the 'on_hurt_text' timer before normal hurt
    /// handling.
    /// </summary>
    protected override void OnHurt (DamageInfo info)
    {
        if (Util.DoRarely(this, "on_hurt_text", 15.0f))
        {
            Report(Util.RandomFrom(Strings.GetString("Uf!"), Strings.GetString("Aw!"), Strings.GetString("Aww!"), Strings.GetString("Ow!"),
                Strings.GetString("I am hit!"), Strings.GetString("It hurts!"), Strings.GetString("Help me!"), Strings.GetString("Help!")));
        }

        base.OnHurt (info);
    }

    /// <summary>
    /// Only a bot with no weapons in its inventory can be stunned, and never while already Feared.
    /// </summary>
    protected override bool CanBeStunned (DamageInfo info)
    {
        return Inventory.Weapons.Count == 0
            && state != State.Feared
            && base.CanBeStunned (info);
    }

    /// <summary>
    /// Only one item at a time. The item decides through ActivateByNpc whether this bot may use it,
    /// and the -1 sample restarts the arrival check.
    /// </summary>
    public void OnEnteredActivateItem (ActivateItem item)
    {
        if (activateItem != null) // already activating computer
            return;

        if (item.ActivateByNpc(this))
        {
            activateItem = item;
            lastRangeToActivateItem = -1.0f;
            Report(Util.RandomFrom(Strings.GetString("Hold on for a second, I must activate this"), Strings.GetString("Wait a second..."), 
                    Strings.GetString("Protect me while I use this thing"), Strings.GetString("This will not take long...")));
        }
    }

    /// <summary>
    /// Speech is muted during the tutorial until its TutorialState reaches 1.
    /// </summary>
    protected override void Report (string text)
    {
        if (!Singleton.Tutorial || Singleton.PlayerData.TutorialState >= 1)
            base.Report(text);
    }

    protected void ReportHud (string text)
    {
        Singleton.UI.Hud.ShowInfo(Strings.GetString("Survivor") + ": " + text);
    }

    /// <summary>
    /// On a state's first frame, Pain, Feared and Using set up their own animations and return
    /// without the base animation. While Using, the weapon is hidden. An item with zero
    /// usageDuration gets a button press; otherwise a computer animation plays, unless the item has
    /// a child named like "antenna", which gets the radio one.
    /// </summary>
    protected override void Animate (bool firstRun)
    {
        if (state == State.Pain)
        {
            if (firstRun)
            {
                animation["pain"].layer     = 1;
                animation["pain"].wrapMode  = WrapMode.Once;
                PlayAnimationAndAddTime("pain");
            }
            return;
        }
        else if (state == State.Feared)
        {
            if (firstRun)
            {
                animation["fear"].wrapMode  = WrapMode.Once;
                PlayAnimationAndAddTime("fear");
            }
            return;
        }
        else if (state == State.Using)
        {
            if (firstRun)
            {
                HumanWeapon weap = GetComponent<HumanWeapon>();
                weap.ShowWeapon(false);

                if (activateItem.usageDuration == 0.0f)
                {
                    const string useButton = "use_button";
                    animation[useButton].wrapMode = WrapMode.Once;
                    PlayAnimationAndAddTime(useButton);
                }
                else if (Util.FindCustomChild(activateItem, 
                    (n) =>
                    {
                        return n.name.ToLower().Contains("antenna");
                    }
                )
                == null)
                {
                    animation["use_computer_start"].layer     = 100;
                    animation["use_computer_start"].wrapMode  = WrapMode.Once;
                    animation["use_computer"].layer         = 100;
                    animation["use_computer"].wrapMode      = WrapMode.Loop;

                    PlayAnimationAndAddTime("use_computer_start");
                    PlayAnimationQueued("use_computer");
                }
                else
                {
                    animation["use_radio"].layer        = 100;
                    animation["use_radio"].wrapMode     = WrapMode.Loop;
                    PlayAnimationAndAddTime("use_radio");
                }

                // Adds the item's usage time to the delay already set by the animation, so Using
                // ends after both.
                nextStateDelay += activateItem.usageDuration;
            }
            return;
        }
        
        base.Animate(firstRun);
    }

    /// <summary>
    /// Returns -1 when no item is being used, otherwise the inherited state progress.
    /// </summary>
    public float GetActivationProgress()
    {
        return activateItem ? stateProgress : -1.0f;
    }

    /// <summary>
    /// Reset runs first so a disabled bot does not keep the last speed or shooting flags.
    /// </summary>
    public void EnableAi (bool enable)
    {
        Reset();
        AiEnabled = enable;
    }
}

/*
 * Runs a raven that sits or walks on the ground, takes off when a non-raven character comes close
 * or it gets hurt, and then flies away. Flight reuses the Running state: Fly picks a free point
 * three units away, and Update turns toward it, speeds up and changes course. Ravens warn each
 * other through delayed Alerted calls. Every raven that takes off is destroyed 20 to 60 seconds
 * later, and killing one leaves feathers instead of a corpse.
 */
using UnityEngine;
using System.Linq;

public class Raven : Animal {

    private const float flightSpeedStart = 0.1f;
    private const float flightSpeedMax = 3.5f;
    private const float flightAcceleration = 2.5f;
    private const float takeOffRange = 4f;
    private const float desiredHeight = 8f;
    private const float angularSpeed = 180f;

    /// <summary>
    /// Passed to Util.Chance in Start; a failed roll destroys the raven before it ever acts.
    /// </summary>
    public float presenceChance = 35f;

    private Vector3 destination;
    private bool raising;

    protected override void Awake() {
        base.Awake();
        LogTo("Animal.Raven");
        Stay();
    }

    protected override void Start() {
        base.Start();
        if (!Singleton.Quality.MiscObjectsOnScene || !Util.Chance(presenceChance)) {
            Destroy(gameObject);
            return;
        }
        // Only ravens that survive the presence roll get their animation wrap modes set.
        InitAnimations();
    }

    private void Stay() {
        speed = 0;
        ChangeState(State.Staying);
    }

    private void Move() {
        speed = 0.15f;
        direction = transform.forward;
        ChangeState(State.Moving);
    }

    private void TakeOff() {
        AlertNearby();
        // The timed destroy clears flying birds that never land.
        Destroy(gameObject, Util.Range(20f, 60f));
        Fly(true);
    }

    private void Fly(bool raiseUp) {
        raising = raiseUp;
        destination = FindWhereToFly(raiseUp);
        Debug.DrawLine(Center(), destination, Color.green, 1f);
        direction = (destination - transform.position).normalized;
        speed = flightSpeedStart;
        // With gravity off, speed along direction moves the bird in 3D instead of along the
        // ground.
        affectedByGravity = false;
        ChangeState(State.Running);
    }

    /// <summary>
    /// Tries up to ten random points on a three-unit sphere section. Climbing uses 20 to 60 degrees
    /// above horizontal, and level flight uses -10 to 10. For example, at 30 degrees the point is
    /// 1.5 units up plus RandomInCircle scaled by about 2.6. If every try is blocked, it returns a
    /// point one unit ahead and three up.
    /// </summary>
    private Vector3 FindWhereToFly(bool raiseUp) {
        float minAngle = raiseUp ? 20f : -10f;
        float maxAngle = raiseUp ? 60f : 10f;
        for (int i = 0; i < 10; i++) {
            float angle = Util.Range(minAngle, maxAngle);
            Vector3 place = transform.position + Vector3.up * Mathf.Sin(angle * Mathf.Deg2Rad) * 3f + Util.RandomInCircle() * Mathf.Cos(angle*Mathf.Deg2Rad) * 3f;
            if (! Util.AnyObstaclesSphere(Center(), place, characterController.radius))
                return place;
            Debug.DrawLine(Center(), place, Color.red, 1f);
        }
        return transform.position + transform.forward + Vector3.up * 3f;
    }

    private void AlertNearby() {
        foreach (var raven in Scene.Nearby<Raven>(transform.position, takeOffRange)) {
            // Invoke finds Alerted by its name, so renaming that method breaks the warning. A
            // raven 3 units away takes off after 2 seconds.
            raven.Invoke("Alerted", Vector3.Distance(transform.position, raven.transform.position) / 1.5f);		// The further the later
        }
    }

    private void Alerted() {
        // Birds already flying or dying ignore the warning, so alerts do not re-trigger a raven in
        // flight.
        if (state == State.Staying || state == State.Moving) {
            TakeOff();
        }
    }

    protected override void proceedToNextState() {
        if (nextState == State.Staying)
            Stay();
        else if (nextState == State.Moving)
            Move();
        else if (nextState == State.Running)
            Fly(true);
        else
            base.proceedToNextState();
    }

    protected override void Update() {
        if (state == State.Staying || state == State.Moving) {
            if (Util.DoRarely(this,"take_off_check", 0.5f)) {
                if (Scene.Nearby<Character>(transform.position, takeOffRange).Where(c => !(c is Raven)).Count() > 0) {
                    TakeOff();
                    return;
                }
            }
        } else if (state == State.Running) {
            // Turns only to the horizontal part of direction at 180 degrees per second; a
            // near-vertical direction is skipped, because LookRotation needs a non-zero vector.
            if (Util.ZeroY(direction).magnitude > 0.001f) {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(Util.ZeroY(direction)), Time.deltaTime * angularSpeed);
            }

            // Looks one full top-speed step (3.5 units) ahead, and on a hit picks a new climbing
            // target.
            if (Util.DoRarely(this, "recheck", 1f) && Util.AnyObstaclesSphere(Center(), Center() + direction * flightSpeedMax * 1.0f, characterController.radius)) {
                Fly(true);
                return;
            }

            if (raising) {
                if (Util.DoRarely(this, "fly_around_check", 1.5f)) {
                    // Climbing stops once the bird is 8 units above the player, and it then
                    // switches to level course changes.
                    if (transform.position.y - Scene.Player.transform.position.y >= desiredHeight) {
                        Fly(false);
                        return;
                    }
                }
            } else {
                if (Util.ChancePerTime(25f, this, "chance_course", 2f)) {
                    Fly(false);
                    return;
                }
            }

            if (speed < flightSpeedMax) {
                // Starting from 0.1 at 2.5 per second, top speed 3.5 is reached after about 1.36
                // seconds.
                speed = Mathf.Min(flightSpeedMax, speed + flightAcceleration * Time.deltaTime);
            }
        }
        base.Update();
    }

    protected override bool CanBePained(DamageInfo info) {
        return false;
    }

    protected override void OnHurt(DamageInfo info) {
        Alerted();
        // Alerted makes this raven flee, and AlertNearby then spreads the warning to the others.
        AlertNearby();
        base.OnHurt(info);
    }

    protected override void OnDying(DamageInfo info) {
        Singleton.PlayerData.ProgressGoal(Goal.Type.KillBirds, 1);
        AlertNearby();
        // Spawns the feathers prefab at the bird, plays its particles and removes it after 10
        // seconds.
        Object prefab = Resources.Load("FxFeathers");
        GameObject feathers = Instantiate(prefab) as GameObject;
        feathers.transform.position = transform.position;
        ParticleSystem feathersEmitter = feathers.GetComponent<ParticleSystem>();
        feathersEmitter.enableEmission = true;
        feathersEmitter.Play();
        Destroy(feathers, 10f);
        Destroy(gameObject);							// No corpses
    }

    private void InitAnimations() {
        // Only idle and fly loop here; walk and take_off keep their own wrap modes.
        foreach (string animName in new string[] { "idle", "fly" }) {
            animation[animName].wrapMode = WrapMode.Loop;
        }
    }

    protected override void Animate(bool firstRun) {
        if (state == State.Staying) {
            if (firstRun)
                PlayAnimation(Util.Range(0.7f, 1.5f), new string[] { "idle" });
        } else if (state == State.Moving) {
            string animName = "walk";
            if (firstRun)
                PlayAnimation(new string[] { animName });
            // Scales walk playback to ground speed and size; at speed 0.15 and scale 1 this gives
            // 0.75.
            animation[animName].speed = speed / 0.2f / transform.lossyScale.z;
        } else if (state == State.Running) {
            if (firstRun) {
                animation["take_off"].speed = 0.7f;
                PlayAnimation("take_off");
                // Fly is queued to start when the take-off clip ends, and the check below speeds
                // it up from then on.
                PlayAnimationQueued("fly");
            }
            if (animation.IsPlaying("fly")) {
                animation["fly"].speed = 3f;
            }
        } else if (state != State.Pain) {
            if (state == State.Dying) {
                if (firstRun)
                    nextStateDelay += flightSpeedStart;
            } else if (state != State.Dead) {
                base.Animate(firstRun);
            }
        }
    }
}

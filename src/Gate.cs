/*
 * Models the gate as a Human that never moves. On the 'aggravation_pulse' timer it sends every
 * zombie not attacking and with nonzero base speed to chase it. As health drops, each hurt knocks
 * loose at most one fence part, keeping the broken share in step with the damage share, and saves
 * its pose. In the Appearing state the parts become kinematic, slerp back during the second half
 * and snap home when that state ends.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class Gate : Human
{
    private const float repairDuration          = 4.0f;
    
    private List<GameObject>   breakableParts = new List<GameObject>();
    /// <summary>
    /// Maps each knocked-off part to the pose it had before breaking, so repair can restore it.
    /// </summary>
    private Dictionary<GameObject, PartInfo> brokenParts = new Dictionary<GameObject, PartInfo>();
    
    [NonSerialized]
    public int repairedTimes = 0;



    protected override void Awake ()
    {
        base.Awake();

        ChangeState(State.Staying);
        _localHitEffects = false;
    }

    protected override void Start ()
    {
        base.Start();

        showHealth = ShowHealth.Always;
        updateCharInfoPosition = false;

        // Collects the nodes DoForHierarchy visits under the "Fence" child as the pool of parts
        // that can break.
        GameObject fences = Util.QuickFindChild(this, "Fence");
        Util.DoForHierarchy(fences, false, node => {
            breakableParts.Add(node);
            return false;
        });
    }

    protected override void Update ()
    {
        if (Util.DoRarely(this, "aggravation_pulse", 1.5f)) {
            foreach (Zombie zombie in Scene.Zombies) {
                if (zombie.IsAttacking() || zombie.speedBase == 0.0f)
                    continue;

                zombie.Chase(gameObject);
            }
        }

        if (state == State.Appearing && stateProgress > 0.5f) {
            // Maps the second half of progress to 0..1 and raises it to the 10th power, so parts
            // barely move until the very end. At 0.75 progress the rate is 0.5^10 ≈ 0.001; at 0.95
            // it is 0.9^10 ≈ 0.35.
            float rate = (stateProgress - 0.5f) * 2;
            rate = Mathf.Pow(rate, 10);

            foreach (KeyValuePair<GameObject, PartInfo> broken in brokenParts) {
                broken.Key.transform.position = Vector3.Slerp(broken.Key.transform.position, broken.Value.position, rate);
                broken.Key.transform.rotation = Quaternion.Slerp(broken.Key.transform.rotation, broken.Value.rotation, rate);
            }
        }

        // Pins the health display 3 units above the gate each frame.
        _charInfo.transform.localPosition = Vector3.up * 3;
        _charInfo.transform.localRotation = Quaternion.identity;

        base.Update();
    }

    protected override void UpdateMovement ()
    {
    }

    protected override void ChangeState (State newState, State nextState_, float nextStateDelay_)
    {
        // Kinematic bodies stop physics from fighting the scripted return to the saved poses.
        if (newState == State.Appearing) {
            foreach (KeyValuePair<GameObject, PartInfo> broken in brokenParts) {
                broken.Key.rigidbody.isKinematic = true;
            }
        }

        // Leaving Appearing snaps every part exactly home, whatever rate reached, and empties
        // brokenParts so later damage can break parts again.
        if (state == State.Appearing) {
            foreach (KeyValuePair<GameObject, PartInfo> broken in brokenParts) {
                broken.Key.transform.position = broken.Value.position;
                broken.Key.transform.rotation = broken.Value.rotation;
            }
            brokenParts.Clear();
        }

        base.ChangeState (newState, nextState_, nextStateDelay_);
    }

    protected override void OnHurt (DamageInfo info)
    {
        if (PainSound != null && PainSound.Length > 0 && Util.DoRarely(this, "SURUGADOI", 0.33f)) {
            SoundManager.PlayExclusive(PainSound[UnityEngine.Random.Range(0, PainSound.Length)],
                transform.position + Util.RandomInCircle() * 1.5f,
                10.0f, 50.0f, false);
        }

        if (Scene.Player.IsZoomMode() && Vector3.Angle(Scene.Camera.transform.forward, Center() - Scene.Camera.transform.position) > 15.0f
            && Util.DoRarely(this, "gates_under_attack", 5.0f)
        ) {
            Singleton.UI.Hud.ShowInfo(Zenmetor.Localization.Strings.GetString("The gates are under attack!"));
        }

        // Breaks a part when the broken share lags the lost-health share. With 10 parts and 40%
        // health lost, 3 broken gives 0.3 < 0.4, so one more falls. With no breakable parts the
        // division gives NaN and nothing breaks.
        if (state != State.Appearing && (float) brokenParts.Count / breakableParts.Count < (healthTotal - health) / healthTotal) {
            foreach (GameObject part in Util.Shuffled(breakableParts)) {
                if (brokenParts.ContainsKey(part))
                    continue;

                    // damn ugly yet (quite) effective code
                int left = breakableParts.Count - brokenParts.Count;
                // Parts named with a Last3, Last2 or Last1 ending fall only when exactly that many
                // remain, so they go last in that order; if only such parts remain, this hurt may
                // break none.
                if ((part.name.EndsWith("Last3") && left != 3)
                    || (part.name.EndsWith("Last2") && left !=2) || (part.name.EndsWith("Last1") && left != 1))
                    continue;

                Rigidbody body = part.rigidbody;
                body.isKinematic = false;

                body.velocity = new Vector3(
                    Util.Range(0.0f, 0.5f),
                    Util.Range(0.0f, 0.5f),
                    Util.Range(0.0f, 0.5f));
                body.angularVelocity = new Vector3(
                    Util.Range(0.0f, 60),
                    Util.Range(0.0f, 60),
                    Util.Range(0.0f, 60));

                // The pose is recorded here, before the body flies off, so it is the spot repair
                // returns to.
                brokenParts.Add(part, new PartInfo {
                    position = part.transform.position,
                    rotation = part.transform.rotation
                });
                break;
            }
        }
    }

    /// <summary>
    /// The gate plays no animation while Staying, in Pain, Dying or Dead; Appearing only adds the 4
    /// s repair time on its first frame.
    /// </summary>
    protected override void Animate (bool firstRun)
    {
        if (state == State.Staying) {
            return;
        } else if (state == State.Appearing) {
            if (firstRun) {
                nextStateDelay += repairDuration;
            }
            return;
        } else if (state == State.Pain || state == State.Dying || state == State.Dead) {
            return;
        }

        base.Animate(firstRun);
    }

    private class PartInfo
    {
        public Vector3 position;
        public Quaternion rotation;
    }
}

/*
 * Deals damage from a melee weapon's trigger collider to what it touches. Weapons without a
 * looping melee animation deal one full hit on trigger entry. Looping ones record each collider
 * with a timestamp, and Update charges damage in proportion to contact time every quarter second,
 * with exit charging the remainder. Update also tracks the collider's per-frame velocity, which
 * sets the hit impulse and effect direction. Calling OnAttack when an attack starts lets hit
 * effects play again for a character already struck.
 */
using System.Collections.Generic;
using UnityEngine;

public class MeleeWeaponDamager : MonoBehaviourAndLog
{
    public MeleeWeapon Weapon;
    private Vector3 _velocity;
    private Vector3 _prevPos;
    private BoxCollider _boxCollider;
    private Character _lastDamagedCharacter;

    /// <summary>
    /// Pairs each touching collider with the time its contact was last charged.
    /// </summary>
    private readonly List<KeyValuePair<Collider, float>> _lacerationDamageTime = new List<KeyValuePair<Collider, float>>();

    private void Awake()
    {
        LogTo("Char.Human.Melee");
    }

    private void Start()
    {
        _boxCollider = GetComponent<BoxCollider>();
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (!Weapon.HasLoopMeleeAnimation)
        {
            Character character = Util.FindComponentUpwards<Character>(collider.gameObject);
            // A hit on a character goes through only when Util.DoRarely, keyed on that character,
            // allows it. Colliders with no character always reach Damage.
            if (character && !Util.DoRarely(character, "ON_MELEE_ENTER", 0.33f))
            {
                return;
            }

            Damage(collider, 1f);
        }
        else
        {
            _lacerationDamageTime.Add(new KeyValuePair<Collider, float>(collider, Time.time));
        }
    }

    private void OnTriggerExit(Collider collider)
    {
        if (Weapon.HasLoopMeleeAnimation)
        {
            for (int i = 0; i < _lacerationDamageTime.Count; i++)
            {
                if (_lacerationDamageTime[i].Key == collider)
                {
                    // Charges the time since the last stamp, so 0.1 s of leftover contact deals
                    // 0.1 × Weapon.Damage.
                    Damage(collider, Time.time - _lacerationDamageTime[i].Value);
                    _lacerationDamageTime.RemoveAt(i);
                }
            }
        }
    }

    private void Damage(Collider collider, float rate)
    {
        if (!Weapon.IsPerformingAttack)
        {
            return;
        }

        GameObject collision = collider.gameObject;
        Character targetCharacter = Util.FindComponentUpwards<Character>(collision);
        if (Weapon.Owner == targetCharacter)
        {
            return;
        }

        // The impulse is velocity times mass, or, when Util.Chance(30) passes, the camera's
        // forward direction scaled by the same speed and mass.
        HitInfo hitInfo = new HitInfo(
            Weapon.Damage * rate,
            Weapon.DamageType,
            Weapon.Owner,
            Util.Chance(30) ? Scene.MainCamera.transform.forward * _velocity.magnitude * Weapon.Mass : _velocity * Weapon.Mass,
            Weapon.DefragProbability,
            Weapon.MutilationProbability,
            Weapon.PushbackChance,
            Weapon.CriticalMultiplier,
            _boxCollider.bounds.center,
            collision,
            100f);

        // Effects play once per character until OnAttack clears _lastDamagedCharacter, while the
        // damage below is dealt on every call.
        if (targetCharacter && targetCharacter != _lastDamagedCharacter)
        {
            _lastDamagedCharacter = targetCharacter;
            Vector3 position = (collider.bounds.center + _boxCollider.bounds.center) * 0.5f;
            Scene.EffectsManager.OnHit(
                collider,
                position,
                -_velocity.normalized,
                _velocity,
                false,
                targetCharacter != null,
                hitInfo);
        }
        if (targetCharacter)
        {
            targetCharacter.OnDamage(hitInfo);
        }
        if (Util.DoRarely(this, "emit_sound", 1f))
        {
            Vector3 position = transform.position;
            foreach (Unit unit in Scene.Nearby<Unit>(position, 30f))
            {
                unit.OnHearShotSound(position);
            }
        }
    }

    private void ApplyAccumulatedDamage()
    {
        for (int i = _lacerationDamageTime.Count - 1; i >= 0; i--)
        {
            // A destroyed collider compares false in Unity and is dropped.
            if (_lacerationDamageTime[i].Key)
            {
                if (Time.time - _lacerationDamageTime[i].Value >= 0.25f)
                {
                    Damage(_lacerationDamageTime[i].Key, Time.time - _lacerationDamageTime[i].Value);
                    // The new stamp is appended before the old entry is removed, so index i still
                    // names the old entry, and the appended entry sits above i and is not visited
                    // again in this pass. For example, an entry stamped at 1.0 deals 0.3 ×
                    // Weapon.Damage at 1.3 and is re-stamped at 1.3.
                    _lacerationDamageTime.Add(new KeyValuePair<Collider, float>(_lacerationDamageTime[i].Key, Time.time));
                    _lacerationDamageTime.RemoveAt(i);
                }
            }
            else
            {
                _lacerationDamageTime.RemoveAt(i);
            }
        }
    }

    private void Update()
    {
        Vector3 position = transform.position;
        // On the first frame _prevPos is still the zero vector.
        _velocity = (position - _prevPos) / Time.deltaTime;
        _prevPos = position;
        if (Weapon.HasLoopMeleeAnimation)
        {
            ApplyAccumulatedDamage();
        }
    }

    public void OnAttack()
    {
        _lastDamagedCharacter = null;
    }
}

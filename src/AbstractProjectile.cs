/*
 * Base behavior for physics-driven projectiles. It destroys each projectile after MaxLifeTime,
 * applies an optional custom gravity and detects hits in three ways. Unity contact callbacks, a
 * raycast swept from the last stored position to the current one, and a short backward raycast
 * when the velocity reverses all lead to ImpactDamage and then the virtual OnCollision hook, which
 * subclasses override. The hit fields, collision counters, _prevPos and _prevVel are shared across
 * these paths and across physics steps. Create is the spawning entry point and sets the owner,
 * consumable and owner-collider exclusions before the projectile's first physics step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public  class AbstractProjectile : MonoBehaviourAndLog {
    /// <summary>
    /// Tells OnCollision which path found the hit: Primitive for Unity contacts, Trajectory for the
    /// position sweep, Velocity for the reversal ray.
    /// </summary>
    protected enum CollisionMode
    {
        Primitive,
        Trajectory,
        Velocity,
    }

    #region Fields
    /// <summary>
    /// Seconds of fixed-step time before FixedUpdate destroys the projectile; at a 0.02 fixed step
    /// the default 60 is 3000 steps.
    /// </summary>
    public float MaxLifeTime = 60;
    /// <summary>
    /// Vertical acceleration used instead of Unity gravity when nonzero. Negative values pull down:
    /// -20 accelerates 20 units per second squared downward, because the force is scaled by mass.
    /// </summary>
    public float CustomGravity = 0;

    private float _lifeTime = 0;
    private int _numUpdateFrames = 0;
    private int _numCollisions = 0;
    private int _numHitableCollisions = 0;
    private Vector3 _prevVel = Vector3.zero;
    /// <summary>
    /// Start of the next sweep ray; step 3 of FixedUpdateCollision keeps it at most one unit behind
    /// the current position.
    /// </summary>
    private Vector3 _prevPos = Vector3.zero;
    private Rigidbody _rigidbody = null;
    private Collider _collider = null;
    /// <summary>
    /// Colliders skipped by the sweep and reversal raycasts, which Physics.IgnoreCollision does not
    /// affect; Create fills it with the owner's colliders.
    /// </summary>
    private HashSet<Collider> _ignoreCollisions = new HashSet<Collider>();

    /// <summary>
    /// Last hit recorded by any detection path, overwritten on every hit.
    /// </summary>
    private GameObject _hitObject = null;
    private Vector3 _hitPoint = Vector3.zero;
    private Vector3 _hitNormal = Vector3.up;
    #endregion

    #region Properties
    public float LifeTime { get { return _lifeTime; } }
    public int NumUpdateFrames { get { return _numUpdateFrames; } }
    public int NumCollisions { get { return _numCollisions; } }
    public int NumHitableCollisions { get { return _numHitableCollisions; } }
    public HashSet<Collider> IgnoreCollisions { get { return _ignoreCollisions; } }
    public Vector3 PrevPos { get { return _prevPos; } }
    public Vector3 PrevVel { get { return _prevVel; } }
    public Character Source { get; set; }
    public Consumable Consumable { get; set; }
    public bool Active { get; set; }
    #endregion

    #region Procedures
    /// <summary>
    /// Hook called after ImpactDamage on every detected hit; an override that clears Active here
    /// skips the Trajectory path's bounce response and its counting.
    /// </summary>
    protected virtual void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode) {}

    protected virtual void Awake()
    {
        LogTo("Other.Projectile");
        _rigidbody = rigidbody;
        // First collider on this object or its children; FixedUpdateCollision reads its bounds and
        // physic material every step, so the prefab needs one.
        _collider = GetComponentInChildren<Collider>();
    }

    protected virtual void Start()
    {
        // Custom gravity replaces the built-in gravity rather than adding to it; FixedUpdate
        // applies it as a force.
        if (CustomGravity != 0)
        {
            _rigidbody.useGravity = false;
        }
        // Seeds the sweep origin; the first FixedUpdateCollision skips the sweep and only stores
        // state.
        _prevPos = transform.position;
        Active = true;
    }

    protected virtual void Update() {}

    protected virtual void FixedUpdate()
    {
        if (!Active)
        {
            return;
        }

        // Lifetime only advances on active fixed steps, so an inactive or disabled projectile does
        // not age.
        _lifeTime += Time.fixedDeltaTime;

        if (_lifeTime >= MaxLifeTime)
        {
            Active = false;
            Destroy(gameObject);
            return;
        }

        // AddForce in the default force mode divides by mass, so multiplying by mass makes
        // CustomGravity an acceleration that does not depend on the body's mass.
        if (CustomGravity != 0 && _rigidbody)
        {
            _rigidbody.AddForce(new Vector3(0, CustomGravity, 0) * _rigidbody.mass);
        }

        FixedUpdateCollision();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (!Active || !enabled)
        {
            return;
        }

        // Only the first contact point is used; a collision without contacts is ignored and not
        // counted.
        if (collision.contacts.Length > 0)
        {
            _hitObject = collision.collider.gameObject;
            _hitPoint = collision.contacts[0].point;
            _hitNormal = collision.contacts[0].normal;

            // Counted before OnCollision, so an override already sees NumCollisions including this
            // hit.
            _numCollisions++;
            ImpactDamage(collision.collider.gameObject, collision.contacts[0].point);
            OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Primitive);

            // Layer bit test: layer 9 gives 1 << 9 = 512, and the hit counts as hitable if that
            // bit is set in Const.LayerMaskAllHitable. Only the first hitable hit stops the
            // projectile by zeroing its velocity.
            if ((1 << collision.collider.gameObject.layer & Const.LayerMaskAllHitable) != 0)
            {
                if (_numHitableCollisions == 0)
                {
                    rigidbody.velocity = Vector3.zero;
                }
                _numHitableCollisions++;
            }
        }
    }

    /// <summary>
    /// Runs once per active physics step, after the lifetime and gravity checks. Steps 1 and 2 may
    /// each report one hit, and step 3 always stores the state that the next step compares against.
    /// </summary>
    private void FixedUpdateCollision()
    {
        var gameObject = this.gameObject;
        var transform = gameObject.transform;
        var currentPos = transform.position;
        var colliderBoundsMagnitude = _collider.bounds.extents.magnitude;

        // Snapshot that lets step 2 tell whether step 1 counted a hit during this call.
        var numCollisions = _numCollisions;
        
        // 1. Calculate distance between prev position and current position (for this frame). Try to find objects-to-hit via raycast.
        if (_numUpdateFrames > 0)
        {
            if ((currentPos - _prevPos).magnitude > float.Epsilon)
            {
                bool mismatch = false;

                var ray = new Ray(_prevPos, currentPos - _prevPos);
                var dis = (currentPos - _prevPos).magnitude;
                ray.direction.Normalize();
                var rayHits = Physics.RaycastAll(ray, dis, Const.LayerMaskHitByProjectile);

                // Sentinel with infinite distance, so the first accepted hit always replaces it.
                // The loop keeps the nearest hit whose root object is not this projectile and
                // whose collider is not in the ignore set.
                var ray2 = new RaycastHit { distance = float.PositiveInfinity };
                foreach (var rh in rayHits)
                {
                    if (rh.collider.transform.root.gameObject != gameObject && !_ignoreCollisions.Contains(rh.collider))
                    {
                        mismatch = true;
                        if (ray2.distance > rh.distance)
                        {
                            ray2 = rh;
                        }
                    }
                }

                if (mismatch)
                {
                    _hitObject = ray2.collider.gameObject;
                    _hitPoint = ray2.point;
                    _hitNormal = ray2.normal;

                    // Moves the projectile back to the hit point, pushed out along the normal by
                    // the collider's bounding radius. For example, extents (0.1, 0.1, 0.5) give
                    // about 0.52 units, so the collider does not start the next step inside the
                    // surface.
                    transform.position = ray2.point + ray2.normal * colliderBoundsMagnitude;
                    ImpactDamage(ray2.collider.gameObject, ray2.point);
                    OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Trajectory);

                    // The bounce response below runs only if OnCollision left the projectile
                    // active.
                    if (Active)
                    {
                        float thisBounciness = _collider.material.bounciness;
                        float otherBounciness = ray2.collider.material.bounciness;
                        // Average is the fallback, so PhysicMaterialCombine.Average needs no case;
                        // only this collider's combine mode is checked. Example: 0.6 and 0.2 give
                        // 0.4, or 0.12 with Multiply.
                        float combinedBounciness = (thisBounciness + otherBounciness) / 2;

                        switch (_collider.material.bounceCombine)
                        {
                            case PhysicMaterialCombine.Maximum:
                                combinedBounciness = Mathf.Max(thisBounciness, otherBounciness);
                                break;
                            case PhysicMaterialCombine.Minimum:
                                combinedBounciness = Mathf.Min(thisBounciness, otherBounciness);
                                break;
                            case PhysicMaterialCombine.Multiply:
                                combinedBounciness = thisBounciness * otherBounciness;
                                break;
                        }

                        float thisFriction = _collider.material.dynamicFriction;
                        float otherFriction = ray2.collider.material.dynamicFriction;
                        float combinedFriction = (thisFriction + otherFriction) / 2;

                        switch (_collider.material.frictionCombine)
                        {
                            case PhysicMaterialCombine.Maximum:
                                combinedFriction = Mathf.Max(thisFriction, otherFriction);
                                break;
                            case PhysicMaterialCombine.Minimum:
                                combinedFriction = Mathf.Min(thisFriction, otherFriction);
                                break;
                            case PhysicMaterialCombine.Multiply:
                                combinedFriction = thisFriction * otherFriction;
                                break;
                        }

                        // Splits the velocity into a part along the surface normal and the rest.
                        // The normal part is reversed and scaled by bounciness; the tangent part
                        // is scaled by 1 minus the clamped friction. Example: velocity (10, -5,
                        // 0), normal (0, 1, 0), bounciness 0.4 and friction 0.5 give (5, 2, 0).
                        var normalDir = ray2.normal * Vector3.Dot(ray2.normal, _rigidbody.velocity);
                        var tangentDir = _rigidbody.velocity - normalDir;
                        rigidbody.velocity = -normalDir * combinedBounciness + tangentDir * (1f - Mathf.Clamp01(combinedFriction));

                        // Unlike the contact path, this hit is counted after OnCollision and only
                        // when the projectile stayed active.
                        _numCollisions++;

                        if ((1 << ray2.collider.gameObject.layer & Const.LayerMaskAllHitable) != 0)
                        {
                            if (_numHitableCollisions == 0)
                            {
                                rigidbody.velocity = Vector3.zero;
                            }
                            _numHitableCollisions++;
                        }
                    }
                }
            }
        }

        // 2.1. If still active in this frame and the velocity has reversed, construct a raycast opposite
        //  to the current projectile velocity. Find all objects-to-hit in this raycast.
        // 2.2. If objects were found, apply damage, call OnCollision with Velocity type.
        if (Active && numCollisions == _numCollisions && Vector3.Dot(_rigidbody.velocity, _prevVel) < 0)
        {
            // Casts against the current velocity, toward where the projectile was heading before
            // the reversal, over twice one step's travel. For example, speed 30 at a 0.02 step
            // reaches 1.2 units.
            var ray = new Ray(transform.position, -_rigidbody.velocity.normalized);
            var dis = _rigidbody.velocity.magnitude * Time.fixedDeltaTime * 2;
            var rayHits = Physics.RaycastAll(ray, dis, Const.LayerMaskHitByProjectile);

            bool mismatch = false;
            var ray2 = new RaycastHit { distance = float.PositiveInfinity };
            foreach (var rh in rayHits)
            {
                if (rh.collider.transform.root.gameObject != gameObject && !_ignoreCollisions.Contains(rh.collider))
                {
                    mismatch = true;
                    if (ray2.distance > rh.distance)
                    {
                        ray2 = rh;
                    }
                }
            }

            if (mismatch)
            {
                // Counted before OnCollision, as in the contact path; the projectile is placed
                // exactly on the hit point with no normal offset.
                _numCollisions++;

                _hitObject = ray2.collider.gameObject;
                _hitPoint = ray2.point;
                _hitNormal = ray2.normal;

                transform.position = _hitPoint;
                ImpactDamage(_hitObject, _hitPoint);
                OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Velocity);
            }
        }

        // 3. Store parameters to use in next frame.
        _prevVel = _rigidbody.velocity;
        var pos = transform.position;
        // _prevPos only advances once it lags more than one unit behind, and then stops exactly
        // one unit behind. From (0, 0, 0) with the projectile at (3, 0, 0) it moves to (2, 0, 0),
        // so each sweep overlaps the end of the previous one.
        if ((pos - _prevPos).magnitude > 1)
        {
            _prevPos = _prevPos + (pos - _prevPos).normalized * ((pos - _prevPos).magnitude - 1);
        }
        // Counts completed calls; any nonzero value enables the sweep in step 1.
        _numUpdateFrames++;
    }

    /// <summary>
    /// Applies speed-based damage to the nearest Character found from obj upwards, before
    /// OnCollision runs; objects without one take no damage here. The current speed is the first
    /// HitInfo argument: 40 units per second passes 40.
    /// </summary>
    private void ImpactDamage(GameObject obj, Vector3 hitPoint)
    {
        var character = Util.FindComponentUpwards<Character>(obj);
        if (character)
        {
			character.OnDamage(new HitInfo(rigidbody.velocity.magnitude, DamageInfo.Type.Bullet, Source, rigidbody.velocity, 0, 0, 100, 1, hitPoint, obj));
        }
    }

    /// <summary>
    /// Spawns prefab at position with the given velocity under the scene's projectile group. The
    /// prefab needs a Rigidbody and a collider, and owner must not be null when the prefab carries
    /// an AbstractProjectile.
    /// </summary>
    public static GameObject Create(GameObject prefab, Vector3 position, Vector3 velocity, Character owner, Consumable consumable = null)
    {
        var projectileObj = Instantiate(prefab, position, Quaternion.identity) as GameObject;
		projectileObj.transform.parent = Scene.Groups.Projectiles;
		projectileObj.transform.position = position;
        projectileObj.rigidbody.velocity = velocity;
        var projectile = projectileObj.GetComponent<AbstractProjectile>();
        if (projectile)
        {
            // Each enabled owner collider is excluded twice: from Unity contacts through
            // Physics.IgnoreCollision, and from this class's raycasts through IgnoreCollisions,
            // because raycasts do not honor the former.
            foreach (var ownerCollider in owner.gameObject.GetComponentsInChildren<Collider>(false).Where(c => c.enabled))
            {
                projectile.IgnoreCollisions.Add(ownerCollider);
                Physics.IgnoreCollision(projectileObj.collider, ownerCollider);
            }
            projectile.Source = owner;
            projectile.Consumable = consumable;
        }

        // Returns the object even when it has no AbstractProjectile component; in that case only
        // position, parent and velocity are set.
        return projectileObj;
    }
    #endregion
}

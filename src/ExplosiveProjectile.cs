/*
 * Projectile that explodes ActionDelay seconds after its first collision, counted in fixed steps.
 * OnCollision only records the latest hit. Action later uses that hit's normal to orient
 * EffectPrefab, deals area damage within ActionRadius and plays ActionSound if set. It then
 * freezes and hides the body and clears Active, so the base class stops processing.
 */
using UnityEngine;

public class ExplosiveProjectile : GuidedProjectile {

    public float ActionDelay = 1;
    public float ActionRadius = 7.5f;
	public string ActionSound = string.Empty;
	
	public GameObject EffectPrefab;
	
	public float MinDamage = 50;
	public float MaxDamage = 750;
	public float DamageRandomness = 0.2f;
	
	public GameObject Smoke;
	public float SmokeLifetime;
	public float MaxImpulse = 20;
	
	public bool AutoAiming = false;
	
	
    private float _timeout = 0;
    private Vector3 _lastHitPoint = Vector3.zero;
    private Vector3 _lastHitNormal = Vector3.up;
    private GameObject _lastHitObject = null;

    override protected void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode)
    {
        _lastHitObject = hitObject;
        _lastHitPoint = hitPoint;
        _lastHitNormal = hitNormal;
    }

    override protected void Awake()
    {
        base.Awake();
        _guidanceToHead = false;
        _guidanceToPartialHeight = Util.Range(0.25f, 0.5f);
    }

    override protected void Start()
    {
        // With an ActionDelay of 0 or less the timeout stays 0, so the explosion fires on the
        // first step after a collision.
        if (ActionDelay > 0)
        {
            _timeout = ActionDelay;
        }
        base.Start();
    }

    override protected void FixedUpdate()
    {
        // Counting starts only after the first collision: ActionDelay 1 at a 0.02 step fires on
        // about the 50th step. Action's Active = false then makes base.FixedUpdate return at once.
        if (Active && NumCollisions > 0)
        {
            _timeout -= Time.fixedDeltaTime;
            if (_timeout <= 0)
            {
                Action();
            }
        }
        base.FixedUpdate();
    }
	
	protected virtual void Action()
	{
        if (Smoke)
        {
            Smoke.transform.parent = transform.parent;
            Destroy(Smoke, SmokeLifetime);
        }
        
        if (EffectPrefab)
		{
            // A nearly stopped projectile gets a vertical spot from half a unit above. A moving
            // one gets a spot along the last stretch from PrevPos, one unit longer than the
            // distance travelled.
            if (rigidbody.velocity.magnitude < 1)
			{
                Scene.EffectsManager.DrawExplosionSpot(transform.position + Vector3.up * 0.5f, Vector3.down);
            }
			else
			{
				float length = (transform.position - PrevPos).magnitude + 1;
				Scene.EffectsManager.DrawExplosionSpot(PrevPos, (transform.position - PrevPos).normalized * length);
			}
            var normal = _lastHitNormal;
            // Downward normal components are dropped before adding up, which tilts the effect
            // upward: (0, -1, 0) becomes (0, 1, 0), and (1, 0, 0) becomes about (0.71, 0.71, 0).
            normal.y = normal.y < 0 ? 0 : normal.y;
            normal = (normal + Vector3.up).normalized;
            Quaternion rotation = Quaternion.LookRotation(normal);
            var effect = Instantiate(EffectPrefab, transform.position, rotation) as GameObject;
            TrailRenderer trail = GetComponent<TrailRenderer>();
            if (trail)
            {
                // Destruction waits for the trail to fade, which is why the body is frozen and its
                // meshes hidden below.
                Destroy(gameObject, trail.time);
            }
            else
            {
                Destroy(gameObject);
            }

            Destroy(effect.gameObject, 5);
        }

		Util.ExplosionDealsDamage(MaxDamage, MinDamage, DamageRandomness, transform.position, ActionRadius, Source, Consumable, MaxImpulse, c => true);
		if (ActionSound != string.Empty)
		{
			SoundManager.Play(ActionSound, transform.position);
		}

        if (rigidbody)
        {
            rigidbody.detectCollisions = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.Sleep();
        }

        foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>())
        {
            renderer.enabled = false;
        }

        Scene.Camera.OnExplosion(transform.position);
        
        Active = false;
	}
}

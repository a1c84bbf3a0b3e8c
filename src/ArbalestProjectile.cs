/*
 * Bolt projectile whose first hit, from any detection path, deals random damage between MinDamage
 * and MaxDamage and ends the projectile. A dummy from RagdollManager stays with the target: a
 * Character keeps it when Pierce succeeds, and other objects get it parented at the hit point. If
 * neither applies, the dummy is destroyed. InitiateGuidance turns the current speed toward a
 * target.
 */
using UnityEngine;

public class ArbalestProjectile : GuidedProjectile {

    public GameObject ArbalestProjectileDummy;
    public GameObject Trail;

    public float TrailLifetime;

    public float MinDamage = 0;
    public float MaxDamage = 100;

  
    override protected void Awake()
    {
        if (ArbalestProjectileDummy && RagdollManager.instance)
		{
            RagdollManager.instance.Preinstance(ArbalestProjectileDummy);
		}
        
        base.Awake();
    }
	
    /// <summary>
    /// The Active guard lets only the first hit count, and the final Active = false stops later
    /// paths. Destroy is deferred to the end of the frame, so the code after it still runs.
    /// </summary>
    override protected void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode)
    {
        if (!Active)
        {
            return;
        }
        
        GameObject dummy = ArbalestProjectileDummy ? RagdollManager.instance.Instantiate(ArbalestProjectileDummy) : null;
        Character character = hitObject ? Util.FindComponentUpwards<Character>(hitObject) : null;
        
        if (character)
        {
            // A true Pierce hands the dummy to the character, so it is not destroyed below.
            bool pierce = dummy ? character.Pierce(dummy, hitPoint) : false;

            if (pierce)
            {
                dummy = null;
            }
                
			character.OnDamage(new HitInfo(Random.Range(MinDamage, MaxDamage), DamageInfo.Type.Bullet, Source, rigidbody.velocity * rigidbody.mass, 0, 0, 100, 1, 
				hitPoint, hitObject));

            if (Trail)
            {
                // The trail is detached and lasts TrailLifetime seconds beyond the bolt.
                Trail.transform.parent = null;
                Destroy(Trail, TrailLifetime);
                Trail = null;
            }

            Destroy(gameObject);
        }
        else if (hitObject)
        {
            Collider col = hitObject.GetComponent<Collider>();
            if (!col)
            {
                col = hitObject.GetComponentInChildren<Collider>();
            }
			
            if (col) 
			{
				Scene.EffectsManager.OnHit(col, hitPoint, hitNormal, rigidbody.velocity, false, false, 
					new HitInfo(Random.Range(MinDamage, MaxDamage), DamageInfo.Type.Bullet, Source, rigidbody.velocity * rigidbody.mass, 0, 0, 100, 1, 
					hitPoint, hitObject));
			}

			Destroy(gameObject);
            if (dummy)
            {
                dummy.transform.position = hitPoint;
                dummy.transform.parent = hitObject.transform;
            }
            dummy = null;
		}
        else
        {
            Destroy(gameObject);
        }

        if (dummy)
        {
            Destroy(dummy);
        }

        Active = false;
    }

    override public void InitiateGuidance(GameObject shootingToObject, Vector3 shootingTo)
    {
        var unit = Util.FindComponentUpwards<Unit>(shootingToObject);

        var tmp = unit ? GetTargetPosition(unit) : shootingTo;
        transform.forward = (tmp - transform.position).normalized;
        // Keeps the speed and changes only the direction; speed 50 stays 50 toward the new aim
        // point.
        rigidbody.velocity = transform.forward * rigidbody.velocity.magnitude;   
    }
}

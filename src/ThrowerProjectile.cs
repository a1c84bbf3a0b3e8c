/*
 * Detonates as a goo explosion. It detaches the smoke, plays the goo hit effect, damages every
 * character in ActionRadius, then hides and stops the body and destroys the object 1.5 s later.
 */
using UnityEngine;

public class ThrowerProjectile : ExplosiveProjectile
{
    protected override void Action()
    {
        // Handle smoke
        if (Smoke)
        {
            // Reparenting keeps the smoke alive after this object is destroyed; it is removed
            // after SmokeLifetime instead.
            Smoke.transform.parent = transform.parent;
            Destroy(Smoke, SmokeLifetime);
        }
		
		if (EffectsManager.instance) {
			EffectsManager.instance.OnGreenGooHit( transform.position );
		}
		
		//don't emit any smoke when its imploding
		ParticleSystem pSys =  GetComponentInChildren<ParticleSystem>();
		if (pSys) {
			GetComponentInChildren<ParticleSystem>().enableEmission = false;
		}
		
		Util.ExplosionDealsDamage( MaxDamage, MinDamage, DamageRandomness, transform.position, ActionRadius, Source, Consumable, MaxImpulse, ((Character c) => { return true; }));
		
		Destroy(gameObject.GetComponent<MeshRenderer>());
		Destroy (rigidbody);
		Destroy(gameObject, 1.5f);
			

        // Sound effect
        if (ActionSound != string.Empty)
        {
            SoundManager.Play(ActionSound, transform.position, 25.0f, 150.0f);
        }

        // Unity destroys components at the end of the frame, so the rigidbody destroyed above
        // still exists here and is stopped.
        if (rigidbody)
        {
            rigidbody.detectCollisions = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.Sleep();
        }

		foreach (MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>()) {
			renderer.enabled = false;
		}

        Active = false;
    }
}

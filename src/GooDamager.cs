/*
 * Makes a goo puddle a trigger of radius 2 that damages characters on the hitable layer standing
 * in it. Its own source is excluded, and each character is hit only as often as Util.DoRarely
 * permits.
 */
using UnityEngine;

public class GooDamager : MonoBehaviour
{
	const float radius = 2.0f;
	
	[System.NonSerialized]
	public Character source;

	void Awake()
	{
		SphereCollider sc = gameObject.AddComponent<SphereCollider>();
		sc.radius = radius;
		sc.gameObject.layer = Const.LayerTransparentFX;
		sc.isTrigger = true;
	}

	void OnTriggerEnter(Collider collider)
	{
		Hit(collider);
	}

	void OnTriggerStay(Collider collider)
	{
		Hit(collider);
	}

	public void Hit(Collider collider)
	{		
		var obj = collider.gameObject;
		
		if (obj.layer != Const.LayerHitable) return;

		Character c = obj.GetComponent<Character>();
		if (c == null || c == source) return;

		if (!Util.DoRarely(c, "goo_damage", 0.25f)) return;

		SoundManager.PlayExclusive("Zombie/Spitter/spitter_acid_1", transform.position, 5, 25);
		// Damage is the Spitter's gooDamage, or 50 otherwise, divided by four, which gives 12.5
		// per accepted hit by default. It also applies a small push away from the puddle.
		c.OnDamage(new ExplosionInfo((source is Spitter ? (source as Spitter).gooDamage : 50f) / 4f, DamageInfo.Type.Explosion, source, (c.transform.position - transform.position).normalized * 0.1f, 0, 0, 0, transform.position, radius));
	}
}

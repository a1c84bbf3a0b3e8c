/*
 * Turns a goo projectile's collision into a damaging puddle on level ground near its source's
 * height. Hit destroys the projectile and plays a sound. It then spawns a surface goo effect
 * carrying a GooDamager with the same source, unless a puddle landed close by recently.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

public class Goo : MonoBehaviour
{
	struct LastGoo
	{
		public float time;
		public Vector3 place;
	}

	const int lastGooLimit = 10;

	/// <summary>
	/// This queue is shared by every Goo and holds the last 10 puddles. Each one blocks new puddles
	/// within 2.5 units for 5 s.
	/// </summary>
	static Queue<LastGoo> lastGoo = new Queue<LastGoo>();

	[NonSerialized]
	public Character source;

	void OnCollisionEnter(Collision collision)
	{
		Hit(collision);
	}

	public void Hit(Collision collision)
	{
		Destroy(gameObject);

		SoundManager.PlayExclusive("Zombie/Spitter/spitter_acid_1", transform.position, 5f, 25f);

		ContactPoint contact = collision.contacts[0];
		
		Vector3 normal = contact.normal;
		// Flips the normal to face up so only the slope matters. Hits more than 10° from
		// horizontal, or more than 0.1 in height from the source, leave no puddle.
		if (Vector3.Dot(normal, Vector3.up) < 0) normal = -normal;

		if (Mathf.Abs(Vector3.Angle(normal, Vector3.up)) > 10) return;

		if(source != null)
		{
			if(Mathf.Abs(source.transform.position.y - contact.point.y) > 0.1f)
			{
				return;
			}
		}

		foreach (var lg in lastGoo)
		{
			if (Time.time - lg.time < 5 && Vector3.Distance(contact.point, lg.place) < 2.5f)
			{
				return;
			}
		}

		lastGoo.Enqueue(new LastGoo(){ time = Time.time, place = contact.point });
		while (lastGoo.Count > lastGooLimit)
			lastGoo.Dequeue();
		
		GameObject gooObj = Scene.EffectsManager.DrawSurfaceGoo(contact.point + Vector3.up * 0.05f);

		GooDamager goodamager = gooObj.AddComponent<GooDamager>();
		goodamager.source = source;
	}
}

/*
 * Draws nearby enemies to this object. It periodically sends Zombie units within
 * attractionDistance running to it unless they already attack it, and retargets Special units;
 * each check is gated by Util.DoRarely.
 */
using UnityEngine;

public class GrenadeBeacon : MonoBehaviour {

	public GameObject beaconEffect;
	private GameObject effect;
	
	public float attractionDistance = 12;
	
	void Start () {
		// The beacon effect is spawned as a child at this object's origin.
		effect = Instantiate(beaconEffect) as GameObject;
		effect.transform.parent = transform;
		effect.transform.localPosition = Vector3.zero;
	}
	
	void Update () {
		if (Util.DoRarely(this, "attract_zombies", 0.3f))
		{
			foreach(Zombie target in Scene.Nearby<Zombie>(transform.position, attractionDistance))
			{
				if (Util.DoRarely(target, "change_target", 2) && !target.IsAttacking(gameObject))
				{
					target.Run(gameObject);
				}
			}
		}
		
		if (Util.DoRarely(this, "attract_specials", 1f))
		{
			foreach(Special special in Scene.Nearby<Special>(transform.position, attractionDistance))
			{
				special.UpdateTarget(gameObject);
			}
		}
	}
}

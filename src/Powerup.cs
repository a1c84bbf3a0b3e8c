/*
 * Empty MonoBehaviour base class; DamageBooster derives from it.
 */
using UnityEngine;

public class Powerup : MonoBehaviour {
	
}

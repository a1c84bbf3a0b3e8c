/*
 * Declares an empty Character subtype that adds no behaviour of its own.
 */
using UnityEngine;

public class Animal : Character {

	
}

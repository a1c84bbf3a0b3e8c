/*
 * Subclass of Item that adds no members or behavior.
 */
using UnityEngine;

public class Equippable : Item {}

using UnityEngine;

/// <summary>
/// Marks a spawned unit as the boss of the task that spawned it; the task is done when the boss
/// dies.
/// </summary>
public class KillBoss : MonoBehaviour
{
}

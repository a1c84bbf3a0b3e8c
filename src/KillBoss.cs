// Missing game class: marks a spawned unit as the boss of the task that spawned it. Spawner moves
// such a unit under that task and sends OnSpawnedKillBoss upwards; the task is done when it dies.
using UnityEngine;

public class KillBoss : MonoBehaviour
{
}

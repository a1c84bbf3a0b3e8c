/*
 * SpawnUnit forwards to the base Spawn, so objects land within 1 unit of this point, randomly
 * rotated; the point is drawn as a yellow cube.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class StaticSpawnPoint : SpawnPoint
{
    public float SpawnChance = 80f;
    
    public GameObject SpawnUnit(Object whatToSpawn)
    {
        return Spawn(whatToSpawn);
    }

    protected override void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawCube(gameObject.transform.position, Vector3.one * 0.5f);
    }
}

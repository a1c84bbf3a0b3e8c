/*
 * Places a spawned object at this point, reusing one from Scene.Spawner.GetFromHell by name or
 * else instantiating it, then parents it under Scene.Groups.Spawned and orients it.
 */
using UnityEngine;
using Object = UnityEngine.Object;

public class SpawnPoint : NavMeshPoint
{
    protected GameObject Spawn(Object whatToSpawn, float radius, bool rotateRandomly)
    {
        log.Debug(gameObject, "spawned '{0}'", whatToSpawn.name);

        // The offset is Util.RandomInCircle scaled by a random factor between 0 and radius, so
        // radius 0 spawns exactly here.
        var pos = transform.position + Util.RandomInCircle() * Random.Range(0f, radius);
        
        GameObject newObj = Scene.Spawner.GetFromHell(whatToSpawn.name, null, pos);
        if (!newObj)
            newObj = Instantiate(whatToSpawn, pos, Quaternion.identity) as GameObject;

        newObj.transform.parent = Scene.Groups.Spawned;
        if (rotateRandomly)
            newObj.transform.Rotate(Vector3.up, Random.Range(0, 360));
        else
            newObj.transform.forward = transform.forward;

        return newObj;
    }

    /**
     * Will spawn and set correct parameters or do nothing if not appropriate spawn point
     */
    public virtual GameObject Spawn(Object whatToSpawn)
    {
        return Spawn(whatToSpawn, 1f, true);
    }

    protected override void OnDrawGizmos()
    {
        Gizmos.color = new Color(0.13f, 0.7f, 0.0f);
        Gizmos.DrawCube(transform.position + Vector3.up * 0.5f * 0.5f, Vector3.one * 0.5f);
    }
}

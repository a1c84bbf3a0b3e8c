/*
 * In Awake, moves the object onto the nearest NavMesh point within 10 units, or leaves it in place
 * if none is found; in the editor it draws a grey 1 by 2.5 by 1 box standing on that point.
 */
using UnityEngine;

public class NavMeshPoint : MonoBehaviourAndLog
{
    protected virtual void Awake()
    {
        LogTo("Spawn.SpawnPoint");
        BindToNavMesh();
    }

    protected virtual void Start()
    {
    }

    protected void BindToNavMesh()
    {
        NavMeshHit hit;
        NavMesh.SamplePosition(transform.position, out hit, 10.0f, NavMesh.AllAreas);
        if (hit.hit)
        {
            transform.position = hit.position;
        }
    }

    protected virtual void OnDrawGizmos()
    {
        var fakeHeight = 2.5f;
        Gizmos.color = Color.grey;
        Gizmos.DrawCube(transform.position + 0.5f * Vector3.up * fakeHeight, new Vector3(1f, fakeHeight, 1f));
    }
}

/*
 * Creates one instance of the map window prefab when the scene starts.
 */
using UnityEngine;

public class MapScene : MonoBehaviour
{
    public GameObject MapWindowPrefab;

    void Start()
    {
        Instantiate(MapWindowPrefab);
    }
}

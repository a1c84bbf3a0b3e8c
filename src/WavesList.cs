using UnityEngine;

/// <summary>
/// The debug list of wave prefabs that the cheats window can spawn in front of the player.
/// </summary>
public class WavesList : MonoBehaviour
{
	public GameObject[] waves = new GameObject[0];
}

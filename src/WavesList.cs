// Missing game class: the debug list of wave prefabs (Resources "WavesList") that the cheats window
// can spawn in front of the player.
using UnityEngine;

public class WavesList : MonoBehaviour
{
	public GameObject[] waves = new GameObject[0];
}

/*
 * On Awake, spawns Prefab as a child at local origin, then disables itself.
 */
using UnityEngine;

public class AddChildPrefab : MonoBehaviour {
	public GameObject Prefab;

	private void Awake() {
		GameObject obj = Instantiate(Prefab) as GameObject; 
		obj.transform.parent = transform;
		obj.transform.localPosition = Vector3.zero;

		enabled = false;
	}
}

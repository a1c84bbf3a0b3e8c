using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's keeper of ragdolls and severed limbs: it pre-instantiates prefabs, keeps at most
/// MaxRagdolls bodies (the oldest go first) and puts stump prefabs on dismembered joints.
/// </summary>
public class RagdollManager : MonoBehaviour
{
	public enum LimbType
	{
		Hand,
		Leg,
		Spine
	}

	public static RagdollManager instance;

	public int MaxRagdolls = 10;
	public GameObject HandStumpPrefab;
	public GameObject LegStumpPrefab;
	public GameObject SpineStumpPrefab;

	Dictionary<GameObject, GameObject> _preinstanced = new Dictionary<GameObject, GameObject>();
	List<GameObject> _managed = new List<GameObject>();

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	public bool CanSpawnRagdoll
	{
		get
		{
			_managed.RemoveAll(o => !o);
			return _managed.Count < MaxRagdolls;
		}
	}

	/// <summary>
	/// Makes one inactive copy of the prefab ahead of time, so the next Instantiate of it is cheap.
	/// </summary>
	public void Preinstance(GameObject prefab)
	{
		GameObject copy;
		if (_preinstanced.TryGetValue(prefab, out copy) && copy)
			return;
		copy = Object.Instantiate(prefab) as GameObject;
		copy.SetActiveRecursively(false);
		copy.transform.parent = transform;
		_preinstanced[prefab] = copy;
	}

	public GameObject Instantiate(GameObject prefab)
	{
		GameObject copy;
		if (_preinstanced.TryGetValue(prefab, out copy) && copy)
		{
			_preinstanced.Remove(prefab);
			copy.transform.parent = null;
			copy.SetActiveRecursively(true);
			return copy;
		}
		return Object.Instantiate(prefab) as GameObject;
	}

	public void Manage(GameObject obj)
	{
		_managed.RemoveAll(o => !o);
		if (!_managed.Contains(obj))
			_managed.Add(obj);
		while (_managed.Count > MaxRagdolls)
		{
			Destroy(_managed[0]);
			_managed.RemoveAt(0);
		}
	}

	public void ManageCharacter(Character character)
	{
		Manage(character.gameObject);
	}

	/// <summary>
	/// Puts the stump for the limb type where the bone was, on the bone's parent, facing along the
	/// cut axis given in the bone's space. A limb type without a stump prefab shows nothing.
	/// </summary>
	public void ShowDismemberedJoint(Transform bone, Vector3 axis, LimbType limbType)
	{
		GameObject prefab = limbType == LimbType.Hand ? HandStumpPrefab : limbType == LimbType.Leg ? LegStumpPrefab : SpineStumpPrefab;
		if (prefab == null)
			return;
		GameObject stump = Object.Instantiate(prefab) as GameObject;
		stump.transform.position = bone.position;
		stump.transform.rotation = Quaternion.FromToRotation(Vector3.forward, bone.TransformDirection(axis));
		stump.transform.parent = bone.parent;
	}

	/// <summary>
	/// The rigidbody nearest the top of the hierarchy (the pelvis of a ragdoll).
	/// </summary>
	public static Rigidbody GetRootRigidBody(GameObject obj)
	{
		Rigidbody root = null;
		int rootDepth = int.MaxValue;
		foreach (Rigidbody body in obj.GetComponentsInChildren<Rigidbody>())
		{
			int depth = 0;
			for (Transform t = body.transform; t != obj.transform && t != null; t = t.parent)
				depth++;
			if (depth < rootDepth)
			{
				root = body;
				rootDepth = depth;
			}
		}
		return root;
	}
}

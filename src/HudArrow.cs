using UnityEngine;

/// <summary>
/// The radar's mission arrow: it sits on a circle of Radius around the radar centre and points at
/// the target in the camera's frame.
/// </summary>
public class HudArrow : MonoBehaviour
{
	public float Radius = 20f;

	Transform _center;
	Transform _target;

	public void SetCenterTransform(Transform center)
	{
		_center = center;
	}

	public void SetTargetTransform(Transform target)
	{
		_target = target;
	}

	void Update()
	{
		bool visible = _center && _target && Scene.MainCamera;
		foreach (Renderer r in GetComponentsInChildren<Renderer>())
			r.enabled = visible;
		if (!visible)
			return;

		Transform cam = Scene.MainCamera.transform;
		Vector3 west = Util.XyzToXz0(cam.right).normalized;
		Vector3 north = Util.XyzToXz0(cam.forward).normalized;
		Vector3 diff = Util.XyzToXz0(_target.position - _center.position);
		float angle = (float)System.Math.Atan2(Vector3.Dot(west, diff), Vector3.Dot(north, diff));
		transform.localPosition = new Vector3(Mathf.Sin(angle) * Radius, Mathf.Cos(angle) * Radius, transform.localPosition.z);
		transform.localRotation = Quaternion.Euler(0f, 0f, -angle * Mathf.Rad2Deg);
	}
}

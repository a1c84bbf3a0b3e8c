/*
 * Each frame the object eases its position and Z rotation toward the target given to SetTarget,
 * and bobs its child Arrow out from the pivot. Any SetTarget call shows the object, and Hide
 * deactivates it.
 */
using UnityEngine;
public class TutorialArrow : MonoBehaviour
{
	const float ArrowOffsetY = -10;

	const float defaultDamping = 15;
	public GameObject Arrow;

	Vector3 _targetPosition;
	float _targetAngle;
	float _distance;
	float _damping;

	bool _show = true;

	void Awake()
	{
	}

	public void SetTarget(UIButton button, float angle, float distance)
	{
		SetTarget(button.transform.position + button.GetCenterPoint(), angle, distance);
	}
	
	public void SetTarget(Vector3 position, float angle)
	{
		SetTarget (position,angle, 0);
	}
	
	public void SetTarget(Vector3 position, float angle, float distance)
	{
		SetTarget (position, angle, distance, defaultDamping);
	}
	
	public void SetTarget(Vector3 position, float angle, float distance, float damping)
	{
		Show(true);
		
		_targetPosition = position;
		_targetAngle = angle;
		_distance = distance;
		_damping = damping;
	}
	
	public void Hide()
	{
		Show(false);
	}
	
	public void Show(bool show)
	{
		if (_show == show)
			return;
		_show = show;
		gameObject.SetActiveRecursively(_show);
	}

	void Update()
	{
		// Dividing by timeScale turns the scaled delta back into real time. At 60 fps, scale 1 and
		// damping 15, t is about 0.25, so a quarter of the remaining gap closes each frame.
		float t = (Time.deltaTime / Time.timeScale) * _damping;
		transform.position = Vector3.Lerp(transform.position, _targetPosition, t);
		transform.localEulerAngles = new Vector3(0, 0, Mathf.LerpAngle(transform.localEulerAngles.z , _targetAngle, t));
		// The bob ranges from 0 to 7 units, with a period of about 0.52 seconds of unscaled time.
		float blinkOffset = (Mathf.Sin(Time.realtimeSinceStartup * 12) + 1) * 0.5f * 7;
		Arrow.transform.localPosition = new Vector3(0, ArrowOffsetY - _distance - blinkOffset, -2.1f);
	}
}

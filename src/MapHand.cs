/*
 * Keeps a hand sprite pinned near a corner of the first orthographic camera's view with a jittery,
 * springy wobble. It also moves a light spot with parallax from the map scroll and fades a reflex
 * sprite in as the light spot approaches it. FixedUpdate runs a damped spring with random kicks
 * for the wobble state; Update turns that state into position and scale.
 */
using UnityEngine;

public class MapHand : MonoBehaviour
{
	public GameObject LightSpot = null;
	
	public GameObject LeftHandReflex = null;
	
	private Camera _camera = null;
	
	private Vector3 _viewport = Vector3.zero;
	
	private Vector3 _lightSpotOffset = Vector3.zero;
	
	private float _leftHandReflexOffsetMax = 0.0f;
	
	/// <summary>
	/// Starts at infinity so the first measured distance becomes the minimum.
	/// </summary>
	private float _leftHandReflexOffsetMin = float.PositiveInfinity;
	
	private Vector3 _jxLimit = new Vector3(8, 6, 1);
	
	private Vector3 _jx = Vector3.zero;
	
	private Vector3 _jdx = Vector3.zero;
	
	private void Start()
	{
		if (LightSpot)
		{
			_lightSpotOffset = LightSpot.transform.position - transform.position;
		}
		if (LeftHandReflex)
		{
			_leftHandReflexOffsetMax = (LeftHandReflex.transform.position - transform.position).magnitude;
		}
		// Only the first orthographic camera is used; without one, Update does nothing.
		foreach (Camera camera in Camera.allCameras)
		{
			if (!camera.isOrthoGraphic)
			{
				continue;
			}
			_camera = camera;
			// The corner of the view in camera space: half width and half height.
			_viewport = new Vector3(camera.orthographicSize * camera.aspect, camera.orthographicSize, 0);
			break;
		}
	}

	private void FixedUpdate()
	{
		// A damped spring pulling the wobble toward zero (stiffness 5, damping 0.75), integrated
		// with explicit Euler and then clamped to ±(8, 6, 1).
		Vector3 ax = (-_jx) * 5.0f - _jdx * 0.75f;
		_jdx += ax * Time.fixedDeltaTime;
		_jx += _jdx * Time.fixedDeltaTime;
		_jx.x = _jx.x > _jxLimit.x ? _jxLimit.x : _jx.x;
		_jx.x = _jx.x < -_jxLimit.x ? -_jxLimit.x : _jx.x;
		_jx.y = _jx.y > _jxLimit.y ? _jxLimit.y : _jx.y;
		_jx.y = _jx.y < -_jxLimit.y ? -_jxLimit.y : _jx.y;
		_jx.z = _jx.z > _jxLimit.z ? _jxLimit.z : _jx.z;
		_jx.z = _jx.z < -_jxLimit.z ? -_jxLimit.z : _jx.z;
		float m = _jdx.magnitude / 4.0f;
		m = Mathf.Clamp01(m);
		// Kicks are likelier when the wobble is slow: at speed 0 m is 1, so there is always a
		// kick; at speed 2, 0.5^0.25 ≈ 0.84; at speed 4 or more, none.
		m = Mathf.Pow(1.0f - m, 0.25f);
		if (Random.Range(0.0f, 1.0f) < m)
		{
			_jdx += new Vector3(Random.Range(-8.0f, 8.0f), Random.Range(-8.0f, 8.0f), Random.Range(-8.0f, 8.0f)) * Time.fixedDeltaTime;
		}
	}
	
	private void Update()
	{
		if (!_camera)
		{
			return;
		}
		Vector3 offset = transform.parent.GetComponent<MapScroller>().GetOffset();
		Vector3 h = new Vector3(GetComponent<PackedSprite>().width / 2, GetComponent<PackedSprite>().height / 2, 0);
		Vector3 s = new Vector3(0, GetComponent<PackedSprite>().height / 2.25f, 0);
		Vector3 handBottomRight = transform.localToWorldMatrix.MultiplyPoint(h);
		Vector3 handTopRight = transform.localToWorldMatrix.MultiplyPoint(s);
		Vector3 viewBottomRight = _camera.transform.localToWorldMatrix.MultiplyPoint(_viewport);
		// The target corner is offset by ten times the wobble plus the x and y limits, so the
		// wobble stays on one side of the corner.
		viewBottomRight += _jx * 10.0f;
		viewBottomRight += Vector3.right * _jxLimit.x;
		viewBottomRight += Vector3.up * _jxLimit.y;
		Vector3 am = viewBottomRight - handBottomRight;
		// The hand is snapped only along +x and −y, so its corner never lags behind the target in
		// those directions.
		Vector3 an = new Vector3(am.x > 0 ? am.x : 0, am.y < 0 ? am.y : 0, 0);
		transform.position += an;
		handBottomRight = transform.localToWorldMatrix.MultiplyPoint(h);
		handTopRight = transform.localToWorldMatrix.MultiplyPoint(s);
		viewBottomRight = _camera.transform.localToWorldMatrix.MultiplyPoint(_viewport);
		Vector3 aq = viewBottomRight - handTopRight;
		aq.z = 0;
		// Remaining gap eases with a gain from 0 to 5: a 25-unit gap gives k = 0.5, gain 2.5, so
		// about 2.5 × 25 units per second. The step is clamped so it never passes the target.
		float k = Mathf.Pow(Mathf.Clamp01(aq.magnitude / 100.0f), 0.5f);
		float l = 0 * (1.0f - k) + 5.0f * k;
		Vector3 offsetSpeed = aq * l * Time.deltaTime;
		if (offsetSpeed.magnitude > aq.magnitude)
		{
			offsetSpeed = aq;
		}
		transform.position += offsetSpeed;
		// Depth wobble becomes scale: at the z limit 1 the hand is 1.125 times its size.
		transform.localScale = Vector3.one * (1.0f + _jx.z * 0.125f);
		if (LightSpot)
		{
			// The light spot shifts opposite to the map offset, more vertically (0.25) than
			// horizontally (0.05).
			Vector3 parallax = new Vector3(offset.x * 0.05f, offset.y * 0.25f, 0);
			LightSpot.transform.position = transform.position + _lightSpotOffset - parallax;
			LightSpot.transform.localScale = Vector3.one * (3.083333f + _jx.z * 0.5f);
		}
		if (LeftHandReflex && LightSpot)
		{
			float f = (LightSpot.transform.position - LeftHandReflex.transform.position).magnitude;
			if (_leftHandReflexOffsetMin > f)
			{
				_leftHandReflexOffsetMin = f;
			}
			// Alpha is 1 at the nearest distance seen so far and falls with the fourth power
			// toward 0 at the starting distance.
			if (_leftHandReflexOffsetMin < _leftHandReflexOffsetMax)
			{
				float p = (f - _leftHandReflexOffsetMin) / (_leftHandReflexOffsetMax - _leftHandReflexOffsetMin);
				p = Mathf.Pow(1.0f - Mathf.Clamp01(p), 4.0f);
				LeftHandReflex.GetComponent<PackedSprite>().Color = new Color(1, 1, 1, p);
			}
		}
	}
}

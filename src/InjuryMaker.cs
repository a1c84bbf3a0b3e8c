/*
 * Marks up to three wound points on a character and feeds their world positions to the injurable
 * material. Injure attaches an empty child object to the hierarchy transform nearest the hit, so
 * the mark moves with that bone. Every frame, LateUpdate sends each existing mark's position as
 * _Sphere1 to _Sphere3, with 0.099 in w.
 */
using UnityEngine;

public class InjuryMaker : MonoBehaviour
{
	public Renderer InjurableRenderer;

	private int _injuries = 0;
	private Transform[] _marks = new Transform[3];
	private Vector3 _temp;
	private float _aaa;

	void Awake()
	{
	}

	public void Injure(Vector3 worldPosition, float amount)
	{
		// The amount argument is replaced by 0.05 and only stored, so the caller's value does not
		// change the marks.
		amount = 0.05f;
		
		// After three marks, further injuries are ignored, because the count never goes down.
		if (_injuries >= 3) return;

		var x = worldPosition;
		_temp = x;
		_aaa = amount;

		// find nearest bone
		var best = transform;
		var bestSqr = float.MaxValue;
		var bestLocalPosition = Vector3.zero;
		Util.DoForHierarchy(gameObject, false, obj =>
		{
			var sqr = (worldPosition - obj.transform.position).sqrMagnitude;

			if (sqr < bestSqr)
			{
				best = obj.transform;
				bestSqr = sqr;
			}
			return true;
		});

		// injure
		var injure = (new GameObject("Injury")).transform;
		injure.parent = best;
		injure.localPosition = Vector3.zero;
		
		_marks[_injuries] = injure;
		++_injuries;
	}

	void LateUpdate()
	{
		if (_marks[0])
			InjurableRenderer.material.SetVector("_Sphere1", new Vector4(_marks[0].position.x, _marks[0].position.y, _marks[0].position.z, 0.099f));
		if (_marks[1])
			InjurableRenderer.material.SetVector("_Sphere2", new Vector4(_marks[1].position.x, _marks[1].position.y, _marks[1].position.z, 0.099f));
		if (_marks[2])
			InjurableRenderer.material.SetVector("_Sphere3", new Vector4(_marks[2].position.x, _marks[2].position.y, _marks[2].position.z, 0.099f));
	}

	void OnDrawGizmos()
	{
		if (_marks[0])
			Gizmos.DrawSphere(_marks[0].transform.position, 0.1f);
		if (_marks[1])
			Gizmos.DrawSphere(_marks[1].transform.position, 0.1f);
		if (_marks[2])
			Gizmos.DrawSphere(_marks[2].transform.position, 0.1f);
	}
}

// Stand-in for the GUI add-on's Rect3D (add-on not available here): a rectangle kept as its corners.
using UnityEngine;

public struct Rect3D
{
	public Vector3 topLeft;
	public Vector3 bottomRight;

	public Rect3D(Rect rect)
	{
		topLeft = new Vector3(rect.xMin, rect.yMax, 0f);
		bottomRight = new Vector3(rect.xMax, rect.yMin, 0f);
	}
}

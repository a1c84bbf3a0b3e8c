using UnityEngine;

/// <summary>
/// Length of a navigation path along its corners.
/// </summary>
public static class PathHelper
{
	public static float GetPathLength(NavMeshPath path)
	{
		return GetPathLength(path, 0);
	}

	// From corner fromCorner to the end.
	public static float GetPathLength(NavMeshPath path, int fromCorner)
	{
		Vector3[] corners = path.corners;
		float length = 0f;
		for (int i = Mathf.Max(fromCorner, 0) + 1; i < corners.Length; i++)
		{
			length += Vector3.Distance(corners[i - 1], corners[i]);
		}
		return length;
	}
}

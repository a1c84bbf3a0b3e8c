/*
 * Builds a navmesh polyline through the route points registered with AddPoint and tracks which
 * point of it the player is at. Init must run after all points are added. BuildPath snaps each
 * point to the navmesh, orders the points by natural name order, joins consecutive points with
 * navmesh paths and inserts extra points on long legs. Update then re-evaluates the current index
 * as often as Util.DoRarelyReal allows, and OnDrawGizmos shows the path and that index in play
 * mode.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class PlayerProgress : MonoBehaviourAndLog
{
	public const float MAX_PATH_SEGMENT_SIZE = 8.0f;

	// Used in inspector for debug info
	public Vector3 CurrentDirection = Vector3.forward;

	/// <summary>
	/// Route markers. The order in which they are added does not matter, because BuildPath sorts
	/// them by name.
	/// </summary>
	List<GameObject> _points = new List<GameObject>(16);

	int _currentPathIndex = 0;
	NavMeshPath _tempPath = new NavMeshPath(); // Used for BuildPath method
	List<Vector3> _path = new List<Vector3>();

	public float DistToCurrentPathPoint;

	public void AddPoint(GameObject point)
	{
		_points.Add(point);
	}

	public List<Vector3> GetPath()
	{
		return _path;
	}

	public int CurrentPathIndex
	{
		get { return _currentPathIndex; }
		// Needs at least two path points, because it reads the next point to set CurrentDirection.
		// Writing _currentPathIndex directly, as UpdatePlayerProgress does, leaves
		// CurrentDirection unchanged.
		private set
		{
			_currentPathIndex = value;
			CurrentDirection = (_path[_currentPathIndex + 1] - _path[_currentPathIndex]).normalized;
		}
	}

	void Awake()
	{
		LogTo("Player.PlayerProgress");
	}

	public void Init()
	{
		BuildPath();
	}

	void BuildPath()
	{
		// First, make all the points homed on the nav mesh
		foreach (var point in _points)
		{
			NavMeshHit hit;
			// Points within 10 units of the navmesh are moved onto it; points farther away keep
			// their position and are logged.
			NavMesh.SamplePosition(point.transform.position, out hit, 10.0f, NavMesh.AllAreas);
			if (hit.hit)
			{
				point.transform.position = hit.position;
			}
			else
			{
				log.Error(point, "Path point is too far from nav mesh");
			}
		}

		// Natural order puts "Point2" before "Point10".
		_points.Sort((a, b) => { return Util.CompareNatural(a.name, b.name); });

		// Then, calculate path between them
		for (int i = 0; i < _points.Count - 1; ++i)
		{
			bool pathFound = NavMesh.CalculatePath(_points[i].transform.position, _points[i + 1].transform.position, NavMesh.AllAreas, _tempPath);
			for (int j = 0; j < _tempPath.corners.Length; ++j)
			{
				// Split segment on smaller ones
				if (_path.Count > 0)
				{
					Vector3 prevPos = _path[_path.Count - 1];
					float dist = (_tempPath.corners[j] - prevPos).magnitude;
					// The gap is cut into floor(dist / 8) equal steps: a 20-unit gap gives 2 steps
					// of 10, and a gap under 8 gets none.
					int numSegments = (int)(dist / MAX_PATH_SEGMENT_SIZE);
					Vector3 dir = (_tempPath.corners[j] - prevPos).normalized;
					for (int k = 0; k < numSegments; ++k)
					{
						float len = (dist / numSegments);
						Vector3 interpolatedPos = (prevPos + dir * len);
						_path.Add(interpolatedPos);
						prevPos = interpolatedPos;
					}
				}

				// Skip first point except for first segment
				if (_path.Count > 0)
				{
					Vector3 prevPos = _path[_path.Count - 1];
					// Drops any corner closer than about 0.32 units to the last point. This
					// removes both the corner that the last interpolated step lands on and the
					// repeated start corner of each new leg.
					if ((_tempPath.corners[j] - prevPos).sqrMagnitude < 0.1f)
					{
						continue;
					}
				}

				_path.Add(_tempPath.corners[j]);
			}
		}

		CurrentPathIndex = 0;
	}

	/// <summary>
	/// Path length from startIndex to the last point; 0 when startIndex is at or past the last
	/// point.
	/// </summary>
	float GetPathPartLength(int startIndex)
	{
		float length = 0;
		for (int i = startIndex; i < _path.Count - 1; ++i)
		{
			length += (_path[i + 1] - _path[i]).magnitude;
		}

		return length;
	}

	void UpdatePlayerProgress()
	{
		Player player = Scene.Player;
		if (!player)
		{
			return;
		}

		if (_currentPathIndex >= _path.Count - 1)
		{
			return;
		}

		_currentPathIndex = DetermineCurrentPointIndexOnPath();
	}

	/// <summary>
	/// Picks the point nearest in straight-line distance, excluding the last point. It moves there
	/// only if that point's navmesh distance to the player is shorter than the current point's, so
	/// a point that is close in a straight line but far by navmesh does not replace the current
	/// one.
	/// </summary>
	int DetermineCurrentPointIndexOnPath()
	{
		Vector3 playerPos = Scene.Player.transform.position;

		// Determine player's current position on his path
		int prevPlayerPositionIndex = _currentPathIndex;
		float prevDist = Util.CalcNavDistance(playerPos, _path[prevPlayerPositionIndex]);

		int curPlayerPositionIndex = -1;
		float bestMinimalDistance = float.MaxValue;

		for (var i = 0; i < _path.Count - 1; ++i)
		{
			float dist = Vector3.Distance(playerPos, _path[i]);
			if (bestMinimalDistance > dist)
			{
				curPlayerPositionIndex = i;
				bestMinimalDistance = dist;
			}
		}

		if (Util.CalcNavDistance(playerPos, _path[curPlayerPositionIndex]) < prevDist)
		{
			return curPlayerPositionIndex;
		}

		return prevPlayerPositionIndex;
	}

	void Update()
	{
		// Progress is recomputed on a throttled timer keyed "player_progress" rather than every
		// frame.
		if (Util.DoRarelyReal(this, "player_progress", 1.0f))
		{
			UpdatePlayerProgress();
		}
	}

	void OnDrawGizmos()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		if (_path.Count == 0)
		{
			return;
		}

		for (int i = 0; i < _path.Count - 1; ++i)
		{
			Gizmos.color = Color.white;
			Gizmos.DrawLine(_path[i], _path[i + 1]);
			if (i == _currentPathIndex)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawLine(_path[i], _path[i] + 15.0f * Vector3.up);
			}
			else
			{
				Gizmos.color = Color.gray;
				Gizmos.DrawSphere(_path[i], 0.2f);
			}

			// Label height grows with the index, by 0.1 units for every three points.
			Util.LabelInEditor(_path[i] + Vector3.up * 0.1f * (1 + i / 3.0f), i.ToString());
		}

		Gizmos.color = Color.cyan;
		// A cyan ray from the player shows the current segment's direction.
		Gizmos.DrawRay(Scene.Player.transform.position, (_path[_currentPathIndex + 1] - _path[_currentPathIndex]).normalized);
	}
}

// Stand-in for the Unity engine's ObstacleAvoidanceType (engine not available here).

namespace UnityEngine
{
	public enum ObstacleAvoidanceType
	{
		NoObstacleAvoidance = 0,
		LowQualityObstacleAvoidance = 1,
		HighQualityObstacleAvoidance = 4
	}
}

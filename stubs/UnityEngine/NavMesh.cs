// Stand-in for the Unity engine's NavMesh (engine not available here): the whole world is open floor, so every
// point is on the mesh, paths are straight lines and nothing blocks a ray.

namespace UnityEngine
{
	public sealed class NavMesh
	{
		public const int AllAreas = -1;

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit();
			hit.position = sourcePosition;
			hit.hit = true;
			return true;
		}

		// True when the straight line is blocked; nothing blocks it here.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int passableMask)
		{
			hit = new NavMeshHit();
			hit.position = targetPosition;
			hit.hit = false;
			return false;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int passableMask, NavMeshPath path)
		{
			path.m_Corners = new Vector3[] { sourcePosition, targetPosition };
			return true;
		}
	}
}

// Stand-in for the Unity engine's CameraClearFlags (engine not available here).

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1
	}
}

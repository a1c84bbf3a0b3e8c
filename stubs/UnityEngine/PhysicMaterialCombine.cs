// Stand-in for the Unity engine's PhysicMaterialCombine (engine not available here).

namespace UnityEngine
{
	public enum PhysicMaterialCombine
	{
		Average = 0,
		Multiply = 1,
		Minimum = 2,
		Maximum = 3
	}
}

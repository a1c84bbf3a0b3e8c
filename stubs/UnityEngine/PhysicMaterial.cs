// Stand-in for the Unity engine's PhysicMaterial (engine not available here). A new material, and so a collider's
// material where none is assigned, has the engine's default values: friction 0.6, no bounce.

namespace UnityEngine
{
	public class PhysicMaterial : Object
	{
		public PhysicMaterial()
		{
			dynamicFriction = 0.6f;
			staticFriction = 0.6f;
		}

		public float dynamicFriction { get; set; }
		public float staticFriction { get; set; }
		public float bounciness { get; set; }
		public PhysicMaterialCombine frictionCombine { get; set; }
		public PhysicMaterialCombine bounceCombine { get; set; }
	}
}

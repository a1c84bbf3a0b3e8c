// Stand-in for the Unity engine's ControllerColliderHit (engine not available here); nothing collides.

namespace UnityEngine
{
	public class ControllerColliderHit
	{
		public Collider collider { get; set; }
		public Vector3 moveDirection { get; set; }
	}
}

// Stand-in for the Unity engine's Collision (engine not available here): what Physics.Simulate hands to
// OnCollisionEnter.

namespace UnityEngine
{
	public class Collision
	{
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; }

		public Collision()
		{
			contacts = new ContactPoint[0];
		}
	}
}

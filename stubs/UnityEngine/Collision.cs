// Stand-in for the Unity engine's Collision (engine not available here); nothing collides, so only code makes these.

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

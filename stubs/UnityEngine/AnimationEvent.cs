// Stand-in for the Unity engine's AnimationEvent (engine not available here).

namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName { get; set; }
		public float time { get; set; }
		public int intParameter { get; set; }
	}
}

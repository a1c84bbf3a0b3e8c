// Stand-in for the Unity engine's LightProbes (engine not available here).

namespace UnityEngine
{
	public sealed class LightProbes : Object
	{
	}
}

// Stand-in for the Unity engine's TrackedReference (engine not available here).

namespace UnityEngine
{
	public class TrackedReference
	{
		public static bool operator ==(TrackedReference x, TrackedReference y)
		{
			// Unlike Unity, destroyed native objects don't equal null here.
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(TrackedReference x, TrackedReference y)
		{
			return !ReferenceEquals(x, y);
		}

		public override bool Equals(object o)
		{
			return ReferenceEquals(this, o);
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public static implicit operator bool(TrackedReference exists)
		{
			return (object)exists != null;
		}
	}
}

// Stand-in for the Unity engine's AnimationClip (engine not available here): a named length with its events.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		// Clips are not here: a clip name asked of any Animation gives one shared clip of that name, until Engine.Reset (a new launch).
		internal static readonly Dictionary<string, AnimationClip> s_Named = new Dictionary<string, AnimationClip>();

		// A clip .asset file (JSON) gives these two.
		[SerializeField] internal List<AnimationEvent> m_Events = new List<AnimationEvent>();
		[SerializeField] internal float m_Length = 1f;

		public AnimationClip()
		{
		}

		internal static AnimationClip Named(string clipName)
		{
			lock (s_Named)
			{
				AnimationClip clip;
				if (!s_Named.TryGetValue(clipName, out clip))
				{
					clip = new AnimationClip();
					clip.name = clipName;
					s_Named[clipName] = clip;
				}
				return clip;
			}
		}

		public float length { get { return m_Length; } }
		public WrapMode wrapMode { get; set; }

		public void AddEvent(AnimationEvent evt)
		{
			m_Events.Add(evt);
			m_Events.Sort((a, b) => a.time.CompareTo(b.time));
		}
	}
}

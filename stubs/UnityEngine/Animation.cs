// Stand-in for the Unity engine's Animation (engine not available here): states keep their play values and times;
// the pose is the one the object held when it started playing. Clips are not here, so any clip name gives a state
// (of a shared clip of that name, length 1 s).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, nothing fades here: CrossFade and CrossFadeQueued ignore the fade length and
	/// switch at once, Blend sets the weight straight away, and SyncLayer does nothing. PlayQueued
	/// hands back the clip's own state, where Unity makes a queued copy. With CompleteOthers it
	/// waits only while the state's own layer is playing, where Unity waits for all other
	/// animations to stop. A clip event reaches a method only if it takes no parameter, an int or
	/// an AnimationEvent. A method taking a float, string or object, which Unity would call, is
	/// skipped.
	/// </summary>
	public sealed class Animation : Behaviour, IEnumerable
	{
		// Animations with playing states; Engine's frame loop calls TickAll to fire clip events and start queued clips.
		private static readonly HashSet<Animation> s_Ticking = new HashSet<Animation>(ReferenceEqualityComparer.Instance);

		[SerializeField] private AnimationClip m_Animation;
		[SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
		internal WrapMode m_WrapMode;
		private Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();
		private List<AnimationState> m_Order = new List<AnimationState>();
		private List<string> m_Queue = new List<string>();
		// The local poses of the transforms under the object when it started playing, which each tick puts back
		// as sampling clips would (there are no clips here).
		private List<(Transform bone, Vector3 position, Quaternion rotation, Vector3 scale)> m_Pose;

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				m_WrapMode = value;
				foreach (AnimationState s in m_Order)
					s.wrapMode = value;
			}
		}

		public AnimationState this[string name]
		{
			get { return GetState(name); }
		}

		internal bool IsTicked
		{
			get { return s_Ticking.Contains(this); }
		}

		private AnimationState GetState(string name)
		{
			if (name == null)
				return null;
			AnimationState state;
			if (m_States.TryGetValue(name, out state))
				return state;
			AnimationClip found = null;
			if (m_Animation != null && m_Animation.name == name)
				found = m_Animation;
			if (found == null && m_Animations != null)
				foreach (AnimationClip c in m_Animations)
					if (c != null && c.name == name)
						found = c;
			return AddState(found ?? AnimationClip.Named(name), name);
		}

		private AnimationState AddState(AnimationClip clip, string name)
		{
			AnimationState state = new AnimationState(this, clip, name);
			m_States[name] = state;
			m_Order.Add(state);
			return state;
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in m_Order)
					if (s.enabled)
						return true;
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state;
			return m_States.TryGetValue(name, out state) && state.enabled;
		}

		public bool Play()
		{
			if (m_Animation == null)
				return false;
			return Play(m_Animation.name);
		}

		public bool Play(string animation)
		{
			AnimationState state = GetState(animation);
			if (state == null)
				return false;
			foreach (AnimationState s in m_Order)
				if (s != state && s.layer == state.layer)
					s.Halt();
			state.Start();
			state.weight = 1f;
			s_Ticking.Add(this);
			return true;
		}

		public void CrossFade(string animation)
		{
			CrossFade(animation, 0.3f);
		}

		public void CrossFade(string animation, float fadeLength)
		{
			Play(animation);
		}

		public void Blend(string animation, float targetWeight)
		{
			Blend(animation, targetWeight, 0.3f);
		}

		public void Blend(string animation, float targetWeight, float fadeLength)
		{
			AnimationState state = GetState(animation);
			if (state == null)
				return;
			state.weight = targetWeight;
			if (!state.enabled)
				state.Start();
			s_Ticking.Add(this);
		}

		public AnimationState PlayQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers);
		}

		public AnimationState PlayQueued(string animation, QueueMode queue)
		{
			AnimationState state = GetState(animation);
			if (state == null)
				return null;
			if (queue == QueueMode.PlayNow || !LayerPlaying(state.layer))
				Play(animation);
			else
			{
				m_Queue.Add(animation);
				s_Ticking.Add(this);
			}
			return state;
		}

		public AnimationState CrossFadeQueued(string animation)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers);
		}

		public AnimationState CrossFadeQueued(string animation, float fadeLength)
		{
			return PlayQueued(animation, QueueMode.CompleteOthers);
		}

		private bool LayerPlaying(int layer)
		{
			foreach (AnimationState s in m_Order)
				if (s.layer == layer && s.enabled)
					return true;
			return false;
		}

		internal void OnStateEnded(AnimationState ended)
		{
			for (int i = 0; i < m_Queue.Count; i++)
			{
				AnimationState next = GetState(m_Queue[i]);
				if (next.layer != ended.layer || LayerPlaying(next.layer))
					continue;
				m_Queue.RemoveAt(i);
				Play(next.name);
				return;
			}
		}

		public void Stop()
		{
			m_Queue.Clear();
			foreach (AnimationState s in m_Order)
				s.Halt();
		}

		public void Stop(string name)
		{
			AnimationState state;
			if (m_States.TryGetValue(name, out state))
				state.Halt();
		}

		public void Rewind(string name)
		{
			AnimationState state;
			if (m_States.TryGetValue(name, out state))
				state.time = 0f;
		}

		public void SyncLayer(int layer)
		{
		}

		public AnimationClip GetClip(string name)
		{
			AnimationState state = GetState(name);
			return state != null ? state.clip : null;
		}

		public IEnumerator GetEnumerator()
		{
			return new List<AnimationState>(m_Order).GetEnumerator();
		}

		// Advances every playing animation to Time.time: ends clips that play once, starts queued clips and
		// sends the clip events passed since the last call to the scripts on the animation's GameObject.
		internal static void TickAll()
		{
			foreach (Animation anim in new List<Animation>(s_Ticking))
			{
				if (anim.m_destroyed)
				{
					s_Ticking.Remove(anim);
					continue;
				}
				bool busy = anim.m_Queue.Count > 0;
				foreach (AnimationState s in new List<AnimationState>(anim.m_Order))
				{
					s.Sync();
					if (s.m_EventWindows.Count > 0)
						anim.FireEvents(s);
					busy |= s.m_Enabled;
				}
				if (!busy)
					s_Ticking.Remove(anim);
				else if (anim.isPlaying)
					anim.Pose();
			}
		}

		private void Pose()
		{
			if (m_Pose == null)
			{
				m_Pose = new List<(Transform, Vector3, Quaternion, Vector3)>();
				foreach (Transform t in GetComponentsInChildren<Transform>(true))
					if (t != transform)
						m_Pose.Add((t, t.localPosition, t.localRotation, t.localScale));
			}
			foreach (var b in m_Pose)
				if (b.bone)
				{
					b.bone.localPosition = b.position;
					b.bone.localRotation = b.rotation;
					b.bone.localScale = b.scale;
				}
		}

		private void FireEvents(AnimationState state)
		{
			List<Vector2> windows = new List<Vector2>(state.m_EventWindows);
			state.m_EventWindows.Clear();
			AnimationClip c = state.clip;
			WrapMode mode = state.wrapMode == WrapMode.Default ? c.wrapMode : state.wrapMode;
			bool repeats = (mode == WrapMode.Loop || mode == WrapMode.PingPong) && c.length > 0f;
			foreach (Vector2 w in windows)
			{
				if (w.y <= w.x)
					continue;
				foreach (AnimationEvent e in new List<AnimationEvent>(c.m_Events))
				{
					if (!repeats)
					{
						if (Passed(e.time, w))
							Fire(e);
						continue;
					}
					for (float k = Mathf.Floor(w.x / c.length); k * c.length + e.time <= w.y; k++)
						if (Passed(k * c.length + e.time, w))
							Fire(e);
				}
			}
		}

		private static bool Passed(float t, Vector2 window)
		{
			return (t > window.x || (t == 0f && window.x == 0f)) && t <= window.y;
		}

		private void Fire(AnimationEvent e)
		{
			GameObject go = gameObject;
			if (m_destroyed || !go || !go.activeInHierarchy)
				return;
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				if (mb.m_destroyed)
					continue;
				foreach (System.Reflection.MethodInfo m in Lifecycle.FindMethods(mb.GetType(), e.functionName))
				{
					System.Reflection.ParameterInfo[] ps = m.GetParameters();
					if (ps.Length == 0)
					{
						Lifecycle.Call(mb, m, null);
						break;
					}
					if (ps.Length != 1)
						continue;
					System.Type pt = ps[0].ParameterType;
					object arg;
					if (pt == typeof(int))
						arg = e.intParameter;
					else if (pt == typeof(AnimationEvent))
						arg = e;
					else
						continue;
					Lifecycle.Call(mb, m, new object[] { arg });
					break;
				}
			}
		}
	}
}

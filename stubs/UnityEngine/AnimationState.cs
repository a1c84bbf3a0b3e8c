// Stand-in for the Unity engine's AnimationState (engine not available here): play time advances with Time.time.
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Weight, blendMode and mixing transforms are only stored and change no pose, and
	/// AddMixingTransform ignores its recursive flag, unlike Unity, where these shape how states
	/// mix. Play time is brought up to date by Sync only when a property is read or set and on each
	/// tick.
	/// </summary>
	public sealed class AnimationState : TrackedReference
	{
		internal Animation m_Animation;
		internal AnimationClip m_Clip;
		internal string m_Name;
		internal bool m_Enabled;
		internal float m_Time;
		internal float m_Stamp;
		internal float m_Speed = 1f;
		internal float m_Weight;
		internal WrapMode m_WrapMode;
		internal readonly List<Transform> m_Mixing = new List<Transform>();
		// Stretches of play time not yet checked for clip events (start, end).
		internal readonly List<Vector2> m_EventWindows = new List<Vector2>();

		internal AnimationState(Animation animation, AnimationClip clip, string name)
		{
			m_Animation = animation;
			m_Clip = clip;
			m_Name = name;
			m_WrapMode = animation.m_WrapMode;
			m_Stamp = Time.time;
		}

		public string name { get { return m_Name; } set { m_Name = value; } }
		public AnimationClip clip { get { return m_Clip; } }
		public float length { get { return m_Clip != null ? m_Clip.length : 0f; } }
		public int layer { get; set; }
		public AnimationBlendMode blendMode { get; set; }

		public bool enabled
		{
			get
			{
				Sync();
				return m_Enabled;
			}
			set
			{
				Sync();
				m_Enabled = value;
			}
		}

		public float weight
		{
			get { return m_Weight; }
			set { m_Weight = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				Sync();
				m_WrapMode = value;
			}
		}

		public float speed
		{
			get { return m_Speed; }
			set
			{
				Sync();
				m_Speed = value;
			}
		}

		public float time
		{
			get
			{
				Sync();
				return m_Time;
			}
			set
			{
				Sync();
				m_Time = value;
			}
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		public void AddMixingTransform(Transform mix)
		{
			AddMixingTransform(mix, true);
		}

		public void AddMixingTransform(Transform mix, bool recursive)
		{
			if (!m_Mixing.Contains(mix))
				m_Mixing.Add(mix);
		}

		internal void Start()
		{
			Sync();
			if (!m_Enabled)
				m_Time = 0f;
			m_Enabled = true;
			m_Stamp = Time.time;
		}

		internal void Halt()
		{
			Sync();
			m_Enabled = false;
			m_Time = 0f;
		}

		// Brings play time up to Time.time; a clip that plays once stops at its end and rewinds, as in Unity.
		internal void Sync()
		{
			float now = Time.time;
			float dt = now - m_Stamp;
			m_Stamp = now;
			if (!m_Enabled || dt <= 0f || m_Speed == 0f)
				return;
			float from = m_Time;
			m_Time += dt * m_Speed;
			WrapMode mode = m_WrapMode == WrapMode.Default && m_Clip != null ? m_Clip.wrapMode : m_WrapMode;
			bool once = mode == WrapMode.Once || mode == WrapMode.Default;
			float len = length;
			bool ended = once && (m_Speed > 0f ? m_Time >= len : m_Time <= 0f);
			if (m_Clip != null && m_Clip.m_Events.Count > 0 && m_Animation.IsTicked)
				m_EventWindows.Add(new Vector2(from, ended && m_Speed > 0f ? len : m_Time));
			if (ended)
			{
				m_Enabled = false;
				m_Time = 0f;
				m_Animation.OnStateEnded(this);
			}
		}
	}
}

// Stand-in for the Unity engine's AudioSource (engine not available here): plays silently, keeping its play
// position in real time so isPlaying ends with the clip.

namespace UnityEngine
{
	/// <summary>
	/// A negative pitch moves the play position forward at its absolute rate, where Unity plays
	/// backwards. A time set past the clip's end is kept and ends or wraps playback at the next
	/// read.
	/// </summary>
	public sealed class AudioSource : Behaviour
	{
		[SerializeField] private AudioClip m_Clip;
		[SerializeField] private float m_Volume = 1f;
		[SerializeField] private float m_Pitch = 1f;
		[SerializeField] private bool m_Loop;
		[SerializeField] private int m_Priority = 128;
		[SerializeField] private float m_MinDistance = 1f;
		[SerializeField] private float m_MaxDistance = 500f;
		[SerializeField] private AudioRolloffMode m_RolloffMode;
		[SerializeField] private float m_DopplerLevel = 1f;
		[SerializeField] private float m_PanLevel = 1f;
		[SerializeField] private float m_Pan;
		private bool m_Playing;
		private float m_Time;
		private float m_Stamp;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public int priority { get { return m_Priority; } set { m_Priority = value; } }
		public float minDistance { get { return m_MinDistance; } set { m_MinDistance = value; } }
		public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = value; } }
		public AudioRolloffMode rolloffMode { get { return m_RolloffMode; } set { m_RolloffMode = value; } }
		public float dopplerLevel { get { return m_DopplerLevel; } set { m_DopplerLevel = value; } }
		public float panLevel { get { return m_PanLevel; } set { m_PanLevel = value; } }
		public float pan { get { return m_Pan; } set { m_Pan = Mathf.Clamp(value, -1f, 1f); } }

		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				Sync();
				m_Pitch = value;
			}
		}

		public bool isPlaying
		{
			get
			{
				Sync();
				return m_Playing;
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
				m_Time = Mathf.Max(0f, value);
			}
		}

		private void Sync()
		{
			float now = Time.realtimeSinceStartup;
			float dt = now - m_Stamp;
			m_Stamp = now;
			if (!m_Playing || dt <= 0f)
				return;
			m_Time += dt * Mathf.Abs(m_Pitch);
			float len = m_Clip != null ? m_Clip.length : 0f;
			if (m_Time < len)
				return;
			if (m_Loop && len > 0f)
				m_Time %= len;
			else
			{
				m_Playing = false;
				m_Time = 0f;
			}
		}

		public void Play()
		{
			Sync();
			if (m_Clip == null)
				return;
			m_Time = 0f;
			m_Playing = true;
		}

		public void Stop()
		{
			Sync();
			m_Playing = false;
			m_Time = 0f;
		}
	}
}

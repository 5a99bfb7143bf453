// Stand-in for the Unity engine: AudioSource and AudioClip. Nothing is heard; a source
// keeps its clip and settings and plays for the clip's length in real time (forever when looping).
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		private float m_Length;

		public float length
		{
			get { return m_Length; }
			internal set { m_Length = value; }
		}
	}

	public sealed class AudioSource : Behaviour
	{
		private AudioClip m_Clip;
		private float m_Volume = 1f;
		private bool m_Mute;
		private bool m_Loop;
		private bool m_Playing;
		private bool m_Paused;
		private float m_StartedAt;

		public AudioClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		public bool mute
		{
			get { return m_Mute; }
			set { m_Mute = value; }
		}

		public bool loop
		{
			get { return m_Loop; }
			set { m_Loop = value; }
		}

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused || m_Clip == null)
					return false;
				if (m_Loop)
					return true;
				return Time.realtimeSinceStartup - m_StartedAt < m_Clip.length;
			}
		}

		public void Play()
		{
			m_Playing = true;
			m_Paused = false;
			m_StartedAt = Time.realtimeSinceStartup;
		}

		public void Stop()
		{
			m_Playing = false;
			m_Paused = false;
		}

		public void Pause()
		{
			if (m_Playing)
				m_Paused = true;
		}
	}
}

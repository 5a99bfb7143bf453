// Stand-in for the Unity engine: AudioSource, AudioClip and AudioListener. Nothing is heard; a source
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
		private float m_Pitch = 1f;
		private bool m_Mute;
		private bool m_Loop;
		private bool m_Playing;
		private bool m_Paused;
		private float m_StartedAt;
		private float m_PausedAt;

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

		public float pitch
		{
			get { return m_Pitch; }
			set { m_Pitch = value; }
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

		// Seconds into the clip.
		public float time
		{
			get
			{
				if (!m_Playing)
					return 0f;
				var elapsed = ((m_Paused ? m_PausedAt : Time.realtimeSinceStartup) - m_StartedAt) * m_Pitch;
				var length = m_Clip != null ? m_Clip.length : 0f;
				return m_Loop && length > 0f ? elapsed % length : Mathf.Min(elapsed, length);
			}
		}

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || m_Paused || m_Clip == null)
					return false;
				if (m_Loop)
					return true;
				return (Time.realtimeSinceStartup - m_StartedAt) * m_Pitch < m_Clip.length;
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
			if (!m_Playing || m_Paused)
				return;
			m_Paused = true;
			m_PausedAt = Time.realtimeSinceStartup;
		}

		public void UnPause()
		{
			if (!m_Paused)
				return;
			m_Paused = false;
			m_StartedAt += Time.realtimeSinceStartup - m_PausedAt;
		}

		// A one-shot plays beside the source's own clip and does not change isPlaying's clip.
		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
	}
}

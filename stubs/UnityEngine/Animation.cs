// Stand-in for the Unity engine: the legacy Animation component. No curves are sampled here; it keeps
// its clips and plays one for the clip's length in game time (Play returns false for a clip it lacks).
namespace UnityEngine
{
	public sealed class Animation : Behaviour
	{
		private AnimationClip m_Clip;
		private AnimationClip m_Playing;
		private float m_StartTime;

		// The default clip, which Play() plays.
		public AnimationClip clip
		{
			get { return m_Clip; }
			set { m_Clip = value; }
		}

		public bool isPlaying
		{
			get { return m_Playing != null && Time.time - m_StartTime < m_Playing.length; }
		}

		// Only the default clip is known here (no prefab lists the others).
		private AnimationClip Find(string name)
		{
			return m_Clip != null && m_Clip.name == name ? m_Clip : null;
		}

		public bool Play()
		{
			if (m_Clip == null)
				return false;
			return Start(m_Clip);
		}

		public bool Play(string animation)
		{
			var found = Find(animation);
			if (found == null)
			{
				Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!\nPlease attach an animation clip with the name '" + animation + "' or call this function only for existing animations.");
				return false;
			}
			return Start(found);
		}

		private bool Start(AnimationClip found)
		{
			m_Playing = found;
			m_StartTime = Time.time;
			return true;
		}

		public void Stop()
		{
			m_Playing = null;
		}
	}
}

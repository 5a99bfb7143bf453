// Stand-in for the Unity engine: ParticleSystem. No particles are simulated; the system keeps its
// settings and whether it is playing (a non-looping system stops once its duration has run).
namespace UnityEngine
{
	public enum ParticleSystemStopBehavior
	{
		StopEmittingAndClear = 0,
		StopEmitting = 1
	}

	public class ParticleSystem : Component
	{
		private float m_Duration = 5f;
		private bool m_Loop = true;
		private Color m_StartColor = Color.white;
		private bool m_Playing;
		private float m_PlayTime;

		public struct MainModule
		{
			private readonly ParticleSystem m_System;

			internal MainModule(ParticleSystem system)
			{
				m_System = system;
			}

			public float duration
			{
				get { return m_System.m_Duration; }
				set { m_System.m_Duration = value; }
			}

			public bool loop
			{
				get { return m_System.m_Loop; }
				set { m_System.m_Loop = value; }
			}
		}

		public MainModule main { get { return new MainModule(this); } }

		public Color startColor
		{
			get { return m_StartColor; }
			set { m_StartColor = value; }
		}

		public bool isPlaying
		{
			get { return m_Playing && (m_Loop || Time.time - m_PlayTime < m_Duration); }
		}

		public void Play() { Play(true); }

		public void Play(bool withChildren)
		{
			foreach (var system in Systems(withChildren))
			{
				system.m_Playing = true;
				system.m_PlayTime = Time.time;
			}
		}

		public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
		public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }

		/// <summary>
		/// stopBehavior is ignored in this stub, and both behaviours only mark the systems as not
		/// playing; in Unity, StopEmittingAndClear also removes the particles that are alive.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
		{
			foreach (var system in Systems(withChildren))
				system.m_Playing = false;
		}

		// No particles exist to clear.
		public void Clear() { Clear(true); }

		public void Clear(bool withChildren)
		{
		}

		private ParticleSystem[] Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this };
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
	}
}

// Stand-in for the Unity engine: Time, the clock driven by the frame loop (Engine.Frame).
using System.Diagnostics;

namespace UnityEngine
{
	public class Time
	{
		static float s_TimeScale = 1f;
		static float s_FixedDeltaTime = 0.02f;
		static float s_DeltaTime;
		static float s_UnscaledDeltaTime;
		static float s_Time;
		static float s_UnscaledTime;
		static float s_FixedTime;
		static int s_FrameCount;
		static bool s_InFixedStep;
		static float s_Realtime;
		static float s_LastRealtime;
		static readonly Stopwatch s_FrameWatch = Stopwatch.StartNew();

		// A long frame counts as this much game time, as in the engine.
		const float MaximumDeltaTime = 1f / 3f;

		public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }

		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }

		public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }

		public static float unscaledTime { get { return s_UnscaledTime; } }

		public static int frameCount { get { return s_FrameCount; } }

		public static float timeScale
		{
			get { return s_TimeScale; }
			set { s_TimeScale = value < 0f ? 0f : value; }
		}

		public static float fixedDeltaTime
		{
			get { return s_FixedDeltaTime; }
			set { s_FixedDeltaTime = value; }
		}

		// The unscaled frame clock plus the real time spent so far in the current frame, never going back.
		public static float realtimeSinceStartup
		{
			get
			{
				float now = s_Realtime + (float)s_FrameWatch.Elapsed.TotalSeconds;
				if (now < s_LastRealtime) now = s_LastRealtime;
				s_LastRealtime = now;
				return now;
			}
		}

		internal static void Reset()
		{
			s_TimeScale = 1f;
			s_FixedDeltaTime = 0.02f;
			s_DeltaTime = s_UnscaledDeltaTime = s_Time = s_UnscaledTime = s_FixedTime = s_Realtime = s_LastRealtime = 0f;
			s_FrameCount = 0;
			s_FrameWatch.Restart();
		}

		internal static void BeginFrame(float dt)
		{
			s_FrameCount++;
			s_UnscaledDeltaTime = dt;
			s_UnscaledTime += dt;
			s_DeltaTime = System.Math.Min(dt, MaximumDeltaTime) * s_TimeScale;
			s_Time += s_DeltaTime;
			s_Realtime += dt;
			s_FrameWatch.Restart();
		}

		// The next fixed step, if the fixed clock is behind the frame clock.
		internal static bool BeginFixedStep()
		{
			if (s_FixedDeltaTime <= 0f || s_FixedTime + s_FixedDeltaTime > s_Time) return false;
			s_FixedTime += s_FixedDeltaTime;
			s_InFixedStep = true;
			return true;
		}

		internal static void EndFixedStep() { s_InFixedStep = false; }
	}
}

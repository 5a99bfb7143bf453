// Stand-in for the Unity engine: Random, one global generator that InitState reseeds.
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random();

		public static void InitState(int seed)
		{
			generator = new System.Random(seed);
		}

		// A float in [0, 1], both ends included.
		public static float value
		{
			get { return (float)(generator.Next(0, 16777217) / 16777216.0); }
		}

		// Inclusive of both ends.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// Max is exclusive; equal bounds return min; reversed bounds pick from (max, min].
		public static int Range(int min, int max)
		{
			if (min == max)
				return min;
			if (min < max)
				return generator.Next(min, max);
			return generator.Next(max + 1, min + 1);
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				var angle = value * 2f * Mathf.PI;
				var radius = (float)Math.Sqrt(value);
				return new Vector2((float)Math.Cos(angle) * radius, (float)Math.Sin(angle) * radius);
			}
		}
	}
}

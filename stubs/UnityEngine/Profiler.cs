// Stand-in for the Unity engine: the profiler's memory counter, read from the .NET heap.
using System;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
		public static long GetTotalAllocatedMemoryLong()
		{
			return GC.GetTotalMemory(false);
		}
	}
}

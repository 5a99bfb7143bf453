// Stand-in for the Unity engine: SystemInfo, read from this machine (no graphics card here).
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static class SystemInfo
	{
		// Megabytes of memory the process may use.
		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		// No graphics card is used here.
		public static int graphicsMemorySize { get { return 0; } }

		public static int processorCount { get { return Environment.ProcessorCount; } }

		// MHz, from /proc/cpuinfo where the system has it, else 0 as the engine reports an unknown value.
		public static int processorFrequency
		{
			get
			{
				try
				{
					if (File.Exists("/proc/cpuinfo"))
					{
						foreach (var line in File.ReadLines("/proc/cpuinfo"))
						{
							if (!line.StartsWith("cpu MHz"))
								continue;
							var value = line.Substring(line.IndexOf(':') + 1).Trim();
							return (int)double.Parse(value, CultureInfo.InvariantCulture);
						}
					}
				}
				catch (IOException)
				{
				}
				return 0;
			}
		}

		public static string deviceModel
		{
			get { return RuntimeInformation.OSDescription + " (" + RuntimeInformation.OSArchitecture + ")"; }
		}
	}
}

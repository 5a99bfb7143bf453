/*
 * Tracks per-path read and write holds for the file operations: any number of readers can share a
 * path, while a writer needs it free of readers and other writers. Take methods return false
 * instead of blocking, so callers spin until they succeed.
 */
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace Assets.modules.utils.FileUtilsNS
{
	public class FileAccessProvider
	{
		private readonly object lockObj;
		private readonly HashSet<string> readingFiles;
		private readonly HashSet<string> writingFiles;
		/// <summary>
		/// Counts read holds per path; the path leaves readingFiles only when the last hold is
		/// given back, e.g. two takes give count 2, the first give leaves 1, the second removes the
		/// path.
		/// </summary>
		private readonly Dictionary<string, int> readingCounts;


		public FileAccessProvider()
		{
			lockObj = new object();
			readingFiles = new HashSet<string>();
			writingFiles = new HashSet<string>();
			readingCounts = new Dictionary<string, int>();
		}


		public bool TakeFileOnReading(string file)
		{
			lock (lockObj)
			{
				if (!writingFiles.Contains(file))
				{
					readingFiles.Add(file);
					int count;
					readingCounts.TryGetValue(file, out count);
					readingCounts[file] = count + 1;
					return true;
				}
				return false;
			}
		}

		public bool TakeFileOnWriting(string file)
		{
			lock (lockObj)
			{
				if (!writingFiles.Contains(file) && !readingFiles.Contains(file))
				{
					writingFiles.Add(file);
					return true;
				}
				return false;
			}
		}

		public void GiveFileFromReading(string file)
		{
			lock (lockObj)
			{
				int count;
				if (readingCounts.TryGetValue(file, out count) && count > 1)
				{
					readingCounts[file] = count - 1;
					return;
				}
				readingCounts.Remove(file);
				readingFiles.Remove(file);
			}
		}

		public void GiveFileFromWriting(string file)
		{
			lock (lockObj)
			{
				writingFiles.Remove(file);
			}
		}

	}
}

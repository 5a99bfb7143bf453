/*
 * Reads bundled files through Unity's WWW requests instead of the base class's direct file calls,
 * blocking in a busy loop until each request finishes. Existence checks are cached per file name
 * in a static dictionary shared by all instances, so only the first check for a name issues a
 * request. Copying to the sandbox writes the fetched bytes or text out directly rather than using
 * File.Copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;


namespace Assets.modules.utils.FileUtilsNS
{
	public class AndroidFileOperations : BaseFileOperations
	{
		/// <summary>
		/// Keyed by args.fileName, not by the bundle path; once an entry, true or false, is added
		/// it is never removed or refreshed.
		/// </summary>
		private static Dictionary<string,bool> bundleExistCache = new Dictionary<string, bool>() ;
		private static object lockObj = new object();

		public AndroidFileOperations(FileAccessProvider accessProvider, Assets.Modules.utils.FileUtils.FileUtils.FileUtilsOpArgs args)
			: base(accessProvider, args)
		{

		}

		protected override bool IsBundleExist()
		{
			lock (lockObj)
			{
				bool isExist;
				if (!bundleExistCache.TryGetValue(args.fileName, out isExist))
				{
					WWW www = new WWW(args.filePath_bundle);
					while (!www.isDone)
					{ /*hard task*/ }
					// Any request error counts as the file being absent, and that answer is cached
					// like a success.
					isExist = string.IsNullOrEmpty(www.error);
					bundleExistCache.Add(args.fileName, isExist);
				}
				return isExist;
			}
		}

		protected override object ReadBundle()
		{
			WWW www = new WWW(args.filePath_bundle);
			while (!www.isDone)
			{ /*hard task*/ }
			if (string.IsNullOrEmpty(www.error))
			{
				switch (args.fileContentType)
				{
					case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData:
						return www.bytes;
					case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.textData:
						return www.text;
				}
			}
			return null;
		}

		protected override object CopyBundle()
		{
			object content = ReadBundle();
			switch (args.fileContentType)
			{
				case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData:
					File.WriteAllBytes(args.filePath_sandbox, (byte[]) content);
					break;
				case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.textData:
					if (content == null)
						return null;
					File.WriteAllText(args.filePath_sandbox, (string) content);
					break;
				default:
					return null;
			}
			return content;
		}

    }
}

/*
 * Implements the operations for one file described by args: reading from the bundle or sandbox
 * location, writing to the sandbox, checking existence and copying the bundle file into the
 * sandbox. Each asynchronous operation passes a work delegate and a completion delegate to
 * HardTaskManager.runHardTask and reports back through the caller's callback. Sandbox access is
 * coordinated through the shared FileAccessProvider: callers spin until they take the path for
 * reading or writing and release it in a finally block. Bundle existence, reading and copying are
 * virtual so a platform subclass can replace them.
 */
using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;


namespace Assets.modules.utils.FileUtilsNS
{
	public class BaseFileOperations : IFileOperations
	{
		private readonly FileAccessProvider accessProvider;
		protected readonly Assets.Modules.utils.FileUtils.FileUtils.FileUtilsOpArgs args;

		public BaseFileOperations(FileAccessProvider accessProvider, Assets.Modules.utils.FileUtils.FileUtils.FileUtilsOpArgs args)
		{
			this.accessProvider = accessProvider;
			this.args = args;
		}

		/// <summary>
		/// Yields (true, content) when a sandbox copy exists or was made, and (false, null) when
		/// the bundle file is absent or an exception is logged. With replace false an existing
		/// sandbox file is read instead of copied, so its content may differ from the bundle's.
		/// </summary>
		public void CopyFileToSandbox(Action<bool,object> cb, bool replace = false)
		{
			HardTaskManager.runHardTask(
				(_args) =>
				{
					object result = null;
					try
					{
						if (!IsBundleExist())
						{
							return null;
						}
						// Held for writing across the check, delete and copy, so no reader can
						// take the path mid-write and no other copier races on it.
						while (!accessProvider.TakeFileOnWriting(args.filePath_sandbox))
						{ /*need wait until item give*/ }

						try
						{
							bool writeFile = false;

							if (File.Exists(args.filePath_sandbox))
							{
								if (replace)
								{
									Assets.Modules.utils.FileUtils.FileUtils.SafeDelete(args.filePath_sandbox);
									writeFile = true;
								}
								else
								{
									switch (args.fileContentType)
									{
										case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData:
											result = File.ReadAllBytes(args.filePath_sandbox);
											break;
										case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.textData:
											result = File.ReadAllText(args.filePath_sandbox);
											break;
									}

								}
							}
							else
							{
								writeFile = true;
							}

							if (writeFile)
							{
								result = CopyBundle();
							}
						}
						finally
						{
							accessProvider.GiveFileFromWriting(args.filePath_sandbox);
						}
					}
					catch (Exception e)
					{
						Debug.LogError(string.Format("CopyFileToSandbox({0}): Exception: {1}", args.filePath_sandbox, e.Message));
					}
					return result;
				},
				(content) =>
				{
					// Success is judged only by a non-null result.
					cb.Invoke(content != null,content);
				});
		}

		public void ReadFile(Action<object> cb)
		{
			switch (args.storageType)
			{
				case Assets.Modules.utils.FileUtils.FileUtils.StorageType.bundle:
					ReadFromBundle(cb);
					break;
				case Assets.Modules.utils.FileUtils.FileUtils.StorageType.sandbox:
					ReadFromSandbox(cb);
					break;
				default:
					cb.Invoke(false);
					break;
			}
		}

		public void WriteInFile(Action<bool> cb, object data)
		{
			switch (args.storageType)
			{
				case Assets.Modules.utils.FileUtils.FileUtils.StorageType.bundle:
					// Bundle storage is read-only here, so writes report failure at once.
					cb.Invoke(false);
					break;
				case Assets.Modules.utils.FileUtils.FileUtils.StorageType.sandbox:
					WriteInSandbox(cb,data);
					break;
				default:
					cb.Invoke(false);
					break;
			}
		}

		public bool Exist()
		{
			switch (args.storageType)
			{
				case Assets.Modules.utils.FileUtils.FileUtils.StorageType.bundle:
					return IsBundleExist();
				case Assets.Modules.utils.FileUtils.FileUtils.StorageType.sandbox:
					// Unlike the other operations this blocks the caller itself, spinning until no
					// writer holds the sandbox path.
					while (!accessProvider.TakeFileOnReading(args.filePath_sandbox))
					{ /*need wait until item give*/}
					var exist = File.Exists(args.filePath_sandbox);
					accessProvider.GiveFileFromReading(args.filePath_sandbox);
					return exist;
			}

			return false;
		}

		private void ReadFromBundle(Action<object> cb)
		{
			HardTaskManager.runHardTask(
				(_args) =>
				{
					try
					{
						// Only an existing bundle is read; a missing one is logged and null is
						// passed to cb.
						if (IsBundleExist())
						{
							return ReadBundle();
						}
						Debug.LogError(string.Format("ReadFromBundle({0}): file not exist", args.filePath_bundle));
						return null;
					}
					catch (Exception e)
					{
						Debug.LogError(string.Format("ReadFromBundle({0}): Exception: {1}", args.filePath_bundle, e.Message));
						return null;
					}
				},
			    (fileContent) =>
			    {
				    cb.Invoke(fileContent);
			    });
		}


		/// <summary>
		/// Reads the sandbox file, and if it is absent copies it from the bundle first, so the
		/// first read of a file fills the sandbox.
		/// </summary>
		private void ReadFromSandbox(Action<object> cb)
		{
			bool recallMethodInUnityThread = false;
			HardTaskManager.runHardTask(
  				(_args) =>
				{
					object result = null;
					try
					{
						while (!accessProvider.TakeFileOnReading(args.filePath_sandbox))
						{ /*need wait until item give*/}

						if (File.Exists(args.filePath_sandbox))
						{
							try
							{
								switch (args.fileContentType)
								{
									case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData:
										result = File.ReadAllBytes(args.filePath_sandbox);
										break;
									case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.textData:
										result = File.ReadAllText(args.filePath_sandbox);
										break;
								}
							}
							finally
							{
								accessProvider.GiveFileFromReading(args.filePath_sandbox);
							}
						}
						else
						{
							// The reader entry must go first, because TakeFileOnWriting refuses
							// while any reader holds the path, including this one.
							accessProvider.GiveFileFromReading(args.filePath_sandbox);
							while (!accessProvider.TakeFileOnWriting(args.filePath_sandbox))
							{ /*need wait until item give */}

							try
							{
								// Re-checked under the write hold, since another operation may
								// have created the file after the read hold was dropped.
								if (!File.Exists(args.filePath_sandbox))
								{
									result = CopyBundle();
								}
								else
								{
									// The file appeared in that gap; rather than overwrite it, the
									// completion delegate starts ReadFromSandbox again to read it
									// normally.
									recallMethodInUnityThread = true;
								}
							}
							finally
							{
								accessProvider.GiveFileFromWriting(args.filePath_sandbox);
							}
						}
					}
					catch (Exception e)
					{
						Debug.LogError(string.Format("ReadFromSandbox({0}): Exception: {1}", args.filePath_sandbox, e.Message));
					}
					return result;
				},
				(data) =>
				{
					if (recallMethodInUnityThread)
					{
						ReadFromSandbox(cb);
					}
					else
					{
						cb.Invoke(data);
					}
				});
		}

		private void WriteInSandbox(Action<bool> cb, object data)
		{
			HardTaskManager.runHardTask(
  				(_args) =>
				{
					bool result = false;
					try
					{
						// Writes overwrite any existing file; data of the wrong type for
						// fileContentType throws a cast exception that is logged and yields false.
						while (!accessProvider.TakeFileOnWriting(args.filePath_sandbox))
						{ /*need wait until item give*/}

						switch (args.fileContentType)
						{
							case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData:
								File.WriteAllBytes(args.filePath_sandbox, (byte[]) data);
								result = true;
								break;
							case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.textData:
								File.WriteAllText(args.filePath_sandbox, (string) data);
								result = true;
								break;
						}
					}
					catch (Exception e)
					{
						Debug.LogError(string.Format("WriteInSandbox({0}): Exception: {1}", args.filePath_sandbox, e.Message));
					}
					finally
					{
						accessProvider.GiveFileFromWriting(args.filePath_sandbox);
					}
					return result;
				},
				(result) =>
				{
					cb.Invoke((bool)result);
				});
		}


		/// <summary>
		/// Treats filePath_bundle as a plain file-system path; AndroidFileOperations overrides
		/// this.
		/// </summary>
		protected virtual bool IsBundleExist()
		{
			return File.Exists(args.filePath_bundle);
		}

		protected virtual object ReadBundle()
		{
			switch (args.fileContentType)
			{
				case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData:
					return File.ReadAllBytes(args.filePath_bundle);
				case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.textData:
					return File.ReadAllText(args.filePath_bundle);
				default:
					return null;
			}
		}

		/// <summary>
		/// File.Copy without overwrite throws if the sandbox file exists; both callers reach this
		/// only after checking or deleting it under the write hold. The copy is then read back to
		/// return its content.
		/// </summary>
		protected virtual object CopyBundle()
		{
			switch (args.fileContentType)
			{
				case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.binaryData:
					File.Copy(args.filePath_bundle, args.filePath_sandbox);
					return File.ReadAllBytes(args.filePath_sandbox);
				case Assets.Modules.utils.FileUtils.FileUtils.FileContentType.textData:
					File.Copy(args.filePath_bundle, args.filePath_sandbox);
					return File.ReadAllText(args.filePath_sandbox);
				default:
					return null;
			}
		}

    }
}

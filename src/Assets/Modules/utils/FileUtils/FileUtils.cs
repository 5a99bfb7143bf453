/*
 * Resolves file paths under two roots: the bundle root at the streaming assets path and the
 * sandbox root at PersistentDataPathProvider.persistentDataPath. It also keeps per-file version
 * numbers in PlayerPrefs and copies bundle files into the sandbox. Read, write, copy and existence
 * checks go through GetFileOperations, which wraps the arguments in an AndroidFileOperations that
 * shares one FileAccessProvider. The asynchronous copy downloads the source with WWW in a
 * coroutine and hands the disk write to HardTaskManager. It merges concurrent requests for the
 * same destination so the write runs once and every caller gets the result.
 */
using Assets.modules.Toast;
using Assets.modules.utils.FileUtilsNS;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Assets.Modules.utils.FileUtils
{
    public static class FileUtils
    {
        public enum StorageType
        {
            bundle,
            sandbox
        }

        public enum FileContentType //type of content to work with
        {
            binaryData,
            textData
        }

        public struct FileUtilsOpArgs
        {
            /// <summary>
            /// Builds both full paths from the two names, joined to their roots with a slash,
            /// whichever storage type is chosen.
            /// </summary>
            public FileUtilsOpArgs(StorageType iStorageType, string iBundleFileName, string iSandBoxFileName, FileContentType iFileContentType)
                : this()
            {
                storageType = iStorageType;
                fileContentType = iFileContentType;

                fileName = iBundleFileName;
                sandBoxFileName = iSandBoxFileName;

                filePath_bundle = Application.streamingAssetsPath + "/" + iBundleFileName;
                filePath_sandbox = PersistentDataPathProvider.persistentDataPath + "/" + sandBoxFileName;
            }

            /// <summary>
            /// Uses the same name in the bundle and in the sandbox.
            /// </summary>
            public FileUtilsOpArgs(StorageType iStorageType, string iFileName, FileContentType iFileContentType)
                : this(iStorageType, iFileName, iFileName, iFileContentType)
            {
            }

            /// <summary>
            /// Takes a path that is already full. Only the path for the given storage is set; the
            /// other path and both names are empty, and the content type is binary. A storageType
            /// outside the enum throws.
            /// </summary>
            public FileUtilsOpArgs(string fullFileName, StorageType storageType)
                : this()
            {
                this.storageType = storageType;

                switch (storageType)
                {
                    case StorageType.bundle:
                        filePath_bundle = fullFileName;
                        filePath_sandbox = string.Empty;
                        break;
                    case StorageType.sandbox:
                        filePath_bundle = string.Empty;
                        filePath_sandbox = fullFileName;
                        break;
                    default:
                        throw new Exception();
                }
                fileContentType = FileContentType.binaryData;
                fileName = string.Empty;
                sandBoxFileName = string.Empty;
            }

            public StorageType storageType { get; private set; }
            public FileContentType fileContentType { get; private set; }
            public string fileName { get; private set; }
            public string sandBoxFileName { get; private set; }
            public string filePath_bundle { get; private set; }
            public string filePath_sandbox { get; private set; }
        }

        static private FileAccessProvider acessProvider;

        public static int GetFileVersion(string fileName)
        {
            // The key is the file name plus _version, so data.db is stored under data.db_version.
            // A result of -1 means no version was ever set.
            return PlayerPrefs.GetInt(fileName + "_version", -1);
        }

        public static void SetFileVersion(string fileName, int version, bool save = true)
        {
            PlayerPrefs.SetInt(fileName + "_version", version);
            // With save false the value stays only in memory until some later PlayerPrefs.Save.
            if (save)
                PlayerPrefs.Save();
        }

        /// <summary>
        /// bundle root path (it matches streaming assets folder path)
        /// </summary>
        /// <param name="fileName">Full file name</param>
        /// <returns></returns>
        public static string GetBundlePathToFile(string fileName)
        {
            return Application.streamingAssetsPath + "/" + fileName;
        }

        /// <summary>
        /// sandbox root path (it matches persistent data folder path)
        /// </summary>
        /// <param name="fileName">Full file name</param>
        /// <returns></returns>
        public static string GetSandBoxPathToFile(string fileName)
        {
            return PersistentDataPathProvider.persistentDataPath + "/" + fileName;
        }

        public static string[] GetFiles(string path, params string[] searchPatterns)
        {
            List<string> files = new List<string>();
            // Results are concatenated pattern by pattern, from the top directory only, so a file
            // matching two patterns appears twice. No patterns give an empty array.
            foreach (string sp in searchPatterns)
            {
                files.AddRange(Directory.GetFiles(path, sp));
            }
            return files.ToArray();
        }

        public static string GetPathToFile(string fileName, StorageType storageType)
        {
            switch (storageType)
            {
                case StorageType.bundle:
                    return GetBundlePathToFile(fileName);
                case StorageType.sandbox:
                    return GetSandBoxPathToFile(fileName);
                default:
                    // Returns null for a value outside the enum, which Delete turns into false.
                    return null;
            }
        }

        public static void ReadFile(FileUtilsOpArgs args, Action<object> cb)
        {
            GetFileOperations(args).ReadFile(cb);
        }

        public static void WriteInFile(FileUtilsOpArgs args, Action<bool> cb, object data)
        {
            GetFileOperations(args).WriteInFile(cb, data);
        }

        public static void copyFileToSandbox(FileUtilsOpArgs args, Action<bool, object> cb, bool replace = false)
        {
            GetFileOperations(args).CopyFileToSandbox(cb, replace);
        }

        public static bool Exist(string fileName, StorageType storageType)
        {
            // The name is taken as a full path, so callers pass an already resolved path, as
            // Delete does.
            FileUtilsOpArgs args = new FileUtilsOpArgs(fileName, storageType);

            return GetFileOperations(args).Exist();
        }

        public static void SafeDelete(string fileName)
        {
            try
            {
                // Only IOException is swallowed. File.Delete on a missing file does not throw, and
                // other errors such as denied access still propagate.
                File.Delete(fileName);
            }
            catch (IOException)
            {
            }
        }

        public static bool Delete(string fileName, StorageType storageType)
        {
            string path = GetPathToFile(fileName, storageType);
            if (path == null)
                return false;

            // True means the file existed and a delete was attempted.
            if (Exist(path, storageType))
            {
                SafeDelete(path);
                return true;
            }
            return false;
        }

        public static void CopyFileFromBundleToSandBoxSync(string srcFile, string dstFile)
        {
            WWW www = new WWW(srcFile);

            // Spins on the calling thread until the download finishes, blocking it for the whole
            // read.
            while (!www.isDone)
            {
            }

            File.WriteAllBytes(dstFile, www.bytes);
        }

        /// <summary>
        /// Callbacks of the copies in progress by sandbox file. A second copy to the same file (the
        /// user data and the deep links each copy offline_uds.db on a first start) waits for the
        /// first: writing it again would empty the file under the first copy's reader.
        /// </summary>
        static private readonly Dictionary<string, Action<bool>> copiesInProgress = new Dictionary<string, Action<bool>>();

        public static void CopyFileFromBundleToSandbox(string srcFile, string dstFile, bool isBinaryFile, Action<bool> callback)
        {
            Action<bool> waiting;
            // If a copy to dstFile is already running, this callback joins the combined delegate
            // and no second copy starts; its srcFile and isBinaryFile are ignored. If A starts a
            // copy and B asks for the same file, the entry becomes A+B and both receive the single
            // result, A first.
            if (copiesInProgress.TryGetValue(dstFile, out waiting))
            {
                copiesInProgress[dstFile] = waiting + callback;
                return;
            }
            copiesInProgress[dstFile] = callback;
            CoroutineRunner.ImmortalInstance.RunCoroutine(CopyDBToSandBox(srcFile, dstFile, isBinaryFile, result =>
            {
                // The entry is removed before the callbacks run, so a callback that starts another
                // copy to the same file begins a new copy instead of joining the finished one.
                Action<bool> copied = copiesInProgress[dstFile];
                copiesInProgress.Remove(dstFile);
                copied(result);
            }));
        }

        static IEnumerator CopyDBToSandBox(string srcFile, string dstFile, bool isBinaryFile, Action<bool> callback)
        {
            var www = new WWW(srcFile);
            // The coroutine resumes once the download ends. A non-empty error skips the write and
            // reports false at once.
            yield return www;

            if (string.IsNullOrEmpty(www.error))
            {
                // Runs through HardTaskManager with the downloaded bytes or text as its argument.
                // On any write exception it shows a localized error toast for 10 seconds and
                // returns false. The WWW is disposed either way.
                Func<object, object> performWriteFile = delegate (object _args)
                 {
                     try
                     {
                         if (isBinaryFile)
                             File.WriteAllBytes(dstFile, (byte[])_args);
                         else
                             File.WriteAllText(dstFile, (string)_args);
                         www.Dispose();
                         return true;
                     }
                     catch (Exception)
                     {
                         Toast.Log(Localization.Get("error_db_copying"), Toast.LogLevel.Error, 10.0f);
                         www.Dispose();
                         return false;
                     }
                 };

                Action<object> performCallback = delegate (object _result)
                {
                    callback((bool)_result);
                };

                object ticket;
                // The data is read from the WWW here, before the write is handed off.
                if (isBinaryFile)
                    ticket = www.bytes;
                else
                    ticket = www.text;

                HardTaskManager.runHardTask(performWriteFile, performCallback, ticket);
            }
            else
                callback(false);
        }

        static private IFileOperations GetFileOperations(FileUtilsOpArgs args)
        {
            if (acessProvider == null)
            {
                acessProvider = new FileAccessProvider();
            }

            // A new operations object is made on each call, while the provider is created once and
            // reused.
            return new AndroidFileOperations(acessProvider, args);
        }
    }
}

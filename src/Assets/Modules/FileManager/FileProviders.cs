/*
 * Supplies file providers that each report whether one file is present and the arguments for
 * reading it. The simple providers check once in their constructors, against either streaming
 * assets or persistent data. BundleToSandboxFileProvider copies a bundled file into persistent
 * data when none is there or when its bundled version is newer than the version recorded in
 * PlayerPrefs, ending in OnCopySuccess or OnCopyFail. WebFileProvider overrides those endings so
 * each outcome then asks the server for a metafile, downloads a newer file, writes it through a
 * temporary file and records its version.
 */
using System;
using System.IO;
using System.Text;

using UnityEngine;
using Assets.Modules.utils.FileUtils;
using Assets.Modules.utils.singletone;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;

namespace Assets.modules.FileManager
{
    /// <summary>
    /// Reports only whether the file exists under streaming assets; it never copies or creates
    /// anything, and the status is fixed at construction.
    /// </summary>
    class SimpleBundleFileProvider : SimpleFileProvider
    {
        public SimpleBundleFileProvider(string fileName, FileUtils.FileContentType fileContentType) : base(fileName)
        {

            CurrentFileStatus = FileUtils.Exist
            (
                Application.streamingAssetsPath + "/" + fileName,
                FileUtils.StorageType.bundle
            )
            ? FileStatus.Available : FileStatus.NotAvailable;

            FileOpArgs = new FileUtils.FileUtilsOpArgs
            (
                FileUtils.StorageType.bundle,
                fileName,
                fileContentType
            );
        }
    }

    /// <summary>
    /// Ensures a sandbox file exists: a missing one is created empty, so once construction
    /// completes the status is Available.
    /// </summary>
    public class SimpleSandboxFileProvider : SimpleFileProvider
    {
        public SimpleSandboxFileProvider(string fileName, FileUtils.FileContentType fileContentType) : base(fileName)
        {

            CurrentFileStatus = FileUtils.Exist
            (
                PersistentDataPathProvider.persistentDataPath + "/" + fileName,
                FileUtils.StorageType.sandbox
            )
            ? FileStatus.Available : FileStatus.NotAvailable;

            FileOpArgs = new FileUtils.FileUtilsOpArgs
            (
                FileUtils.StorageType.sandbox,
                fileName,
                fileContentType
            );

            if (CurrentFileStatus == FileStatus.NotAvailable)
            {
                // Close releases the handle File.Create opens, so later reads and writes can open
                // the file.
                File.Create(FileOpArgs.filePath_sandbox).Close();
                CurrentFileStatus = FileStatus.Available;
            }
        }
    }

    /// <summary>
    /// The destination name is both the provider's FileName and the key for its stored version, so
    /// two providers with the same destination would share one version record.
    /// </summary>
    public class BundleToSandboxFileProvider : IFileProvider
    {
        protected readonly string srcFileName;
        protected readonly string srcFullFileName;

        protected readonly string dstFileName;
        protected readonly string dstFullFileName;
        /// <summary>
        /// Same folder as the destination with an underscore prefix, e.g. _file6.txt; the web
        /// download writes here first when the destination already exists.
        /// </summary>
        protected readonly string dstFullFileTempName;

        protected readonly FileUtils.FileContentType fileContentType;
        /// <summary>
        /// Version of the copy shipped in streaming assets, supplied by the caller; raising it
        /// makes the next construction copy the bundled file over the sandbox one.
        /// </summary>
        protected readonly int bundleFileVersion;

        /// <summary>
        /// Both are sampled once in the constructor; only the success paths later set
        /// isSandboxFileAvailable to true, and nothing sets it back to false.
        /// </summary>
        protected bool isBundleFileAvailable;
        protected bool isSandboxFileAvailable;

        /// <summary>
        /// Stored in PlayerPrefs under "&lt;dstFileName&gt;_current_version", e.g.
        /// file4.txt_current_version, so it survives restarts; it reads -1 when never stored, so
        /// any non-negative bundled version counts as newer.
        /// </summary>
        protected int sandboxFileVersion
        {
            get
            {
                return PlayerPrefs.GetInt(string.Format("{0}_current_version", dstFileName), -1);
            }
            set
            {
                PlayerPrefs.SetInt(string.Format("{0}_current_version", dstFileName), value);
            }
        }

        public event Action<IFileProvider> CurrentFileStatusChanged;

        public string FileName { get; private set; }
        public FileStatus CurrentFileStatus { get; protected set; }
        public FileUtils.FileUtilsOpArgs FileOpArgs { get; protected set; }

        public BundleToSandboxFileProvider(
            string srcFileName,
            string dstFileName,
            FileUtils.FileContentType fileContentType,
            int bundleFileVersion
            )
        {
            FileName = dstFileName;

            this.srcFileName = srcFileName;
            srcFullFileName = Application.streamingAssetsPath + "/" + srcFileName;

            this.dstFileName = dstFileName;
            dstFullFileName = PersistentDataPathProvider.persistentDataPath + "/" + dstFileName;
            dstFullFileTempName = PersistentDataPathProvider.persistentDataPath + "/_" + dstFileName;

            this.fileContentType = fileContentType;
            this.bundleFileVersion = bundleFileVersion;

            isBundleFileAvailable = FileUtils.Exist(srcFullFileName, FileUtils.StorageType.bundle);
            isSandboxFileAvailable = FileUtils.Exist(dstFullFileName, FileUtils.StorageType.sandbox);

            // The op args name both the bundled source and the sandbox destination, with sandbox
            // as the storage type; copyFileToSandbox receives them as they are.
            FileOpArgs = new FileUtils.FileUtilsOpArgs
            (
                FileUtils.StorageType.sandbox,
                srcFileName,
                dstFileName,
                fileContentType
            );

            // Unknown until the bundle step settles; an existing sandbox file is reported usable
            // right away even if it is about to be replaced.
            CurrentFileStatus = isSandboxFileAvailable
                ? FileStatus.Available : FileStatus.Unknown;

            // Runs from the constructor, so virtual overrides can be called before a derived
            // constructor body has run; WebFileProvider relies on this ordering.
            UpdateFileFromBundle();
        }

        void UpdateFileFromBundle()
        {
            if (isBundleFileAvailable)
            {
                // Example: bundled version 2 against a stored 1 copies the file. Against a stored
                // 2 nothing is copied and the bundle step ends as after a copy.
                if (!isSandboxFileAvailable || bundleFileVersion > sandboxFileVersion)
                {
                    CopyFileToSandbox();
                }
                else
                {
                    OnCopySuccess();
                }
            }
            else
            {
                OnUpdateFromBundleFail();
            }
        }

        /// <summary>
        /// Keeps an existing sandbox copy Available; without one the status becomes NotAvailable,
        /// and no event is raised here.
        /// </summary>
        protected virtual void OnUpdateFromBundleFail()
        {
            Debug.LogWarning(string.Format("{0} doesn't exist", srcFullFileName));

            if (!isSandboxFileAvailable)
            {
                CurrentFileStatus = FileStatus.NotAvailable;
            }
        }

        void CopyFileToSandbox()
        {
            DebugConsole.Log(string.Format("begin to copy {0} to {1}", srcFullFileName, dstFullFileName));

            // replace: true lets a newer bundled version overwrite the sandbox copy; the version
            // is written only in the success callback, so after a failed copy the next
            // construction tries the copy again.
            FileUtils.copyFileToSandbox
            (
                FileOpArgs,
                ((bool result, object content) =>
                {
                    if (result)
                    {
                        DebugConsole.Log(string.Format("copy {0} to {1} : success", srcFullFileName, dstFullFileName));

                        sandboxFileVersion = bundleFileVersion;

                        OnCopySuccess();
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("copy {0} to {1} : fail", srcFullFileName, dstFullFileName));

                        OnCopyFail();
                    }
                }),
                replace: true
            );
        }

        /// <summary>
        /// Raises CurrentFileStatusChanged only on the first transition to Available; replacing an
        /// existing file with a newer version leaves the status and listeners untouched.
        /// </summary>
        protected virtual void OnCopySuccess()
        {
            if (!isSandboxFileAvailable)
            {
                isSandboxFileAvailable = true;
                CurrentFileStatus = FileStatus.Available;

                if (CurrentFileStatusChanged != null)
                {
                    CurrentFileStatusChanged(this);
                }
            }
        }

        /// <summary>
        /// A failed copy changes the status only when there was no sandbox file; an existing older
        /// copy stays Available and no event is raised.
        /// </summary>
        protected virtual void OnCopyFail()
        {
            if (!isSandboxFileAvailable)
            {
                CurrentFileStatus = FileStatus.NotAvailable;

                if (CurrentFileStatusChanged != null)
                {
                    CurrentFileStatusChanged(this);
                }
            }
        }
    }

    /// <summary>
    /// Extends the bundle step with a server check that follows each bundle outcome, success or
    /// failure.
    /// </summary>
    public class WebFileProvider : BundleToSandboxFileProvider
    {
        /// <summary>
        /// Records that an update was requested while no IUpdateFileApi could be found; the
        /// constructor checks it once after the base constructor returns.
        /// </summary>
        private bool isRunUpdate;
        /// <summary>
        /// Version taken from the latest metafile, held until the download is written so it can be
        /// stored then.
        /// </summary>
        private int fileWebVersion;

        /// <summary>
        /// Looked up on each access through ComponentProvider; null when no IServerApiManager is
        /// registered or it returns no IUpdateFileApi.
        /// </summary>
        IUpdateFileApi Api
        {
            get
            {
                IServerApiManager serverApiManager =
                (IServerApiManager)ComponentProvider.GetProviderComponent(typeof(IServerApiManager));

                if (serverApiManager != null)
                {
                    return (IUpdateFileApi)serverApiManager.GetServerApi(typeof(IUpdateFileApi));
                }

                return null;
            }
        }

        public WebFileProvider(
            string srcFileName,
            string dstFileName,
            FileUtils.FileContentType fileContentType,
            int bundleFileVersion
            )

            : base(srcFileName, dstFileName, fileContentType, bundleFileVersion)
        {
            // Set by TryRunUpdateFileFromWeb while the base constructor ran and no API was
            // available yet; tried again here, the update stays owed while there is still none.
            if (isRunUpdate)
            {
                TryRunUpdateFileFromWeb();
            }
        }

        protected override void OnUpdateFromBundleFail()
        {
            TryRunUpdateFileFromWeb();
        }

        protected override void OnCopySuccess()
        {
            base.OnCopySuccess();
            // Runs the base step first, so a first-time bundle copy is reported before the web
            // check starts.
            TryRunUpdateFileFromWeb();
        }

        protected override void OnCopyFail()
        {
            TryRunUpdateFileFromWeb();
        }

        void TryRunUpdateFileFromWeb()
        {
            if (Api != null)
            {
                UpdateFileFromWeb();
            }
            else
            {
                isRunUpdate = true;
            }
        }

        private void UpdateFileFromWeb()
        {
            DebugConsole.Log(string.Format("begin to copy {0} from web", dstFileName));
            GetWebMetafile();
        }

        private void GetWebMetafile()
        {
            Api.DownloadMetafile
            (
                dstFileName,
                ((answer) =>
                {
                    // A metafile missing either field is handled as a failed update.
                    if (JSON.IsNull(answer, "fileVersion") || JSON.IsNull(answer, "fileUrl"))
                    {
                        Debug.LogWarning(string.Format("bad json! json:{0}", answer.ToString()));
                        OnUpdatFromWebFail();
                        return;
                    }

                    fileWebVersion = answer["fileVersion"].AsInt;
                    string fileUrl = answer["fileUrl"];

                    // Example: web version 5 against a stored 4 downloads; against a stored 5 or
                    // higher nothing further happens, and neither the success nor the failure path
                    // runs.
                    if (!isSandboxFileAvailable || fileWebVersion > sandboxFileVersion)
                    {
                        DownloadFile(fileUrl);
                    }
                }),

                ((error) =>
                {
                    OnUpdatFromWebFail();
                })
            );
        }

        private void DownloadFile(string fileUrl)
        {
            // binaryData goes through the byte download and File.WriteAllBytes; every other
            // content type is treated as text and written with File.WriteAllText.
            if (fileContentType == FileUtils.FileContentType.binaryData)
            {
                Api.DownloadBinaryFile
                (
                    fileUrl,
                    ((byte[] content) =>
                    {
                        OnDownloadingSuccess<byte[]>
                        (
                            content,
                            File.WriteAllBytes
                        );
                    }),

                    OnDownloadingFail
                );
            }
            else
            {
                Api.DownloadTextFile
                (
                    fileUrl,
                    ((string content) =>
                    {
                        OnDownloadingSuccess<string>
                        (
                            content,
                            File.WriteAllText
                        );

                    }),

                    OnDownloadingFail
                );
            }
        }

        void StoreFile(string arg1, byte[] arg2)
        {
            string s = Encoding.Default.GetString(arg2);
            PlayerPrefs.SetString(arg1, s);
        }

        private void OnDownloadingSuccess<T>(T fileContent, Action<string, T> WriteInFile)
        {
            // The first delegate does the write and returns its outcome; the second casts its
            // argument back to bool and branches on it, so it expects that returned value.
            HardTaskManager.runHardTask
            (
            ((arg) =>
            {
                try
                {
                    // A write to the temp path that throws does so before the existing file is
                    // replaced.
                    if (File.Exists(dstFullFileName))
                    {
                        WriteInFile(dstFullFileTempName, fileContent);

                        // File.Replace moves the temp file over the destination; with a null
                        // backup path no backup copy is kept.
                        File.Replace(dstFullFileTempName, dstFullFileName, null);
                    }
                    else
                    {
                        WriteInFile(dstFullFileName, fileContent);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from writing or replacing is logged and routed to the fail
                    // path.
                    Debug.LogException(e);
                    return false;
                }

                return true;
            }),

            ((resultObj) =>
            {
                bool isSuccess = (bool)resultObj;

                if (isSuccess)
                {
                    OnUpdatFromWebSuccess();
                }
                else
                {
                    OnUpdatFromWebFail();
                }
            }),
            null
            );
        }

        void OnDownloadingFail(ServerApiError error)
        {
            OnUpdatFromWebFail();
        }

        void OnUpdatFromWebSuccess()
        {
            DebugConsole.Log(string.Format("copy {0} from web : success", dstFileName));

            // The web version is recorded only after the file is written, so a failed download
            // keeps the old version and the next check tries again.
            sandboxFileVersion = fileWebVersion;

            // Calls the base method, not the override, which would start another web check.
            base.OnCopySuccess();
        }

        void OnUpdatFromWebFail()
        {
            Debug.LogWarning(string.Format("copy {0} from web : fail", dstFileName));
            // Likewise bypasses the override, so a web failure does not start a new web update.
            base.OnCopyFail();
        }
    }
}

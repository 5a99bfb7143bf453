/*
 * Keeps a copy of a bundled file in the persistent data folder and reads or writes it as text. A
 * queue makes sure only one file operation runs at a time. init queues PrepareFile, which copies
 * the file from streaming assets when the version recorded in PlayerPrefs is older than
 * bundleFileVersion, and load and save requests wait behind it. Each request ends with
 * OnRequestComplete, which removes it and starts the next request. Results go out through
 * dataLoadingEventHandler and dataSavingEventHandler. ModelProviderStorageDriver_ClearEventArgs
 * carries the outcome of a clear, and a null message means success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

using Controllers;

using Assets.Modules.utils.FileUtils;

public class ModelProviderStorageDriver_ClearEventArgs : EventArgs {
    public string errorMsg { get; private set; }
    /// <summary>
    /// True exactly when a message was given to the constructor.
    /// </summary>
    public bool error { get { return errorMsg != null; } }

    public ModelProviderStorageDriver_ClearEventArgs(string errorMsg = null) {
        this.errorMsg = errorMsg;
    }
}

public class FileModelProviderStorageDriver : AbstractModelProviderStorageDriver {
    [SerializeField]
    protected string fileName;

    [SerializeField]
    protected int bundleFileVersion;

    /// <summary>
    /// Passed to the bundle-to-sandbox copy; a subclass returns true for a binary file.
    /// </summary>
    protected virtual bool IsBinaryFile {
        get { return false; }
    }

    /// <summary>
    /// The head of the queue is the request that is running now. It stays in the queue until
    /// OnRequestComplete removes it, which is how RegistrateRequest can tell whether something is
    /// already running.
    /// </summary>
    private Queue<System.Action> requestQueue = new Queue<System.Action>();

    public override void init(string fileName, int fileVersion, bool shouldUpdate) {
        this.fileName = fileName;
        bundleFileVersion = fileVersion;

        // init runs the head of the queue at once. If nothing was queued before, PrepareFile is
        // the head and runs now, and later loads and saves wait until it completes.
        requestQueue.Enqueue(PrepareFile);
        if (requestQueue.Count > 0) {
            requestQueue.Peek()();
        }
    }

    protected virtual string FileName {
        get { return fileName; }
    }

    public override event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
    public override event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs> dataSavingEventHandler;

    public override void beginLoadData(object arg) {
        RegistrateRequest(ReadFile);
    }

    public override void beginSaveData(object data) {
        RegistrateRequest(() => WriteInFile(data));
    }

    protected void RegistrateRequest(System.Action request) {
        requestQueue.Enqueue(request);
        // A count of 1 means the queue was idle, so the new request starts now. For example, while
        // PrepareFile runs, a load makes the count 2 and waits; when PrepareFile completes, the
        // load is dequeued to the head and starts.
        if (requestQueue.Count == 1) {
            requestQueue.Peek()();
        }
    }

    /// <summary>
    /// Every request must call this exactly once, on failure paths too. A missed call stalls the
    /// queue, and an extra call would remove a waiting request before it runs.
    /// </summary>
    protected void OnRequestComplete() {
        requestQueue.Dequeue();
        if (requestQueue.Count > 0) {
            requestQueue.Peek()();
        }
    }

    private void PrepareFile() {
        string srcFile = Application.streamingAssetsPath + "/" + FileName;
        string dstFile = PersistentDataPathProvider.persistentDataPath + "/" + FileName;

#region COPING_FILE
        // A missing key reads as -1, so a first start copies the file whenever bundleFileVersion
        // is 0 or higher.
        int version = PlayerPrefs.GetInt(FileName + "_version", -1);
        if (File.Exists(dstFile)) {
            // For example, a recorded 3 with bundle version 3 keeps the existing copy, while
            // bundle version 4 deletes it and copies again.
            if (version >= bundleFileVersion) {
                OnRequestComplete();
                return;
            } else {
                try {
                    FileUtils.SafeDelete(dstFile);
                }
                catch (Exception e) {
                    Debug.LogError(String.Format("PrepareFile({0}): EXCEPTION:{1}", dstFile, e.Message));
                    Assets.modules.Toast.Toast.Log(Localization.Get("no_room_on_device"), Assets.modules.Toast.Toast.LogLevel.Error, 10f);
                    // Completes without recording the version, so the copy is retried on next
                    // start.
                    OnRequestComplete();
                    return;
                }
            }
        }

        // copy from app to sandbox
        FileUtils.CopyFileFromBundleToSandbox(srcFile, dstFile, IsBinaryFile, result => {
            if (!result) {
                Assets.modules.Toast.Toast.Log(Localization.Get("no_room_on_device"), Assets.modules.Toast.Toast.LogLevel.Error, 10f);
                // As above, a failed copy completes the request and does not record the
                // version.
                OnRequestComplete();
                return;
            }
            // The version is recorded only after a successful copy, so the next start retries a
            // failed one.
            PlayerPrefs.SetInt(FileName + "_version", bundleFileVersion);

            OnRequestComplete();
        });
#endregion COPING_FILE
    }

    protected virtual void ReadFile() {
        string dstFile = PersistentDataPathProvider.persistentDataPath + "/" + FileName;
        // The read runs through HardTaskManager and the callback raises the event. A read error
        // returns null, which BreakReadFile reports as an event with null data, so listeners are
        // called whether or not the read worked.
        HardTaskManager.runHardTask(
            _args => {
                try {
                    return File.ReadAllText(dstFile);
                }
                catch (Exception e) {
                    Debug.LogError(String.Format("ReadFile({0}): EXCEPTION:{1}", dstFile, e.Message));
                    return null;
                }
            },
            _result => {
                if (_result != null) {
                    if (dataLoadingEventHandler != null) {
                        dataLoadingEventHandler(this, new ModelProviderStorageDriver_LoadingDataEventArgs(_result));
                    }
                }
                else {
                    BreakReadFile();
                }
                OnRequestComplete();
            }
        );
    }

    private void BreakReadFile() {
        if (dataLoadingEventHandler != null) {
            dataLoadingEventHandler(this, new ModelProviderStorageDriver_LoadingDataEventArgs(null));
        }
    }

    protected virtual void WriteInFile(object content) {
        string dstFile = PersistentDataPathProvider.persistentDataPath + "/" + FileName;
        HardTaskManager.runHardTask(
            _args => {
                try {
                    // content must be a string. A failed cast happens inside the try block, so it
                    // is logged and reported as a failed save.
                    File.WriteAllText(dstFile, (string)content);
                    return true;
                }
                catch (Exception e) {
                    Debug.LogError(String.Format("WriteInFile({0}): EXCEPTION:{1}", dstFile, e.Message));
                    return false;
                }
            },
            _result => {
                // The work function returns a boxed bool, which is unboxed here.
                if ((bool)_result) {
                    if (dataSavingEventHandler != null) {
                        dataSavingEventHandler(this, new ModelProviderStorageDriver_SavingDataEventArgs(ModelProviderStorageDriver_SavingDataEventArgs.SavingResult.success));
                    }
                }
                else {
                    BreakWriteInFile();
                }
                OnRequestComplete();
            }
        );
    }

    private void BreakWriteInFile() {
        if (dataSavingEventHandler != null) {
            dataSavingEventHandler(this, new ModelProviderStorageDriver_SavingDataEventArgs(ModelProviderStorageDriver_SavingDataEventArgs.SavingResult.fail));
        }
    }
}

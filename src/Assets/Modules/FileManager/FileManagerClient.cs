/*
 * Runs work on one named file once the file manager reports it available. If the file is already
 * available the work runs at once, and if it is loading the client subscribes to status changes.
 * Each later change is checked until the status leaves Loading, when the client unsubscribes. A
 * NotAvailable status does nothing.
 */
using System;

namespace Assets.modules.FileManager
{
    public class FileManagerClient
    {
        private readonly IFileManager fileManager;
        private readonly string fileName;

        public FileManagerClient(IFileManager fileManager, string fileName)
        {
            this.fileManager = fileManager;
            this.fileName = fileName;
        }

        public void DoSomething()
        {
            switch (fileManager.GetCurrentFileStatus(fileName))
            {
                case FileStatus.Available:
                    DoSomethingWithFile();
                    break;
                case FileStatus.Loading:
                    // The handler stays attached until the status leaves Loading.
                    fileManager.CurrentFileStatusChanged += OnFileStatusChanged;
                    break;
                case FileStatus.NotAvailable:
                    break;
            }
        }

        private void OnFileStatusChanged(string fileName)
        {
            // The event is shared by all files, so changes for other names are ignored.
            if (string.Equals(fileName, this.fileName))
            {
                var status = fileManager.GetCurrentFileStatus(fileName);
                // Still loading: the subscription is kept for the next change.
                if (status == FileStatus.Loading)
                {
                    return;
                }
                // Unsubscribe for both Available and NotAvailable, so the work runs at most once
                // per subscription.
                fileManager.CurrentFileStatusChanged -= OnFileStatusChanged;
                if (status == FileStatus.Available)
                {
                    DoSomethingWithFile();
                }
            }
        }

        private void DoSomethingWithFile()
        {
        }
    }
}

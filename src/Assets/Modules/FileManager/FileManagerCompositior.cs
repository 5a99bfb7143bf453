/*
 * Wires the application's file set: one read-only bundled file, one sandbox file created empty if
 * missing, one bundled file copied into the sandbox when its bundled version is newer, and one
 * that does the same and then checks the server for a newer copy; status changes are only logged.
 */
using System.Collections.Generic;
using Assets.Modules.utils.FileUtils;

namespace Assets.modules.FileManager
{
    public class FileManagerCompositior
    {
        readonly IFileManager fileManager;

        public FileManagerCompositior()
        {
            // The trailing integers 2 and 4 are bundle versions, compared against the version each
            // destination last stored.
            fileManager = new FileManager(new HashSet<IFileProvider>() 
            {
                new SimpleBundleFileProvider("file1.txt", FileUtils.FileContentType.binaryData),

                new SimpleSandboxFileProvider("file2.txt", FileUtils.FileContentType.textData),

                new BundleToSandboxFileProvider
                (
                    "file3.txt",
                    "file4.txt",
                    FileUtils.FileContentType.textData,
                    2                    
                ),

                new WebFileProvider
                (
                    "file5.txt",
                    "file6.txt",
                    FileUtils.FileContentType.binaryData,
                    4
                )
            });

            fileManager.CurrentFileStatusChanged += OnCurrentFileStatusChanged;
        }

        void OnCurrentFileStatusChanged(string fileName)
        {
            DebugConsole.Log("Current file status changed: " + fileName);
        }
    }
}

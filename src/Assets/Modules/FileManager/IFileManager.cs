using System;
using Assets.Modules.utils.FileUtils;

namespace Assets.modules.FileManager
{
    /// <summary>
    /// Answers for a set of files by name; CurrentFileStatusChanged carries the name of the file
    /// whose status changed.
    /// </summary>
    public interface IFileManager
    {
        event Action<string> CurrentFileStatusChanged;

        FileStatus GetCurrentFileStatus(string fileName);
        FileUtils.FileUtilsOpArgs GetFileOpArgs(string fileName);
    }
}

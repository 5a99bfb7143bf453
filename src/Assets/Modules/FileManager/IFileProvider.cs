using System;
using Assets.Modules.utils.FileUtils;

namespace Assets.modules.FileManager
{
    /// <summary>
    /// Makes one file available (from the build, the sandbox or the web) and tells when its
    /// status changes.
    /// </summary>
    public interface IFileProvider
    {
        event Action<IFileProvider> CurrentFileStatusChanged;

        string FileName { get; }
        FileStatus CurrentFileStatus { get; }
        FileUtils.FileUtilsOpArgs FileOpArgs { get; }
    }
}

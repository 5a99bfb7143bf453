using System;

namespace Assets.modules.utils.FileUtilsNS
{
    /// <summary>
    /// File work for one file (paths and content type come with the operations object). The
    /// callbacks are called back on the game thread.
    /// </summary>
    public interface IFileOperations
    {
        /// <summary>
        /// Copies the shipped file to the sandbox (unless it is there and replace is false) and
        /// hands back whether that worked and the content.
        /// </summary>
        void CopyFileToSandbox(Action<bool, object> cb, bool replace = false);

        /// <summary>
        /// Hands back the content, or null when it cannot be read.
        /// </summary>
        void ReadFile(Action<object> cb);

        void WriteInFile(Action<bool> cb, object data);

        bool Exist();
    }
}

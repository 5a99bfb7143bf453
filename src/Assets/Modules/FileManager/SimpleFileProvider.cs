/*
 * Holds the name, status and op args shared by the simple providers; subclasses set the status and
 * op args in their own constructors.
 */
using System;
using Assets.Modules.utils.FileUtils;

namespace Assets.modules.FileManager
{
    public abstract class SimpleFileProvider : IFileProvider
    {
        public event Action<IFileProvider> CurrentFileStatusChanged;

        public string FileName { get; private set; }
        public FileStatus CurrentFileStatus { get; protected set; }
        public FileUtils.FileUtilsOpArgs FileOpArgs { get; protected set; }

        public SimpleFileProvider(string fileName)
        {
            FileName = fileName;
        }
    }
}

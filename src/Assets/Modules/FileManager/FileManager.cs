/*
 * Maps file names to providers and answers status and operation-argument queries by name. It
 * relays each provider's status change as a CurrentFileStatusChanged event carrying that
 * provider's file name. Providers are subscribed once, in the constructor, after each one is fully
 * built, so a change raised during a provider's own construction reaches no one here, though its
 * CurrentFileStatus still shows the outcome.
 */
using System;
using System.Collections.Generic;

using Assets.Modules.utils.FileUtils;

namespace Assets.modules.FileManager
{
    public class FileManager : IFileManager
    {
        /// <summary>
        /// Keyed by each provider's FileName; for a bundle-to-sandbox provider that is the
        /// destination name, so file4.txt, not file3.txt, finds it.
        /// </summary>
        private readonly Dictionary<string, IFileProvider> fileProviders;

        public event Action<string> CurrentFileStatusChanged;

        public FileManager(HashSet<IFileProvider> fileProvidersSet)
        {
            if (fileProviders != null)
            {
                fileProviders.Clear();
            }

            fileProviders = new Dictionary<string, IFileProvider>();

            foreach (IFileProvider provider in fileProvidersSet)
            {
                // Dictionary.Add throws ArgumentException when two providers share a FileName.
                fileProviders.Add(provider.FileName, provider);
                provider.CurrentFileStatusChanged += OnFileStatusChanged;
            }
        }

        public FileUtils.FileUtilsOpArgs GetFileOpArgs(string fileName)
        {
            IFileProvider provider;

            if (fileProviders.TryGetValue(fileName, out provider))
            {
                return provider.FileOpArgs;
            }

            return default(FileUtils.FileUtilsOpArgs);
        }

        void OnFileStatusChanged(IFileProvider provider)
        {
            if (CurrentFileStatusChanged != null)
            {
                CurrentFileStatusChanged(provider.FileName);
            }
        }

        public FileStatus GetCurrentFileStatus(string fileName)
        {
            IFileProvider provider;

            if (fileProviders.TryGetValue(fileName, out provider))
            {
                return provider.CurrentFileStatus;
            }

            // Unregistered names report NotAvailable rather than throwing.
            return FileStatus.NotAvailable;
        }
    }
}

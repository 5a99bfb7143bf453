/*
 * Streams a download into a temporary file next to the target path while computing a CRC32 of the
 * bytes as they arrive, and replaces the target with that file when the download completes.
 * ReceiveData opens the stream on the first chunk, CompleteContent closes the stream, moves the
 * file and finishes the CRC, and GetHash returns the hex CRC only after that. When the file cannot
 * be created or written, a localized toast is shown and ReceiveData returns false.
 */
namespace AssetBundles
{
	using System;
	using System.IO;
	using UnityEngine;
	using UnityEngine.Networking;
	using Tools;
    using Assets.Modules.utils.FileUtils;

    public class DownloadHandlerFile : DownloadHandlerScript
    {
        private FileStream fileStream;
        private string tempPath;
        private string path;
        private int offset;
        private int totalLength;
        private Crc32 crc;
        private bool contentCompleted = default(bool);
        /// <summary>
        /// buffer is handed to DownloadHandlerScript as its preallocated receive buffer.
        /// </summary>
        public DownloadHandlerFile(string path, byte[] buffer) : base(buffer)
        {
            this.path = path;
            // Data goes to the path with '.temp' appended, so the existing file at path stays
            // untouched until CompleteContent runs.
            this.tempPath = this.path + ".temp";
            this.totalLength = 0;
        }
        /// <summary>
        /// Closes a stream that is still open if the handler is collected without CompleteContent
        /// having run.
        /// </summary>
        ~DownloadHandlerFile()
        {
            if (this.fileStream != null)
            {
                this.fileStream.Close(); //dispose
                this.fileStream.Dispose();
            }
        }
        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            if (this.fileStream == null)
            {
                this.CreateFilestream();
            }
            // A stream that is still null means CreateFilestream caught an exception, and
            // returning false makes UnityWebRequest abort the download.
            if (this.fileStream == null)
            {
                Assets.modules.Toast.Toast.LogWithConsole(Localization.Get("no_room_on_device"), Assets.modules.Toast.Toast.LogLevel.Error, 10f);
                return false;
            }
            try
            {
                this.fileStream.Write(data, 0, dataLength);
                // The CRC is fed the same chunks in the same order as the file, so it matches the
                // bytes on disk.
                this.crc.TransformBlock(data, 0, dataLength, data, 0);
                this.offset += dataLength;
                return true;
            }
            catch (System.IO.IOException e)
            {
                this.fileStream.Dispose();
                this.fileStream = null;
                if (e.Message.Contains("full"))
                {
                    Assets.modules.Toast.Toast.LogWithConsole(Localization.Get("no_room_on_device"), Assets.modules.Toast.Toast.LogLevel.Error, 10f);
                }
                return false;
            }
        }

        private void CreateFilestream()
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(this.tempPath)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(this.tempPath));
                }
                // Any leftover temp file is removed first, so the download starts from an empty
                // file, and the offset, the CRC and the completion flag are reset along with it.
                FileUtils.SafeDelete(this.tempPath);
                this.fileStream = new FileStream(this.tempPath, FileMode.OpenOrCreate, FileAccess.Write);
                this.fileStream.Position = 0;
                this.offset = 0;
                this.crc = new Crc32();
                this.contentCompleted = false;
            }
            catch (System.IO.IOException e)
            {
                // Disk-full and sharing-violation errors are recognized by their message text and
                // leave fileStream null; other IO errors are only logged, and non-IO exceptions
                // are rethrown.
                if (e.Message.Contains("full"))
                {
                    Assets.modules.Toast.Toast.LogWithConsole(Localization.Get("no_room_on_device"), Assets.modules.Toast.Toast.LogLevel.Error, 10f);
                    return;
                }
                if (e.Message.Contains("sharing violation") || e.Message.Contains("Sharing violation"))
                {
                    Assets.modules.Toast.Toast.LogWithConsole(Localization.Get("loading_error"), Assets.modules.Toast.Toast.LogLevel.Error, 10f);
                    return;
                }
                Debug.LogError("Error: " + e.Message);
            }
            catch (Exception e)
            {
                Debug.LogError("Error: " + e.Message);
                throw e;
            }
        }
        protected override void CompleteContent()
        {
            if (this.fileStream == null)
            {
                return;
            }
            this.fileStream.Close(); //dispose
            // The temp file replaces the target only now, after the stream has been closed.
            if (File.Exists(this.path))
            {
                File.Delete(this.path);
            }
            if (File.Exists(this.tempPath))
            {
                File.Move(this.tempPath, this.path);
            }
            byte[] dummy = new byte[10];
            if (this.crc != null)
            {
                // A zero-length final block finishes the hash, so crc.Hash can be read afterwards.
                this.crc.TransformFinalBlock(dummy, 0, 0);
            }
            this.contentCompleted = true;
        }
        protected override float GetProgress()
        {
            // Without a content length the total stays 0, and progress reports 0 instead of
            // dividing by zero; otherwise 512 of 2048 bytes gives 0.25.
            if (this.totalLength == 0)
            {
                return 0;
            }
            return (float) this.offset / (float) this.totalLength;
        }
        protected override void ReceiveContentLength(int contentLength)
        {
            base.ReceiveContentLength(contentLength);
            this.totalLength = contentLength;
        }
        public string GetHash()
        {
            // Returns empty until CompleteContent has finished the CRC; reading Hash before the
            // final block throws CryptographicUnexpectedOperationException, which also results in
            // an empty string.
            if (this.crc == null || !this.contentCompleted)
            {
                return string.Empty;
            }
            try
            {
                return StringTools.ByteToHex(this.crc.Hash);
            }
            catch (System.Security.Cryptography.CryptographicUnexpectedOperationException)
            {
            }
            return string.Empty;
        }
    }
}

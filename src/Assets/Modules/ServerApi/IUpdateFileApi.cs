using System;
using Assets.modules.utils.Json;

namespace Assets.modules.ServerApi
{
    /// <summary>
    /// Newer versions of data files: a metafile names the file's version and url, the file is then
    /// downloaded from that url.
    /// </summary>
    public interface IUpdateFileApi : IServerApi
    {
        void DownloadTextFile(string fileUrl, Action<string> successCallback, Action<ServerApiError> failCallback);

        void DownloadBinaryFile(string fileUrl, Action<byte[]> successCallback, Action<ServerApiError> failCallback);

        /// <summary>
        /// Answers {"fileVersion": int, "fileUrl": string}.
        /// </summary>
        void DownloadMetafile(string fileName, Action<JSONNode> successCallback, Action<ServerApiError> failCallback);
    }
}

using System;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;

namespace Assets.scripts.moduleImplementations.ServerApi
{
    /// <summary>
    /// Asks the game server for the newest version of a data file. No session is needed.
    /// </summary>
    public class CommonUpdateFileApi : BaseUpdateFileApi
    {
        public CommonUpdateFileApi(string hostUrl)
            : base(hostUrl)
        {
        }

        public override void DownloadMetafile(string fileName, Action<JSONNode> successCallback, Action<ServerApiError> failCallback)
        {
            SendNetworkRequest("/update-file/" + Uri.EscapeDataString(fileName), RequestType.GET, null,
                new ServerApiCallbacks(successCallback, failCallback),
                OnSuccessRequest, OnFailedRequest);
        }
    }
}

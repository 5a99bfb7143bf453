/*
 * Fetches karma constants from the server as JSON through the shared authorized-API plumbing. The
 * public GetKarmaParameters bundles the optional callbacks and passes the private overload to
 * WaitAndRun. That overload sends a GET to /karma/constants and routes the results through the
 * base OnSuccessRequest and OnFailedRequest handlers.
 */
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using JetBrains.Annotations;

namespace Assets.scripts.moduleImplementations.ServerApi
{
    public class CommonKarmaConstantsServerApi : CommonAuthorizedServerApi
    {
        public CommonKarmaConstantsServerApi(IAuthorizationServerApi api, string hostUrl) : base(api, hostUrl) { }

        public void GetKarmaParameters([CanBeNull] System.Action<JSONNode> successCallback,
            [CanBeNull] System.Action<ServerApiError> failCallback)
        {
            WaitAndRun(GetKarmaParameters, new ServerApiCallbacks(successCallback, failCallback), string.Empty);
        }

        private void GetKarmaParameters(ServerApiCallbacks cbs, object data)
        {
            SendNetworkRequest("/karma/constants", RequestType.GET,
                string.Empty, cbs,
                OnSuccessRequest, OnFailedRequest);
        }
    }
}

using Assets.modules.ServerApi;

namespace Assets.scripts.moduleImplementations.ServerApi
{
    /// <summary>
    /// Registered beside the other authorized APIs; user data travels through
    /// UserDataSync.ModificationsSyncServerApi, so it sends nothing of its own.
    /// </summary>
    public class CommonUserDataSyncServerApi : CommonAuthorizedServerApi
    {
        public CommonUserDataSyncServerApi(IAuthorizationServerApi authServerApi, string hostUrl)
            : base(authServerApi, hostUrl)
        {
        }
    }
}

using Assets.modules.ServerApi;

namespace Assets.scripts.moduleImplementations.ServerApi
{
    /// <summary>
    /// Registered beside the other authorized APIs; the focus-group calls go through
    /// CommonFocusGroupsServerApi, so it sends nothing of its own.
    /// </summary>
    public class InGameFocusGroupUpdatingServerApi : CommonAuthorizedServerApi
    {
        public InGameFocusGroupUpdatingServerApi(IAuthorizationServerApi authServerApi, string hostUrl)
            : base(authServerApi, hostUrl)
        {
        }
    }
}

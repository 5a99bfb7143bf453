/*
 * On click, opens one of three popups by resource path, depending on the social network service.
 * It opens the login popup when the user is not logged in, and the multi-invite popup when the
 * service supports inviting several people at once. Otherwise it opens the invite-one-at-a-time
 * popup.
 */
using UnityEngine;
using Assets.Modules.utils.singletone;
using SocialClientModule;
using Assets.scripts.JewelBay.Controls;
using Assets.Modules.PopupManager;

namespace Assets.scripts.JewelBay.lobby.Controls.Buttons
{
    class InvitePopupButton : ButtonControl
    {
        [SerializeField]
        private string _invitePopup = "InvitePopup/jb_InvitePopup";
        [SerializeField]
        private string _invitePopupByOne = "InvitePopup/jb_InviteByOnePopup";
        [SerializeField]
        private string loginPopup = "LoginPopup/pc_LoginPopup";


        public override void Click()
        {
            // The service is looked up on every click, so the current login state is used.
            var social = (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));

            if (!social.IsLogIn)
            {
                Singleton<PopupManager>.Instance.OpenPopup(loginPopup, null, null);
            }
            else if (social.IsCapabilitySupported(SocialClientCapability.MULTIPLE_INVITE))
            {
                Singleton<PopupManager>.Instance.OpenPopup(_invitePopup, null, null);
            }
            else
            {
                Singleton<PopupManager>.Instance.OpenPopup(_invitePopupByOne, null, null);
            }
        }
    }
}

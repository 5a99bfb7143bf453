/*
 * On click, opens the network's invite popup when the fake login setting is on. Otherwise it asks
 * ModulesController to log in to the network named by networkTag.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class InviteButtonSocial : MonoBehaviour
{
    [SerializeField]
    private string _inviteFriendsPopup;
    [SerializeField]
    private string _loginPopup;
    [SerializeField]
    private string networkTag = "vk";
    [SerializeField]
    private string invitePopupName = "CatsInvite";

    [SerializeField]
    private string invitePopupPath = "InviteFriends";

    public void Click()
    {
        var controller = (ModulesController) ComponentProvider.GetProviderComponent(typeof(ModulesController));
        var settings = (SimpleGameSettings) ComponentProvider.GetProviderComponent(typeof(SimpleGameSettings));
        Debug.Log("isLogin " + settings.fbFakeLogin);

        if (settings.fbFakeLogin)
        {
            // The path joins folder, name and upper-cased tag, so the defaults give
            // "InviteFriends/CatsInviteVK".
            PopupManager.Instance.OpenPopup(
                invitePopupPath + '/' + invitePopupName + networkTag.ToUpper(),
                null);
        }
        else
        {
            controller.Login(true,networkTag);
        }
    }
}

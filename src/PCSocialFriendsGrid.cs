/*
 * Friends grid that is always shown after setup, with an invite button shown only for a logged-in
 * social session. When a session operation completes, it swaps the login and invite buttons.
 */
using SocialClientModule;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class PCSocialFriendsGrid : SocialFriendsGrid
{
    [SerializeField]
    private GameObject _inviteButton;
    public override void SetUp(LvlModel lvlModel)
    {
        base.SetUp(lvlModel);
        _friendsGrid.SetActive(true);
        if (_social != null && _social.IsLogIn)
        {
            _inviteButton.SetActive(true);
        }
        else
        {

            _inviteButton.SetActive(false);
        }
    }
    /// <summary>
    /// Only hides the login button and waits for the next SessionOperationCompleted from the
    /// modules controller; OnLoginPopupClosed then detaches the handler.
    /// </summary>
    public override void OnLoginButtonClick()
    {
        _loginPopupSocialComponentController = ComponentProvider.GetProviderComponent(typeof(ModulesController)) as ModulesController;
        _loginPopupSocialComponentController.SessionOperationCompleted += OnLoginPopupClosed;
        _loginButton.SetActive(false);
    }

    protected override void OnLoginPopupClosed(bool result)
    {
        _loginPopupSocialComponentController = ComponentProvider.GetProviderComponent(typeof(ModulesController)) as ModulesController;
        _loginPopupSocialComponentController.SessionOperationCompleted -= OnLoginPopupClosed;
        // A failed operation brings the login button back; a successful one shows the invite
        // button instead.
        _loginButton.SetActive(!result);
        _inviteButton.SetActive(result);
        SetSomeScore(result);
       
    }
}

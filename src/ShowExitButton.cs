/*
 * Shows either the login or the logout button, depending on the social login state. Gameroom
 * builds, and builds with no allowed social networks, hide both. Otherwise the buttons follow
 * IsLogIn, and are checked again after each ModulesController sync operation. Logout can report a
 * design event once the social service confirms it. OnDestroy removes both subscriptions.
 */
using System;
using UnityEngine;

using Assets.Modules.utils.singletone;

using UnityUtils.GameEventModule;

using UniversalAnalytics;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;

public class ShowExitButton : MonoBehaviour{

    /// <summary>
    /// When true, Logout subscribes to LogoutCompleted so that an analytics event is sent after
    /// logout.
    /// </summary>
    public bool _trackLogoutEvent;
    private SocialClientModule.ISocialNetworkService _social;
    private ModulesController modulesController;

    [SerializeField]
    private GameObject _loginButton;
    [SerializeField]
    private GameObject _exitLoginButton;

    private void Start() {
        if(CustomBuildSettings.Instance.gameroom) {
            _loginButton.SetActive(false);
            _exitLoginButton.SetActive(false);
            return;
        }

        _social = (SocialClientModule.ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(SocialClientModule.ISocialNetworkService));
        modulesController = (ModulesController)ComponentProvider.GetProviderComponent(typeof(ModulesController));

        // Without a social service, the buttons keep their scene state and no sync subscription is
        // made.
        if(_social == null) {
            return;
        }

        // Subscribed before the allowedSocials check; SyncComplete repeats that check itself.
        modulesController.SyncOperationCompleted += SyncComplete;

        if(CustomBuildSettings.Instance.allowedSocials.Length == 0) {
            _loginButton.SetActive(false);
            _exitLoginButton.SetActive(false);
        }
        else {
            CheckButtons();
        }
    }

    private void CheckButtons() {
        if(_social.IsLogIn) {
            _loginButton.SetActive(false);
            _exitLoginButton.SetActive(true);
        }
        else {
            _loginButton.SetActive(true);
            _exitLoginButton.SetActive(false);
        }
    }

    private void SyncComplete() {
        if(CustomBuildSettings.Instance.allowedSocials.Length == 0) {
            return;
        }

        CheckButtons();
    }

    public void Login() {
        // Always passes the "fb" tag, with false as the first argument.
        modulesController.Login(false, "fb");
    }

    public void Logout() {

        if(_trackLogoutEvent) {
            // Subscribed on each Logout call; the handler removes itself on its first invocation.
            _social.LogoutCompleted += OnLogoutCompleted;
        }

        modulesController.Logout();
    }

    private void OnLogoutCompleted(bool res, string whatever) {
        _social.LogoutCompleted -= OnLogoutCompleted;

        // Rechecked because the flag may have changed since the subscription.
        if(!_trackLogoutEvent) { return; }

        GameEventManager gem = (UnityUtils.GameEventModule.GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        DesignEventArgs args = new DesignEventArgs(
            GameAnalyticsConstants.BusinessEvents.GetCurrentCart(),
            _social.SocialNetworkTag.ToUpper(),
            "Logout",
            null
        );

        // Registered under the id "INITME". The args are the current cart, the upper-cased network
        // tag and "Logout".
        gem.Notify(gem.RegisterGameEvent("INITME"), args, false);
    }

    /// <summary>
    /// Removing a delegate that was never added is a no-op for C# events, so unconditional removal
    /// is fine here.
    /// </summary>
    private void OnDestroy() {
        if(_social != null) {
            _social.LogoutCompleted -= OnLogoutCompleted;
        }

        if(modulesController != null) {
            modulesController.SyncOperationCompleted -= SyncComplete;
        }
    }
}

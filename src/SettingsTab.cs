/*
 * Drives a settings panel covering music, sound and notification toggles, social network login and
 * logout, name, language and delete-progress popups, store rating and a support e-mail. The game
 * settings, modules controller and social service are resolved through ComponentProvider on first
 * use and cached. OnEnable redraws all toggles and both sets of login buttons from the current
 * state each time the panel is shown. The click handlers flip a value and redraw only what that
 * value affects. Login subscribes to SessionOperationCompleted, logout optionally subscribes to
 * LogoutCompleted, and each handler unsubscribes itself on its first call.
 */
using System;
using Assets.Modules.utils.singletone;
using UnityEngine;
using Assets.scripts.gameModules.gameSettings;
using Assets.Modules.PopupManager;
using BillingModule;
using GEM;
using SocialClientModule;
using UnityUtils.GameEventModule;

public class SettingsTab : MonoBehaviour
{
    [SerializeField]
    [Header("FaceBook")]
    private string networkTag = "fb";
    [SerializeField]
    private bool _trackLogoutEvent = true;

    [SerializeField]
    [Header("Music and Sound")]
    private GameObject musicOff;
    [SerializeField]
    private GameObject musicOn;
    [SerializeField]
    [Space]
    private GameObject soundOff;
    [SerializeField]
    private GameObject soundOn;

    [Header("FaceBook buttons")]
    [SerializeField]
    private GameObject fbConnectedButton;
    [SerializeField]
    private GameObject fbNotConnectedButton;

    [Header("FaceBook buttons bottom")]
    [SerializeField]
    private GameObject fbConnectedButtonBottom;
    [SerializeField]
    private GameObject fbNotConnectedButtonBottom;

    [Header("Notifications")]
    [SerializeField]
    private UILocalize notificationLabel;
    [SerializeField]
    private GameObject notificationGOOn;
    [SerializeField]
    private GameObject notificationGOOff;
    /// <summary>
    /// The label key shows notification_on while notifications are on and notification_off while
    /// they are off.
    /// </summary>
    private string notificationOnLocKey = "notification_on";
    private string notificationOffLocKey = "notification_off";

    [Header("Inner Popups")]
    [SerializeField]
    private string languagePopup = "SettingsPopup/ChangeLanguage";
    [SerializeField]
    private string namePopup = "SettingsPopup/ChangeName";
    [SerializeField]
    private string deleteProgressPopup = "SettingsPopup/deleteProgress";

    private GameSettings _gameSettings;
    /// <summary>
    /// The cache is set only from a lookup result, so a null result is looked up again on the next
    /// access. The other two lazy properties work the same way.
    /// </summary>
    private GameSettings gameSettings
    {
        get
        {
            if (_gameSettings == null)
            {
                _gameSettings =
                    (GameSettings)ComponentProvider.GetProviderComponent(typeof(GameSettings));
            }
            return _gameSettings;
        }
    }
    private ModulesController _modulesController;
    private ModulesController modulesController
    {
        get
        {
            if (_modulesController == null)
            {
                _modulesController =
                    (ModulesController)ComponentProvider.GetProviderComponent(typeof(ModulesController));
            }
            return _modulesController;
        }
    }
    private ISocialNetworkService _social;
    private ISocialNetworkService social
    {
        get
        {
            if (_social == null)
            {
                _social =
                    (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
            }
            return _social;
        }
    }

    [Header("URLs")]
    [SerializeField]
    private string marketURL = "market://details?id=YOUR_PACKAGE_ID";
    [SerializeField]
    private string appstoreURL = "itms-apps://itunes.apple.com/app/idYOUR_ID";
    [SerializeField]
    private string gameroomURL = "https://www.facebook.com/games/?app_id=YOUR_ID";
    private string facebookGroupUrl = "https://www.facebook.com/YOUR_PAGE/";

    public void ChangeNameClick()
    {
        OpenPopup(namePopup, null, null);
    }

    public void NotificationClick()
    {
        // The old value is read first, and the visuals are driven from its inverse. For example,
        // if the old value was true, notifications turn off, the label gets notification_off, the
        // On object hides and the Off object shows.
        var notificationOn = StaticNotificationController.notificationOn;
        StaticNotificationController.notificationOn = !notificationOn;
        notificationLabel.key = notificationOn ? notificationOffLocKey : notificationOnLocKey;
        if (notificationGOOn != null) notificationGOOn.SetActive(!notificationOn);
        if (notificationGOOff != null) notificationGOOff.SetActive(notificationOn);
        notificationLabel.OnLocalize();
    }

    public void SelectLanguageClick()
    {
        OpenPopup(languagePopup, null, null);
    }

    public void RateGameClick()
    {
        // Android and iOS open their store URLs. A Windows player opens the gameroom URL only in
        // gameroom builds and otherwise opens nothing. Any other platform, including the editor,
        // opens a fixed web store page.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                Application.OpenURL(marketURL);
                break;
            case RuntimePlatform.IPhonePlayer:
                Application.OpenURL(appstoreURL);
                break;
            case RuntimePlatform.WindowsPlayer:
                if (CustomBuildSettings.Instance.gameroom)
                {
                    Application.OpenURL(gameroomURL);
                }
                break;
            default:
                Application.OpenURL("https://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID");
                break;
        }
    }

    public void HelpAndSupportClick()
    {
        // Passes the localized text for the report_a_problem key along with the support address.
        EMailHelper.SendEMail("support@studio.example", Localization.Get("report_a_problem"));
    }

    public void OnMusicButtonClick()
    {
        // The setting is flipped and then only its own pair of objects is redrawn.
        gameSettings.music = !gameSettings.music;
        OnMusicValueChanged();
    }

    public void OnSoundButtonClick()
    {
        gameSettings.sound = !gameSettings.sound;
        OnSoundValueChanged();
    }

    public void OnInfoButtonClick()
    {
    }

    public void OnFacebookButtonClick()
    {
        // The handler is subscribed before Login so that it also catches a completion raised
        // during the call.
        if (!social.IsLogIn)
        {
            modulesController.SessionOperationCompleted += OnSessionOperationCompleted;
            modulesController.Login(false, networkTag);
        }
        else
        {
            if (_trackLogoutEvent)
            {
                social.LogoutCompleted += OnLogoutCompleted;
            }
            modulesController.Logout();
        }
    }

    public void OnDeleteProgressButClick()
    {
        OpenPopup(deleteProgressPopup, null, null);
    }

    private void OnSessionOperationCompleted(bool success)
    {
        // Unsubscribing first keeps the handler to a single run per click. On failure, nothing is
        // redrawn.
        modulesController.SessionOperationCompleted -= OnSessionOperationCompleted;
        if (success)
        {
            this.SetFacebook(true);

            var sceneManager = ComponentProvider.GetProviderComponent(typeof(SceneLoader.SceneLoaderManager)) as SceneLoader.SceneLoaderManager;
            // The lobby is reloaded only if the scene loader is found and not already loading.
            if (sceneManager != null && !sceneManager.IsLoading)
            {
                GameSceneLoader.GetInstance().LoadSceneAndWaitForSync(GameSettingsModule.GameScenes.Lobby, false);
            }
        }
    }

    /// <summary>
    /// Sets both the top and bottom button pairs to match the login state, skipping any unassigned
    /// button.
    /// </summary>
    private void SetFacebook(bool loged)
    {
        if (fbConnectedButton != null)
        {
            fbConnectedButton.SetActive(loged);
        }
        if (fbNotConnectedButton != null)
        {
            fbNotConnectedButton.SetActive(!loged);
        }
        if (fbConnectedButtonBottom != null)
        {
            fbConnectedButtonBottom.SetActive(loged);
        }
        if (fbNotConnectedButtonBottom != null)
        {
            fbNotConnectedButtonBottom.SetActive(!loged);
        }
    }

    public void OnFacebookGroupButtonClick()
    {
        Application.OpenURL(facebookGroupUrl);
    }

    private void OnSoundValueChanged()
    {
        CheckValue(gameSettings.sound, soundOn, soundOff);
    }

    private void OnMusicValueChanged()
    {
        CheckValue(gameSettings.music, musicOn, musicOff);
    }

    void OnEnable()
    {
        OnMusicValueChanged();
        OnSoundValueChanged();
        OnSocialStatusChanged();
        var notificationOn = StaticNotificationController.notificationOn;
        // Unlike NotificationClick, this reads the current state as is, so on shows
        // notification_on.
        notificationLabel.key = !notificationOn ? notificationOffLocKey : notificationOnLocKey;
        if (notificationGOOn != null) notificationGOOn.SetActive(notificationOn);
        if (notificationGOOff != null) notificationGOOff.SetActive(!notificationOn);
        notificationLabel.OnLocalize();

        // The null check comes after OnSocialStatusChanged, which treats a missing service as logged out.
        if (social == null)
            return;

        if (social.IsLogIn)
        {
            SetFacebook(true);
        }
        else
        {
            SetFacebook(false);
        }
    }

    /// <summary>
    /// Shows on and hides off when value is true, and the reverse when it is false. A null object
    /// is skipped.
    /// </summary>
    private void CheckValue(bool value, GameObject on, GameObject off)
    {
        if (value)
        {
            if (on != null)
            {
                on.SetActive(true);
            }
            if (off != null)
            {
                off.SetActive(false);
            }
        }
        else
        {
            if (on != null)
            {
                on.SetActive(false);
            }
            if (off != null)
            {
                off.SetActive(true);
            }
        }
    }

    private void OnLogoutCompleted(bool res, string whatever)
    {
        // Guards against running when tracking is off.
        if (!_trackLogoutEvent)
        {
            return;
        }
        // The handler unsubscribes before doing its work. It then registers a game event and sends
        // a design event carrying the upper-cased network tag and "Logout".
        social.LogoutCompleted -= OnLogoutCompleted;
        var ge =
                    (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
        var logoutEvent = new DesignEventArgs(UniversalAnalytics.GameAnalyticsConstants.BusinessEvents.GetCurrentCart(), social.SocialNetworkTag.ToUpper(), "Logout");
        string eventId = ge.RegisterGameEvent("INITME");
        ge.Notify(eventId, logoutEvent, false);
        OnSocialStatusChanged();
        // Both button pairs become logged out only if the service no longer reports a login.
        if (!social.IsLogIn)
        {
            SetFacebook(false);
        }
    }

    private void OnSocialStatusChanged()
    {
        // In gameroom builds, the bottom pair always ends with the connected button shown and the
        // other hidden, whatever the login state.
        if (CustomBuildSettings.Instance.gameroom)
        {
            if (fbNotConnectedButtonBottom != null) fbNotConnectedButtonBottom.SetActive(false);
            if (fbConnectedButtonBottom != null) fbConnectedButtonBottom.SetActive(false);
            if (fbConnectedButtonBottom != null) fbConnectedButtonBottom.SetActive(true);
        }
        else if (social != null && social.IsLogIn)
        {
            if (fbNotConnectedButtonBottom != null) fbNotConnectedButtonBottom.SetActive(false);
            if (fbConnectedButtonBottom != null) fbConnectedButtonBottom.SetActive(true);
        }
        else
        {
            if (fbNotConnectedButtonBottom != null) fbNotConnectedButtonBottom.SetActive(true);
            if (fbConnectedButtonBottom != null) fbConnectedButtonBottom.SetActive(false);
        }
    }

    /// <summary>
    /// All inner popups here open through the shared PopupManager with optional open and close
    /// callbacks.
    /// </summary>
    protected void OpenPopup(string popupResource, Action<Popup> onOpen, Action<Popup> onClose)
    {
        Singleton<PopupManager>.Instance.OpenPopup(popupResource, onOpen, onClose);
    }
}

/*
 * Popup shown when a new episode opens. The next-episode button closes it and, unless the toggle
 * has turned sharing off, also posts a share to the player's social page. Start must run first,
 * because it resolves the social service that OnShare reads.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class CatsNewEpizodeOpenedPopup : BaseNGUIPopup
{
    [SerializeField]
    protected string _noInternetPopup = "SyncPopups/NoInternetPopup/jb_NoInternetPopup";

    protected SocialClientModule.ISocialNetworkService _social;
    /// <summary>
    /// Starts true; each OnShareToggle call flips it.
    /// </summary>
    bool _share = true;
    protected bool sharing;
    protected override void Start()
    {
        base.Start();
        _social = ComponentProvider.GetProviderComponent(typeof(SocialClientModule.ISocialNetworkService)) as SocialClientModule.ISocialNetworkService;
    }

    void OnShare()
    {
        // If the service is missing, the connection is not verified or the player is not logged
        // in, the no-internet popup opens instead, and closing it closes this popup too.
        if (_social != null && Singleton<InternetReachabilityVerifier>.Instance != null && Singleton<InternetReachabilityVerifier>.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
        {
            if (!_social.IsLogIn)
            {
                Singleton<PopupManager>.Instance.OpenPopup(_noInternetPopup, null, noInternetClosed);
            }
            else
            {
                // Guards against a second post; this class never clears sharing after setting it.
                if (sharing)
                {
                    return;
                }
                sharing = true;
                _social.PostToUserPageFinished += SocialPostToUserPageFinished;
                _social.PostToUserPage(new NewEpizodeOpenedUserPost(_social.SocialNetworkTag));
            }
        }

        else
        {
            Singleton<PopupManager>.Instance.OpenPopup(_noInternetPopup, null, noInternetClosed);
        }

    }

    private void SocialPostToUserPageFinished(bool obj)
    {
        // Only detaches itself; the post's result is ignored.
        _social.PostToUserPageFinished -= SocialPostToUserPageFinished;
    }

    protected void noInternetClosed(Popup obj)
    {
        onCloseButton();
    }

    public void NextEpizodeButton()
    {
        if (_share)
        {
            OnShare();
        }
        base.onCloseButton();

    }

    public void OnShareToggle()
    {
        _share = !_share;
    }
}

/*
 * Closes the new-episode popup and, while the share toggle is on, first tries to post a
 * new-episode announcement to the player's social page. The social service is resolved in Start.
 * Every share attempt goes through connection and login checks, and failing either one diverts to
 * the no-internet popup.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

public class PCNewEpizodeOpenedPopup : BaseNGUIPopup
{
    [SerializeField]
    protected string _noInternetPopup = "SyncPopups/NoInternetPopup/jb_NoInternetPopup";

    protected SocialClientModule.ISocialNetworkService _social;
    bool _share = true;
    /// <summary>
    /// Set before posting and checked on entry, so repeated presses cannot start a second post;
    /// nothing in this class resets it.
    /// </summary>
    protected bool sharing;
    protected override void Start()
    {
        base.Start();
        _social = ComponentProvider.GetProviderComponent(typeof(SocialClientModule.ISocialNetworkService)) as SocialClientModule.ISocialNetworkService;
    }

    void OnShare()
    {
        if (_social != null && Singleton<InternetReachabilityVerifier>.Instance != null && Singleton<InternetReachabilityVerifier>.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
        {
            if (!_social.IsLogIn)
            {
                Singleton<PopupManager>.Instance.OpenPopup(_noInternetPopup, null, noInternetClosed);
            }
            else
            {
                if (sharing)
                {
                    return;
                }
                sharing = true;
                // Subscribes before posting, so the completion callback, which only unsubscribes,
                // is attached even if the post finishes at once.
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
        // Closes whether or not a post was started.
        base.onCloseButton();

    }

    public void OnShareToggle()
    {
        _share = !_share;
    }
}

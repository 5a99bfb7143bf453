using SocialClientModule;
using UnityEngine;

/// <summary>
/// A row of a friends list: the user's picture and name, and a score. The picture is loaded at
/// 64x64 when it is not loaded yet. A row without a user, such as an invented rival, keeps the
/// name and picture of the prefab.
/// </summary>
public class NGUISocialPlayerView : MonoBehaviour
{
    public UITexture ProfilePicture;
    public UILabel NameLabel;
    public UILabel ScoreLabel;

    private ISocialUser _user;
    private int _score;

    public ISocialUser user
    {
        get { return _user; }
        set
        {
            if (_user != null)
            {
                _user.ProfilePictureLoadingComplete -= GotPicture;
            }

            _user = value;
            if (_user == null)
            {
                return;
            }

            if (NameLabel != null)
            {
                NameLabel.text = _user.Name;
            }
            SetProfilePicture();
        }
    }

    public int score
    {
        get { return _score; }
        set
        {
            _score = value;
            if (ScoreLabel != null)
            {
                ScoreLabel.text = _score.ToString();
            }
        }
    }

    private void SetProfilePicture()
    {
        if (ProfilePicture == null || _user.ProfilePicture == null)
        {
            return;
        }

        if (!_user.ProfilePicture.IsPictureLoaded)
        {
            _user.ProfilePictureLoadingComplete += GotPicture;
            _user.LoadProfilePicture(64, 64);
        }
        else
        {
            ProfilePicture.mainTexture = _user.ProfilePicture.PictureSprite.texture;
        }
    }

    private void GotPicture(ISocialUser socialUser)
    {
        socialUser.ProfilePictureLoadingComplete -= GotPicture;
        if (ProfilePicture != null && socialUser.ProfilePicture.PictureSprite != null)
        {
            ProfilePicture.mainTexture = socialUser.ProfilePicture.PictureSprite.texture;
        }
    }

    /// <summary>
    /// Unsubscribes so a load that finishes late does not touch a destroyed texture.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (_user != null)
        {
            _user.ProfilePictureLoadingComplete -= GotPicture;
        }
    }
}

/*
 * Displays a social user's profile picture. Setting User either shows an already loaded picture or
 * starts a 64x64 load and waits for its completion event. The handler detaches on completion and
 * again on destroy.
 */
using SocialClientModule;
using UnityEngine;

public class OvertakeUserContainer : MonoBehaviour
    {
        public UITexture ProfilePicture;
        public UILabel Name;
        public UILabel Score;
        public UILabel Place;

        private ISocialUser _user;
        
        public ISocialUser User
        {
            get { return _user; }
            set
            {
                _user = value;
                SetProfilePicture();
            }
        }
        
        private void SetProfilePicture()
        {
            // When the picture is not yet loaded, the handler is attached before the load starts,
            // so the completion event reaches GotPicture.
            if (!User.ProfilePicture.IsPictureLoaded)
            {
                User.ProfilePictureLoadingComplete += GotPicture;
                User.LoadProfilePicture(64, 64);
            }
            else
            {
                ProfilePicture.mainTexture = User.ProfilePicture.PictureSprite.texture;
            }
        }

        private void GotPicture(ISocialUser socialUser)
        {
            // One-shot: the handler detaches itself, then shows the texture from the user passed
            // in by the event.
            User.ProfilePictureLoadingComplete -= GotPicture;
            ProfilePicture.mainTexture = socialUser.ProfilePicture.PictureSprite.texture;
        }

        private void OnDestroy()
        {
            // Covers the case where the object is destroyed while a load is still pending.
            if(User != null)
                User.ProfilePictureLoadingComplete -= GotPicture;
        }
    }

/*
 * Displays one friend row bound to a SocialUserWithProgress and reports back to its popup.
 * Assigning User stores the row's picture holder on the user, then refreshes the picture, first
 * name, level, stuck text and action button together. Mark, MarkAndAction and MarkAndHide set
 * User.Marked. MarkAndHide, and toggle changes after the first, raise NeedUpdate, which the popup
 * uses to remove the row. Unassigned labels, toggle or action button are skipped.
 */
using System;
using SocialClientModule;
using Assets.Modules.utils.TypeUtils;
using UnityEngine;

namespace Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts
{
    public class UpdatableFriendView :MonoBehaviour
    {

        [SerializeField] private UITexture ProfilePictureHolder;
        [SerializeField] private UILabel UserNameLabel;
        [SerializeField] private UILabel UserLevelLabel;
        [SerializeField] private UILabel StuckLabel;
        [SerializeField] private GameObject FriendsObject;
        [SerializeField] private GameObject InviteObject;
        [SerializeField] private UIToggle SelectToggle;
        public GameObject ActionButton;
        public event Action<UpdatableFriendView> NeedUpdate;
        public void OnNeedUpdate()
        {
            if (NeedUpdate != null)
                NeedUpdate(this);
        }

        private SocialUserWithProgress _user;

        public SocialUserWithProgress User
        {
            get { return _user; }
            set
            {
                _user = value;
                // A null user clears the binding but leaves the last shown visuals in place.
                if (_user == null)
                    return;
                _user.PictureHolder = ProfilePictureHolder;

                SetPicture();
                SetNameLabel();
                SetLevelLabel();
                SetStuckLabel();
                SetActionButton();
            }
        }

        /// <summary>
        /// False until the first UpdateView call, which only sets it; later calls raise NeedUpdate.
        /// </summary>
        private bool _started = false;
        private Texture defaultPicture;
        public void EnableInviteButton()
        {
            FriendsObject.SetActive(false);
            InviteObject.SetActive(true);
        }

        void Awake()
        {
            // Keeps the prefab's texture as the placeholder shown while a picture loads.
            defaultPicture = ProfilePictureHolder.mainTexture;
            if (_user != null)
                UserNameLabel.text = Localization.Get("loading");
        }

        private void SetTexture(Texture t)
        {
            // Unity's == reports a destroyed component as null, so a late picture callback on a
            // destroyed row does nothing.
            if (this == null || ProfilePictureHolder == null)
                return;
            // The position is saved and restored around the texture swap so the holder stays where
            // it was.
            var pos = ProfilePictureHolder.transform.localPosition;
            ProfilePictureHolder.mainTexture = t;
            ProfilePictureHolder.transform.localPosition = pos;
        }

        private void SetPicture()
        {
            // If the picture is not loaded yet, this shows the placeholder, listens for completion
            // and requests a 64 by 64 picture.
            if (User == null || !User.ProfilePictureLoaded)
            {
                if (defaultPicture != null)
                    SetTexture(defaultPicture);
                if (User != null && User.User != null)
                {
                    User.User.ProfilePictureLoadingComplete += UserProfilePictureLoaded;
                    User.User.LoadProfilePicture(64, 64);
                }
            }
            else
            {
                SetTexture(User.User.ProfilePicture.PictureSprite.texture);
            }
        }

        private void UserProfilePictureLoaded(ISocialUser obj)
        {
            // Reads the row's current user, which may differ from obj if the row was rebound while
            // loading. obj is still detached either way.
            if (User == null || User.User == null)
                return;
            
            obj.ProfilePictureLoadingComplete -= UserProfilePictureLoaded;
            if (User.ProfilePictureLoaded)
                SetTexture(User.User.ProfilePicture.PictureSprite.texture);
        }
        private void SetNameLabel()
        {
            if (UserNameLabel == null)
                return;
            
            // Shows only the part before the first space, so "First Last" gives "First".
            var split = User.Name.Split(' ');
            var splitName = split[0];
            UserNameLabel.text = splitName;
        }
        private void SetLevelLabel()
        {
            if (UserLevelLabel == null)
                return;

            UserLevelLabel.text = string.Format("" + User.Level + " " + Localization.Get("level"));
        }

        private void SetStuckLabel()
        {
            if (StuckLabel == null)
                return;

            var split = User.Name.Split(' ');
            var splitName = split[0];
            // The level shown is the stored result plus one: a result level of 7 fills the
            // localized cant_pass_level text with 8, placed after the first name.
            StuckLabel.text =
                string.Format(splitName + string.Format(Localization.Get("cant_pass_level"), User.Result.level + 1));
        }

        private void SetActionButton()
        {
            if (ActionButton == null)
                return;

            // Hidden for users marked in this session or flagged from an outgoing request.
            if (User.Marked || User.AlreadyMarked)
            {
                ActionButton.SetActive(false);
            }
            else
            {
                ActionButton.SetActive(true);
            }
        }

        public void MarkAndHide()
        {
            // Raising NeedUpdate lets the popup remove this row.
            User.Marked = true;
            OnNeedUpdate();
        }

        public void Mark()
        {
            // Only sets the flag; the view is not refreshed.
            User.Marked = true;
        }

        public void OnToggleChanged()
        {
            if (SelectToggle == null)
                return;
            // Mirrors the toggle into Marked, then forwards through UpdateView.
            User.Marked = SelectToggle.value;
            UpdateView();
        }

        public void MarkAndAction()
        {
            // Keeps the row but hides its button.
            User.Marked = true;
            SetActionButton();
        }

        public void UpdateView()
        {
            if (!_started)
            {
                _started = true;
                return;
            }
            OnNeedUpdate();
        }

        public void UpdateToggle(bool selected)
        {
            if (SelectToggle != null)
                SelectToggle.value = selected;
        }

    }
}

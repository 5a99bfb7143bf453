/*
 * Fetches the social friends list for a popup and hands it to a virtual callback. GetFriends locks
 * the GUI. If the user is not logged in, it reports null at once; otherwise LoadFriends polls the
 * service cache every 0.1 seconds until a list exists. SocialFriendsListLoaded unlocks the GUI on
 * every path, stores the list in _socialUsers and calls FilterSocialFriends, which caps the list
 * at 30 random friends and sorts it by name.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using SocialClientModule;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using UnityEngine;
namespace Assets.subProjects.JewelBay.Resources.Popups.InvitePopup.Scripts
{
    public class BaseSocialFriendsPopup : BaseNGUIPopup
    {
        protected ISocialNetworkService SocialNetworkService;
        private FriendsType loadingFriendsType;

        protected List<ISocialUser> _socialUsers = new List<ISocialUser>();

        protected virtual void SocialFriendsListLoaded(List<ISocialUser> friends, FriendsType type)
        {
            PopupManager.Instance.UnlockGui();
            UnsubscribeFromGettingFriends();
            if (friends == null)
            {
                return;
            }
            _socialUsers = friends;
            FilterSocialFriends();
        }

        protected virtual void FilterSocialFriends()
        {
            // Above 30 friends, 30 distinct entries are picked at random, so 45 become 30. The
            // HashSet ignores repeated picks, so drawing continues until 30 differ. At 30 or
            // fewer, the caller's own list object is sorted in place.
            if (_socialUsers.Count > 30)
            {
                var rnd = new System.Random(DateTime.Now.GetHashCode());
                var set = new HashSet<ISocialUser>();
                while (set.Count < 30)
                {
                    var index = rnd.Next(0, _socialUsers.Count);
                    set.Add(_socialUsers[index]);
                }
                _socialUsers = new List<ISocialUser>(set);
            }
            // Ordinal comparison sorts by character code, so capitalised names come before
            // lowercase ones.
            _socialUsers.Sort((x, y) => 
                String.Compare(x.Name,y.Name,StringComparison.Ordinal));
        }

        private void LoadFriends()
        {
            SocialNetworkService = (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
            
            var friends = SocialNetworkService.GetCachedFriends(loadingFriendsType);
            if (friends == null)
            {
                // Retries every 0.1 seconds while the cache returns null, and the GUI stays locked
                // until a list arrives.
                CoroutineRunner.Instance.DelayedCall(LoadFriends, 0.1f);
            }
            else
            {
                SocialFriendsListLoaded(friends,loadingFriendsType);
            }
            
        }
        
        protected void GetFriends(FriendsType friendsType)
        {
            PopupManager.Instance.LockGui();
            if (SocialNetworkService == null)
                SocialNetworkService = (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
            if (SocialNetworkService.IsLogIn)
            {
                loadingFriendsType = friendsType;
                LoadFriends();
            }
            else
            {
                // When not logged in, a null list goes to the callback, which still unlocks the
                // GUI.
                SocialFriendsListLoaded(null,FriendsType.ALL_FRIENDS);
            }


        }

        protected void UnsubscribeFromGettingFriends()
        {
            if (SocialNetworkService == null)
                return;
            SocialNetworkService.FriendsListLoaded -= SocialFriendsListLoaded;
        }

        protected override void OnDestroy()
        {
            UnsubscribeFromGettingFriends();
            base.OnDestroy();
        }
    }
}

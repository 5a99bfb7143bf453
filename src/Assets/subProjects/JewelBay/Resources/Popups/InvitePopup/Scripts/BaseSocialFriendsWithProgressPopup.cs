/*
 * Drives a scrolling friend list from social friends joined with their progress. When the friend
 * list loads, a fresh FriendAgregator is created, hooked, asked to load progress and then fed the
 * friends. Its completion stores the combined users for the wrap content to read. UpdateItemData
 * maps any wrap index, including a negative one, onto that list cyclically. OnDestroy removes both
 * handlers in case completion never arrives.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.subProjects.JewelBay.Resources.Popups.Friends.Scripts;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts;
using GameSettingsModule;
using SceneLoader;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.InvitePopup.Scripts
{
    public class BaseSocialFriendsWithProgressPopup : BaseSelectableFriendRequestPopup
    {
        [SerializeField]
        protected UIWrapContent GridContent; 
        
        public List<UpdatableFriendView> UpdatableFriendViews;
        protected FriendAgregator _friendAgregator;
        protected List<SocialUserWithProgress> _userList;
        protected bool _scrollable = true;
        
        protected override void OnDestroy()
        {
            GridContent.onInitializeItem -= UpdateItemData;
           
            if (_friendAgregator != null)
                _friendAgregator.AgregationComplete -= UserDataReady;
            
            base.OnDestroy();
        }
        
        protected override void SocialFriendsListLoaded(List<ISocialUser> friends, FriendsType type)
        {
            // A new aggregator is made for each load. The handler is attached before
            // LoadUserProgress and RecieveFriends run, so their completion reaches UserDataReady.
            _friendAgregator = new FriendAgregator();
            _friendAgregator.AgregationComplete += UserDataReady;
            _friendAgregator.LoadUserProgress();
            
            // The GUI is unlocked and the friend subscription is dropped before aggregation is
            // fed, so later friend-list events do not start a second aggregation.
            Singleton<PopupManager>.Instance.UnlockGui(false);
            UnsubscribeFromGettingFriends();
            
            SendFriendsToAgregator(friends);
        }

        protected virtual void SendFriendsToAgregator(List<ISocialUser> users)
        {
            _friendAgregator.RecieveFriends(users);
        }

        protected virtual void UserDataReady(List<SocialUserWithProgress> socialUsers)
        {
            // This is a one-shot handler: it detaches itself so that only the first completion is
            // stored.
            _friendAgregator.AgregationComplete -= UserDataReady;
            _userList = socialUsers;
        }

        /// <summary>
        /// Maps a wrap-content index onto _userList so the list repeats in both directions. For
        /// example, with 5 users, realIndex 12 reduces to 2. For -7, the sign is dropped, 7 reduces
        /// to 2, and 5 - 2 gives 3. For -5, 5 reduces to 0, 5 - 0 gives 5, and that equals Count,
        /// so it wraps to 0.
        /// </summary>
        protected virtual void UpdateItemData(GameObject go, int wrapIndex, int realIndex)
        {
            UpdatableFriendView updatableFriendView = go.GetComponent<UpdatableFriendView>();
            if(updatableFriendView == null)
                return;
            
            bool negate = false;
            if (realIndex < 0)
            {
                negate = true;
                realIndex *= -1;
            }
            
            if (realIndex >= _userList.Count)
            {
                int n = realIndex / _userList.Count;
                realIndex -= n*_userList.Count;
            }

            if (negate)
            {
                // Counts back from the end for negative indices, so -1 maps to the last user.
                realIndex = _userList.Count - realIndex;
            }
               
            if (realIndex == _userList.Count)
            {
                realIndex = 0;
            }
            
            updatableFriendView.User = _userList[realIndex];
        }
        
        protected virtual void DisableScrolling()
        {
            // The flag makes repeated calls do nothing after the first one.
            if (!_scrollable) return;
            
            // Custom movement scales dragging by customMovement, so a zero vector leaves no axis
            // to drag along.
            ScrollView.customMovement = Vector2.zero;
            ScrollView.movement = UIScrollView.Movement.Custom;
            _scrollable = false;
        }
      
    }
}

/*
 * Builds the invite list from the social service's cached invitable friends, polling until the
 * cache is filled. Each friend is wrapped with progress and sorted. Friends who already have an
 * outgoing request of ThisRequestType are marked and filtered out. The rest go to the views and
 * counter, or the no-friends state is shown when none remain.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.subProjects.JewelBay.Resources.Popups.Friends.Scripts;
using Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToAskLifes.Scripts;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.InvitePopup.Scripts
{
    public class JbInvitePopup : BaseSelectFriendsWithProgressPopup
    {
        public GameObject friendsList;
        public GameObject noFriendsLabel;
        public UIButton inviteButton;
        
        protected ISocialNetworkService _social;

        protected override void Start()
        {
            base.Start();
 
            // _social and ThisRequestType must be set before GetFriendsResult, which reads the
            // cache through _social; FriendsListRecieved then matches outgoing requests against
            // ThisRequestType.
            _social = (ISocialNetworkService) ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
            ThisRequestType = "ask_invite";
            GetFriendsResult();
        }

        protected override void OnDestroy()
        {
           // Removing a handler that was never added is a no-op for C# events, so this is harmless
           // even when the list came from the cache.
           UnsubscribeFromGettingFriends();
           
            base.OnDestroy();
        }

        /// <summary>
        /// Polls every 0.1 s until the friend cache is filled or the popup is destroyed; there is no limit on retries.
        /// </summary>
        protected override void GetFriendsResult()
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, which
            // ends the delayed retries.
            if (this == null)
                return;

            List<ISocialUser> socialFriends = _social.GetCachedFriends(FriendsType.INVITABLE_FRIENDS);

            if (socialFriends != null)
            {
                FriendsListRecieved(socialFriends, FriendsType.INVITABLE_FRIENDS);
            }
            else
            {
                CoroutineRunner.Instance.DelayedCall(GetFriendsResult, 0.1f, true);
            }
        }
        
        /// <summary>
        /// Keeps only users without AlreadyMarked, in their original order; for example, [A,
        /// B(marked), C] becomes [A, C].
        /// </summary>
        protected override List<SocialUserWithProgress> AlreadyMarkedFriendsAction(List<SocialUserWithProgress> users)
        {
            List<SocialUserWithProgress> filteredUsers = new List<SocialUserWithProgress>();
            for (int i = 0; i < users.Count; i++)
            {
                SocialUserWithProgress socialUserWithProgress = users[i];
                if (!socialUserWithProgress.AlreadyMarked)
                    filteredUsers.Add(socialUserWithProgress);
            }
            return filteredUsers;
        }
        
        private void FriendsListRecieved(List<ISocialUser> socialUsers, FriendsType friendsType)
        { 
            UnsubscribeFromGettingFriends();
		
            // A null list leaves the popup unchanged and does not show the no-friends state.
            if (socialUsers == null)
                return;
				
            if (socialUsers.Count == 0)
            {
                OnNoFriends();
                return;
            }

            List<SocialUserWithProgress> usersDataList = new List<SocialUserWithProgress>();
            for (int i = 0; i < socialUsers.Count; i++)
            {
                ISocialUser socialUser = socialUsers[i];
                usersDataList.Add(new SocialUserWithProgress(socialUser));
            }
            
            // Sorting happens before marking, so the filtered list keeps the sorted order.
            usersDataList = SortUserList(usersDataList);
            
            // Collects the recipient ids of pending outgoing requests of this popup's type only;
            // requests of other types do not hide anyone.
            List<UserRequest> outgoingRequests = RequestController.OutgoingRequests;
            List<string> outgoingRequestsId = new List<string>();
            for (int i = 0; i < outgoingRequests.Count; i++)
            {
                UserRequest request = outgoingRequests[i];
                if (request.requestType == ThisRequestType)
                    outgoingRequestsId.Add(request.to);
            }

            // With no pending invites, the marking and filtering steps are skipped.
            if (outgoingRequestsId.Count == 0)
            {
                SaveFriendsAndSetViews(usersDataList);
                return;
            }

            for (int i = 0; i < usersDataList.Count; i++)
            {
                SocialUserWithProgress socialUserWithProgress = usersDataList[i];
                if (outgoingRequestsId.Contains(socialUserWithProgress.User.Id))
                    socialUserWithProgress.AlreadyMarked = true;
            }

            usersDataList = AlreadyMarkedFriendsAction(usersDataList);

            // Every friend already has a pending invite, so the popup shows the no-friends state.
            if (usersDataList.Count == 0)
            {
                OnNoFriends();
                return;
            }

            SaveFriendsAndSetViews(usersDataList);
        }

        private void SaveFriendsAndSetViews(List<SocialUserWithProgress> users)
        {
            // UserList must be assigned before SetViews and UpdateCounter, because both read it.
            UserList = users;

            int marked = 0;
            for (int i = 0; i < UserList.Count; i++)
            {
                SocialUserWithProgress socialUserWithProgress = UserList[i];
                if (socialUserWithProgress.Marked)
                    marked += 1;
            }
            Debug.Log("Marked : " + marked);
            SetViews();
            UpdateCounter();
        }
		
        
        private void UnsubscribeFromGettingFriends()
        {
            _social.FriendsListLoaded -= FriendsListRecieved;
        }

        /// <summary>
        /// Each element is optional and is toggled only when assigned.
        /// </summary>
        private void OnNoFriends()
        {
            if (friendsList != null)
                friendsList.SetActive(false);
			
            if (noFriendsLabel != null)
                noFriendsLabel.SetActive(true);

            if (inviteButton != null)
                inviteButton.isEnabled = false;
        }

    }
}

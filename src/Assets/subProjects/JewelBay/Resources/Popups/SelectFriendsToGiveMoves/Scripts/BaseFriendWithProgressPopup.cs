/*
 * Shows friends with their game progress in a recycled list: a fixed pool of UpdatableFriendViews
 * inside a UIWrapContent is rebound to entries of UserList as the list scrolls. Start fetches the
 * progress and request controllers, and swaps the grid for the NoFriends object when no logged-in
 * social service exists. GetFriendsResult requests user results; Setup turns them into a sorted
 * UserList, and SetViews binds the pool to it. When a view raises NeedUpdate, RemoveFriendInView
 * records the user in MarkedUsers, drops it from UserList and rebinds the views, locking scrolling
 * once the users no longer fill the pool.
 */
using System;
using System.Collections.Generic;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.SelectFriendsToGiveMoves.Scripts
{
    public class BaseFriendWithProgressPopup : BaseNGUIPopup
    {
        [SerializeField]
        protected UIScrollView ScrollView;
        [SerializeField]
        protected UIWrapContent GridContent;
        [SerializeField]
        protected UnityEngine.GameObject NoFriends;
        
        public List<UpdatableFriendView> UpdatableFriendViews;
        protected List<SocialUserWithProgress> MarkedUsers = new List<SocialUserWithProgress>();
        protected string ThisRequestType;
        protected UserProgressController UserProgressController;
        protected SocialRequestController RequestController;


        protected List<SocialUserWithProgress> UserList;
        /// <summary>
        /// True until DisableScrolling runs, which makes that method act only once.
        /// </summary>
        protected bool _scrollable = true;

        protected override void Start()
        {
            base.Start();
            var socialService = (ISocialNetworkService)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
            if (socialService == null || !socialService.IsLogIn)
            {
                ChangeFriends();
            }
            UserProgressController =
                (UserProgressController) ComponentProvider.GetProviderComponent(typeof(UserProgressController));
            RequestController =
                (SocialRequestController) ComponentProvider.GetProviderComponent(typeof(SocialRequestController));
        }

        protected void ChangeFriends()
        {
            GridContent.gameObject.SetActive(false);
            NoFriends.SetActive(true);
        }

        protected override void OnDestroy()
        {
            foreach (var updatableFriendView in UpdatableFriendViews)
            {
                if (updatableFriendView == null)
                    continue;
                updatableFriendView.NeedUpdate -= UpdateFriendView;
            }
            GridContent.onInitializeItem -= UpdateItemData;
            // Detaches every handler that SetViews and GetFriendsResult may have attached,
            // skipping empty pool entries.
            UserProgressController.UserResultsLoaded -= Setup;
            base.OnDestroy();
        }

        protected virtual void GetFriendsResult()
        {
            UserProgressController.UserResultsLoaded += Setup;
            UserProgressController.LoadUsersResults();
        }

        public virtual void Setup(bool success, List<UserResult> userResults)
        {
            // One-shot: the handler detaches itself first, and a failed load leaves the views
            // unbound.
            UserProgressController.UserResultsLoaded -= Setup;
            if (!success)
            {
                return;
            }
            // No request type is passed here, so users are only wrapped and sorted, not flagged by
            // outgoing requests.
            UserList = FilterUserDataByOutgoingRequest(userResults);
            SetViews();
        }

        protected virtual void SetViews()
        {
            // When there are enough users to fill the pool, each view gets the user at its own
            // position, and the wrap content rebinds views while scrolling. For example, 10 users
            // and 6 views bind users 0 to 5 first.
            if (UserList.Count >= UpdatableFriendViews.Count)
            {
                for (var i = 0; i < UpdatableFriendViews.Count; i++)
                {
                    if (UpdatableFriendViews[i] == null)
                        continue;
                    UpdatableFriendViews[i].User = UserList[i];
                    UpdatableFriendViews[i].NeedUpdate += UpdateFriendView;
                }
                GridContent.onInitializeItem += UpdateItemData;
            }
            else
            {
                // With fewer users than views, for example 3 users and 6 views, users 0 to 2 are
                // shown, views 3 to 5 are hidden and scrolling is locked.
                for (var i = 0; i < UpdatableFriendViews.Count; i++)
                {
                    if (UpdatableFriendViews[i] == null)
                        continue;
                    if (i < UserList.Count)
                    {
                        UpdatableFriendViews[i].User = UserList[i];
                        UpdatableFriendViews[i].NeedUpdate += UpdateFriendView;
                    }
                    else
                    {
                        UpdatableFriendViews[i].gameObject.SetActive(false);
                    }
                }
                DisableScrolling();
            }
            ScrollView.ResetPosition();
        }


        protected virtual void RemoveFriendInView(UpdatableFriendView friendView)
        {
            var index = UpdatableFriendViews.IndexOf(friendView);
            var user = UpdatableFriendViews[index].User;
            // userIndex is the removed user's position in UserList, which still contains that user
            // at this point.
            var userIndex = UserList.IndexOf(user);
            MarkedUsers.Add(user);

            // With fewer users than views, the list is shrunk first, the popup closes once it is
            // empty, and the remaining views are rebound in order. Passing -i makes UpdateItemData
            // map view i back to user i. For example, with 4 users in 6 views, removing one leaves
            // views 0 to 2 showing the rest and views 3 to 5 hidden and detached.
            if (UserList.Count < UpdatableFriendViews.Count)
            {
                DisableScrolling();
                UserList.Remove(user);
                if (UserList.Count == 0)
                {
                    onCloseButton();
                }

                for (var i = 0; i < UpdatableFriendViews.Count; i++)
                {
                    if (i >= UserList.Count)
                    {
                        UpdatableFriendViews[i].gameObject.SetActive(false);
                        UpdatableFriendViews[i].NeedUpdate -= UpdateFriendView;                        
                    }
                    else
                    {
                        UpdateItemData(UpdatableFriendViews[i].gameObject, 0, -i);
                    }
                }
            }
            else
            {
                // When the pool is full, each view from the removed one onward takes the next
                // user. Removing user 4 shown in view 2 gives view 2 user 5, view 3 user 6 and so
                // on, wrapping past the end. The user is removed only afterwards, so these indexes
                // refer to the list before removal.
                for (var i = index; i < UpdatableFriendViews.Count; i++)
                {
                    userIndex++;
                    var realIndex = -1*userIndex;
                    UpdateItemData(UpdatableFriendViews[i].gameObject,0, realIndex);
                }
                
                UserList.Remove(user);
            }
        }

        protected virtual void UpdateFriendView(UpdatableFriendView friendView)
        {
            RemoveFriendInView(friendView);
        }

        protected virtual List<SocialUserWithProgress> FilterUserDataByOutgoingRequest(List<UserResult> userList, string requestType = null)
        {
            var users = new List<SocialUserWithProgress>();

            for (var i=0; i<userList.Count;i++)
            {
                var user = userList[i];
                users.Add(new SocialUserWithProgress(user));
            }
            users = SortUserList(users);
            if (requestType == null)
                return users;
            
            // Collects the recipients (request.to) of outgoing requests of the given type, then
            // flags users whose User.Id matches as AlreadyMarked, which hides their action button.
            var outgoingRequests = RequestController.OutgoingRequests;

            var outgoingUserIds = new List<string>();
            for (var i = 0;i<outgoingRequests.Count; i++)
            {
                var request = outgoingRequests[i];
                if (request.requestType == requestType)
                {
                    outgoingUserIds.Add(request.to);
                }
            }

            if (outgoingUserIds.Count == 0)
                return users;


            for (var i=0;i< users.Count;i++)
            {
                var user = users[i];
                if (outgoingUserIds.Contains(user.User.Id))
                {
                    user.AlreadyMarked = true;
                }
            }
            users = AlreadyMarkedFriendsAction(users);
            return users;
        }

        protected virtual List<SocialUserWithProgress> SortUserList(List<SocialUserWithProgress> users)
        {
            // Sorts the given list in place by name, ignoring case, then returns a new list in the
            // same order.
            users.Sort((x, y) => 
                string.Compare(x.Name,y.Name,StringComparison.OrdinalIgnoreCase));
            return new List<SocialUserWithProgress>(users);
        }

        protected virtual List<SocialUserWithProgress> AlreadyMarkedFriendsAction(List<SocialUserWithProgress> users)
        {
            // Hook for subclasses to act on flagged users; this base returns the list unchanged.
            return users;
        }

        protected virtual void RemoveMarked()
        {
            // Replaces UserList with a new list of only the unmarked users, keeping their order.
            var filteredList = new List<SocialUserWithProgress>();

            for (var i = 0; i < UserList.Count; i++)
            {
                var user = UserList[i];
                if (!user.Marked)
                {
                    filteredList.Add(user);
                }
            }
            UserList = filteredList;
        }
        protected virtual void UpdateItemData(GameObject go, int wrapIndex, int realIndex)
        {
            // Maps the wrap content index onto UserList, wrapping in both directions. With 5
            // users, -7 becomes 7 and reduces to 2. An input of 2 becomes -2, which counts back
            // from the end: 5 - 2 = 3. An input of 5 becomes -5, reduces to 0, gives 5 - 0 = 5,
            // and the last check turns that into 0.
            realIndex *= -1;
            var friendView = go.GetComponent<UpdatableFriendView>();
            // Objects without an UpdatableFriendView are left alone.
            if (friendView == null)
                return;

            var isLowerIndex = false;

            if (realIndex < 0)
            {
                isLowerIndex = true;
                realIndex *= -1;
            }

            if (realIndex >= UserList.Count)
            {
                var i = realIndex/UserList.Count;
                realIndex = realIndex - i*UserList.Count;
            }

            if (isLowerIndex)
            {
                realIndex = UserList.Count - realIndex;
            }
                
            if (realIndex == UserList.Count)
                realIndex = 0;

            friendView.User = UserList[realIndex];
        }

        protected virtual void DisableScrolling()
        {
            if (!_scrollable)
                return;
            // Custom movement with a zero vector leaves the scroll view unable to move when
            // dragged.
            ScrollView.customMovement = Vector2.zero;
            ScrollView.movement = UIScrollView.Movement.Custom;
            _scrollable = false;
        }

        
    }
}

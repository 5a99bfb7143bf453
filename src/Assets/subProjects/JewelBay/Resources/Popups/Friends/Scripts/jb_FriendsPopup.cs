/*
 * Shows the player's in-app friends as tiles in a scrolling grid, each with a level label, and
 * pads the grid with invite tiles. Start asks the base class for the in-app friends list. When the
 * list arrives, SocialFriendsListLoaded builds one FriendView per friend, subscribes to the
 * progress controller and requests user results. onFriendsResultsLoaded then matches those results
 * to the views kept in _friendsViews and fills in their level labels. An empty or missing list
 * opens the no-friends popup and closes this one.
 */
using System.Collections.Generic;
using Assets.subProjects.JewelBay.Resources.Popups.InvitePopup.Scripts;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.TypeUtils;
using Assets.Modules.utils.singletone;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.Friends.Scripts
{
    public class jb_FriendsPopup : BaseSocialFriendsPopup
    {
        public UIScrollView ScrollView;
        public UIGrid FriendsGrid;
        public GameObject  SocialFirendPrefab;
        public GameObject InvitePrefab;

        private ISocialNetworkService _social;
        /// <summary>
        /// Fetched in Awake, so it is ready before Start triggers the friends load. OnDestroy also
        /// uses it to detach the results handler.
        /// </summary>
        private UserProgressController contr;

        private List<FriendView> _friendsViews = new List<FriendView>();

        protected override void Awake()
        {
            base.Awake();
            contr = (UserProgressController) ComponentProvider.GetProviderComponent(typeof(UserProgressController));
        }

        protected override void Start()
        {
            base.Start();
            GetFriends(FriendsType.INAPP_FRIENDS);
        }

        protected override void OnDestroy()
        {
            // Detaches the results handler in case the popup closes before results arrive.
            // Removing a handler that is not attached does nothing.
            contr.UserResultsLoaded -= onFriendsResultsLoaded;
            base.OnDestroy();
        }

        protected override void SocialFriendsListLoaded(List<ISocialUser> friends, FriendsType type)
        {
            base.SocialFriendsListLoaded(friends,type);
            if (friends == null || friends.Count == 0)
            {
                PopupManager.Instance.OpenPopup(
                    "NoFriendsPopup/jb_NoFriendsPopup",
                    null);
                onCloseButton();
                // With an empty list the method carries on: no friend tiles are made, results are
                // still requested and four invite tiles are added. Only a null list stops here.
                if (friends == null)
                    return;
            }
            // Iterates the list as passed in. When it has 30 entries or fewer, the base class has
            // already sorted this same list object by name.
            foreach (var friend in friends)
            {
                var go = Instantiate(SocialFirendPrefab);
                var f = go.GetComponent<FriendView>();
                f.user = friend;
                _friendsViews.Add(f);
                go.SetActive(true);
                FriendsGrid.AddChild(go.transform);
                go.transform.localScale = Vector3.one;
            }
            LoadUserLevelProgress();
            
            // Pads the grid to four tiles. For example, two friends give two invite tiles, and
            // four or more give none.
            for (var i = friends.Count; i < 4; i++)
            {
                var go = Instantiate(InvitePrefab);
                go.SetActive(true);
                FriendsGrid.AddChild(go.transform);
                go.transform.localScale = Vector3.one;
            }
            FriendsGrid.Reposition();
            ScrollView.ResetPosition();
        }

        private void LoadUserLevelProgress()
        {
            contr.UserResultsLoaded += onFriendsResultsLoaded;
            contr.LoadUsersResults();
        }

        private void onFriendsResultsLoaded(bool success, List<UserResult> res)
        {
            // One-shot handler: it detaches itself before reading the outcome, and a failed load
            // leaves the labels as they are.
            contr.UserResultsLoaded -= onFriendsResultsLoaded;
            if (!success)
            {
                return;
            }
            foreach (var f in _friendsViews)
            {
                var view = f;
                var results = new List<UserResult>();
                for (var i = 0; i < res.Count; i++)
                {
                    var r = res[i];
                    // Collects every result whose user compares == to this view's user, then takes
                    // the first of them.
                    if (r.user == view.user)
                    {
                        results.Add(r);
                    }
                }
                var res2 = results.FirstOrDefaultElement() as UserResult;
                // A friend with no result shows level 1. Otherwise the label shows the stored
                // level plus one, so a stored 4 shows as 5.
                if (res2 == null)
                {
                    view.SetLevelLabel(1);
                    continue;
                }
                view.SetLevelLabel(res2.level + 1);
            }
        }
    }
}

/*
 * Lists the filtered social friends as selectable rows, with a name search, a select-all toggle
 * and a selected-count label. When the base class delivers friends, SocialFriendsListLoaded builds
 * one InvitableFriendView per entry of _socialUsers, all unselected, and resets the counter.
 * FindFriends, SelectAll and UpdateCounter are public entry points that act on that row list once
 * it is built.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using SocialClientModule;
using Vexe.Runtime.Extensions;
using UnityEngine;
namespace Assets.subProjects.JewelBay.Resources.Popups.InvitePopup.Scripts
{
    public class BaseSelectableFriendRequestPopup : BaseSocialFriendsPopup
    {
        [SerializeField]
        protected UIScrollView ScrollView;

        [SerializeField]
        protected UILabel SelectedCounter;
        [SerializeField]
        protected GameObject SocialFriendPrefab;
        [SerializeField]
        protected UIInput FriendsFinderInput;
        [SerializeField]
        protected  UIToggle SelectAllToggle;
        [SerializeField]
        protected UIGrid FriendsGrid;

        protected List<InvitableFriendView> _invitableFriends;
        protected int _numberOfSelectedFriends;

        /// <summary>
        /// Setting the value also rewrites SelectedCounter as selected over total rows, so 3 of 12
        /// rows ends in "3/12". The row list must exist before any set.
        /// </summary>
        public int NumberOfSelectedFriends
        {
            get { return _numberOfSelectedFriends; }
            set
            {
                _numberOfSelectedFriends = value;
                SelectedCounter.text = String.Format("Выбрано " + _numberOfSelectedFriends + "/" + _invitableFriends.Count);
            }
        }

        public virtual void FindFriends()
        {
            var st = FriendsFinderInput.label.text;
            // Matching is a case-insensitive substring test on the name. An empty search matches
            // every name, because Contains with an empty string is true, so all rows show.
            if (st.IsNullOrEmpty())
            {
                foreach (var view in _invitableFriends)
                {
                    view.gameObject.SetActive(true);
                }
            }
            foreach (var view in _invitableFriends)
            {
                view.gameObject.SetActive(view.user.Name.ToLower().Contains(st.ToLower()));
            }
            // Re-lays out the grid and resets the scroll position after rows were shown or hidden.
            FriendsGrid.Reposition();
            ScrollView.ResetPosition();
        }

        public virtual void EmptyInputCheck()
        {
            if (FriendsFinderInput.label.text.IsNullOrEmpty())
            {
            }
        }

        public void SelectAll()
        {
            // Does nothing until rows exist. Otherwise it copies the toggle's current state to
            // every row, whether visible or filtered out.
            if (_invitableFriends == null || _invitableFriends.Count == 0)
                return;
            foreach (var view in _invitableFriends)
            {
                view.Selected = SelectAllToggle.value;
            }
                
        }

        public void UpdateCounter()
        {
            var selectedFriends = new List<InvitableFriendView>();
            for (var i = 0; i < _invitableFriends.Count; i++)
            {
                var friend = _invitableFriends[i];
                if (friend.Selected)
                {
                    selectedFriends.Add(friend);
                }
            }
            // Counts the rows whose toggle is on and pushes the total through the property, which
            // refreshes the label.
            NumberOfSelectedFriends = selectedFriends.Count;
        }

        public virtual void OnActionButton()
        {

        }

        protected override void SocialFriendsListLoaded(List<ISocialUser> friends, FriendsType type)
        {
            base.SocialFriendsListLoaded(friends, type);
            _invitableFriends = new List<InvitableFriendView>();
            // Builds rows from the base's filtered, name-sorted _socialUsers, not from the raw
            // list. If friends was null, the base returns early and _socialUsers keeps its
            // previous contents, which are empty at first.
            foreach (var friend in _socialUsers)
            {
                var go = Instantiate(SocialFriendPrefab);
                var f = go.GetComponent<InvitableFriendView>();
                f.user = friend;
                _invitableFriends.Add(f);
                go.SetActive(true);
                FriendsGrid.AddChild(go.transform);
                // Reset after parenting so each row keeps unit scale under the grid.
                go.transform.localScale = Vector3.one;
                f.Selected = false;
            }
            // Set only after _invitableFriends is filled, since the setter reads its count.
            NumberOfSelectedFriends = 0;
            ScrollView.ResetPosition();
        }
        
    }
}

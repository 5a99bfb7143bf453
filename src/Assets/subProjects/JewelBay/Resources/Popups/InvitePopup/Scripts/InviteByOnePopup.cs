/*
 * Invite popup variant in which each friend view invites on its own. Start hooks every view's
 * NeedUpdate before the base Start fetches friends. When a view signals, a single-user request of
 * ThisRequestType is sent for that view's user, and the view's friend is removed from the list.
 */
using System.Collections.Generic;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.Friends.Scripts;
using SocialClientModule;
using UnityEngine;

namespace Assets.subProjects.JewelBay.Resources.Popups.InvitePopup.Scripts
{
    public class InviteByOnePopup : JbInvitePopup
    {
        protected override void Start()
        {
            // Views are hooked before base.Start, which sets ThisRequestType to "ask_invite" and
            // begins loading friends.
            foreach (var updatableFriendView in UpdatableFriendViews)
            {
                updatableFriendView.NeedUpdate += OnViewNeedUpdate;
            }
            
            base.Start();
        }

        /// <summary>
        /// Unsubscribes the views, then lets base.OnDestroy run the friend-list unsubscription and
        /// the base cleanup.
        /// </summary>
        protected override void OnDestroy()
        {
            foreach (var updatableFriendView in UpdatableFriendViews)
            {
                updatableFriendView.NeedUpdate -= OnViewNeedUpdate;
            }

            base.OnDestroy();
        }

        private void OnViewNeedUpdate(UpdatableFriendView obj)
        {
            SocialUserWithProgress social = obj.User;
            SocialRequestController socialRequestController = (SocialRequestController)
                Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(
                    typeof(SocialClientModule.SocialRequestController));
            
            // By the time a view can signal, Start has set ThisRequestType. The request goes to
            // this one user, with null passed for both trailing arguments.
            socialRequestController.SendRequest(ThisRequestType, new List<ISocialUser> {social.User}, null, null);
            RemoveFriendInView(obj);
        }
    }
}

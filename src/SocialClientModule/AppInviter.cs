/*
 * Invites a fixed list of users one at a time and reports a result for each user. Start resets the
 * cursor and calls SendMore, which subscribes to the API's invite-finished and request-failed
 * events and sends the next invite. Whichever event fires removes both handlers, records a result
 * for the current user, advances the cursor and sends again. At the end of the list,
 * AppInviteFinished receives the results in user order.
 */
using System;
using System.Collections.Generic;

namespace SocialClientModule
{
    public class AppInviter
    {
        public event Action<List<UserActionResult> > AppInviteFinished;

        private BaseSocialAPI _api;
        private ISocialUser[] _users;
        private int _current;
        private List<UserActionResult> result;
        private string _text;

        public AppInviter(BaseSocialAPI api, List<ISocialUser> users, string text)
        {
            // Subscriptions below go to the instance returned by Clone, not to the api argument.
            _api = api.Clone();

            // The list is copied to an array here, so later changes to the caller's list do not
            // affect a run.
            _users = users.ToArray();
            _current = 0;
            _text = text;
        }

        public void Start()
        {
            _current = 0;
            result = new List<UserActionResult>();
            SendMore();
        }

        private void SendMore()
        {
            // An empty user list gets here on the first call, so Start raises the event at once
            // with an empty list.
            if (_current == _users.Length)
            {
                AppInviteFinished(result);
                return;
            }

            _api.FriendInviteFinished += OnFriendsAppInviteFinished;
            _api.APIRequestFailed += OnAPIRequestFailed;

            _api.InviteFriend(_users[_current].Id,_text);
        }


        private void OnFriendsAppInviteFinished(bool obj)
        {
            // Both handlers are removed before moving on. Otherwise SendMore would add them again,
            // and one completion would record several results and skip users.
            _api.FriendInviteFinished -= OnFriendsAppInviteFinished;
            _api.APIRequestFailed -= OnAPIRequestFailed;

            result.Add(new UserActionResult(_users[_current], obj));

            _current++;
            SendMore();
        }

        private void OnAPIRequestFailed(string method, string message)
        {
            _api.FriendInviteFinished -= OnFriendsAppInviteFinished;
            _api.APIRequestFailed -= OnAPIRequestFailed;

            result.Add(new UserActionResult(_users[_current], false));

            _current++;
            SendMore();
        }
    }
}

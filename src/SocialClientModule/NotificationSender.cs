/*
 * Sends a notification to each user of a fixed list in turn, working on the instance returned by
 * Clone. Start resets the cursor, and SendMore subscribes to the notification-finished and
 * request-failed events before sending the next notification. Whichever event fires removes both
 * handlers, records the user's result (false on a request failure), advances and sends again.
 * NotificationsSent gets the results in user order once all are done, or at once for an empty
 * list.
 */
using System;
using System.Collections.Generic;

namespace SocialClientModule
{
    public class NotificationSender
    {
        public event Action<List<UserActionResult> > NotificationsSent;

        private BaseSocialAPI _api;
        private ISocialUser[] _users;
        private int _current;
        private List<UserActionResult> result;
        private string _text;

        public NotificationSender(BaseSocialAPI api, List<ISocialUser> users, string text)
        {
            _api = api.Clone();

            // The list is copied here, so later edits to the caller's list do not change who is
            // notified.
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
            if (_current == _users.Length)
            {
                NotificationsSent(result);
                return;
            }

            _api.SendNotificationFinished += OnNotificationsSendSimpleFinished;
            _api.APIRequestFailed += OnAPIRequestFailed;

            _api.SendNotification(_users[_current].Id, _text);
        }

        private void OnAPIRequestFailed(string method, string message)
        {
            // Removing the handlers before calling SendMore keeps exactly one pair attached.
            // Otherwise each later event would advance the cursor once for every stale
            // subscription.
            _api.SendNotificationFinished -= OnNotificationsSendSimpleFinished;
            _api.APIRequestFailed -= OnAPIRequestFailed;

            result.Add(new UserActionResult(_users[_current], false));

            _current++;
            SendMore();
        }

        private void OnNotificationsSendSimpleFinished(bool r)
        {
            _api.SendNotificationFinished -= OnNotificationsSendSimpleFinished;
            _api.APIRequestFailed -= OnAPIRequestFailed;

            result.Add(new UserActionResult(_users[_current], r));

            _current++;
            SendMore();
        }
    }
}

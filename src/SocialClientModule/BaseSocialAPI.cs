/*
 * Defines the contract for a social network backend. Subclasses send requests and receive network
 * answers through onSuccessRequest and onFailureRequest. They report outcomes by calling the
 * protected On... methods, and each of these raises the matching public event. AppInviter,
 * NotificationSender and UserInfoLoader each work on a Clone and subscribe to these events around
 * every call they make.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Text;

namespace SocialClientModule
{
    public abstract class BaseSocialAPI : NetworkRequest.NetworkRequestResiver
    {
        public event Action<string, string> APIRequestFailed;
        public event Action<List<string>> FriendsGetFinished;
        public event Action<List<string>> FriendsGetAppUsersFinished;
        public event Action<List<ISocialUser>> UsersGetInfoFinished;
        public event Action<bool> FriendInviteFinished;
        public event Action<bool> SendNotificationFinished;

        public abstract void FriendsGet();
        public abstract void FriendsGetAppUsers();
        public abstract void UsersGetInfo(List<string> ids);
        public abstract void InviteFriend(string uid, string text);
        public abstract void SendNotification(string uid, string text);
        public abstract void onSuccessRequest(NetworkRequest request, string answer);
        public abstract void onFailureRequest(NetworkRequest request, NetworkRequest.NetworkRequestError error);
        public abstract BaseSocialAPI Clone();


        /// <summary>
        /// Splits a URL-encoded form string into unescaped pairs. For example, "a=1&amp;b=x%20y"
        /// maps a to "1" and b to "x y". A later duplicate key overwrites an earlier one. Any
        /// element without exactly one '=' throws, and that includes an empty input string and a
        /// value holding a raw '='.
        /// </summary>
        protected static Dictionary<string, string> ParseData(string data)
        {
            var result = new Dictionary<string, string>();
            var elements = data.Split('&');
            foreach (var el in elements)
            {
                var keyValue = el.Split('=');
                if (keyValue.Length != 2)
                    throw new Exception("Malformed URL-coded string");

                result[WWW.UnEscapeURL(keyValue[0])] = WWW.UnEscapeURL(keyValue[1]);
            }
            return result;
        }

        /// <summary>
        /// Joins the ids with commas, so ["1","2","3"] gives "1,2,3". An empty list gives an empty
        /// string.
        /// </summary>
        protected string GetIDString(List<string> ids)
        {
            StringBuilder sb = new StringBuilder();
            bool isFirst = true;
            foreach (string s in ids)
            {
                if (isFirst)
                    isFirst = false;
                else
                    sb.Append(",");
                sb.Append(s);
            }
            return sb.ToString();
        }

        protected virtual void OnAPIRequestFailed(string method, string message)
        {
            // A failure with no subscribers is dropped without any report.
            if (APIRequestFailed != null)
                APIRequestFailed(method, message);
        }

        protected virtual void OnFriendsGetFinished(List<string> res)
        {
            FriendsGetFinished(res);
        }

        protected virtual void OnFriendsGetAppUsersFinished(List<string> res)
        {
            FriendsGetAppUsersFinished(res);
        }

        protected virtual void OnUsersGetInfoFinished(List<ISocialUser> res)
        {
            UsersGetInfoFinished(res);
        }

        protected virtual void OnFriendInviteFinished(bool res)
        {
            FriendInviteFinished(res);
        }

        protected virtual void OnSendNotificationFinished(bool res)
        {
            SendNotificationFinished(res);
        }
    }
}

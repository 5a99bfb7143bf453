using System;
using System.Collections.Generic;

namespace SocialClientModule
{
    /// <summary>
    /// Интерфейс для работы с соц сеткой.
    /// </summary>
    public interface ISocialNetworkService
    {
        /// <summary>
        /// Arguments: success, failure reason, and message.
        /// </summary>
        event Action<bool, LoginFailReason, string> LoginCompleted;

        event Action<bool, string> LogoutCompleted;

        /// <summary>
        /// Call Init and wait for this before LogIn.
        /// </summary>
        event Action<bool> InitCompleted;

        /// <summary>
        /// тригерится если друзья были загружены с серввера\кеша и готовы к использованию
        /// </summary>
        event Action<List<ISocialUser>, FriendsType> FriendsListLoaded;

        /// <summary>
        /// One result per user.
        /// </summary>
        event Action<List<UserActionResult>> FriendsInviteComplete;

        event Action<List<UserActionResult>> NotificationSent;
        /// <summary>
        /// Triggered when the posting is completed, or when it fails or is cancelled.
        /// return true if the task was completed successfuly, and falsw if the task failed or it was cancelled.
        /// </summary>
        event Action<bool> PostToUserPageFinished;

        /// <summary>
        /// Null or empty until login.
        /// </summary>
        ISocialUser User { get; }
        bool IsLogIn { get; }
        string SocialNetworkTag { get; }
        string AccessToken { get; }
        /// <summary>
        /// True while GetFriends is running; avoid a second request.
        /// </summary>
        bool IsLoadingFriends { get; }

        void LogIn();

        void LogOut();

        void Init();

        /// <summary>
        /// Загружает список друзей с сервера
        /// </summary>
        /// <param name="friendsType">Тип загружаемых друзей</param>
        void GetFriends(FriendsType friendsType = FriendsType.INAPP_FRIENDS);

        /// <summary>
        /// Получаем кешированый список друзей
        /// </summary>
        /// <param name="friendsType">Тип загружаемых друзей</param>
        List<ISocialUser> GetCachedFriends(FriendsType friendsType = FriendsType.INAPP_FRIENDS);

        /// <summary>
        /// Отложенная отправка запросов о помощи(требования лимитов).
        /// </summary>
        void InviteFriends(List<ISocialUser> friendsList, string text);

        /// <summary>
        /// отсылка нотификации пользователю
        /// </summary>
        void SendNotification(List<ISocialUser> users, string text);

        /// <summary>
        /// Publish a message to a user page
        /// </summary>
        void PostToUserPage(UserPagePost message);

        /// <summary>
        /// get user ids that do not create game account
        /// </summary>
        void GetUserInfo(List<string> uids, Action<List<UserActionResult>> cb);


        /// <summary>
        /// Check before calling features that not every network supports.
        /// </summary>
        bool IsCapabilitySupported(SocialClientCapability cap);

        /// <summary>
        /// Join in group
        /// </summary>
        void GroupsJoin(string groupId, Action<bool> callback = null);
    }
}

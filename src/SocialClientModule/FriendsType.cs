namespace SocialClientModule
{
    /// <summary>
    /// Тип друзей игрока в соц сети.
    /// </summary>
    public enum FriendsType
    {
        /// <summary>
        /// App friends, all friends, or friends that can be invited.
        /// </summary>
        INAPP_FRIENDS,
        ALL_FRIENDS,
        INVITABLE_FRIENDS
    }
}

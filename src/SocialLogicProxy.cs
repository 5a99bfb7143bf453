using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using SocialClientModule;

/// <summary>
/// Static access to the registered social network service's friend lists, for popups that have no
/// reference to it.
/// </summary>
public static class SocialLogicProxy
{
    private static ISocialNetworkService Social
    {
        get { return (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService)); }
    }

    public static event Action<List<ISocialUser>, FriendsType> FriendsListLoaded
    {
        add { Social.FriendsListLoaded += value; }
        remove { Social.FriendsListLoaded -= value; }
    }

    /// <summary>
    /// Null while the list of that type has not been loaded yet.
    /// </summary>
    public static List<ISocialUser> GetCachedFriends(FriendsType friendsType)
    {
        return Social.GetCachedFriends(friendsType);
    }
}

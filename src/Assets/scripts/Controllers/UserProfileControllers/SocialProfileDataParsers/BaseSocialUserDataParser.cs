/*
 * Records the user's id for one social network in the profile's SocialNetworkIds map, keyed by the
 * service's SocialNetworkTag; the network-specific parsers derive from it.
 */
using SocialClientModule;

namespace Assets.scripts.Controllers.UserProfileControllers.SocialProfileDataParsers
{
    /// <summary>
    /// Базовый класс для парсинга данных о пользователе, полученных из социальной сети
    /// </summary>
    public class BaseSocialUserDataParser : ISocialDataParser
    {
        public virtual void FillProfileData(UserProfileProvider profileProvider, ISocialUser socialUser, ISocialNetworkService socialNetworkService)
        {
            // A tag seen for the first time stores the id as given, even a null or empty one; an
            // existing entry changes only when the new id is non-empty.
            if (!profileProvider.SocialNetworkIds.ContainsKey(socialNetworkService.SocialNetworkTag))
            {
                profileProvider.SocialNetworkIds.Add(socialNetworkService.SocialNetworkTag, socialUser.Id);
                return;
            }

            profileProvider.SocialNetworkIds[socialNetworkService.SocialNetworkTag] =
                UserDataHelper.SelectValue(profileProvider.SocialNetworkIds[socialNetworkService.SocialNetworkTag], socialUser.Id);
        }
    }
}

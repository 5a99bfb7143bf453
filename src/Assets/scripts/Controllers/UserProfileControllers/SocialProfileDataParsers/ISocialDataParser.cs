/*
 * Single-method contract that fills a UserProfileProvider from a social user, with the network
 * service also passed in.
 */
using SocialClientModule;

namespace Assets.scripts.Controllers.UserProfileControllers.SocialProfileDataParsers
{
    public interface ISocialDataParser
    {
        void FillProfileData(UserProfileProvider profileProvider, ISocialUser socialUser,
            ISocialNetworkService socialNetworkService);
    }
}

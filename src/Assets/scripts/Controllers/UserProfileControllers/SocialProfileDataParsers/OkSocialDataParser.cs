/*
 * Parser for one social network that adds nothing of its own: FillProfileData only defers to the
 * base id bookkeeping.
 */
using SocialClientModule;

namespace Assets.scripts.Controllers.UserProfileControllers.SocialProfileDataParsers
{
    public class OkSocialDataParser : BaseSocialUserDataParser
    {
        public override void FillProfileData(UserProfileProvider profileProvider, ISocialUser socialUser, ISocialNetworkService socialNetworkService)
        {
            base.FillProfileData(profileProvider, socialUser, socialNetworkService);
        }
    }
}

/*
 * Exposes the profile provider and an initialization flag. DataUpdated passes the concrete
 * UserProfileController rather than an interface.
 */
using System;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public interface IUserProfileController
    {
        event Action<UserProfileController> DataUpdated;
        AbstractUserProfileProvider UserProfile { get; }
        bool IsInitialized { get; }
    }
}

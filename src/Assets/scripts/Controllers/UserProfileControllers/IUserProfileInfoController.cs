/*
 * Contract pairing Initialize, which takes a UserProfileProvider, with a parameterless
 * UpdateUserData.
 */
namespace Assets.scripts.Controllers.UserProfileControllers
{
    public interface IUserProfileInfoController
    {
        void Initialize(UserProfileProvider profileProvider);
        void UpdateUserData();
    }
}

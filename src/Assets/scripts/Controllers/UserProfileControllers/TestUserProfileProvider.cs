/*
 * Profile provider that builds a fresh model through CreateUserProfileModel on each load and
 * persists nothing on save.
 */
namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class TestUserProfileProvider : AbstractUserProfileProvider
    {
        public override void LoadUserProfile()
        {
            UserProfileModel = CreateUserProfileModel();
        }

        public override void SaveUserProfile()
        {
        }
    }
}

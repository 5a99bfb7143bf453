/*
 * Copies the logged-in social network user's data into the user profile and saves it. It tracks
 * the current ISocialNetworkService and refills the profile after every successful login, and also
 * once in Initialize if a login has already happened. When ModulesController reports a network
 * change, it swaps to the new service. The service's SocialNetworkTag picks the parser that writes
 * the profile fields.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.UserProfileControllers.SocialProfileDataParsers;
using SocialClientModule;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class UserProfileSocialInfoController : BaseUserProfileInfoController
    {
        private ISocialNetworkService _socialNetworkService;
        private Dictionary<string, ISocialDataParser> _socialDataParsers;

        private ModulesController _modulesController;

        public UserProfileSocialInfoController() : base()
        {
            // Only these two tags have parsers; for any other tag, UpdateUserData saves the
            // profile without filling it.
            _socialDataParsers = new Dictionary<string, ISocialDataParser>()
            {
                {"ok", new OkSocialDataParser()},
                {"vk", new VkSocialDataParser()},
            };
        }

        public override void Initialize(UserProfileProvider profileProvider)
        {
            base.Initialize(profileProvider);
            
            _modulesController = ComponentProvider.GetProviderComponent(typeof(ModulesController)) as ModulesController;
            if (_modulesController != null)
            {
                // Without a ModulesController, the service found below is kept for the whole
                // lifetime of this object.
                _modulesController.SocialNetworkChanged += OnSocialNetworkChanged;
            }
            
            _socialNetworkService = ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService)) as ISocialNetworkService;
            if (_socialNetworkService != null)
            {
                _socialNetworkService.LoginCompleted += OnLoginCompleted;
                // Covers a login that finished before the handler was attached.
                if (_socialNetworkService.IsLogIn)
                {
                    UpdateUserData();
                }
            }
        }

        private void OnSocialNetworkChanged()
        {
            // Unsubscribing from the old service stops logins there from rewriting the profile.
            // There is no old service if none was found during Initialize.
            if (_socialNetworkService != null)
                _socialNetworkService.LoginCompleted -= OnLoginCompleted;
            // The new service is not checked for an existing login, so its data arrives with its
            // next successful login.
            _socialNetworkService = _modulesController.SocialNetworkService;
            _socialNetworkService.LoginCompleted += OnLoginCompleted;
        }

        private void OnLoginCompleted(bool loginResult, LoginFailReason reason, string comment)
        {
            // Failed logins leave the profile unchanged.
            if (!loginResult)
                return;
            
            UpdateUserData();
        }

        public override void UpdateUserData()
        {
            // Nothing is filled or saved when there is no service or no logged-in user.
            if (_socialNetworkService == null || _socialNetworkService.User == null)
                return;
            
            ISocialUser socialUser = _socialNetworkService.User;

            if (_socialDataParsers.ContainsKey(_socialNetworkService.SocialNetworkTag))
            {
                _socialDataParsers[_socialNetworkService.SocialNetworkTag].FillProfileData(_userProfile, socialUser, _socialNetworkService);
            }

            _userProfile.SaveUserProfile();
        }
    }
}

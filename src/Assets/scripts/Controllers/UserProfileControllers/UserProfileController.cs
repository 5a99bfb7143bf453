/*
 * Unity singleton that owns the user profile provider and a fixed list of info controllers. It
 * starts loading the profile in Start and hands the loaded provider to every controller before
 * raising DataUpdated. It also reacts to app pause events: on pause it saves through all
 * controllers, and on resume after a long pause it signals a session restart to each of them.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.gameModules;
using Assets.scripts.Models.UserProfile;
using UnityEngine;
using UnityEngine.Assertions;


namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class UserProfileController : Singleton<UserProfileController>, IUserProfileController
    {
        /// <summary>
        /// Seconds, compared against differences of Time.realtimeSinceStartup; 900 is fifteen
        /// minutes.
        /// </summary>
        private const float LONG_PAUSE_TIMEOUT = 900;

        [SerializeField]
        private Loader _loader;

        private List<BaseUserProfileInfoController> _userDataControllers;
        public event Action<UserProfileController> DataUpdated;

        private AbstractUserProfileProvider _userProfile;
        public AbstractUserProfileProvider UserProfile { get { return _userProfile; } }
        public bool IsInitialized { get; protected set; }
        
        public void OnSave()
        {
            for(int i = 0; i < _userDataControllers.Count; i++)
            {
                _userDataControllers[i].OnSave();
            }
        }

        /// <summary>
        /// Builds the five controllers and the provider in Awake, so they exist before Start
        /// triggers loading; the provider's own constructor registers it with ComponentProvider.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            ComponentProvider.RegisterComponent(typeof(IUserProfileController), this);
            _userDataControllers = new List<BaseUserProfileInfoController>();
            _userDataControllers.Add(new UserProfileBillingInfoController());
            _userDataControllers.Add(new UserProfileSessionInfoController());
            _userDataControllers.Add(new UserProfileLevelInfoController());
            _userDataControllers.Add(new UserProfileSocialInfoController());
            _userDataControllers.Add(new UserProfileKarmaController());
            _userProfile = new UserProfileProvider();
        }

        void Start()
        {
            LoadUserProfile();
        }

        /// <summary>
        /// Detaches itself before loading, so a repeated loader success event does not start a
        /// second load.
        /// </summary>
        private void OnLoadingComplete()
        {
            _loader.successLoadingEventHandler -= OnLoadingComplete;
            LoadUserProfile();
        }

        /// <summary>
        /// Subscribes before calling LoadUserProfile, so a provider that raises the event
        /// synchronously is still heard.
        /// </summary>
        private void LoadUserProfile()
        {
            UserProfile.UserProfileDataLoaded += UserProfileLoadingComplete;
            UserProfile.LoadUserProfile();
        }

        /// <summary>
        /// One-shot handler: it unsubscribes first, then initializes the controllers in list order.
        /// The as cast passes null to Initialize if the provider is not a UserProfileProvider.
        /// </summary>
        private void UserProfileLoadingComplete(AbstractUserProfileProvider provider)
        {
            UserProfile.UserProfileDataLoaded -= UserProfileLoadingComplete;
            IsInitialized = true;
            for (int i = 0; i < _userDataControllers.Count; i++)
            {
                BaseUserProfileInfoController controller = _userDataControllers[i];
                controller.Initialize(provider as UserProfileProvider);
            }
            if(DataUpdated != null)
            {
                DataUpdated(this);
            }
            
        }
        /// <summary>
        /// Stays 0 until the first pause, so a resume with no earlier pause measures from app
        /// start.
        /// </summary>
        float pauseStartTime;
        void OnApplicationPause(bool pause)
        {
            if(pause)
            {
                OnSave();
                pauseStartTime = Time.realtimeSinceStartup;
            }
            else
            {
                // Example: paused at 100 s and resumed at 1100 s gives 1000 s, above 900, so every
                // controller gets OnSessionRestart; a 600 s pause triggers nothing.
                var pauseDuration = Time.realtimeSinceStartup - pauseStartTime;
                if(pauseDuration > LONG_PAUSE_TIMEOUT)
                {
                    for (int i = 0; i < _userDataControllers.Count; i++)
                    {
                        _userDataControllers[i].OnSessionRestart();
                    }
                }
            }
        }
    }
}

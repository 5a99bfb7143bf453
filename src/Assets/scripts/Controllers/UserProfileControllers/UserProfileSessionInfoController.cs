/*
 * Records one gameplay session per profile entry. Initialize creates a session model stamped with
 * the start time and adds it to the profile's SessionModels. OnSave fills in the exit details: end
 * time, active scene, the "life" resource value and the last level title. OnSessionRestart closes
 * the current model through OnSave and then appends a fresh one.
 */
using Assets.scripts.gameModules;
using Assets.scripts.Models.UserProfile;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.Scripts.Controllers.UserProfileControllers;
using Assets.Scripts.gameModules;
using UnityEngine.SceneManagement;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class UserProfileSessionInfoController : BaseUserProfileInfoController
    {
        private LobbyToInGamePasser _lobbyToInGamePasser;
        private UnityUtils.GameEventModule.IGameEventObserverble eventManager;
        private UserSessionModel _sessionModel;
        private BaseGEModelManager _modelManager;

        public UserProfileSessionInfoController()
        {
        }

        /// <summary>
        /// Gets the GE model manager through ComponentProvider and creates the first session model.
        /// The model is added to _userProfile.SessionModels only after the base Initialize call has
        /// run.
        /// </summary>
        public override void Initialize(UserProfileProvider profileProvider)
        {
            var gem = (AbstractGEManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            _modelManager = gem.getModelManager() as BaseGEModelManager;
            _lobbyToInGamePasser = LobbyToInGamePasser.getInstance();
            _sessionModel = CreateUserSessionModel();
            base.Initialize(profileProvider);
            
            _userProfile.SessionModels.Add(_sessionModel);
        }

        public override void UpdateUserData()
        {
        }

        public override void OnSave()
        {
            // If any guard here returns, the fields assigned before it keep their new values and
            // the later ones keep their old values. For example, with no "life" resource, EndTime
            // and ExitSceneName are updated but LifeCount and ExitLevel are not.
            if (_sessionModel == null) return;
            if (_modelManager == null) return;

            _sessionModel.EndTime = System.DateTime.Now;
            _sessionModel.ExitSceneName = SceneManager.GetActiveScene().name;
            var resModel = _modelManager.getModelByName(typeof(ResourceModel), "life") as ResourceModel;
            if (resModel == null) return;
            // A life resource that has no ResourceUserData is stored as 0 lives.
            _sessionModel.LifeCount = resModel.ResourceUserData == null ? 0 : resModel.ResourceUserData.Value;
            // Falls back to an empty string when the passer, its last level or that level's title
            // is null.
            _sessionModel.ExitLevel = _lobbyToInGamePasser == null || _lobbyToInGamePasser.LastRunnedLvl == null || _lobbyToInGamePasser.LastRunnedLvl.Title == null ? string.Empty : _lobbyToInGamePasser.LastRunnedLvl.Title;
        }

        public override void OnSessionRestart()
        {
            // Saves the outgoing session first, so its end data is written before _sessionModel is
            // replaced. The new model is appended only when a profile is loaded.
            OnSave();
            _sessionModel = CreateUserSessionModel();
            if (_userProfile != null)
            {
                _userProfile.SessionModels.Add(_sessionModel);
            }
        }

        private UserSessionModel CreateUserSessionModel()
        {
            UserSessionModel newModel = new UserSessionModel
            {
                StartTime = System.DateTime.Now,
            };
            return newModel;
        }
    }
}

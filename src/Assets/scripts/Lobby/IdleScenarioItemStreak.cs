/*
 * Opens the streak event bonus popup once, as a lobby scenario step. Start caches the streak event
 * controller. The step is ready only after user data is initialised, and only while the controller
 * asks for the bonus popup and its progress equals its maximum won levels without a loss.
 */
using Assets.Scripts.Lobby;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.Models.UserProfile;
using Assets.scripts.Controllers.UserProfileControllers;
using Lobby;
using UnityEngine;
 
namespace Assets.Scripts.Lobby {
    public class IdleScenarioItemStreak : AbstractScenarioItem
    {
        private const string StreakEventBonusPopup = "NewYearEvent/NYEventBonus";

        private StreakEventController streakEventController;
        private bool isShowed;

        private void Start() {
            streakEventController = (StreakEventController)ComponentProvider.GetProviderComponent(typeof(StreakEventController));
        }

        public override bool CheckCondition()
        {
            if (UserDataBinder.Instance == null || !UserDataBinder.Instance.IsInited) {
                return false;
            }

            return !isShowed && streakEventController.ShowBonusPopup && streakEventController.GetProgress() == streakEventController.MaxWonLevelsWithoutLose;
        }

        public override void Execute()
        {
            // Set before opening, so CheckCondition stays false afterwards for this component's
            // lifetime.
            isShowed = true;

            // Invoke StreakEventBonusPopup
            Singleton<PopupManager>.Instance.OpenPopup(StreakEventBonusPopup);
        }
    }
}

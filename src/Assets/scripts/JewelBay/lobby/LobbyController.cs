/*
 * Runs once when the lobby scene starts, using the level the player last ran. It opens the level
 * targets popup when a target level is set. It then sums the stars of the episode's non-bonus
 * levels and finds the episode's first incomplete bonus level. If the total reaches that level's
 * required stars, it raises the "stars" game event with the total.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;
using UnityUtils.GameEventModule;





namespace Assets.scripts.JewelBay.lobby {
    public class LobbyController : MonoBehaviour {
        private LobbyToInGamePasser _lobbyToInGamePasser;
        private QUAVATRAModelManager _modelManager;
        private List<LvlModel> _episodeLevels;
        private GameEventManager _gameEventManager;

        /// <summary>
        /// Star total over the non-bonus levels of the last run level's episode.
        /// </summary>
        private int _stars;
        /// <summary>
        /// Names shared with event listeners: the event name and the key of its count argument.
        /// </summary>
        public static class Events
        {
            public static class StarsCount
            {
                public static string name = "stars";
                public static class Args
                {
                    public static string count = "count";
                }
            }
        }
        void Start() {
            AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            _modelManager = geManager.getModelManager() as QUAVATRAModelManager;
            _lobbyToInGamePasser = LobbyToInGamePasser.getInstance();
            _gameEventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));

            // With no level run yet, nothing after this runs, including the popup and the star
            // check.
            if (_lobbyToInGamePasser.LastRunnedLvl == null)
                return;

            _episodeLevels = _modelManager.CalcEpisodeTreeWithoutBonusLvls(_lobbyToInGamePasser.LastRunnedLvl.Episode);

            // The popup opens asynchronously. Its callback passes the target level to the popup
            // once it is ready.
            if (_lobbyToInGamePasser.TargetPopupLvlModel != null) {
                PopupManager.Instance.OpenPopup("LevelTargets/pc_LevelTargetsPopup", (popupX) => {
                    CatsLevelTargetsPopup levelTargetPopup = (CatsLevelTargetsPopup)popupX;
                    levelTargetPopup.Setup(_lobbyToInGamePasser.TargetPopupLvlModel);
                });
            }

            
            int stars = 0;

            for (int i = 0; i <_episodeLevels.Count; i++)
            {
                LvlModel tempLvlModel = _episodeLevels[i];
                stars += tempLvlModel.lvlUD.gotStars;
            }
            _stars = stars;


            LvlModel incompleteBonusLvl = null;
            // The bonus list is fetched again on each pass. Only the first bonus level that is not
            // complete is checked.
            for(int i=0; i< _modelManager.GetBonusLvlsForEpizode(_lobbyToInGamePasser.LastRunnedLvl.Episode).Count; i++)
            {
                var lvl = _modelManager.GetBonusLvlsForEpizode(_lobbyToInGamePasser.LastRunnedLvl.Episode)[i];
                if (!lvl.lvlUD.isComplete)
                {
                    incompleteBonusLvl = lvl;
                    break;
                }
            }
            // Example: 12 stars against a bonus level needing 10 sends the event with 12. If it
            // needed 15, or every bonus level is complete, nothing is sent.
            if (incompleteBonusLvl == null || _stars < incompleteBonusLvl.Stars) return;
            
            SendStarsEvent(_stars, incompleteBonusLvl.Stars);
        }

        void SendStarsEvent(int userStars, int requaredStars)
        {
            // Only the user's total goes into the event, under the "count" key.
            GameEventsArgs starsCount = new GameEventsArgs();
            starsCount.SetArg(Events.StarsCount.Args.count, userStars);
            _gameEventManager.Notify(_gameEventManager.RegisterGameEvent(Events.StarsCount.name), starsCount);
        }
        IEnumerator WaitTargetPopup() {
            yield return new WaitForSecondsRealtime(0.5f);
        }
    }
}

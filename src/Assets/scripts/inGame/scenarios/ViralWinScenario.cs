/*
 * After a level win, picks at most one social popup in priority order: level champion, then friend
 * overtaken on the map, then friend overtaken on score. If none applies, the caller's callback
 * runs directly. Every popup reports close and abort to the same stored callback, so the caller
 * continues whether the popup is closed or aborted. The constructor takes the current score and
 * builds the player's own result from the cycle controller. Both score checks rebuild the shared
 * friend top list through PrepareLevelResults before using it.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.inGame.scenarios;
using Assets.scripts.lobby.popups;
using Assets.subProjects.JewelBay.ui.popups.Resources.Popups.LevelChampion.Scripts;
using SocialClientModule;

namespace Assets.Scripts.inGame.scenarios
{
    public class ViralWinScenario
    {
        protected UserProgressController _userProgressController;
        protected ISocialNetworkService _social;
        protected AbstractInGameCycleController _inGameCycleController;
        protected LobbyToInGamePasser _passer;
        protected Action scenarioCallback;
        protected UserLevelResult ourResult;
        protected int _prevScore;
        protected int _currentScore;
        protected List<UserResult> _userResults;
        protected List<UserLevelResult> _userLevelResults;


        public ViralWinScenario(AbstractInGameCycleController cycleController, int prevScore)
        {
            _social = (ISocialNetworkService)ComponentProvider.GetProviderComponent(typeof(ISocialNetworkService));
            _userProgressController = (UserProgressController) ComponentProvider.GetProviderComponent(typeof (UserProgressController));
            _inGameCycleController = cycleController;
            _passer = LobbyToInGamePasser.getInstance();

            _prevScore = prevScore;
            _currentScore = _inGameCycleController.CurrentScore;

            ourResult = new UserLevelResult()
            {
                user = _social.User,
                score = _inGameCycleController.CurrentScore
            };
        }


        public virtual void Run(Action cbAction)
        {
            scenarioCallback = cbAction;

            if (CheckLevelChampion())
            {
                return;
            }

            if (CheckMapOvertake())
            {
                return;
            }

            if (CheckScoreOvertake())
            {
                return;
            }

            // This is the default path when no popup was opened; a null callback is skipped.
            if (cbAction != null) //default callback
            {
                scenarioCallback.Invoke();
            }
        }


        /// <summary>
        /// Champion means our score is at least the best cached score, so ties count. The list puts
        /// us first and then up to two leaders. Example: cached scores 900, 700, 500 and ours 900
        /// gives us, 900, 700.
        /// </summary>
        private bool CheckLevelChampion()
        {
            if (!PrepareLevelResults())
            {
                return false;
            }

            if (ourResult.score < _userLevelResults[0].score)
            {
                return false;
            }

            List<UserLevelResult> topThree = new List<UserLevelResult> { ourResult };

            if (_userLevelResults.Count >= 2)
            {
                topThree.Add(_userLevelResults[0]);
                topThree.Add(_userLevelResults[1]);
            }
            else if (_userLevelResults.Count == 1)
            {
                topThree.Add(_userLevelResults[0]);
            }
            else
            {
                return false;
            }

            string levelName = string.Format("{0}", _inGameCycleController.CurrentLvl.calcLvlNumber() + 1);

            Singleton<PopupManager>.Instance.OpenPopup("LevelChampion/jb_LevelChampionPopup",
                popup =>
                {
                    LevelChampionPopup levelChampionPopup = (LevelChampionPopup) popup;
                    levelChampionPopup.Setup(topThree, levelName);
                }, PopupClosed, PopupAbort);

            return true;
        }


        /// <summary>
        /// Runs only when the passer records a last first-completed level. It opens the map popup
        /// for the first cached friend result whose level matches the current level number. Adding
        /// one to both sides leaves the comparison the same as comparing the raw numbers.
        /// </summary>
        private bool CheckMapOvertake()
        {
            if (_passer.LastFirstCompletedLevel == null)
            {
                return false;
            }

            _userResults = _userProgressController.cachedUserResults;

            if (_userResults == null || _userResults.Count == 0)
            {
                return false;
            }

            foreach (UserResult result in _userResults)
            {
                if (result.level + 1 != _inGameCycleController.CurrentLvl.calcLvlNumber() + 1)
                    continue;

                Singleton<PopupManager>.Instance.OpenPopup("OvertakeMap/jb_OvertakeMapPopup", (popup) =>
                {
                    OvertakeMapPopup ompopup = (OvertakeMapPopup)popup;
                    ompopup.friend = result.user;
                    ompopup.friendResult = result;
                },
                PopupClosed, PopupAbort);

                return true;
            }

            return false;
        }


        /// <summary>
        /// Finds the highest cached entry scoring strictly below us; place is its 1-based rank in
        /// the sorted list. Example: cached 900, 700, 500 and ours 800 stops at index 1, so place
        /// is 2 and the list is us and 700. Equal scores are not overtaken.
        /// </summary>
        private bool CheckScoreOvertake()
        {
            if (!PrepareLevelResults())
            {
                return false;
            }

            List<UserLevelResult> resultsList = new List<UserLevelResult> { ourResult };
            int place = 1;

            for (int i = 0; i < _userLevelResults.Count; i++)
            {
                if (_userLevelResults[i].score < ourResult.score)
                {
                    resultsList.Add(_userLevelResults[i]);
                    place = i + 1;
                    break;
                }
            }

            // No friend scored below us, so there is nothing to show.
            if (resultsList.Count == 1)
            {
                return false;
            }

            string levelName = string.Format("{0}", _inGameCycleController.CurrentLvl.calcLvlNumber() + 1);

            Singleton<PopupManager>.Instance.OpenPopup("OvertakeScore/jb_OvertakeScore", popup =>
            {
                jb_OvertakeScore score = (jb_OvertakeScore)popup;
                score.Setup(levelName, resultsList, place);
            }, PopupClosed, PopupAbort);

            return true;
        }


        /// <summary>
        /// Fails when this run scored below the previous score; equal scores pass. Otherwise it
        /// loads the cached top list for the level name with argument 4 and fails on a null or
        /// empty list.
        /// </summary>
        protected bool PrepareLevelResults()
        {
            if (_prevScore > _currentScore)
            {
                return false;
            }

            _userLevelResults = _userProgressController.GetCachedUserTop(_inGameCycleController.CurrentLvl.Name, 4);

            if (_userLevelResults == null || _userLevelResults.Count == 0)
            {
                return false;
            }

            // Sorts descending: the higher score gets -1 and so comes first. Equal scores compare
            // as 0, and their order is not kept.
            _userLevelResults.Sort((x, y) => x.score == y.score ? 0 : x.score > y.score ? -1 : 1);

            return true;
        }

        /// <summary>
        /// The parameter is ignored; this only relays the end of the popup to the stored callback.
        /// </summary>
        protected void PopupClosed(Popup aPopup = null)
        {
            if (scenarioCallback != null)
            {
                scenarioCallback.Invoke();
            }
        }

        /// <summary>
        /// Abort also ends the scenario normally, so the caller continues after a failed popup.
        /// </summary>
        protected void PopupAbort(string opt = null)
        {
            if (scenarioCallback != null)
            {
                scenarioCallback.Invoke();
            }
        }
    }
}

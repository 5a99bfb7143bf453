/*
 * Keeps a rolling history of level runs in the user profile by reacting to game events for level
 * start, win, loss or premature exit, and boost use. A start event creates a UserLevelModel from
 * the level passed from the lobby and appends it to LevelModels. The later win, loss and boost
 * events write into that same current model. Win and loss then call the profile's OnLevelDataAdded
 * and save the profile. Because of this, the win, loss and boost handlers need a start event to
 * have run first.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.Models.UserProfile;
using UnityUtils.GameEventModule;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class UserProfileLevelInfoController : BaseUserProfileInfoController, IGameEventObserver
    {
        /// <summary>
        /// Oldest entries are dropped from the front once the history exceeds this many, so after
        /// 21 starts the first one is gone.
        /// </summary>
        private const int MAX_STORED_LEVELS = 20;

        private LobbyToInGamePasser _lobbyToInGamePasser;
        private IGameEventObserverble eventManager;
        /// <summary>
        /// Maps each subscribed event id to its handler; a premature exit is handled exactly like a
        /// loss.
        /// </summary>
        private Dictionary<string, Action<GameEventsArgs>> _levelActions;

        private UserLevelModel _levelModel;

        public UserProfileLevelInfoController()
        {
        }

        public override void Initialize(UserProfileProvider profileProvider)
        {
            _levelActions = new Dictionary<string, Action<GameEventsArgs>>()
            {
                {"StartScenario.startLvl", OnLevelStarted},
                {"LoseScenario.lose", OnLevelLose},
                {"LoseScenario.prematureExit", OnLevelLose},
                {"WinScenario.win", OnLevelWin},
                {"BoostSwitcher.boostUsing", OnBoostUsing},
            };

            _lobbyToInGamePasser = LobbyToInGamePasser.getInstance();
            eventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;

            eventManager.Subscribe(this, "StartScenario.startLvl");
            eventManager.Subscribe(this, "LoseScenario.lose");
            eventManager.Subscribe(this, "LoseScenario.prematureExit");
            eventManager.Subscribe(this, "BoostSwitcher.boostUsing");
            eventManager.Subscribe(this, "WinScenario.win");

            base.Initialize(profileProvider);
        }

        public void OnCompleted(string eventId)
        {}

        public void OnNext(string eventId, GameEventsArgs gameEventArgs)
        {
            // Event ids without a handler are ignored.
            if (!_levelActions.ContainsKey(eventId))
                return;

            _levelActions[eventId](gameEventArgs);
        }

        public void OnError(GameEventsArgs gameEventArgs)
        {}

        private void OnLevelWin(GameEventsArgs gameEventArgs)
        {
            _levelModel.IsWin = true;
            _levelModel.EndTime = DateTime.Now;
            _levelModel.progress = 1f;
            // The star count is stored as given; the karma logic clamps it when it is used as an
            // index.
            _levelModel.stars = (int) gameEventArgs.GetArg("currentStarCount");
            int maxLevel;
            // Only level titles that parse as an integer can raise MaximalWonLevel. A title "12"
            // replaces 9, while a non-numeric title leaves it unchanged.
            if (int.TryParse(_levelModel.Level, out maxLevel) && (maxLevel > _userProfile.MaximalWonLevel))
            {
                _userProfile.MaximalWonLevel = maxLevel;
            }
            _userProfile.OnLevelDataAdded();
            _userProfile.SaveUserProfile();
        }

        private void OnLevelLose(GameEventsArgs gameEventArgs)
        {
            _levelModel.IsWin = false;
            _levelModel.EndTime = DateTime.Now;
            // Progress comes from the event here, unlike a win, which always records 1.
            _levelModel.progress = (float) gameEventArgs.GetArg(LoseScenarioEvents.Lose.Args.progress);

            _userProfile.OnLevelDataAdded();
            _userProfile.SaveUserProfile();
        }

        private void OnLevelStarted(GameEventsArgs gameEventArgs)
        {
            _levelModel = CreateLevelModel();
            _levelModel.Level = _lobbyToInGamePasser.Targetlvl.Title;
            _levelModel.Episode = _lobbyToInGamePasser.Targetlvl.Episode.Name;
            _levelModel.IsCompleted = _lobbyToInGamePasser.Targetlvl.lvlUD.isComplete;
            _levelModel.progress = 0f;
            _levelModel.stars = 0;
            // The new entry is appended before trimming, so the history holds at most
            // MAX_STORED_LEVELS entries, including the current one.
            _userProfile.LevelModels.Add(_levelModel);
            while (_userProfile.LevelModels.Count > MAX_STORED_LEVELS)
            {
                _userProfile.LevelModels.RemoveAt(0);
            }
        }

        private void OnBoostUsing(GameEventsArgs gameEventArgs)
        {
            // Records boost names in the order used, duplicates included, on the current level
            // run.
            _levelModel.UsedBoosts.Add(gameEventArgs.GetArg("boostName") as string);
        }

        private UserLevelModel CreateLevelModel()
        {
            return new UserLevelModel();
        }
    }
}

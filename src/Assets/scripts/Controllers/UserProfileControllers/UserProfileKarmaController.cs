/*
 * Adjusts the karma values kept in the user profile from two inputs: boost-use game events, and
 * level results reported through the profile provider's LevelDataAdded event. A boost use sets or
 * raises overrideKarma and may refill carmaOverrideAttemptsLeft. Each level result counts one
 * attempt down, then adds to or recomputes baseKarma from the newest entry of LevelModels. Both
 * paths do nothing until MaximalWonLevel passes DISABLE_UNTIL_LEVEL, read tuning values from
 * KarmaParametersProvider and save the profile at the end. Initialize must run before either path,
 * because it creates the parameters and makes the subscriptions.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using Assets.scripts.Models.UserProfile;
using UnityUtils.GameEventModule;

namespace Assets.scripts.Controllers.UserProfileControllers
{
    public class UserProfileKarmaController : BaseUserProfileInfoController, IGameEventObserver
    {
        /// <summary>
        /// Karma handling is off while MaximalWonLevel is at or below this value; at exactly one
        /// above it, every level result resets the karma fields instead of scoring the level.
        /// </summary>
        private const int DISABLE_UNTIL_LEVEL = 3;
        /// <summary>
        /// Added to overrideKarma on each boost use while override attempts are still running.
        /// </summary>
        private const float OVERRIDE_IN_CASE_PROBLEM = 2f;
        /// <summary>
        /// Multiplier on currentKarma for a fresh override; the product is then clamped to the
        /// range MIN_OVERRIDE_VALUE to MAX_OVERRIDE_VALUE.
        /// </summary>
        private const float OVERRIDE_KARMA_PROBLEM_COEF = 2f;
        private const float MIN_OVERRIDE_VALUE = 3f;
        private const float MAX_OVERRIDE_VALUE = 8f;

        /// <summary>
        /// Created in Initialize; both handlers read their tuning arrays and values from it.
        /// </summary>
        private KarmaParametersProvider parameters;

        private AdaptivityVersionController adaptivityVersionController;

        public UserProfileKarmaController()
        {
        }

        public override void Initialize(UserProfileProvider profileProvider)
        {
            base.Initialize(profileProvider);
            
            parameters = new KarmaParametersProvider();
            profileProvider.LevelDataAdded += OnLevelDataAdded;

            GameEventManager eventManager = ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
            eventManager.Subscribe(this, "BoostSwitcher.boostUsing");

            // May be null, in which case OnLevelDataAdded never takes the useKarmaFix path.
            adaptivityVersionController = ComponentProvider.GetProviderComponent(typeof(AdaptivityVersionController)) as AdaptivityVersionController;
        }

        public void OnNext(string eventId, GameEventsArgs gameEventArgs)
        {
            if (eventId == "BoostSwitcher.boostUsing")
            {
                OnBoostUsed(gameEventArgs);
            }
        }

        private void OnBoostUsed(GameEventsArgs gameEventArgs)
        {
            // Same level gate as OnLevelDataAdded, so boosts change nothing before karma handling
            // is enabled.
            if (_userProfile.MaximalWonLevel <= DISABLE_UNTIL_LEVEL)
                return;

            bool isPreInGameBoost = (bool) gameEventArgs.GetArg(BoostEvents.BoostUsing.Args.isPreInGameBoost);
            bool isAutoActivatedBoost = (bool) gameEventArgs.GetArg(BoostEvents.BoostUsing.Args.isAutoActivatedBoost);
            // автоактивированные бустеры, такие как амулеты, не являются полноценной механикой
            if (isAutoActivatedBoost)
                return;
            string boostName = (string) gameEventArgs.GetArg(BoostEvents.BoostUsing.Args.boostName);
            // An additionalMoves boost is ignored when the shuffle cycle controller is in the
            // scene and its CurrentStep is 1 or less; with no such controller it counts like any
            // other boost.
            if (boostName == "additionalMoves")
            {
                ShuffleInGameCycleController shuffleInGameCycleController = (ShuffleInGameCycleController) SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
                if (shuffleInGameCycleController != null && shuffleInGameCycleController.CurrentStep <= 1)
                    return;
            }

            // The amulet and booster branches differ only in which parameter they use when
            // currentKarma is not positive. While attempts remain, each boost stacks another
            // OVERRIDE_IN_CASE_PROBLEM, so an overrideKarma of 3 becomes 5 and then 7.
            if (isPreInGameBoost)
            {
                if (_userProfile.carmaOverrideAttemptsLeft > 0)
                {
                    _userProfile.overrideKarma += OVERRIDE_IN_CASE_PROBLEM;
                }
                else if (_userProfile.currentKarma <= 0)
                {
                    _userProfile.overrideKarma = parameters.Karma.overrideValueAmulet;
                }
                else
                {
                    // Example: currentKarma 1 gives 2, which is raised to 3; 2.5 gives 5, which is
                    // kept; 6 gives 12, which is cut to 8.
                    float newOverrideKarma = _userProfile.currentKarma * OVERRIDE_KARMA_PROBLEM_COEF;
                    if (newOverrideKarma < MIN_OVERRIDE_VALUE)
                    {
                        newOverrideKarma = MIN_OVERRIDE_VALUE;
                    }
                    if (newOverrideKarma > MAX_OVERRIDE_VALUE)
                    {
                        newOverrideKarma = MAX_OVERRIDE_VALUE;
                    }

                    _userProfile.overrideKarma = newOverrideKarma;
                }                
            }
            else
            {
                if (_userProfile.carmaOverrideAttemptsLeft > 0)
                {
                    _userProfile.overrideKarma += OVERRIDE_IN_CASE_PROBLEM;
                }
                else if (_userProfile.currentKarma <= 0)
                {
                    _userProfile.overrideKarma = parameters.Karma.overrideValueBooster;
                }
                else
                {
                    float newOverrideKarma = _userProfile.currentKarma * OVERRIDE_KARMA_PROBLEM_COEF;
                    if (newOverrideKarma < MIN_OVERRIDE_VALUE)
                    {
                        newOverrideKarma = MIN_OVERRIDE_VALUE;
                    }
                    if (newOverrideKarma > MAX_OVERRIDE_VALUE)
                    {
                        newOverrideKarma = MAX_OVERRIDE_VALUE;
                    }
                    _userProfile.overrideKarma = newOverrideKarma;
                }
            }

            // Attempts are refilled only when none are left, so stacking boosts during a running
            // override does not extend it.
            if (_userProfile.carmaOverrideAttemptsLeft == 0)
            {
                _userProfile.carmaOverrideAttemptsLeft = isPreInGameBoost ? parameters.Karma.overrideAttemptsAmulet : parameters.Karma.overrideAttemptsBooster;
            }

            _userProfile.SaveUserProfile();
        }

        private void OnLevelDataAdded()
        {
            if (_userProfile.MaximalWonLevel <= DISABLE_UNTIL_LEVEL)
                return;
            
            // This branch runs on every result while MaximalWonLevel stays at DISABLE_UNTIL_LEVEL
            // + 1, that is 4, so repeated results there keep clearing all three fields until a
            // higher level is won.
            if (_userProfile.MaximalWonLevel == DISABLE_UNTIL_LEVEL + 1)
            {
                // чтобы первый уровень прошел легко, нужно сбросить карму
                _userProfile.baseKarma = 0;
                _userProfile.overrideKarma = 0;
                _userProfile.carmaOverrideAttemptsLeft = 0;
                return;
            }

            if (_userProfile.LevelModels.Count == 0)
                return;

            // Each scored result uses up one override attempt; once the counter reaches zero it
            // stays there.
            if (_userProfile.carmaOverrideAttemptsLeft > 0)
                _userProfile.carmaOverrideAttemptsLeft--;

            // Only the newest history entry is scored.
            UserLevelModel levelModel = _userProfile.LevelModels[_userProfile.LevelModels.Count - 1];
            if (levelModel.IsWin)
            {
                // The star count indexes decreaseOnStars, and counts past the end of the array use
                // the last element. With four elements, 2 stars adds element 2 and 5 stars adds
                // element 3.
                if (parameters.Karma.decreaseOnStars.Length > levelModel.stars)
                {
                    // With useKarmaFix on, a zero-star win reads element 1 instead of element 0,
                    // or element 0 when the array has only one element.
                    if (adaptivityVersionController != null && adaptivityVersionController.adaptivityVersionModel.useKarmaFix && levelModel.stars == 0)
                    {
                        _userProfile.baseKarma += parameters.Karma.decreaseOnStars[parameters.Karma.decreaseOnStars.Length > 1 ? 1 : parameters.Karma.decreaseOnStars.Length - 1];
                    }
                    else
                    {
                        _userProfile.baseKarma += parameters.Karma.decreaseOnStars[levelModel.stars];
                    }
                }
                else
                {
                    _userProfile.baseKarma += parameters.Karma.decreaseOnStars[parameters.Karma.decreaseOnStars.Length - 1];
                }

                // The streak includes the win just recorded, so here it is at least 1; it is
                // clamped to the last index, so a streak of 7 with a five-element array reads
                // element 4.
                int successiveWinsCount = CountSuccessiveWins();
                successiveWinsCount = System.Math.Min(successiveWinsCount, parameters.Karma.decreaseOnSuccessiveWins.Length - 1);
                _userProfile.baseKarma += parameters.Karma.decreaseOnSuccessiveWins[successiveWinsCount];
            }
            else
            {
                // CountAttempts includes the current entry, so subtracting one leaves only the
                // earlier tries of the same level; a loss on the first try passes 0.
                int attempts = CountAttempts() - 1;
                _userProfile.baseKarma = parameters.Karma.RecountKarma(_userProfile.baseKarma, attempts, levelModel.progress);
            }
                
            // Until MaximalWonLevel reaches startFromLevel, baseKarma is kept from going below
            // zero.
            if (parameters.Karma.startFromLevel > _userProfile.MaximalWonLevel && _userProfile.baseKarma < 0)
                _userProfile.baseKarma = 0;

            _userProfile.SaveUserProfile();
        }

        /// <summary>
        /// Counts the run of entries at the end of LevelModels that share the newest entry's Level
        /// and Episode, the newest included. Levels A, B, B, B give 3; A, B, A give 1, because the
        /// loop stops at the first mismatch.
        /// </summary>
        private int CountAttempts()
        {
            int attempts = 1;
            var levelModels = _userProfile.LevelModels;
            for (int i = levelModels.Count - 2; i >= 0; i--)
            {
                if (levelModels[i].Level == levelModels[levelModels.Count - 1].Level &&
                    levelModels[i].Episode == levelModels[levelModels.Count - 1].Episode)
                {
                    attempts++;
                }
                else
                {
                    break;
                }
            }
            return attempts;
        }

        /// <summary>
        /// Counts wins backward from the newest entry and returns 0 when the newest entry is a loss
        /// or the list is empty.
        /// </summary>
        private int CountSuccessiveWins()
        {
            var levelModels = _userProfile.LevelModels;
            int successiveWins = 0;
            for (int i = levelModels.Count - 1; i >= 0; i--)
            {
                if (!levelModels[i].IsWin)
                {
                    break;
                }

                successiveWins++;
            }

            return successiveWins;
        }

        public void OnCompleted(string eventId)
        {}

        public void OnError(GameEventsArgs gameEventArgs)
        {}
    }
}

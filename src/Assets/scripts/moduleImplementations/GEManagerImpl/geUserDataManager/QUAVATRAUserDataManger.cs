/*
 * Manages player progress data: resource timers, skill unlocking by level, level and episode
 * lookups, and load-time resource patches. init wires OnUserDataManagerLoaded to loading. Once a
 * load completes, that handler hooks the currency events, rebuilds one ResourceTimer per resource,
 * applies first-session grants, opens the episodes of completed levels and applies fixed resource
 * limits. Timers pause while a modification batch applies and resume after it. GetUserLevel caches
 * the count of unlocked main-season levels until the active scene changes. Skill availability
 * compares that count with a static map of level thresholds.
 */
using System;
using System.Collections.Generic;

using Assets.Modules.utils.singletone;
using Assets.modules.utils.timer;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.Controllers.UserProfileControllers;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

using GEM;

using UnityEngine;
using UnityEngine.SceneManagement;

using UnityUtils.GameEventModule;

namespace Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager {
    public class QUAVATRAUserDataManger : BaseGEUserDataManger {

        #region user defaults

        /// <summary>
        /// Marks that the one-time life grant has already run. It is checked with
        /// PlayerPrefs.HasKey and written through UserDataBinder.
        /// </summary>
        const string FIRST_SESSION_PREFS_KEY = "FirstSessionHappened";

        #endregion

        #region public members

        /// <summary>
        /// Assigned in init by casting the manager passed in. Almost every lookup here depends on
        /// it, so init must run first.
        /// </summary>
        public CommonGEModelManager geModelManager;

        /// <summary>
        /// Returns a new list, so callers can't add or remove timers. The timer objects themselves
        /// are shared.
        /// </summary>
        public List<ResourceTimer> ResourceTimers {
            get {
                return new List<ResourceTimer>(resourceTimers);
            }
        }

        /// <summary>
        /// Virtual so subclasses can supply other thresholds. By default it returns the map built
        /// in the static constructor.
        /// </summary>
        protected virtual Dictionary<string, int> SkillUnlockingMap {
            get {
                return QUAVATRASkillUnlockingMap;
            }
        }

        /// <summary>
        /// Boost names checked by IsAnyActiveBoostAvailable. The array is built on first read and
        /// cached.
        /// </summary>
        protected virtual string[] ActiveBoosts {
            get {
                if (cachedActiveBoosts == null) {

                    cachedActiveBoosts = new string[] {
                        "boostHammer",
                        "boostBailer",
                        "boostColorBomb",
                        "boostCannonHor",
                        "boostSwapElements"
                    };
                }
                return cachedActiveBoosts;
            }
        }

        /// <summary>
        /// True as soon as one listed boost is unlocked at the user's current level. A name missing
        /// from the threshold map counts as locked.
        /// </summary>
        public bool IsAnyActiveBoostAvailable {
            get {
                var activeBoosts = ActiveBoosts;
                for (var i = 0; i < activeBoosts.Length; i++) {
                    if (IsSkillAvailable((ResourceModel) geModelManager.getModelByName(typeof(ResourceModel), activeBoosts[i]))) {
                        return true;
                    }
                }
                return false;
            }
        }

        #endregion

        #region private members

        private AppStateListener appStateL;
		/// <summary>
		/// Marks "no cached level". GetUserLevel trusts only cached values above zero, so a
		/// computed count of 0 is recomputed on every call.
		/// </summary>
		private const int CacheUserLevelZero = -1;
		private int cachedUserLevel = CacheUserLevelZero;
        private static Dictionary<string, int> QUAVATRASkillUnlockingMap;

        protected string[] cachedActiveBoosts;
        /// <summary>
        /// Holds one timer per ResourceModel. The list is rebuilt on each completed load and
        /// cleared on reset.
        /// </summary>
        private readonly List<ResourceTimer> resourceTimers = new List<ResourceTimer>();

        #endregion

        /// <summary>
        /// Linear search by reference equality on the resource. Returns null when no timer matches,
        /// for example before a load has completed.
        /// </summary>
        public ResourceTimer GetResourceTimer(ResourceModel resourceModel) {
            for (int i = 0; i < resourceTimers.Count; i++) {
                var timer = resourceTimers[i];
                if (timer.ResourceUserData.Resource == resourceModel) {
                    return timer;
                }
            }
            return null;
        }

        /// <summary>
        /// Sums gotStars over every LvlModel, across all seasons.
        /// </summary>
        public int GetStarCount() {
            int count = 0;

            List<GEModel> lvls = this.geModelManager.getModels(typeof(LvlModel));

            for (int i = 0; i < lvls.Count; i++) {
                GEModel model = lvls[i];
                LvlModel lvlModel = model as LvlModel;
                count += lvlModel.lvlUD.gotStars;
            }

            return count;
        }

		/// <summary>
		/// Returns the episode of the last reachable level in the main season. Logs an error and
		/// returns null when there is none.
		/// </summary>
		public EpisodeModel GetCurrentUseEpisode() {
			LvlModel lastLvl = GetLastAvailableNotBonusLvl(geModelManager.MainSeason);

			if (lastLvl == null) {
                Debug.LogError("No current lvl found. Something went completly wrong...");
				return null;
			}
			return lastLvl.Episode;
		}

		/// <summary>
		/// Non-null only when the last reached level is complete and an unopened episode follows it
		/// directly, that is, the player has finished everything open.
		/// </summary>
		public EpisodeModel GetStuckUserEpisode() {
			var lastLvl = GetLastAvailableNotBonusLvl(geModelManager.MainSeason);
			if (lastLvl == null || !lastLvl.lvlUD.isComplete) {
				return null;
			}

			// Takes the first next level whose episode follows the last level's own episode and is
			// not opened. Next levels in the same episode are skipped.
			var nextLvls = geModelManager.GetNextLvls(lastLvl);
		    LvlModel targetLvl = null;
			foreach (LvlModel lvlModel in nextLvls) {
				if (lvlModel.Episode.PreviousEpisode == lastLvl.Episode && !lvlModel.Episode.EpisodeUserData.IsOpened) {
					targetLvl = lvlModel;
					break;
				}
			}

			if (targetLvl == null) {
				return null;
			}
			return targetLvl.Episode;
		}

	    /// <summary>
	    /// Walks the sorted episodes from the end, so the highest opened one wins. Throws when both
	    /// the argument and MainSeason are null, and returns null with an error log when no episode
	    /// is opened.
	    /// </summary>
	    public EpisodeModel GetLastAvailableEpisode(SeasonModel seanson = null) {

		    if (seanson == null) {
			    seanson = geModelManager.MainSeason;
		    }
		    if (seanson == null) {
			    throw new ArgumentException("seanson == null");
		    }

		    EpisodeModel[] episodes = geModelManager.GetSortedSeasonEpisodes(seanson).ToArray();

		    for (int i = episodes.Length -1; i >= 0; i--) {
			    if (episodes[i].EpisodeUserData.IsOpened) {
				    return episodes[i];
			    }
		    }
			DebugConsole.Log("No opened seazon in epizode found", LogType.Error, true);
		    return null;
	    }

	    /// <summary>
	    /// maxEpisode caps the result. With maxEpisode 3, a level whose episode number is 3 or more
	    /// gives null. Values of 0 or below disable the cap.
	    /// </summary>
	    public LvlModel GetLastAvailableNotBonusLvl(SeasonModel season = null, int maxEpisode = -1) {
		    if (season == null) {
			    season = geModelManager.MainSeason;
		    }

			if (season == null) {
				throw new ArgumentException("seanson == null");
			}

			var lastUsedLevel = GetLastUserLevel(season);

			if (lastUsedLevel != null && maxEpisode > 0) {
				return lastUsedLevel.Episode.CalcEpisodeNumber() > maxEpisode - 1 ? null : lastUsedLevel;
			}
			return lastUsedLevel;
	    }

		/// <summary>
		/// Gives the 1-based position of the level inside its episode by counting the episode's
		/// levels with a number no higher than its own. For levels 21, 22 and 23, passing 22 gives
		/// 2. Null gives 0.
		/// </summary>
		public int CalcLvlNumberInEpisode(LvlModel lvl) {
			if (lvl == null) {
				return 0;
			}

			var number = 0;
			var lvlNumber = lvl.calcLvlNumber();
			// The cast expects the model manager to be a CatsGEModelManager.
			var lvls = (geModelManager as CatsGEModelManager).GetEpisodeLevels(lvl.Episode);
			foreach (var leveModel in lvls) {
				if (leveModel.calcLvlNumber() <= lvlNumber) {
					number++;
				}
			}
			return number;
		}

		/// <summary>
		/// Returns the first episode, in model order, whose PreviousEpisodeId matches. Returns null
		/// when nothing follows.
		/// </summary>
		public EpisodeModel GetNextEpisode(EpisodeModel episode) {
			List<GEModel> episodes = geModelManager.getModels(typeof(EpisodeModel));

			foreach (var model in episodes) {
				if ((model as EpisodeModel).PreviousEpisodeId == episode.Id) {
					return model as EpisodeModel;
				}
			}

			return null;
		}

		/// <summary>
		/// Orders levels by ascending calcLvlNumber.
		/// </summary>
		static readonly Comparison<LvlModel> lvlNumberComparison = delegate(LvlModel l1, LvlModel l2) {
				int lvlNumber1 = l1.calcLvlNumber();
				int lvlNumber2 = l2.calcLvlNumber();
				if (lvlNumber1 < lvlNumber2) {
					return -1;
				}

				if (lvlNumber1 == lvlNumber2) {
					return 0;
				}
				return 1;
			};

		/// <summary>
		/// Used for non-main seasons. It overwrites lastLvl with each unlocked level, walking
		/// episodes in sorted order and levels in ascending number. The result is the highest
		/// unlocked level of the last episode that has any unlocked level.
		/// </summary>
		private LvlModel GoodGetLastAvailableNotBonusLvl(SeasonModel season) {

			List<EpisodeModel> episodes = geModelManager.GetSortedSeasonEpisodes(season);
			LvlModel lastLvl = null;
			for (int i = 0; i < episodes.Count; i++) {
				var levels = (geModelManager as CatsGEModelManager).GetEpisodeLevels(episodes[i]);
				// Sorts the returned list in place.
				levels.Sort(lvlNumberComparison);

				for (int z = 0; z < levels.Count; z++) {
					if (!levels[z].lvlUD.isLock()) {
						lastLvl = levels[z];
					}
				}
			}

			return lastLvl;
		}

        

        /// <summary>
        /// lvl must not be null.
        /// </summary>
        public bool IsSkillAvailableOnLvl(ResourceModel resource, LvlModel lvl) {
            return IsSkillAvailableOnLvlNumber(resource, lvl.calcLvlNumber());
        }

        /// <summary>
        /// Uses the cached count of unlocked main-season levels as the user's level.
        /// </summary>
        public bool IsSkillAvailable(ResourceModel resource) {
            var lastLevel = GetUserLevel();
            return IsSkillAvailableOnLvlNumber(resource, lastLevel);
        }

        bool IsSkillAvailableOnLvlNumber(ResourceModel resource, int lvlNumber) {
            // A skill is unlocked when its threshold is at most lvlNumber. boostHammer at 8 is
            // available with 8 unlocked levels but not with 7. Names not in the map are never
            // available.
            return SkillUnlockingMap.ContainsKey(resource.Name) ? SkillUnlockingMap[resource.Name] <= lvlNumber : false;
        }

		protected virtual void ApplyFirstSessionModificaions() {
		    // Indexing [0] throws when the main season has no episodes.
		    var geModel = geModelManager.GetSortedSeasonEpisodes(geModelManager.MainSeason)[0];
		    var modifications = new List<UDModification>();

		    modifications.AddRange(geModel.EpisodeUserData.CreateModificationsOnUnlocking());
		    applayUDModifications(modifications, true);
	    }
        

        #region unity user data : callbacks

        /// <summary>
        /// Called for every loading event but acts only on the complete state. The steps run in
        /// order: subscribe to currencies, rebuild timers, first-session unlock, one-time life
        /// grant, open episodes, then patches.
        /// </summary>
        protected virtual void OnUserDataManagerLoaded(object sender, GEUserDataManagerLoadingEventArgs eArgs) {
            if (eArgs.state != GEUserDataManagerLoadingEventArgs.LoadingState.complete) {
                return;
            }
            DebugConsole.Log("OnUserDataManagerLoaded: Start");

            if (geModelManager.GoldResource != null) {
                geModelManager.GoldResource.ResourceUserData.ValueChangedEvent += OnGoldValueChanged;
            }

	        if (geModelManager.CoinResource != null) {
		        geModelManager.CoinResource.ResourceUserData.ValueChangedEvent += OnCoinsValueChanged;
	        }
			DebugConsole.Log("OnUserDataManagerLoaded: resourceTimer", LogType.Log);
			// Stops and drops the timers from an earlier load, so repeated loads don't leave
			// duplicate timers running.
			resourceTimers.ForEach((timer) => {
                timer.EndCount();
            });
            resourceTimers.Clear();

			DebugConsole.Log("OnUserDataManagerLoaded: AppStateListener", LogType.Log);
			// Fetched once and reused on later loads.
			if (appStateL == null) {
                appStateL = ComponentProvider.GetProviderComponent(typeof(AppStateListener)) as AppStateListener;
            }
			DebugConsole.Log("OnUserDataManagerLoaded: resources", LogType.Log);
			var rmodels = geModelManager.getModels(typeof(ResourceModel));
            for (int i = 0; i < rmodels.Count; i++) {
                var model = rmodels[i];
                var resourceModel = model as ResourceModel;
                // A non-null correction from CheckForTimeTravel is applied before that resource's
                // timer starts counting.
                var zeroTimeMod = resourceModel.ResourceUserData.CheckForTimeTravel();
                if (zeroTimeMod != null) {
                    applayUDModification(zeroTimeMod, true);
                }
                
                // Each timer gets its own NotMonoBehaviourTimer and shares the AppStateListener.
                var resourceTimer = new ResourceTimer(this, resourceModel.ResourceUserData, new NotMonoBehaviourTimer(), appStateL);
                resourceTimer.BeginCount();
                resourceTimers.Add(resourceTimer);
            }

            // Runs on every load while the profile has at most one session, so it can apply more
            // than once during that period.
            if (UserProfileController.Instance != null && UserProfileController.Instance.UserProfile != null &&
                UserProfileController.Instance.UserProfile.SessionModels != null &&
                UserProfileController.Instance.UserProfile.SessionModels.Count <= 1) {
	            ApplyFirstSessionModificaions();
            }

			DebugConsole.Log("OnUserDataManagerLoaded: PlayerPrefs FIRST_SESSION");
			// One-time grant: a count modification of 5 on the life resource, marked doNotSync.
			// Writing the key afterwards stops it from repeating.
			if (!PlayerPrefs.HasKey(FIRST_SESSION_PREFS_KEY)) {
                var resourceModel = geModelManager.LifeResource;
				var udModification = UDModification.createUDModification(typeof(ResourceModel), resourceModel.Id,"count", 5);

				udModification.doNotSync = true;
                
                var udModifications = new List<UDModification>();
                udModifications.Add(udModification);
                applayUDModification(udModification, true);

                UserDataBinder.Instance.SetInt(FIRST_SESSION_PREFS_KEY, 1);
            }

			DebugConsole.Log("OnUserDataManagerLoaded: levels episodes unlock");
            var lvlModels = geModelManager.getModels(typeof(LvlModel));
            // The set makes sure each episode's unlocking modifications are collected once, even
            // when several of its levels are complete.
            var unlockedEpisodesIdSet = new HashSet<int>();
            var episodeModifications = new List<UDModification>();
            for (int i = 0; i < lvlModels.Count; i++) {
                var lvlModel = lvlModels[i] as LvlModel;
				var episodeModel = lvlModel.Episode;
                if (!lvlModel.lvlUD.isComplete || episodeModel.EpisodeUserData.IsOpened || unlockedEpisodesIdSet.Contains(episodeModel.Id)) {
                    continue;
                }
                unlockedEpisodesIdSet.Add(episodeModel.Id);
                episodeModifications.AddRange(episodeModel.EpisodeUserData.CreateModificationsOnUnlocking());
            }
            if (episodeModifications.Count > 0) {
                // All episode unlocks are applied as a single batch.
                applayUDModifications(episodeModifications, true);
            }

            // Runs last on every completed load, so the patched values override anything loaded
            // before.
            ApplySomePatches();

        }

		/// <summary>
		/// Mirrors the load handler: it stops the timers and removes the currency handlers, so the
		/// next load can subscribe again without doubling notifications.
		/// </summary>
		public override void resetGEUserDataModels() {
            base.resetGEUserDataModels();
            resourceTimers.ForEach((timer) => {
                timer.EndCount();
            });
            resourceTimers.Clear();
            if (geModelManager.GoldResource != null) {
                geModelManager.GoldResource.ResourceUserData.ValueChangedEvent -= OnGoldValueChanged;
            }
            if (geModelManager.CoinResource != null) {
                geModelManager.CoinResource.ResourceUserData.ValueChangedEvent -= OnCoinsValueChanged; ;
            }
        }

        /// <summary>
        /// Reapplied on every load, and none of them are synced. Free spins get max 3 and
        /// increment_seconds 86400 (24 hours). Rum gets max 3. Bonus-level access gets
        /// increment_seconds 14400 (4 hours). additionalSeconds gets max int.MaxValue.
        /// </summary>
        protected virtual void ApplySomePatches() {
            var freeSpinsResource = geModelManager.FreeSpinOfFortuneWheelResource;
            var udModification = UDModification.createUDModification(typeof (ResourceModel), freeSpinsResource.Id, "max", 3);
            udModification.doNotSync = true;
            applayUDModification(udModification, true);

            var udModification2 = UDModification.createUDModification(typeof(ResourceModel), freeSpinsResource.Id, "increment_seconds", 86400); 
               
            udModification2.doNotSync = true;
            applayUDModification(udModification2, true);

            var rumResource = geModelManager.RumResource;
            var udModification3 = UDModification.createUDModification(typeof(ResourceModel), rumResource.Id, "max", 3);
            udModification3.doNotSync = true;
	        applayUDModification(udModification3, true);

	        var bonusResource = geModelManager.BonusLvlAccessResource;
	        var udModification4 = UDModification.createUDModification(typeof(ResourceModel), bonusResource.Id, "increment_seconds", 14400);
	        udModification4.doNotSync = true;
	        applayUDModification(udModification4, true);

			var additionalSecondsRes = geModelManager.getModelByName(typeof(ResourceModel), "additionalSeconds");

			var udModification5 = UDModification.createUDModification(typeof(ResourceModel), additionalSecondsRes.Id, "max", int.MaxValue);
			udModification5.doNotSync = true;
			applayUDModification(udModification5, true);
        }

        #region resources value changed

        /// <summary>
        /// The delta is the current value minus the previous one: going from 100 to 120 sends +20,
        /// and spending sends a negative delta.
        /// </summary>
        void OnGoldValueChanged(int prevValue) {
            var gold = geModelManager.GoldResource;
            SendInAppCurrencyValueChanged(gold.Name, gold.ResourceUserData.Value - prevValue);
        }
        void OnCoinsValueChanged(int prevValue) {
            var coins = geModelManager.CoinResource;
            SendInAppCurrencyValueChanged(coins.Name, coins.ResourceUserData.Value - prevValue);
        }

        /// <summary>
        /// Looks up the GameEventManager on each call, registers the event name to get its id, and
        /// notifies with the resource name and delta.
        /// </summary>
        void SendInAppCurrencyValueChanged(string resourceName, int delta) {
            var gem = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            var eArgs = new GameEventsArgs();
            eArgs.SetArg(Events.InAppCurrencyValueChanged.Args.ResourceName, resourceName);
            eArgs.SetArg(Events.InAppCurrencyValueChanged.Args.Delta, delta);
            var eventInt = gem.RegisterGameEvent(Events.InAppCurrencyValueChanged.Name);
            gem.Notify(eventInt, eArgs);
        }

        #endregion

        #region parent methods

        /// <summary>
        /// The loading handler is attached before base.init runs, and geModelManager is set after
        /// it.
        /// </summary>
        public override void init(AbstractGEModelManager modelManager) {
            loadingEventHandler += OnUserDataManagerLoaded;
            base.init(modelManager);
            geModelManager = (CommonGEModelManager)modelManager;
			SceneManager.activeSceneChanged += ActiveSceneChanged;
        }


	    /// <summary>
	    /// Any scene change clears the cache, so the next GetUserLevel call recounts.
	    /// </summary>
	    void ActiveSceneChanged(Scene arg0, Scene arg1) {
		    cachedUserLevel = CacheUserLevelZero;
	    }

	    /// <summary>
	    /// Counts unlocked levels of the main season. Levels with no episode or season are skipped.
	    /// Only a positive count is effectively cached.
	    /// </summary>
	    public override int GetUserLevel() {
			if (cachedUserLevel > 0) {
				return cachedUserLevel;
			}
			var lvlCount = 0;
		    var season = geModelManager.MainSeason;
			var models = geModelManager.getModels(typeof(LvlModel));
			for (int i = models.Count - 1; i >= 0; i--) {
				var lvlModel = models[i] as LvlModel;
				var lvlUserData = lvlModel.UserData as LvlUserData;
				if (lvlModel.Episode == null || lvlModel.Episode.Season == null || !lvlModel.Episode.Season.Equal(season) || lvlUserData.isLock()) {
					continue;
				}
				lvlCount++;
			}
			cachedUserLevel = lvlCount;
			return lvlCount;
		}


	    /// <summary>
	    /// For the main season, this keeps the highest-numbered unlocked level that has score 0 and
	    /// whose name parses as a number below both the focus group's levelsAvailable and
	    /// maximalKnownLevel. With limits 50 and 40, level "39" qualifies and "40" is skipped.
	    /// Other seasons use GoodGetLastAvailableNotBonusLvl.
	    /// </summary>
	    public LvlModel GetLastUserLevel(SeasonModel season) {
		    if (!season.IsMain) {
			    return GoodGetLastAvailableNotBonusLvl(season);
		    }
		    List<GEModel> models = geModelManager.getModels(typeof(LvlModel));
		    int maxNumber = -1;
		    LvlModel lastOpenedLvl = null;

		    for (int i = models.Count - 1; i >= 0; i--) {
			    LvlModel lvlModelcheck = models[i] as LvlModel;
			    LvlUserData lvlUserDatacheck = lvlModelcheck.UserData as LvlUserData;
			    if (lvlModelcheck.Episode == null || lvlModelcheck.Episode.Season == null ||
				    !lvlModelcheck.Episode.Season.Equal(season) || lvlUserDatacheck.score != 0 ||
				    lvlUserDatacheck.isLock()) {
				    continue;
			    }
			    int lvlNumber = -1;
			    // Levels whose names are not integers can never be chosen.
			    if (!int.TryParse(lvlModelcheck.Name, out lvlNumber)) continue;
			    if (lvlNumber >= Mathf.Min(UserProfileController.Instance.UserProfile.FocusGroup.levelsAvailable, CustomBuildSettings.Instance.maximalKnownLevel)) {
				    continue;
			    }
			    if (lastOpenedLvl == null || lvlNumber > maxNumber) {
				    lastOpenedLvl = lvlModelcheck;
				    maxNumber = lvlNumber;
			    }
		    }
		    return lastOpenedLvl;
	    }

	    /// <summary>
	    /// Starts at the last model in the season that is unlocked with score 0, and returns null
	    /// when there is none. From there it walks forward collecting up to count levels.
	    /// </summary>
	    public List<LvlModel> GetNextLvls(LvlModel start, int count, SeasonModel season = null) {
		    if (season == null) {
			    season = geModelManager.MainSeason;
		    }

		    var models = geModelManager.getModels(typeof(LvlModel));
		    var startIndex = -1;

		    for (int i = models.Count - 1; i >= 0; i--) {
			    var lvlModel = models[i] as LvlModel;
			    var lvlUserData = lvlModel.UserData as LvlUserData;
			    if (lvlModel.Episode == null || lvlModel.Episode.Season == null ||
			        !lvlModel.Episode.Season.Equal(season) || lvlUserData.score != 0 || lvlUserData.isLock()) {
				    continue;
			    }
			    startIndex = i;
			    break;
		    }

		    if (startIndex == -1) {
			    return null;
		    }

		    var lvls = new List<LvlModel>();
			
		    var prevId = -1;
		    // After the first level is added, a level is taken only if its PrevLvlId equals the Id
		    // of the last added level. The list therefore follows the chain in model order, and
		    // non-matching levels are skipped.
		    for (int i = startIndex, index = 0; i < models.Count && index < count; i++) {
			    var lvlModel = models[i] as LvlModel;
			    if (lvlModel.Episode == null || lvlModel.Episode.Season == null ||
			        !lvlModel.Episode.Season.Equal(season) || prevId != lvlModel.PrevLvlId && prevId != -1) {
				    continue;
			    }

			    prevId = lvlModel.Id;
			    lvls.Add(lvlModel);
			    ++index;
		    }

		    return lvls;
	    }

		public int GetUnlockingLvlNumber(string resourceName) {
			// Throws KeyNotFoundException for names not in the map.
			return SkillUnlockingMap[resourceName];
		}

        #endregion

        /// <summary>
        /// Timers stay stopped while a modification batch applies, and OnApplyUDModificationEnded
        /// restarts them.
        /// </summary>
        protected override void OnApplyUDModificationStarted() {
            base.OnApplyUDModificationStarted();
            for (int i = 0; i < resourceTimers.Count; i++) {
                resourceTimers[i].EndCount();
            }
        }

        protected override void OnApplyUDModificationEnded() {
            base.OnApplyUDModificationEnded();
            for (int i = 0; i < resourceTimers.Count; i++) {
                resourceTimers[i].BeginCount();
            }
        }

        #endregion
        /// <summary>
        /// Thresholds are compared with GetUserLevel's count of unlocked levels. Entries of 0 are
        /// available at any level. DebugModel.UnlockBoosters is read once, when the type
        /// initialises, and then sets every threshold to 0.
        /// </summary>
        static QUAVATRAUserDataManger() {
            Dictionary<string, int> skillUnlockingMap = new Dictionary<string, int>();
            skillUnlockingMap.Add("boostHammer", DebugModel.UnlockBoosters ? 0 : 8);
            skillUnlockingMap.Add("boostScrew", DebugModel.UnlockBoosters ? 0 : 9);
            skillUnlockingMap.Add("boostBailer", DebugModel.UnlockBoosters ? 0 : 14);
            skillUnlockingMap.Add("boostColorBomb", DebugModel.UnlockBoosters ? 0 : 17);
            skillUnlockingMap.Add("boostCannonHor", DebugModel.UnlockBoosters ? 0 : 11);
            skillUnlockingMap.Add("boostSwapElements", DebugModel.UnlockBoosters ? 0 : 24);
            skillUnlockingMap.Add("boostRndColorBomb", DebugModel.UnlockBoosters ? 0 : 0);
            skillUnlockingMap.Add("boostWave", DebugModel.UnlockBoosters ? 0 : 0);
            skillUnlockingMap.Add("additionalMoves", DebugModel.UnlockBoosters ? 0 : 0);
            skillUnlockingMap.Add("additionalBombs", DebugModel.UnlockBoosters ? 0 : 0);
            skillUnlockingMap.Add("additionalSeconds", DebugModel.UnlockBoosters ? 0 : 0);
            QUAVATRASkillUnlockingMap = skillUnlockingMap;
        }

        /// <summary>
        /// Event names and argument keys used with GameEventManager.
        /// </summary>
        public static class Events {
            public static class InAppCurrencyValueChanged {
                public const string Name = "InAppCurrencyValueChanged";
                public static class Args {
                    public const string ResourceName = "ResourceName";
                    public const string Delta = "Delta";
                }
            }
            public static class ResorceRestored {
                public const string Name = "ResorceRestored";
            }
        }

    }
}

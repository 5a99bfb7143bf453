/*
 * Holds the game's loaded level, episode, season, product, modification and resource models and
 * joins them into an object graph after loading. init stores the options and starts the base
 * loader. onLoadComplete can add five built-in resource models, then renumbers every resource
 * model from a shared id map. LinkModels runs under a lock on the shared models map; it clears and
 * rebuilds the cross references in a fixed order, since later steps read links made by earlier
 * ones, then picks the main season, its first level and the named resource shortcuts. The query
 * methods walk those links to find next levels and ordered episodes, and loadLvlInGameData fetches
 * per-level in-game data through a freshly built provider.
 */
namespace GEM
{
    using System.Collections.Generic;
    using UnityEngine;

    using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
    using System;
    using Assets.Scripts.GEManagerImpl.geModelManager.models;
    using Assets.scripts.inGame;
    using Assets.Modules.utils;
    using Assets.Modules.utils.singletone;
    using Assets.scripts.Controllers.UserProfileControllers;

    public class CommonGEModelManager : BaseGEModelManager
    {

        /// <summary>
        /// GEModelConsts
        /// </summary>
        public const string EpisodeUnlockingProductName = "episodeUnlockingProduct";

        // --------------------------------------------------------------
        //  PROPERTIES
        // --------------------------------------------------------------
        public SeasonModel MainSeason { get; private set; }
        /// <summary>
        /// Set by LinkModels to the first level, in model list order, that belongs to an episode of
        /// MainSeason and has no PrevLvl. It is left unchanged when there is no main season, and
        /// cleared by resetGEModels.
        /// </summary>
        public LvlModel firstLvl { get; protected set; }

        public ResourceModel RumResource { get; private set; }

        public ResourceModel CoinResource { get; private set; }

        public ResourceModel GoldResource { get; private set; }

        public ResourceModel BonusLvlAccessResource { get; private set; }

        public ResourceModel FreeSpinOfFortuneWheelResource { get; private set; }

        public ResourceModel AdditionalMovesResource { get; private set; }

        public ResourceModel BoostRndColorBombResource { get; private set; }

        public ResourceModel BoostWaveResource { get; private set; }

        public ResourceModel AdditionalMovesForAdsResource { get; private set; }

        public ResourceModel OpenedChestsResource { get; private set; }

        /// <summary>
        /// Rebuilt on every LinkModels call from six of the resource shortcuts. An entry's value is
        /// null when the name lookup finds no ResourceModel.
        /// </summary>
        public Dictionary<ModelManagerResources, ResourceModel> ResourceModels { get; protected set; }

        // --------------------------------------------------------------
        //  VARIABLES
        // --------------------------------------------------------------
        protected AbstractModelProvider lvlInGameModelProvider = null;
        /// <summary>
        /// Handed to each InGameModelProvider that GetInGameModelProvider builds. It stays null
        /// until SetAdaptivityInGameModelProvider is called.
        /// </summary>
        protected AbstractModelProvider selectorInGameModelProvider = null;

        protected bool IsEnabledInGameFixes = false;
        /// <summary>
        /// Set by init. When true, onLoadComplete inserts the five built-in resource models before
        /// ids are renumbered.
        /// </summary>
        protected bool isAddVirtualResources = false;

        // --------------------------------------------------------------
        //  METHODS
        // --------------------------------------------------------------       

        public void SetInGameModelProvider(AbstractModelProvider modelProvider)
        {
            lvlInGameModelProvider = modelProvider;
        }

        public void SetAdaptivityInGameModelProvider(AbstractModelProvider modelProvider)
        {
            selectorInGameModelProvider = modelProvider;
        }

        protected override void onLoadComplete()
        {
            base.onLoadComplete();

            // Virtual models are added before the renumbering so they take ids from the same map
            // as the loaded ones; the ids passed to their constructors are overwritten by
            // UpdateResourceModelId.
            if (isAddVirtualResources)
            {
                AddVirtualResourceModel();
            }
			
			UpdateResourceModelId();
        }

        /// <summary>
        /// Gives each resource model the id its name has in the map from Resources.GetIDMap. Names
        /// not in the map get fresh ids counting up from one above the largest id in the map.
        /// Example: map values 3 and 7 give startIndex 8, so the first two unmapped models get 8
        /// and 9.
        /// </summary>
        private void UpdateResourceModelId()
        {
            var names = Resources.GetIDMap();
            // Starting from int.MinValue means an empty map leaves startIndex at int.MinValue + 1
            // after the increment below.
            int startIndex = int.MinValue;
            foreach (var id in names.Values)
            {
                startIndex = Math.Max(startIndex, id);
            }
            startIndex += 1;
            var resorcesModels = getModels(typeof(ResourceModel));
            for (var i = 0; i < resorcesModels.Count; i++)
            {
                var geModel = resorcesModels[i];
                var newId = -1;
                // Unmapped ids never collide with map values because they start above the largest
                // one; startIndex++ hands out the current value and then advances.
                if (names.TryGetValue(geModel.Name, out newId))
                {
                    geModel.Id = newId;
                }
                else
                {
                    geModel.Id = startIndex++;
                }
            }
        }

        /// <summary>
        /// Builds five resource models, each with DefaultMaxValue 5 and zero restore delta and
        /// period, and appends them to the ResourceModel entry of models.
        /// </summary>
        private void AddVirtualResourceModel()
        {
            //Resources AdditionalMoves start from id 0
            List<GEModel> addResourceModels = new List<GEModel>()
            { 
                new ResourceModel(0, "additionalMoves")
                {   
                    DefaultMaxValue = 5,
                    DefaultRestoreDeltaValue = 0,
                    DefaultRestorePeriod = 0
                },

                new ResourceModel(1, "additionalBombs")
                {   
                    DefaultMaxValue = 5,
                    DefaultRestoreDeltaValue = 0,
                    DefaultRestorePeriod = 0
                },

                new ResourceModel(2, "additionalSeconds")
                {   
                    DefaultMaxValue = 5,
                    DefaultRestoreDeltaValue = 0,
                    DefaultRestorePeriod = 0
                },
                
                new ResourceModel(25, "additionalMovesForAds")
                    {
                        DefaultMaxValue = 5,
                        DefaultRestoreDeltaValue = 0,
                        DefaultRestorePeriod = 0
                    },

                    new ResourceModel(26, "additionalBombsForAds")
                    {
                        DefaultMaxValue = 5,
                        DefaultRestoreDeltaValue = 0,
                        DefaultRestorePeriod = 0
                    }
            };

            // Covers the three states of the entry: present with a list (the new models are
            // appended), present but null (the new list becomes the entry), or absent (the new
            // list is added under the type key).
            if (models.ContainsKey(typeof(ResourceModel)))
            {
                if (models[typeof(ResourceModel)] != null)
                {
                    models[typeof(ResourceModel)].AddRange(addResourceModels);
                }
                else
                {
                    models[typeof(ResourceModel)] = addResourceModels;
                }
            }
            else
            {
                models.Add(typeof(ResourceModel), addResourceModels);
            }
        }

        /// <summary>
        /// Объединяет модели в обощенном списке
        /// </summary>
        public override void LinkModels()
        {
            // Holds the lock on models for the whole relinking, so code that also locks models
            // waits until all links and shortcuts are rebuilt.
            lock (models)
            {
                base.LinkModels();

                // Modification lists are cleared first because the two modification link steps
                // below only append. Without this, a second LinkModels call would attach each
                // modification twice.
                FlushLevelModModifications();

                // Order matters: the win-modification step reads lvl.Episode and
                // Episode.PreviousEpisode, and the main-season search reads PrevLvl and
                // Episode.Season, so those links must be set first. Each link step assigns only
                // when the target id is found and leaves the field as it was otherwise.
                linkLvlsAndPrevLvls();
                linkLvlAndEpisodes();

                linkEpisodesAndSeasons();
                linkEpisodesAndPrevEpisodes();
                linkEpisodesAndProducts();

                linkSeasonsAndEpisodes();
                linkLvlAndWinModification();
                linkLvlAndStartModification();

                //ADAPTIVITY INGAME
                linkInGameSelectorAndLvls();

                // MainSeason is the first season in list order with IsMain set; it is null when no
                // season has it.
                SeasonModel mainSeason = null;
                List<GEModel> seasonModels = getModels(typeof(SeasonModel));
                for (int i = 0; i < seasonModels.Count; i++)
                {
                    SeasonModel season = seasonModels[i] as SeasonModel;
                    if (!season.IsMain)
                    {
                        continue;
                    }

                    mainSeason = season;
                    break;
                }

                MainSeason = mainSeason;

                if (MainSeason != null)
                {
                    List<GEModel> lvlModels = getModels(typeof(LvlModel));

                    foreach (GEModel lvlModel in lvlModels)
                    {
                        LvlModel lvl = ((LvlModel)lvlModel);

                        // Levels with no linked episode, or whose episode is not in the main
                        // season, are skipped.
                        if (lvl.Episode == null || lvl.Episode.Season != MainSeason)
                        {
                            continue;
                        }

                        // The first main-season level without a previous level ends the search;
                        // any later root level in the same season is ignored.
                        if (lvl.PrevLvl == null)
                        {
                            firstLvl = lvl;
                            break;
                        }
                    }
                }

                // Shortcuts are looked up by name; a missing name, or a model that is not a
                // ResourceModel, leaves the shortcut null.
                RumResource = getModelByName(typeof(ResourceModel), "rum") as ResourceModel;
                CoinResource = getModelByName(typeof(ResourceModel), CoinResourceName) as ResourceModel;
                GoldResource = getModelByName(typeof(ResourceModel), GoldResourceName) as ResourceModel;
                LifeResource = getModelByName(typeof(ResourceModel), "life") as ResourceModel;
                BonusLvlAccessResource = getModelByName(typeof(ResourceModel), "accessToBonusLevel") as ResourceModel;
                FreeSpinOfFortuneWheelResource = getModelByName(typeof(ResourceModel), "wheelSpin") as ResourceModel;
                AdditionalMovesResource = getModelByName(typeof(ResourceModel), "additionalMoves") as ResourceModel;
                AdditionalMovesForAdsResource = getModelByName(typeof(ResourceModel), "additionalMovesForAds") as ResourceModel;
                BoostRndColorBombResource = getModelByName(typeof(ResourceModel), "boostRndColorBomb") as ResourceModel;
                BoostWaveResource = getModelByName(typeof(ResourceModel), "boostWave") as ResourceModel;
                OpenedChestsResource = getModelByName(typeof(ResourceModel), "chest") as ResourceModel;

                // Only six shortcuts go into ResourceModels; additional moves, the boosts, chests
                // and ads moves are reachable only through their own properties.
                ResourceModels = new Dictionary<ModelManagerResources, ResourceModel>
                {
                    {ModelManagerResources.GoldResource, GoldResource},
                    {ModelManagerResources.LifeResource, LifeResource},
                    {ModelManagerResources.BonusLvlAccessResource, BonusLvlAccessResource},
                    {ModelManagerResources.FreeSpinOfFortuneWheelResource, FreeSpinOfFortuneWheelResource},
                    {ModelManagerResources.RumResource, RumResource},
                    {ModelManagerResources.CoinResource, CoinResource},
                };
            }
        }

        /// <summary>
        /// After the base reset, clears the selected season, the first level and the listed
        /// resource shortcuts; the next LinkModels call sets them again.
        /// </summary>
        public override void resetGEModels()
        {
            base.resetGEModels();

            MainSeason = null;
            firstLvl = null;

            RumResource = null;
            CoinResource = null;
            LifeResource = null;
            BonusLvlAccessResource = null;
            FreeSpinOfFortuneWheelResource = null;
            AdditionalMovesResource = null;
            BoostRndColorBombResource = null;
            BoostWaveResource = null;
        }

        /// <summary>
        /// Points each level at the level whose id is its PrevLvlId. GetNextLvls scans these back
        /// links to find successors.
        /// </summary>
        private void linkLvlsAndPrevLvls()
        {
            List<GEModel> lvlModels = getModels(typeof(LvlModel));
            for (int i = 0; i < lvlModels.Count; i++)
            {
                LvlModel lvl = lvlModels[i] as LvlModel;
                LvlModel prevLvl = getModelById(typeof(LvlModel), lvl.PrevLvlId) as LvlModel;
                if (prevLvl != null)
                {
                    lvl.PrevLvl = prevLvl;
                }
            }
        }

        /// <summary>
        /// Joins each level to its episode by EpisodeId. A level whose episode is not found keeps
        /// its current Episode, which may be null.
        /// </summary>
        private void linkLvlAndEpisodes()
        {
            List<GEModel> lvlModels = getModels(typeof(LvlModel));
            for (int i = 0; i < lvlModels.Count; i++)
            {
                LvlModel lvl = lvlModels[i] as LvlModel;
                EpisodeModel episode = getModelById(typeof(EpisodeModel), lvl.EpisodeId) as EpisodeModel;
                if (episode != null)
                {
                    lvl.Episode = episode;
                }
            }
        }

        /// <summary>
        /// Joins episodes to seasons by SeasonId. The main-season level filter and
        /// GetSeasonEpisodes rely on this link.
        /// </summary>
        private void linkEpisodesAndSeasons()
        {
            List<GEModel> episodeModels = getModels(typeof(EpisodeModel));
            for (int i = 0; i < episodeModels.Count; i++)
            {
                EpisodeModel episode = episodeModels[i] as EpisodeModel;
                SeasonModel season = getModelById(typeof(SeasonModel), episode.SeasonId) as SeasonModel;
                if (season != null)
                {
                    episode.Season = season;
                }
            }
        }

        /// <summary>
        /// Sets PreviousEpisode, which GetSortedSeasonEpisodes follows and the win-modification
        /// step uses to spot an episode with no predecessor.
        /// </summary>
        private void linkEpisodesAndPrevEpisodes()
        {
            List<GEModel> episodeModels = getModels(typeof(EpisodeModel));
            for (int i = 0; i < episodeModels.Count; i++)
            {
                EpisodeModel episode = episodeModels[i] as EpisodeModel;
                EpisodeModel prevEpisode = getModelById(typeof(EpisodeModel), episode.PreviousEpisodeId) as EpisodeModel;
                if (prevEpisode != null)
                {
                    episode.PreviousEpisode = prevEpisode;
                }
            }
        }

        /// <summary>
        /// A ProductId of -1 selects the shared product named EpisodeUnlockingProductName instead
        /// of doing an id lookup; any other id is looked up directly. Example: two episodes with
        /// ProductId -1 both get the same ProductModel instance.
        /// </summary>
        private void linkEpisodesAndProducts()
        {
            var episodeModels = getModels(typeof(EpisodeModel));
            for (var i = 0; i < episodeModels.Count; i++)
            {
                var episode = episodeModels[i] as EpisodeModel;
                if (episode.ProductId == -1)
                {
                    var episodeUnlockingProduct = getModelByName(typeof(ProductModel), EpisodeUnlockingProductName) as ProductModel;
                    if (episodeUnlockingProduct != null)
                    {
                        episode.Product = episodeUnlockingProduct;
                    }
                    continue;
                }
                var product = getModelById(typeof(ProductModel), episode.ProductId) as ProductModel;
                if (product != null)
                {
                    episode.Product = product;
                }
            }
        }

        /// <summary>
        /// Links each season to the episode given by its EpisodeId, leaving it unchanged when no
        /// such episode exists.
        /// </summary>
        private void linkSeasonsAndEpisodes()
        {
            List<GEModel> seasonModels = getModels(typeof(SeasonModel));
            for (int i = 0; i < seasonModels.Count; i++)
            {
                SeasonModel season = seasonModels[i] as SeasonModel;
                EpisodeModel firstEpisode = getModelById(typeof(EpisodeModel), season.EpisodeId) as EpisodeModel;
                if (firstEpisode != null)
                {
                    season.Episode = firstEpisode;
                }
            }
        }

        /// <summary>
        /// Fills each level's WinModifications from the link models. It skips links that are
        /// Removed or Hidden, and links whose level or modification id matches no model.
        /// </summary>
        private void linkLvlAndWinModification()
        {
            List<GEModel> links = getModels(typeof(WinLvlModificationLinkModel));
            List<GEModel> modelForRemovingComponent = new List<GEModel>();
            for (int i = 0; i < links.Count; i++)
            {
                WinLvlModificationLinkModel link = links[i] as WinLvlModificationLinkModel;
                if (link.status == GEModel.GEMStatus.Removed
                    || link.status == GEModel.GEMStatus.Hidden)
                {
                    continue;
                }
                LvlModel lvl = getModelById(typeof(LvlModel), link.Lvl) as LvlModel;
                if (lvl == null)
                {
                    continue;
                }
                UDModification modification =
                    getModelById(typeof(UDModification), link.Modification) as UDModification;
                if (modification == null)
                {
                    continue;
                }
                // A linked level with no episode gets no modification and is collected once per
                // such link; the collected levels are marked for removal after the loop has
                // finished.
                if (lvl.Episode == null)
                {
                    modelForRemovingComponent.Add(lvl);
                    continue;
                }
                // In an episode that has no previous episode, modifications whose name contains
                // _rum_ are not attached; in other episodes they are.
                if (lvl.Episode.PreviousEpisode == null && modification.Name.Contains("_rum_"))
                {
                    continue;
                }
                // The list is created only when needed, so a level with no accepted links keeps
                // WinModifications null after FlushLevelModModifications.
                if (lvl.WinModifications == null)
                {
                    lvl.WinModifications = new List<UDModification>();
                }
                lvl.WinModifications.Add(modification);
            }

            foreach (var modelForRemoving in modelForRemovingComponent)
                MarkModelForRemoving(modelForRemoving);
        }

        /// <summary>
        /// Works like the win-modification step but without the episode checks, so start
        /// modifications attach to levels with or without an episode.
        /// </summary>
        private void linkLvlAndStartModification()
        {
            List<GEModel> links = getModels(typeof(StartLvlModificationLinkModel));
            for (int i = 0; i < links.Count; i++)
            {
                StartLvlModificationLinkModel link = links[i] as StartLvlModificationLinkModel;
                if (link.status == GEModel.GEMStatus.Removed
                    || link.status == GEModel.GEMStatus.Hidden)
                {
                    continue;
                }
                LvlModel lvl = getModelById(typeof(LvlModel), link.Lvl) as LvlModel;
                if (lvl == null)
                {
                    continue;
                }
                UDModification modification =
                    getModelById(typeof(UDModification), link.Modification) as UDModification;
                if (modification == null)
                {
                    continue;
                }
                if (lvl.StartModifications == null)
                {
                    lvl.StartModifications = new List<UDModification>();
                }
                lvl.StartModifications.Add(modification);
            }
        }

        /// <summary>
        /// Ищет следующий уровень
        /// </summary>
        public virtual LvlModel FindNextLvl(LvlModel currentLvl)
        {
            // Takes the first non-bonus successor in model list order. Returns null when there is
            // no successor or every successor is a bonus level. Passing null searches among levels
            // with no PrevLvl.
            List<LvlModel> nextLvls = GetNextLvls(currentLvl);
            foreach (LvlModel lvl in nextLvls)
            {
                if (!lvl.IsBonus)
                {
                    return lvl;
                }
            }

            return null;
        }

        //ADAPTIVITY INGAME
        public void linkInGameSelectorAndLvls()
        {
            // Resolves each selector's LevelId to its LvlModel. A selector whose level is not
            // found keeps its previous Level.
            List<GEModel> inGameSelectorList = getModels(typeof(InGameSelectorModel));
            foreach (GEModel groupObject in inGameSelectorList)
            {
                InGameSelectorModel selector = groupObject as InGameSelectorModel;                
                LvlModel levelModel = getModelById(typeof(LvlModel), selector.LevelId) as LvlModel;
                if (levelModel != null)
                {
                    selector.Level = levelModel;
                }
            }
        }

        /// <summary>
        /// Resets both modification lists on every level so the link steps in LinkModels rebuild
        /// them from scratch.
        /// </summary>
        private void FlushLevelModModifications()
        {
            var models = getModels(typeof(LvlModel));
            foreach (var geModel in models)
            {
                var lvl = geModel as LvlModel;
                lvl.WinModifications = null;
                lvl.StartModifications = null;
            }
        }

        /// <summary>
        /// удобный метод для доступа к конкретному уровню индексу
        /// </summary>
        public virtual LvlModel GetLevelByNumber(int number)
        {
            // Levels are found by name, so number 12 matches the level named "12". The result is
            // null when none matches or the model is not a LvlModel.
            GEModel model = getModelByName(typeof(LvlModel), number.ToString());
            return model as LvlModel;
        }

        /// <summary>
        /// Возвращает список эпизодов в сезоне
        /// </summary>
        public List<EpisodeModel> GetSeasonEpisodes(SeasonModel season)
        {
            // Collects, in model list order, the episodes whose Season is linked and Equal to
            // season; episodes with no linked season are skipped.
            List<EpisodeModel> episodes = new List<EpisodeModel>();

            List<GEModel> episodeModels = getModels(typeof(EpisodeModel));
            for (int i = 0; i < episodeModels.Count; i++)
            {
                EpisodeModel episode = episodeModels[i] as EpisodeModel;
                if (episode.Season != null && episode.Season.Equal(season))
                {
                    episodes.Add(episode);
                }
            }
            return episodes;
        }

        /// <summary>
        /// Возвращает список эпизодов в сезоне в порядке промежуточного прохождения.
        /// </summary>
        public List<EpisodeModel> GetSortedSeasonEpisodes(SeasonModel season)
        {
            // Builds the play order by following PreviousEpisode links. It first takes an episode
            // with no previous episode, then repeatedly the first remaining one whose
            // PreviousEpisode is the one just added, and stops when none matches. Example: A (no
            // previous), B after A and C after B give A, B, C. An episode whose predecessor is in
            // another season is left out, and so is a second episode after the same predecessor.
            List<EpisodeModel> episodes = new List<EpisodeModel>();
            List<EpisodeModel> incomleteEpisodes = new List<EpisodeModel>(GetSeasonEpisodes(season));
            EpisodeModel completedEpisode = null;
            while (incomleteEpisodes.Count > 0)
            {
                EpisodeModel incompleteEpisode = null;
                for (int i = 0; i < incomleteEpisodes.Count; i++)
                {
                    EpisodeModel ep = incomleteEpisodes[i];
                    // This is a reference comparison. With completedEpisode null on the first
                    // pass, it selects an episode whose PreviousEpisode is null.
                    if (ep.PreviousEpisode != completedEpisode)
                    {
                        continue;
                    }
                    incompleteEpisode = ep;
                    break;
                }

                if (incompleteEpisode != null)
                {
                    episodes.Add(incompleteEpisode);
                    incomleteEpisodes.Remove(incompleteEpisode);
                    completedEpisode = incompleteEpisode;
                    continue;
                }

                break;
            }
            return episodes;
        }

        /// <summary>
        /// Возвращает набор lvlModels, следующих за lvl (или указанного первым lvl, если lvl == null)
        /// </summary>
        public virtual List<LvlModel> GetNextLvls(LvlModel lvl)
        {
            List<LvlModel> nextLvls = new List<LvlModel>();
            List<GEModel> lvlModels = getModels(typeof(LvlModel));
            for (int i = 0; i < lvlModels.Count; i++)
            {
                LvlModel item = lvlModels[i] as LvlModel;
				// Static object.Equals treats two nulls as equal, so a null lvl matches every
				// level without a PrevLvl. Otherwise it uses reference identity or an overridden
				// Equals.
				if (Equals(item.PrevLvl, lvl))
				{
					nextLvls.Add(item);
				}
            }
            return nextLvls;
        }

        public void loadLvlInGameData(LvlModel lvl, Action<LvlModel, InGameSelectorModel> cb)
        {
            // Builds a new provider on every call. The level's InGame is replaced only when data
            // arrives, but cb runs in both cases, so callers may find lvl.InGame still null or
            // holding earlier data.
            GetInGameModelProvider().LoadInGame(lvl, delegate (InGameModel inGame, InGameSelectorModel selector) 
            {
                if (inGame != null)
                {
                    lvl.InGame = inGame;
                }

                if (cb != null)
                {
                    cb(lvl, selector);
                }
            });
        }

        //ADAPTIVITY INGAME
        public InGameModelProvider GetInGameModelProvider()
        {
            // Passes selectorInGameModelProvider, the current UserProfileController singleton and
            // true. The provider is not cached, so each call gets a new instance.
            return new InGameModelProvider(this, selectorInGameModelProvider, true, Singleton<UserProfileController>.Instance);
        }

        /// <summary>
        /// Инициализация объекта
        /// </summary>
        public virtual void init(string[] startGEModelTypeNames, bool isBuildModelsMap, string _wheelOfFortuneBonusName, bool IsEnabledInGameFixes, bool isAddVirtualResources)
        {
            // The options are stored before base.init() so they are in place for whatever loading
            // it starts; onLoadComplete reads isAddVirtualResources.
            this.startGEModelTypeNames = startGEModelTypeNames;
            this.isBuildModelsMap = isBuildModelsMap;
            this.IsEnabledInGameFixes = IsEnabledInGameFixes;
            this.isAddVirtualResources = isAddVirtualResources;

            // init абстрактного предка
            base.init();
        }
    }
}

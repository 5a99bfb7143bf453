/*
 * Creates seasons, episodes and levels in an editor model manager, tracking the current season,
 * the current episode and the last non-bonus level so new models chain onto them. The constructor
 * derives the last episode of a given season and the last non-bonus level from it, or from the
 * previous episode when it has none. Each new model is registered with the manager immediately.
 * Level numbering continues from LastNotBonusLvl, and AddEpisode leaves it unchanged, so levels
 * keep counting across episodes made by one builder.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.TypeUtils;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockGenerator;
using UnityEngine;

namespace Match3Editor {
    public class SeasonBuilder {
        readonly EditorJBGEModelManager modelManager;
        readonly int levelsInEpisode;

        public SeasonBuilder(EditorJBGEModelManager modelManager, int levelsInEpisode, SeasonModel season = null) {
            this.modelManager = modelManager;
            this.levelsInEpisode = levelsInEpisode;
            CurrentSeason = season;
            CalcLastEpisode();
            CalcLastNotBonusLvl();
        }

        public SeasonModel CurrentSeason { get; private set; }
        public EpisodeModel CurrentEpisode { get; private set; }
        public LvlModel LastNotBonusLvl { get; private set; }

        /// <summary>
        /// Creates a season only when none is current; otherwise it logs an error and returns the
        /// existing season. A new season resets the episode and last level, so the next non-bonus
        /// level gets number 1.
        /// </summary>
        public SeasonModel CreateSeason(EpisodeModel requiredEpisode = null) {
            if (CurrentSeason != null) {
                Debug.LogError($"CurrentSeason != null");
            } else {
                CurrentSeason = InstantiateSeason(requiredEpisode);
                modelManager.AddModel(typeof(SeasonModel), CurrentSeason);
                CurrentEpisode = null;
                LastNotBonusLvl = null;
            }

            return CurrentSeason;
        }

        /// <summary>
        /// The new episode links to the last sorted episode of the current season and becomes
        /// CurrentEpisode for the following AddLvl calls.
        /// </summary>
        public EpisodeModel AddEpisode() {
            var episode = InstantiateEpisode();
            modelManager.AddModel(typeof(EpisodeModel), episode);
            CurrentEpisode = episode;
            return CurrentEpisode;
        }

        /// <summary>
        /// The loop runs to levelsInEpisode but skips the final index, so exactly levelsInEpisode
        /// levels are added, all with isBonus false.
        /// </summary>
        public List<LvlModel> AddLvls(Action<LvlModel> onLvlAction = null) {
            var lvls = new List<LvlModel>();
            for (int i = 0; i <= levelsInEpisode; i++) {
                if (i == levelsInEpisode) continue;
                var model = AddLvl(i == levelsInEpisode);
                lvls.Add(model);
                if (onLvlAction != null) onLvlAction(model);
            }

            return lvls;
        }

        public LvlModel AddLvl(bool isBonus) {
            LvlModel prevLvl = null;
            if (isBonus) {
                // A bonus level chains to the last non-bonus level of the previous episode, or to
                // none when that tree is null or empty.
                var tree = modelManager.CalcEpisodeTreeWithoutBonusLvls(CurrentEpisode.PreviousEpisode);
                prevLvl = tree != null && tree.Count > 0 ? tree[tree.Count - 1] : null;
            } else {
                prevLvl = LastNotBonusLvl;
            }

            var num = 0;
            // Non-bonus: with a last level whose calcLvlNumber is 4, num is 6, the title is "6"
            // and the name index is 5; with no last level, num is 1. Bonus: an episode number of 4
            // gives num 5.
            if (isBonus) {
                num = CurrentEpisode.CalcEpisodeNumber() + 1;
            } else {
                num = LastNotBonusLvl != null ? LastNotBonusLvl.calcLvlNumber() + 2 : 1;
            }

            // Bonus titles cycle through three names: num 5 gives (4 % 3) + 1 = 2, so "fish2".
            var title = isBonus ? $"fish{(num - 1) % 3 + 1}" : $"{num}";
            var id = string.Empty;
            if (isBonus) {
                id = modelManager.GetNewBonusLevelName(CurrentEpisode, num - 1);
            } else {
                id = modelManager.GetNewLevelName(CurrentEpisode, num - 1);
            }

            // Only bonus levels get 30 stars and a cooldown of 14400; other levels get 0 for both.
            var lvlModel = InstantiateLvl(id, title, isBonus, isBonus ? 30 : 0, isBonus ? 14400 : 0, CurrentEpisode, prevLvl);
            modelManager.AddModel(typeof(LvlModel), lvlModel);
            // Bonus levels are left out so they do not advance the main numbering.
            if (!isBonus) LastNotBonusLvl = lvlModel;

            return lvlModel;
        }

        void CalcLastEpisode() {
            if (CurrentSeason != null) {
                var episodes = modelManager.GetSortedSeasonEpisodes(CurrentSeason);
                CurrentEpisode = episodes.LastOrDefaultElement() as EpisodeModel;
            } else {
                CurrentEpisode = null;
            }
        }

        /// <summary>
        /// Falls back to the previous episode when the current one has no non-bonus levels, so
        /// numbering in a fresh episode continues from the previous one.
        /// </summary>
        void CalcLastNotBonusLvl() {
            if (CurrentEpisode != null) {
                var tree = modelManager.CalcEpisodeTreeWithoutBonusLvls(CurrentEpisode);
                if (tree.Count > 0) {
                    LastNotBonusLvl = tree.LastOrDefaultElement() as LvlModel;
                } else {
                    if (CurrentEpisode.PreviousEpisode != null) {
                        LastNotBonusLvl =
                            modelManager.CalcEpisodeTreeWithoutBonusLvls(CurrentEpisode.PreviousEpisode)
                                .LastOrDefaultElement() as LvlModel;
                    } else {
                        LastNotBonusLvl = null;
                    }
                }
            } else {
                LastNotBonusLvl = null;
            }
        }

        SeasonModel InstantiateSeason(EpisodeModel requiredEpisode) {
            var id = modelManager.GetNewModelId(typeof(SeasonModel));
            var name = modelManager.GetNewSeasonName(false);
            var model = new SeasonModel(id, name) {
                IsMain = false,
                IsActive = false,
                Episode = requiredEpisode
            };
            return model;
        }

        /// <summary>
        /// The existing episode count is passed to name generation, so the new name follows the
        /// current number of episodes.
        /// </summary>
        EpisodeModel InstantiateEpisode() {
            var id = modelManager.GetNewModelId(typeof(EpisodeModel));
            var eps = modelManager.GetSortedSeasonEpisodes(CurrentSeason);
            var episodeCount = eps.Count;
            var prevEpisode = eps.LastOrDefaultElement();
            var name = modelManager.GetNewEpisodeName(CurrentSeason, episodeCount);
            var model = new EpisodeModel(id, name) {
                Season = CurrentSeason,
                PreviousEpisode = prevEpisode as EpisodeModel,
                Product = null
            };
            return model;
        }

        LvlModel InstantiateLvl(string name, string title, bool isBonus, int stars, int cooldown, EpisodeModel episode,
            LvlModel prevLvl) {
            var id = modelManager.GetNewModelId(typeof(LvlModel));

            // Every new level starts with three score thresholds of 50000, 100000 and 150000.
            var winConditionModels = new List<WinConditionModel>();
            var one = new ScoreWinConditionModel();
            one.Type = EditorMaps.WinConditionModelTypesInverted[typeof(ScoreWinConditionModel)];
            one.TargetScore = 50000;
            winConditionModels.Add(one);
            var two = new ScoreWinConditionModel();
            two.Type = EditorMaps.WinConditionModelTypesInverted[typeof(ScoreWinConditionModel)];
            two.TargetScore = 100000;
            winConditionModels.Add(two);
            var three = new ScoreWinConditionModel();
            three.Type = EditorMaps.WinConditionModelTypesInverted[typeof(ScoreWinConditionModel)];
            three.TargetScore = 150000;
            winConditionModels.Add(three);

            // The in-game part starts as an empty 8 by 8 grid with empty banks and generation
            // rules.
            var model = new LvlModel(id, name) {
                Title = title,
                IsBonus = isBonus,
                Stars = stars,
                Cooldown = cooldown,
                Episode = episode,
                PrevLvl = prevLvl,
                InGame=new InGameModel{
                    ApiVersion="2.0",
                    GridWidth = 8,
                    GridHeight = 8,
                    CellPositionModels = new List<CellPositionModel>(),
                    CellBank = new List<CellModel>(),
                    BlockBank = new List<BlockModel>(),
                    GameResourceModels = new List<InGameResourceModel>(),
                    WinConditionModels = winConditionModels,
                    GenerationRulesModels = new List<GenerationRulesModel>()
                }
            };
            return model;
        }
    }
}

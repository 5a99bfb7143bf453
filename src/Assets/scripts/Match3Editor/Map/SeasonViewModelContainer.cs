/*
 * Top level of the map's selector chain. It holds the season view models, and on each season
 * selection it builds an EpisodeViewModelContainer for that season's sorted episodes and shows it
 * in the episode container view. The lvl views are passed on so that episode selection can build
 * the lvl selector. SelectedSeason, SelectedEpisode and SelectedLvl read down this chain and
 * return null at the first level where nothing is selected. New seasons come from a SeasonBuilder,
 * and deleting a season marks it, its episodes and their lvls Removed.
 */
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.Scripts.Match3Editor.Map.Episode;
using Assets.Scripts.Match3Editor.Map.Lvl;
using System.Collections.Generic;
using System.Linq;
using Match3Editor;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class SeasonViewModelContainer : ViewModelContainer {
        /// <summary>
        /// The detail views and lvlContainerView may be null, as LvlView and SeasonView pass them.
        /// episodeContainerView receives every new episode selector.
        /// </summary>
        public SeasonViewModelContainer(EpisodeViewModelContainerView episodeContainerView, EpisodeView episodeView, LvlViewModelContainerView lvlContainerView, LvlView lvlView, List<SeasonModel> seasons, SeasonView view)
           : base(seasons.Cast<GEModel>().ToList(), view) {
            this.episodeContainerView = episodeContainerView;
            this.episodeView = episodeView;
            this.lvlContainerView = lvlContainerView;
            this.lvlView = lvlView;
        }

        private readonly EpisodeViewModelContainerView episodeContainerView;
        private readonly EpisodeView episodeView;
        private readonly LvlViewModelContainerView lvlContainerView;
        private readonly LvlView lvlView;

        public EpisodeViewModelContainer EpisodeSelector { get; private set; }
        public SeasonViewModel SelectedSeason {
            get {
                return SelectedViewModel != null ? SelectedViewModel as SeasonViewModel : null;
            }
        }
        public EpisodeViewModel SelectedEpisode {
            get {
                return EpisodeSelector != null ? EpisodeSelector.SelectedEpisode : null;
            }
        }
        public LvlViewModel SelectedLvl {
            get {
                return EpisodeSelector != null ? EpisodeSelector.SelectedLvl : null;
            }
        }

        protected override ViewModel InstantiateViewModel(GEModel model = null) {
            SeasonModel m = null;
            if (model != null) {
                m = model as SeasonModel;
            } else {
                // Unlike the episode container's builder, this one gets no season; CreateSeason
                // produces the new season itself.
                var builder = new SeasonBuilder(modelManager, EditorJBGEModelManager.LevelsInEpisode);
                m = builder.CreateSeason();
            }
            return new SeasonViewModel(m);
        }

        protected override void OnCreateViewModel(ViewModel createdViewModel) {
        }

        protected override void OnDeleteViewModel(ViewModel deletedViewModel) {
            // Removal cascades downward: each episode's lvls are marked first, then the episode,
            // and the season last. This method only changes statuses and removes nothing from the
            // manager's lists.
            var episodes = modelManager.GetSeasonEpisodes(deletedViewModel.Model as SeasonModel);
            foreach (var episode in episodes) {
                var lvls = modelManager.GetNotSortedEpisodeLvls(episode);
                foreach (var lvl in lvls) {
                    lvl.status = GEModel.GEMStatus.Removed;
                }
                episode.status = GEModel.GEMStatus.Removed;
            }
            deletedViewModel.Model.status = GEModel.GEMStatus.Removed;
        }

        protected override void SetSelectedViewModel(ViewModel vm) {
            base.SetSelectedViewModel(vm);

            if (vm != null) {
                // Episodes are passed in sorted order, and the popup lists them in that same
                // order.
                EpisodeSelector = new EpisodeViewModelContainer(lvlContainerView, lvlView, vm.Model as SeasonModel, modelManager.GetSortedSeasonEpisodes(vm.Model as SeasonModel), episodeView);
                episodeContainerView.SetViewModelContainer(EpisodeSelector);
            } else {
                // Passing null to the container view empties the episode popup and hides its
                // detail object.
                episodeContainerView.SetViewModelContainer(null);
                EpisodeSelector = null;
            }
        }
    }
}

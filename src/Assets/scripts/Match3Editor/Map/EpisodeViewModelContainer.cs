/*
 * Holds the selectable episode view models of one season. Whenever an episode is selected, it
 * builds a nested LvlViewModelContainer over that episode's lvl forest and hands it to the lvl
 * container view. New episodes are created through a SeasonBuilder bound to the stored season.
 * Deleting an episode marks it and its lvls Removed instead of dropping them from the model
 * manager. SelectedLvl reads through the nested selector, so it stays null until an episode is
 * selected.
 */
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.Scripts.Match3Editor.Map.Episode;
using Assets.Scripts.Match3Editor.Map.Lvl;
using System.Collections.Generic;
using System.Linq;
using Match3Editor;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class EpisodeViewModelContainer : ViewModelContainer {
        /// <summary>
        /// The base constructor runs before these fields are assigned. Its InstantiateViewModel
        /// calls always pass a non-null model, so they never reach the builder path that reads
        /// seasonModel.
        /// </summary>
        public EpisodeViewModelContainer(LvlViewModelContainerView lvlContainerView, LvlView lvlView, SeasonModel season, List<EpisodeModel> episodes, EpisodeView view)
            : base(episodes.Cast<GEModel>().ToList(), view) {
            this.lvlContainerView = lvlContainerView;
            this.lvlView = lvlView;
            seasonModel = season;
        }
        private readonly LvlViewModelContainerView lvlContainerView;
        private readonly LvlView lvlView;
        private readonly SeasonModel seasonModel;

        public LvlViewModelContainer LvlSelector { get; private set; }
        public EpisodeViewModel SelectedEpisode {
            get {
                return SelectedViewModel != null ? SelectedViewModel as EpisodeViewModel : null;
            }
        }
        public LvlViewModel SelectedLvl {
            get {
                return LvlSelector != null ? LvlSelector.SelectedLvl : null;
            }
        }

        protected override ViewModel InstantiateViewModel(GEModel model = null) {
            EpisodeModel m = null;
            if (model != null) {
                m = model as EpisodeModel;
            } else {
                // A null model means the user asked for a new episode. The builder adds it to
                // seasonModel, and AddLvls then fills it on the same builder instance.
                var builder = new SeasonBuilder(modelManager, 15, seasonModel);
                m = builder.AddEpisode();
                builder.AddLvls();
            }
            return new EpisodeViewModel(m);
        }

        protected override void OnCreateViewModel(ViewModel createdViewModel) {
        }

        protected override void OnDeleteViewModel(ViewModel deletedViewModel) {
            // The unsorted list is enough because every lvl is marked Removed regardless of order.
            // The episode itself is marked last.
            var lvls = modelManager.GetNotSortedEpisodeLvls(deletedViewModel.Model as EpisodeModel);
            foreach (var lvl in lvls) {
                lvl.status = GEModel.GEMStatus.Removed;
            }
            deletedViewModel.Model.status = GEModel.GEMStatus.Removed;
        }

        protected override void SetSelectedViewModel(ViewModel vm) {
            base.SetSelectedViewModel(vm);
            // Without a lvl container view there is nowhere to show a nested selector, so
            // LvlSelector keeps its previous value.
            if (lvlContainerView == null) {
                return;
            }
            if (vm != null) {
                // A new LvlViewModelContainer is built on every selection change, so lvl selection
                // is not kept when switching between episodes.
                LvlSelector = new LvlViewModelContainer(modelManager.CalcEpisodeLvlForest(vm.Model as EpisodeModel), lvlView);
                lvlContainerView.SetViewModelContainer(LvlSelector);
            } else {
                lvlContainerView.SetViewModelContainer(null);
                LvlSelector = null;
            }
        }
    }
}

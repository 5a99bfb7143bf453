/*
 * Shows one season's active and main flags and manages the season's required-episode link. Each
 * time a season view model is set, it builds its own season → episode selector over the whole
 * season forest, shows it in its two container views, and preselects the currently linked episode
 * if there is one. saveRequiredEpisodeLink writes the chosen episode back.
 * deleteRequiredEpisodeLink clears the link and rebuilds the selector.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class SeasonView : View {
        public UIToggle _isActiveToggle;
        public UIToggle _isMainToggle;

        public SeasonViewModelContainerView _seasonContainerView;
        public EpisodeViewModelContainerView _episodeContainerView;
        
        private SeasonViewModelContainer seasonSelector;

        // View

        private SeasonViewModel seasonVm {
            get {
                return viewModel != null ? viewModel as SeasonViewModel : null;
            }
        }

        public override void SetViewModel(ViewModel vm) {
            base.SetViewModel(vm);
            UpdateRequiredEpisodeSelector();
        }

        protected override void UpdateView() {
            base.UpdateView();
            if (_isActiveToggle != null) {
                _isActiveToggle.value = seasonVm != null ? seasonVm.IsActive : false;
            }
            if (_isMainToggle != null) {
                _isMainToggle.value = seasonVm != null ? seasonVm.IsMain : false;
            }
        }

        // Methods

        private void UpdateRequiredEpisodeSelector() {
            var modelManager = (EditorJBGEModelManager)ComponentProvider.GetProviderComponent(typeof(EditorJBGEModelManager));
            if (seasonVm != null) {
                // No detail views and no lvl container view are given, so this selector only goes
                // down as far as choosing an episode.
                seasonSelector = new SeasonViewModelContainer(_episodeContainerView, null, null, null, modelManager.CalcSeasonForest(), null);
                _seasonContainerView.SetViewModelContainer(seasonSelector);
                var seasonModel = seasonVm.Model as SeasonModel;
                // The season must be selected first, because selecting it creates EpisodeSelector,
                // which the following lines search for the linked episode.
                if (seasonModel.Episode != null) {
                    // Both lookups compare model references, not ids.
                    var seasonVM = seasonSelector.ViewModels.FirstOrDefault(aSeasonVm => aSeasonVm.Model == seasonModel.Episode.Season);
                    seasonSelector.SelectedViewModel = seasonVM;
                    var episodeVM = seasonSelector.EpisodeSelector.ViewModels.FirstOrDefault(aEpisodeVm => aEpisodeVm.Model == seasonModel.Episode);
                    seasonSelector.EpisodeSelector.SelectedViewModel = episodeVM;
                } else {
                    // With no link, the selector is left with no season chosen, so no episode list
                    // appears.
                    seasonSelector.SelectedViewModel = null;
                }
            } else {
                _seasonContainerView.SetViewModelContainer(null);
                seasonSelector = null;
            }
        }

        // UIview

        //  View
        public void onIsActiveToggleChange() {
            if (seasonVm != null) {
                seasonVm.IsActive = _isActiveToggle.value;
            }
        }

        //  RequiredEpisode
        public void onUpdateRequiredEpisodeButton() {
            UpdateRequiredEpisodeSelector();
        }

        public void deleteRequiredEpisodeLink() {
            if (seasonVm != null) {
                var seasonModel = seasonVm.Model as SeasonModel;
                // Clearing the link and rebuilding the selector also discards any unsaved choice
                // in it.
                seasonModel.Episode = null;
                UpdateRequiredEpisodeSelector();
            }
        }

        public void saveRequiredEpisodeLink() {
            if (seasonVm != null && seasonSelector != null) {
                var seasonModel = seasonVm.Model as SeasonModel;
                // Only the currently chosen episode is saved. If no episode is chosen, the link
                // becomes null, just as with deleteRequiredEpisodeLink.
                var episodeVm = seasonSelector.SelectedEpisode;
                seasonModel.Episode = episodeVm != null ? episodeVm.Model as EpisodeModel : null;
            }
        }
        
    }
}

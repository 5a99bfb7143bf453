/*
 * Edits which episode an episode follows; episodes form a chain through PreviousEpisode that can
 * cross seasons. Setting a view model rebuilds a season and episode selector and preselects the
 * current predecessor. saveRequiredEpisodeLink moves the episode to sit right after the selected
 * episode, or at the start of the selected season when no episode is chosen.
 */
using System.Linq;
using Assets.Modules.utils.singletone;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using Assets.scripts.Match3Editor.Map;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityEngine;

namespace Assets.Scripts.Match3Editor.Map.Episode
{
    public class EpisodeView : View
    {
        public SeasonViewModelContainerView _seasonContainerView;
        public EpisodeViewModelContainerView _episodeContainerView;
        
        private EpisodeViewModel episodeVm
        {
            get
            {
                // Null when no view model is set; otherwise a cast that throws if the view model
                // is of another type.
                return viewModel != null ? (EpisodeViewModel) viewModel : null;
            }
        }
        
        private SeasonViewModelContainer seasonSelector;

        public override void SetViewModel(ViewModel vm)
        {
            base.SetViewModel(vm);
            
            UpdateRequiredEpisodeSelector();
        }
        
        private void UpdateRequiredEpisodeSelector()
        {
            // Fetched from ComponentProvider, where EditorLoader registers it during loading.
            var jbModelManager = (EditorJBGEModelManager) ComponentProvider.GetProviderComponent(typeof(EditorJBGEModelManager));

            if (episodeVm != null)
            {
                // A new selector over the full season forest is built on each call, replacing the
                // earlier one.
                seasonSelector = new SeasonViewModelContainer(_episodeContainerView, null, null, null,
                    jbModelManager.CalcSeasonForest(), null);
                _seasonContainerView.SetViewModelContainer(seasonSelector);

                EpisodeModel episodeModel = (EpisodeModel) episodeVm.Model;
                bool isRequired = episodeModel.PreviousEpisode != null;
                
                if (isRequired)
                {
                    // FirstOrDefault yields null if the predecessor's season is not in the forest,
                    // which leaves no season selected.
                    var parentSeasonVmNode = seasonSelector.ViewModels.FirstOrDefault(nextSeasonVm => nextSeasonVm.Model == episodeModel.PreviousEpisode.Season);
                    seasonSelector.SelectedViewModel = parentSeasonVmNode;

                    var selectedEpisodeVm = seasonSelector.EpisodeSelector.ViewModels.FirstOrDefault(nextEpisodeVm => nextEpisodeVm.Model == episodeModel.PreviousEpisode);
                    seasonSelector.EpisodeSelector.SelectedViewModel = selectedEpisodeVm;
                }
                else
                {
                    // An episode without a predecessor starts with no season selected.
                    seasonSelector.SelectedViewModel = null;
                }
            }
            else
            {
                _seasonContainerView.SetViewModelContainer(null);
                seasonSelector = null;
            }
        }
        
        public void onUpdateRequiredEpisodeButton()
        {
            UpdateRequiredEpisodeSelector();
        }
        
        public void saveRequiredEpisodeLink()
        {
            // Does nothing without a view model, a selector or a selected season.
            if (episodeVm != null && seasonSelector != null && seasonSelector.SelectedSeason != null)
            {
                EditorJBGEModelManager jbModelManager =
                    (EditorJBGEModelManager) ComponentProvider.GetProviderComponent(typeof(EditorJBGEModelManager));

                EpisodeModel curEpisode = (EpisodeModel) episodeVm.Model;
                SeasonModel selectedSeason = (SeasonModel) seasonSelector.SelectedSeason.Model;
                
                // All four neighbours are read before any link is rewritten, so each one reflects
                // the chain as it was.
                EpisodeModel prevPrevEpisode = curEpisode.PreviousEpisode;
                EpisodeModel prevNextEpisode = jbModelManager.GetNextEpisode(curEpisode);
                EpisodeModel nextPrevEpisode = seasonSelector.SelectedEpisode != null ? (EpisodeModel) seasonSelector.SelectedEpisode.Model : null;

                EpisodeModel nextNextEpisode = null;
                if (nextPrevEpisode != null)
                {
                    nextNextEpisode = jbModelManager.GetNextEpisode(nextPrevEpisode);
                }
                else
                {
                    // With no episode chosen, the moved episode goes before the first sorted
                    // episode of the selected season and ends up with no predecessor.
                    nextNextEpisode = jbModelManager.GetSortedSeasonEpisodes(selectedSeason).FirstOrDefault();
                }

                // The episode already sits at the requested place, so the chain stays as it is.
                if (nextPrevEpisode == curEpisode || nextNextEpisode == curEpisode)
                {
                    return;
                }

                // For A<-B<-C with B moved after X, whose next is Y, these steps set C.Prev=A,
                // B.Prev=X and Y.Prev=B, giving A<-C and X<-B<-Y.
                if (prevNextEpisode != null)
                {
                    prevNextEpisode.PreviousEpisode = prevPrevEpisode;
                }

                curEpisode.PreviousEpisode = nextPrevEpisode;

                if (nextNextEpisode != null)
                {
                    nextNextEpisode.PreviousEpisode = curEpisode;
                }

                // The moved episode joins the selected season.
                curEpisode.Season = selectedSeason;
            }
        }
    }
}

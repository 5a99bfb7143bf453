/*
 * Gives the map editor two level searches, one matching level ids by prefix and one matching
 * titles by prefix. Awake gets the model manager and builds two lookups from every LvlModel: id
 * text to level, and title to all levels with that title. Nothing in this class rebuilds them
 * later. Each field change fills its popup with the matches and stores each level as that item's
 * data. Picking an item rebuilds the season view model container, then selects the level's season,
 * episode and level in that order.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.Match3Editor.Map.Episode;
using Assets.Scripts.Match3Editor.Map.Lvl;
using Assets.scripts.Match3Editor.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EpisodeView = Assets.Scripts.Match3Editor.Map.Episode.EpisodeView;
using LvlView = Assets.Scripts.Match3Editor.Map.Lvl.LvlView;
namespace Assets.Scripts.Match3Editor.Map
{
    public class QuickLvlSearcher : MonoBehaviour
    {
        QUAVATRAModelManager modelManager;

        Dictionary<string, LvlModel> lvlIdCache;
        /// <summary>
        /// Titles need not be unique, so each title keys a list of every level that has it.
        /// </summary>
        Dictionary<string, List<LvlModel>> lvlTitleCache;

        [SerializeField]
        SeasonViewModelContainerView _seasonContainerView;
        [SerializeField]
        SeasonView _seasonView;
        [SerializeField]
        EpisodeViewModelContainerView _episodeContainerView;
        [SerializeField]
        EpisodeView _episodeView;
        [SerializeField]
        LvlViewModelContainerView _lvlContainerView;
        [SerializeField]
        LvlView _lvlView;

        [SerializeField]
        UIPopupList lvlByIdPopupList;
        [SerializeField]
        UIPopupList lvlByTitlePopupList;
        private void Awake()
        {
            // This must come before UpdateLvlCache, which reads every LvlModel through this
            // manager.
            modelManager = (QUAVATRAModelManager)ComponentProvider.GetProviderComponent(typeof(QUAVATRAModelManager));
            UpdateLvlCache();
        }
        void UpdateLvlCache()
        {
            lvlIdCache = new Dictionary<string, LvlModel>();
            lvlTitleCache = new Dictionary<string, List<LvlModel>>();
            var models = modelManager.getModels(typeof(LvlModel));
            foreach (GEModel model in models) {
                var lvl = model as LvlModel;
                // A repeated id makes Dictionary.Add throw, so level ids must be unique.
                lvlIdCache.Add(lvl.Id.ToString(), lvl);
                List<LvlModel> lvlsWithSameTitle;
                if (!lvlTitleCache.TryGetValue(lvl.Title, out lvlsWithSameTitle)) {
                    lvlsWithSameTitle = new List<LvlModel>();
                    lvlTitleCache.Add(lvl.Title, lvlsWithSameTitle);
                }
                lvlsWithSameTitle.Add(lvl);
            }
        }
        public void OnLvlIdFieldChanged()
        {
            // An empty field matches every level, because every string starts with the empty
            // string; typing "12" matches ids "12", "120" and "1234".
            string inputString = UIInput.current.value;
            var lvlList = new List<LvlModel>();
            foreach (var pair in lvlIdCache) {
                if (pair.Key.StartsWith(inputString)) {
                    lvlList.Add(pair.Value);
                }
            }
            UpdateLvlPopupList(lvlList.ToArray(), lvlByIdPopupList);
        }
        public void OnLvlTitleFieldChanged()
        {
            string inputString = UIInput.current.value;
            var lvlList = new List<LvlModel>();
            foreach (var pair in lvlTitleCache) {
                if (pair.Key.StartsWith(inputString)) {
                    lvlList.AddRange(pair.Value);
                }
            }
            // Title matches are capped at the first 100 collected, so 250 matches yield items 0 to
            // 99; Mathf.Min keeps GetRange in bounds when there are fewer. Id matches have no cap.
            UpdateLvlPopupList(lvlList.GetRange(0, Mathf.Min(lvlList.Count, 100)).ToArray(), lvlByTitlePopupList);
        }
        void UpdateLvlPopupList(LvlModel[] lvls, UIPopupList lvlPopupList)
        {
            lvlPopupList.items = lvls.Select(lvl => string.Format("title:{0} id:{1} episodeName:{2}", lvl.Title, lvl.Id, lvl.Episode != null ? lvl.Episode.Name : "NULL")).ToList();
            // itemData is built from the same array in the same order as items, so each label
            // lines up with its level; OnLvlPopupListItemSelected reads it back as data.
            lvlPopupList.itemData = lvls.Cast<object>().ToList();
        }

        public void OnLvlPopupListItemSelected()
        {
            // A selection with no data attached is ignored.
            var selectedData = UIPopupList.current.data;
            if(selectedData != null) {
                var lvl = (LvlModel)selectedData;
                OpenLvl(lvl);
            }
        }
        void OpenLvl(LvlModel lvl)
        {
            // Each open builds a fresh container from the current season forest and installs it on
            // the view before any selection is made.
            var viewModelContainer = new SeasonViewModelContainer(_episodeContainerView, _episodeView, _lvlContainerView, _lvlView, modelManager.CalcSeasonForest(), _seasonView);
            _seasonContainerView.SetViewModelContainer(viewModelContainer);
            var season = lvl.Episode.Season;
            var seasonVm = viewModelContainer.ViewModels.Cast<SeasonViewModel>().FirstOrDefault(aSeasonVm => aSeasonVm.Id == season.Id);
            viewModelContainer.SelectedViewModel = seasonVm;
            var episode = lvl.Episode;
            // The episode is looked up through EpisodeSelector only after the season is selected,
            // and the level through LvlSelector only after the episode; when nothing matches,
            // FirstOrDefault's null becomes the selection.
            var episodeVm = viewModelContainer.EpisodeSelector.ViewModels.Cast<EpisodeViewModel>().FirstOrDefault(aEpisodeVm => aEpisodeVm.Id == episode.Id);
            viewModelContainer.EpisodeSelector.SelectedViewModel = episodeVm;
            var lvlVm = viewModelContainer.EpisodeSelector.LvlSelector.ViewModels.Cast<LvlViewModel>().FirstOrDefault(aLvlVm => aLvlVm.Id == lvl.Id);
            viewModelContainer.EpisodeSelector.LvlSelector.SelectedViewModel = lvlVm;
        }
    }
}

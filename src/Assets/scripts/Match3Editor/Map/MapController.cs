/*
 * Builds the map editor's root season selector from the model manager's season forest and attaches
 * it to the season container view. The episode and lvl views are passed along, so selecting a
 * season and then an episode fills each lower level in turn.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.Match3Editor.Map.Episode;
using Assets.Scripts.Match3Editor.Map.Lvl;
using System.Collections.Generic;
using Match3Editor;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class MapController : MonoBehaviour {

        public SeasonViewModelContainerView _seasonContainerView;
        public SeasonView _seasonView;

        public EpisodeViewModelContainerView _episodeContainerView;
        public EpisodeView _episodeView;

        public LvlViewModelContainerView _lvlContainerView;
        public LvlView _lvlView;

        private void Start() {
            StartCoroutine(NGUIHack());
        }

        private System.Collections.IEnumerator NGUIHack() {
            // Everything after this yield runs on the frame after Start, not during Start itself.
            yield return null;
            var modelManager = (EditorJBGEModelManager)ComponentProvider.GetProviderComponent(typeof(EditorJBGEModelManager));
            var seasonContainer = new SeasonViewModelContainer(_episodeContainerView, _episodeView, _lvlContainerView, _lvlView, modelManager.CalcSeasonForest(), _seasonView);
            _seasonContainerView.SetViewModelContainer(seasonContainer);
        }

    }
}

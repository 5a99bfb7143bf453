/*
 * Wraps an EpisodeModel in the shared ViewModel base and adds no members of its own.
 */
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class EpisodeViewModel : ViewModel {
        public EpisodeViewModel(EpisodeModel episode)
            : base(episode) {
        }
    }
}

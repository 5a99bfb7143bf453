/*
 * Exposes a SeasonModel's IsActive flag for editing and its IsMain flag for reading. Both pass
 * straight through to the wrapped model.
 */
using Assets.Scripts.GEManagerImpl.geModelManager.models;

namespace Assets.scripts.Match3Editor.Map {
    public class SeasonViewModel : ViewModel {
        public SeasonViewModel(SeasonModel season)
            : base(season) {
            seasonModel = season;
        }
        private SeasonModel seasonModel;

        public bool IsActive {
            get {
                return seasonModel.IsActive;
            }
            set {
                seasonModel.IsActive = value;
            }
        }

        public bool IsMain {
            get {
                return seasonModel.IsMain;
            }
        }
    }
}

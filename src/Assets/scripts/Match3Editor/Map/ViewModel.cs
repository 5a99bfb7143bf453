/*
 * Wraps one GEModel for the editor views and exposes its id, name and status. It turns the model's
 * status changes into ChangedEvent for bound views. Delete only raises DeleteRequestEvent and
 * leaves the actual removal to the owning ViewModelContainer.
 */
using System;

namespace Assets.scripts.Match3Editor.Map {
    public class ViewModel {
        public event Action<ViewModel> ChangedEvent;
        public event Action<ViewModel> DeleteRequestEvent;

        public ViewModel(GEModel model) {
            Model = model;
            Model.StatusChangedEvent += onStatusChanged;
        }

        public int Id {
            get {
                return Model.Id;
            }
        }

        public string Name {
            get {
                return Model.Name;
            }
            set {
                Model.Name = value;
            }
        }
        
        public GEModel.GEMStatus Status {
            get {
                return Model.status;
            }
        }

        public GEModel Model {
            get;
            private set;
        }

        // Methods

        private void onStatusChanged(GEModel sender, GEModel.GEMStatus prevStatus) {
            if(ChangedEvent != null) {
                ChangedEvent(this);
            }
        }

        public void Delete() {
            if(DeleteRequestEvent != null) {
                DeleteRequestEvent(this);
            }
        }
    }

}

/*
 * Base class for the map's detail views. It binds to one ViewModel and redraws the id, status and
 * name widgets on each ChangedEvent. It forwards name edits and delete presses to the view model.
 * Subclasses extend UpdateView for their own fields and SetViewModel for extra setup.
 */
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class View : MonoBehaviour {
        [SerializeField]
        private UILabel _idLabel;
        [SerializeField]
        private UILabel _statusLabel;
        [SerializeField]
        private UIInput _nameField;
        [SerializeField]
        private UIToggle _deletingToggle;

        protected ViewModel viewModel;

        // View

        public virtual void SetViewModel(ViewModel vm) {
            // Unsubscribing from the previous view model first stops a view model that is no
            // longer shown from redrawing this view.
            if (viewModel != null) {
                viewModel.ChangedEvent -= OnViewModelChangedEvent;
            }

            viewModel = vm;
            OnSetViewModel();

            if (viewModel != null) {
                viewModel.ChangedEvent += OnViewModelChangedEvent;
            }
        }

        // Methods

        private void OnViewModelChangedEvent(ViewModel vm) {
            UpdateView();
        }

        protected virtual void OnSetViewModel() {
            UpdateView();
        }

        protected virtual void UpdateView() {
            if (_deletingToggle != null) {
                // The delete toggle is reset on every redraw, so a checked toggle does not carry
                // over to another view model.
                _deletingToggle.value = false;
            }
            if (_idLabel != null) {
                _idLabel.text = "id:" + (viewModel != null ? viewModel.Id.ToString() : string.Empty);
            }
            if (_statusLabel != null) {
                _statusLabel.text = "status:" + (viewModel != null ? viewModel.Status.ToString() : string.Empty);
            }
            if (_nameField != null) {
                _nameField.value = viewModel != null ? viewModel.Name : string.Empty;
            }
        }

        public void onDeleteButton() {
            viewModel.Delete();
        }

        public void OnNameFieldChange() {
            if (viewModel != null) {
                viewModel.Name = _nameField.value;
            }
        }
    }
}

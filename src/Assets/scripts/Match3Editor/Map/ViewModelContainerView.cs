/*
 * Binds a popup list to a ViewModelContainer. The popup items are the container's view models
 * shown as name strings, and choosing one sets the container's selection by matching that string
 * back. Whenever the container's list or selection changes, the popup is refilled and the optional
 * detail object is shown or hidden. Three subclasses give each level its own component type, and
 * the lvl one labels items by title alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public class ViewModelContainerView : MonoBehaviour {
        public UIPopupList _popupList;
        public GameObject _view;
        /// <summary>
        /// When set, a "null" entry is appended so the user can clear the selection.
        /// </summary>
        public bool _nullElement;

        private ViewModelContainer viewModelContainer;
        private const string NullString = "null";

        // Ui Ivents

        private bool ignorePopupListSelectedItemChanged;
        public void onPopupListSelectedItemChanged() {
            if (ignorePopupListSelectedItemChanged) {
                return;
            }

            // Matching is by display string, so if two items share the same text the first one is
            // chosen. Choosing the "null" entry finds no match, logs the warning and clears the
            // selection.
            var vm = viewModelContainer.ViewModels.FirstOrDefault(aVm => string.Equals(_popupList.value, GetViewModelName(aVm)));
            if (vm == null) {
                Debug.LogWarning(string.Format("can not find view model by string! strin: {0}", _popupList.value));
            }
            
            viewModelContainer.SelectedViewModel = vm;
        }

        public void onCreateNewSeasonButton() {
            // The new item is selected right away. For a lvl container, CreateViewModel throws
            // NotSupportedException.
            var vm = viewModelContainer.CreateViewModel();
            viewModelContainer.SelectedViewModel = vm;
        }

        // Public API

        public void SetViewModelContainer(ViewModelContainer container) {
            if (viewModelContainer != null) {
                viewModelContainer.ViewModelsChangedEvent -= onViewModelsChangedEvent;
                viewModelContainer.SelectedViewModelChangedEvent -= onSelectedViewModelChangedEvent;
            }

            viewModelContainer = container;
            // Called directly so the popup and detail object reflect the new container, or are
            // emptied for null, before any event arrives.
            onViewModelsChangedEvent(viewModelContainer);

            if (viewModelContainer != null) {
                viewModelContainer.ViewModelsChangedEvent += onViewModelsChangedEvent;
                viewModelContainer.SelectedViewModelChangedEvent += onSelectedViewModelChangedEvent;
            }
        }

        // Methods

        private void onViewModelsChangedEvent(ViewModelContainer sender) {
            UpdatePopupList();
            UpdateView();
        }
        private void onSelectedViewModelChangedEvent(ViewModelContainer sender) {
            UpdatePopupList();
            UpdateView();
        }

        private void UpdatePopupList() {
            ignorePopupListSelectedItemChanged = true;
            if (viewModelContainer != null) {
                _popupList.items = viewModelContainer.ViewModels.Select(vm => GetViewModelName(vm)).ToList();
                if(_nullElement) {
                    _popupList.items.Add(NullString);
                }
                // With nothing selected the value is "null", which matches a listed entry only
                // when _nullElement is set.
                _popupList.value = viewModelContainer.SelectedViewModel != null ? GetViewModelName(viewModelContainer.SelectedViewModel) : NullString;
            } else {
                _popupList.items = new List<string>();
                _popupList.value = string.Empty;
            }
            ignorePopupListSelectedItemChanged = false;
        }

        private void UpdateView() {
            if (_view == null) {
                return;
            }

            if (viewModelContainer != null) {
                // The detail object is visible only while something is selected.
                _view.SetActive(viewModelContainer.SelectedViewModel != null);
            } else {
                _view.SetActive(false);
            }
        }

        protected virtual string GetViewModelName(ViewModel vm) {
            return string.Format("name:{0} id:{1}", vm.Name, vm.Id);
        }
    }

    public class SeasonViewModelContainerView : ViewModelContainerView { }

    public class EpisodeViewModelContainerView : ViewModelContainerView { }
    public class LvlViewModelContainerView : ViewModelContainerView {
        protected override string GetViewModelName(ViewModel vm) {
            // Lvls are labelled by title alone, without an id.
            return (vm as LvlViewModel).Title;
        }
    }
}

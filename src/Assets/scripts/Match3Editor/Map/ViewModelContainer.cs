/*
 * Base class for the season, episode and lvl selectors. It keeps an ordered list of view models
 * built from the visible models, tracks which one is selected, and pushes the selection into an
 * optional detail view. Subclasses define creation and deletion through InstantiateViewModel,
 * OnCreateViewModel and OnDeleteViewModel, and extend SetSelectedViewModel to build the next
 * level's container. Each view model's DeleteRequestEvent is routed back here, where the item is
 * deselected, dropped from the list and handed to OnDeleteViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.Match3Editor.Map {
    public abstract class ViewModelContainer {
        public event Action<ViewModelContainer> ViewModelsChangedEvent;
        public event Action<ViewModelContainer> SelectedViewModelChangedEvent;

        private List<ViewModel> viewModels;
        private ViewModel selectedViewModel;
        private readonly View view;
        protected readonly EditorJBGEModelManager modelManager;

        public ViewModelContainer(List<GEModel> models, View view) {
            this.view = view;

            modelManager = (EditorJBGEModelManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(EditorJBGEModelManager));

            // Models with Hidden or Removed status get no view model, so an item deleted earlier
            // stays out of later lists. InstantiateViewModel runs inside this constructor, before
            // any derived fields are set.
            viewModels = models
                .Where(model => model.status != GEModel.GEMStatus.Hidden && model.status != GEModel.GEMStatus.Removed)
                .Select(model => InstantiateViewModel(model)).ToList();

            viewModels.ForEach(vm => vm.DeleteRequestEvent += OnDeleteRequestEvent);
        }

        /// <summary>
        /// A new copy is built on every read, so callers cannot change the internal list.
        /// </summary>
        public List<ViewModel> ViewModels {
            get { return new List<ViewModel>(viewModels); }
        }

        public ViewModel SelectedViewModel {
            get {
                return selectedViewModel;
            }
            set {
                SetSelectedViewModel(value);
            }
        }

        protected abstract ViewModel InstantiateViewModel(GEModel model = null);

        public ViewModel CreateViewModel() {
            var vm = InstantiateViewModel();
            viewModels.Add(vm);
            vm.DeleteRequestEvent += OnDeleteRequestEvent;
            OnCreateViewModel(vm);
            if (ViewModelsChangedEvent != null) {
                ViewModelsChangedEvent(this);
            }
            return vm;
        }

        private void OnDeleteRequestEvent(ViewModel sender) {
            // Deselecting first clears the detail view and any nested selector built for the
            // deleted item.
            if (selectedViewModel == sender) {
                SelectedViewModel = null;
            }

            viewModels.Remove(sender);
            sender.DeleteRequestEvent -= OnDeleteRequestEvent;
            OnDeleteViewModel(sender);
            if (ViewModelsChangedEvent != null) {
                ViewModelsChangedEvent(this);
            }
        }

        protected virtual void SetSelectedViewModel(ViewModel vm) {
            // Reselecting the current item does nothing, so no event fires and no nested selector
            // is rebuilt.
            if (vm == selectedViewModel) {
                return;
            }

            selectedViewModel = vm;

            if (view != null) {
                view.SetViewModel(vm);
            }

            if (SelectedViewModelChangedEvent != null) {
                SelectedViewModelChangedEvent(this);
            }
        }

        protected virtual void OnCreateViewModel(ViewModel createdViewModel) {
        }

        protected virtual void OnDeleteViewModel(ViewModel deletedViewModel) {
        }
    }
}

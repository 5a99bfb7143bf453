/*
 * Edits one lvl's title, stars and cooldown through its LvlViewModel. It can also copy another
 * lvl's in-game model into this lvl, or open an in-game editor scene for it. Each time a view
 * model is set, the view rebuilds its own season → episode → lvl selector chain over the whole
 * season forest and shows it in the three container views. setInGame reads the lvl chosen in that
 * chain as the copy source. Both copying and opening may first load the in-game model through a
 * model manager callback.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using Assets.Scripts.GEManagerImpl.geModelManager.models;
using System;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Assets.Scripts.Match3Editor.Map.Lvl {
    public class LvlView : Assets.scripts.Match3Editor.Map.View {
        public UIInput _titleField;
        public UIToggle _isBonusToggle;
        public UIInput _starsField;
        public UIInput _cooldownField;

        /// <summary>
        /// These three container views show the source-lvl selector chain built in
        /// updateDstLvlInGameList.
        /// </summary>
        public scripts.Match3Editor.Map.SeasonViewModelContainerView _seasonContainerView;
        public scripts.Match3Editor.Map.EpisodeViewModelContainerView _episodeContainerView;
        public scripts.Match3Editor.Map.LvlViewModelContainerView _lvlContainerView;
        
        private scripts.Match3Editor.Map.SeasonViewModelContainer seasonSelector;

        private EditorJBGEModelManager modelManager;
        /// <summary>
        /// Set while setInGame waits for an in-game load, so repeated presses are ignored until the
        /// callback clears it.
        /// </summary>
        private bool inGameSettingLock;

        //  View
        private scripts.Match3Editor.Map.LvlViewModel lvlVm {
            get {
                return viewModel != null ? viewModel as scripts.Match3Editor.Map.LvlViewModel : null;
            }
        }

        private void Awake() {
            // updateDstLvlInGameList uses this manager, so Awake must have run before the first
            // SetViewModel call.
            modelManager = (EditorJBGEModelManager)ComponentProvider.GetProviderComponent(typeof(EditorJBGEModelManager));
        }

        protected override void UpdateView() {
            base.UpdateView();
            // Each widget is optional. With no view model, the widgets are cleared to empty text
            // or false.
            if (_titleField != null) {
                _titleField.value = lvlVm != null ? lvlVm.Title : string.Empty;
            }
            if (_isBonusToggle != null) {
                _isBonusToggle.value = lvlVm != null ? lvlVm.IsBonus : false;
            }
            if (_starsField != null) {
                _starsField.value = lvlVm != null ? lvlVm.Stars.ToString() : string.Empty;
            }
            if (_cooldownField != null) {
                _cooldownField.value = lvlVm != null ? lvlVm.Cooldown.ToString() : string.Empty;
            }
        }

        public override void SetViewModel(scripts.Match3Editor.Map.ViewModel vm) {
            base.SetViewModel(vm);
            updateDstLvlInGameList();
        }

        //  Methods
        private void updateDstLvlInGameList() {
            if (lvlVm != null) {
                // The selector gets null detail views and only the container views, so picking in
                // it fills the popups without opening any detail view. Passing _lvlContainerView
                // lets its episode level build lvl selectors.
                seasonSelector = new scripts.Match3Editor.Map.SeasonViewModelContainer(_episodeContainerView, null, _lvlContainerView, null, modelManager.CalcSeasonForest(), null);
                _seasonContainerView.SetViewModelContainer(seasonSelector);
            } else {
                _seasonContainerView.SetViewModelContainer(null);
                seasonSelector = null;
            }
        }

        private void ToInGameEditor(string inGameEditorScene) {
            var lobbyToInGamePasser = LobbyToInGamePasser.getInstance();
            lobbyToInGamePasser.Reset();
            // The target lvl is handed to the next scene through the passer instance, which is
            // reset just before.
            lobbyToInGamePasser.Targetlvl = lvlVm.Model as LvlModel;

            SceneManager.LoadScene(inGameEditorScene);
        }

        //  UIView
        public void onTitleFieldChange() {
            if (lvlVm != null) {
                lvlVm.Title = _titleField.value;
            }
        }

        public void onStarsFieldChange() {
            if (lvlVm != null) {
                // Text such as "3a" makes int.Parse throw. The exception is logged and Stars keeps
                // its old value.
                try {
                    var v = int.Parse(_starsField.value);
                    lvlVm.Stars = v;
                } catch (Exception exception) {
                    Debug.LogException(exception);
                }
            }
        }

        public void onCooldownFieldChange() {
            if (lvlVm != null) {
                // As with stars, unparsable text is logged and Cooldown keeps its old value.
                try {
                    var v = int.Parse(_cooldownField.value);
                    lvlVm.Cooldown = v;
                } catch(Exception exception) {
                    Debug.LogException(exception);
                }
            }
        }

        public void setInGame() {
            if (inGameSettingLock) {
                return;
            }

            if (lvlVm == null) {
                return;
            }

            // Copying needs a source lvl picked in the selector chain. With none picked, the call
            // does nothing.
            if (seasonSelector != null && seasonSelector.SelectedLvl != null) {
                var targetLvl = lvlVm.Model as LvlModel;
                var srcLvl = seasonSelector.SelectedLvl.Model as LvlModel;

                // The target receives a clone rather than the source's own InGameModel instance.
                if (srcLvl.InGame != null) {
                    targetLvl.InGame = (InGameModel)srcLvl.InGame.Clone();
                } else {
                    // The lock is taken before the load starts. The callback releases it even when
                    // the load yields null, and in that case the target is left unchanged.
                    inGameSettingLock = true;
                    modelManager.LoadInGameModel(srcLvl, delegate(InGameModel inGame) {
                        if (inGame != null) {
                            targetLvl.InGame = (InGameModel)inGame.Clone();
                        }
                        inGameSettingLock = false;
                    });
                }
            }
        }

        public void onEditInGameButton() {
            _onEditInGameButton("InGameEditor");
        }

        public void onEditInGameButton2() {
            _onEditInGameButton("InGameEditor4");
        }

        /// <summary>
        /// The scene opens only once the lvl has an in-game model. If loading returns null, nothing
        /// happens.
        /// </summary>
        private void _onEditInGameButton(string inGameEditorScene) {
            var model = lvlVm.Model as LvlModel;
            if (model.InGame != null) {
                ToInGameEditor(inGameEditorScene);
            } else {
                modelManager.LoadInGameModel(model, delegate (InGameModel inGame) {
                    if (inGame != null) {
                        ToInGameEditor(inGameEditorScene);
                    }
                });
            }
        }
    }
}

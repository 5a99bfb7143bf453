/*
 * Shows one column of the generation queues editor. It keeps a list of block view names and
 * mirrors each name as a cell layout inside an NGUI grid, drawn with the editor's brush for that
 * view. Init and OnClearButton replace the list and rebuild every cell, while AddModel appends one
 * name and one cell. Each change schedules a grid reposition 0.1 s later through the coroutine
 * runner. Setting Selected shows or hides the background sprite.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.scripts.inGame;
using Assets.scripts.Match3Editor.InGameEditor4;

namespace Assets.scripts.Match3Editor.Popup {
    public class GenerationQueuesColumn:MonoBehaviour {
        [SerializeField] UISprite bg;
        [SerializeField] GenerationQueuesPopup popup;
        [SerializeField] UIGrid grid;

        /// <summary>
        /// Each cell is cloned from the EditorGrid's cellPositionLayoutPrefab, which is looked up
        /// in the scene on every access.
        /// </summary>
        CellPositionLayout CellPositionLayoutExample {
            get {
                var editorGrid = (EditorGrid)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(EditorGrid));
                return editorGrid.cellPositionLayoutPrefab;
            }
        }

        List<string> queue;
        /// <summary>
        /// Returns the live list, so the popup's OK handler stores this same list in the settings.
        /// </summary>
        public List<string> Queue {
            get {
                return queue;
            }
        }

        bool selected;
        public bool Selected {
            get {
                return selected;
            }
            set {
                selected = value;
                UpdateView();
            }
        }

        private void UpdateView() {
            bg.gameObject.SetActive(selected);
        }

        /// <summary>
        /// Creates the empty lists so that AddModel and Repaint work even if Init is never called.
        /// </summary>
        void Awake() {
            selected = false;
            queue = new List<string>();
            queueViews = new List<CellPositionLayout>();
        }

        List<CellPositionLayout> queueViews;

        public void Init(List<string> views) {
            // Copies the given list, so later edits to the column do not change the caller's list.
            queue = new List<string>(views);
            Repaint();
        }

        public void OnClick() {
            popup.SelectColumn(this);
        }

        internal void AddModel(BlockModel model) {
            queue.Add(model.View);
            AddView(model.View);
            Assets.Modules.utils.CoroutineRunner.Instance.DelayedCall(RepositionGrid, 0.1f, true);
        }

        /// <summary>
        /// Destroys every existing cell and redraws one per queued name. Names that have no brush
        /// are skipped, so the queue can hold more names than there are cells.
        /// </summary>
        void Repaint() {
            foreach(var view in  queueViews) {
                Destroy(view.gameObject);
            }
            queueViews.Clear();
            foreach(var blockView in queue) {
                AddView(blockView);
            }
            Assets.Modules.utils.CoroutineRunner.Instance.DelayedCall(RepositionGrid, 0.1f, true);
        }

        void AddView(string blockView) {
            Brush elementBrush = GetElementBrush(blockView);
            // The name stays in the queue even though no cell is drawn for it.
            if(elementBrush == null) {
                UnityEngine.Debug.LogWarning("Layouts list does not contain view: " + blockView);
                return;
            }
            GameObject cell = NGUITools.AddChild(grid.gameObject, CellPositionLayoutExample.gameObject);
            CellPositionLayout cellPositionLayout = cell.GetComponent<CellPositionLayout>();
            elementBrush.Draw(cellPositionLayout, null);

            queueViews.Add(cellPositionLayout);
        }

        void RepositionGrid() {
            grid.Reposition();
        }
            
        Brush GetElementBrush(string blockView) {
            InGameEditorFacade facade = (InGameEditorFacade)Assets.Modules.utils.singletone.SceneComponentProvider.GetComponent(typeof(InGameEditorFacade));
            BrushSelector brushSelector = facade.brushSelector;

            // The brush is chosen by view name alone, and the other selector arguments are null.
            return brushSelector.GetBrush(null, blockView, null);
        }

        public void OnClearButton() {
            queue.Clear();
            Repaint();
        }
    }
}

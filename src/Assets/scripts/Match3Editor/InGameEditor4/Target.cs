/*
 * One target row in the level editor, holding a list of element layouts parented under this row,
 * an amount field, and stored min/max progress arrays. Recount scans every cell of the editor
 * grid, counts board elements that match each target layout, and writes the total into the amount
 * field. The progress button opens a shared view and waits for either apply or cancel, then
 * unhooks from both events. Delete and edit requests are raised to subscribers with this row as
 * the argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.modules.Toast;
using Assets.Modules.utils;
using Assets.scripts.inGame;
using Assets.Scripts.inGame.winCondition.getSomeCell;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class Target : MonoBehaviour
    {
        [SerializeField] private UIToggle editingToggle;
        [SerializeField] private UIGrid blocksGrid;
        [SerializeField] private Transform elementLayoutParent;
        [SerializeField] private UIInput amountInput;
        [SerializeField] private TargetProgressView targetProgressView;
        [SerializeField] private EditorGrid grid;

        public event Action<Target> EditRequest;
        public event Action<Target> DeleteRequest;
        public List<ElementLayout> ElementLayouts { get; private set; }

        public bool IsEditing
        {
            get { return editingToggle.value; }
            set { editingToggle.value = value; }
        }

        public int Amount
        {
            // Reads the input text on each access; int.Parse throws FormatException if the field
            // does not hold an integer.
            get { return int.Parse(amountInput.value); }
            set { amountInput.value = value.ToString(); }
        }

        public float[] MinTargetProgress { get; set; }
        public float[] MaxTargetProgress { get; set; }

        /// <summary>
        /// Starts a new list, so calling Init again drops references to earlier layouts without
        /// destroying their objects.
        /// </summary>
        public void Init(ElementLayout[] elementLayouts)
        {
            ElementLayouts = new List<ElementLayout>();
            foreach (var el in elementLayouts)
            {
                AddElement(el);
            }

            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
        }

        public void AddElement(ElementLayout el)
        {
            // Reparents the layout under this row and resets its local position and scale so it
            // sits at the parent's origin.
            el.transform.parent = elementLayoutParent;
            el.transform.localPosition = Vector3.zero;
            el.transform.localScale = Vector3.one;
            ElementLayouts.Add(el);

            // Each added element schedules its own deferred reposition, so Init queues one per
            // element plus one more.
            CoroutineRunner.Instance.RunCoroutine(RepositionGrids());
        }

        /// <summary>
        /// The matching rule for each target layout is tried in this order: bear, carpet, block,
        /// cell, then same layer with an equal model. Counts for all target layouts are summed, so
        /// a board element matched by two layouts is counted twice.
        /// </summary>
        public void Recount()
        {
            int count = 0;

            foreach (ElementLayout targetLayout in ElementLayouts)
            {
                MonoBehavioursModelProvider targetProvider = targetLayout.GetComponent<MonoBehavioursModelProvider>();
                object targetModel = targetProvider.GetModel(typeof(BaseModel));

                bool isBear = false;
                bool isCarpet = false;

                // Bear and carpet are detected independently, but the bear branch is checked first
                // in the scan.
                var modelBear = targetModel as BearCellModel;
                if (modelBear != null)
                {
                    isBear = true;
                }

                var modelCarpet = targetModel as CarpetCellModel;
                if (modelCarpet != null)
                {
                    isCarpet = true;
                }

                // Null when the target model is not a CellModel, and used only after the block
                // test fails.
                var targetCell = targetModel as CellModel;

                for (int i = 0; i < grid.Width; i++)
                for (int j = 0; j < grid.Height; j++)
                {
                    var layout = grid[i, j];
                    foreach (ElementLayout el in layout.ElementLayouts)
                    {
                        MonoBehavioursModelProvider boardProvider = el.GetComponent<MonoBehavioursModelProvider>();
                        // Board layouts without a model provider are skipped.
                        if (boardProvider == null) continue;
                        if (isBear) //bear
                        {
                            var bear = boardProvider.GetModel(typeof(BaseModel)) as BearCellModel;
                            if (bear != null)
                            {
                                count++;
                            }

                            continue;
                        }

                        if (isCarpet)
                        {
                            // For a carpet target, any board element whose provider returns a
                            // SimpleCellModel counts.
                            var carpet = boardProvider.GetModel(typeof(SimpleCellModel)) as SimpleCellModel;
                            if (carpet != null)
                            {
                                count++;
                            }

                            continue;
                        }

                        if (targetModel is BlockModel)
                        {
                            var block = boardProvider.GetModel(typeof(BlockModel)) as BlockModel;
                            if (block != null)
                            {
                                var targetBlock = targetModel as BlockModel;
                                // A board block matches on the same View, or when TARGET_VIEW_MAP
                                // links the two views in either direction. For example, target
                                // view A with board blocks A, A and B, where the map sends B to A,
                                // gives 3.
                                if (block.View == targetBlock.View || 
                                    (WinConditionGetSomeBlock.TARGET_VIEW_MAP.ContainsKey(block.View) && WinConditionGetSomeBlock.TARGET_VIEW_MAP[block.View] == targetBlock.View) ||
                                    (WinConditionGetSomeBlock.TARGET_VIEW_MAP.ContainsKey(targetBlock.View) && WinConditionGetSomeBlock.TARGET_VIEW_MAP[targetBlock.View] == block.View))
                                {
                                    count++;
                                }
                            }

                            continue;
                        }

                        if (targetCell != null)
                        {
                            var cell = boardProvider.GetModel(typeof(CellModel)) as CellModel;
                            if (cell != null)
                            {
                                // Unlike blocks, cell views are mapped only one way: the board
                                // cell's view must map to the target view.
                                if (cell.View == targetCell.View ||
                                    (WinConditionGetSomeCell.TARGET_VIEW_MAP.ContainsKey(cell.View) && WinConditionGetSomeCell.TARGET_VIEW_MAP[cell.View] == targetCell.View))
                                {
                                    count++;
                                }
                            }

                            continue;
                        }

                        // Any other target needs the same layer and a model that Equals the board
                        // model.
                        var boardModel = boardProvider.GetModel(typeof(BaseModel)) as BaseModel;
                        if (el.Layer == targetLayout.Layer && targetModel.Equals(boardModel))
                        {
                            count++;
                        }
                    }
                }
            }

            // Overwrites whatever was typed in the amount field.
            Amount = count;
        }

        public void _OnDeleteButtonClick()
        {     
            DeleteRequest?.Invoke(this);
        }

        public void _OnRecountButtonClick()
        {
            Recount();
        }
        
        public void _OnTargetProgressButtonClick()
        {
            // Subscribes just before opening the view. Both handlers unsubscribe from both events,
            // so one apply or one cancel ends the session.
            targetProgressView.Applyed += OnTargetProgressViewApplyed;
            targetProgressView.Canceled += OnTargetProgressViewCanceled;
            // The current amount is parsed from the input here.
            targetProgressView.Init(MinTargetProgress, MaxTargetProgress, Amount);
        }

        private void OnTargetProgressViewApplyed(float[] minTargets, float[] maxTargets)
        {
            targetProgressView.Applyed -= OnTargetProgressViewApplyed;
            targetProgressView.Canceled -= OnTargetProgressViewCanceled;
            
            // Replaces the previous arrays with the ones returned by the view.
            MinTargetProgress = minTargets;
            MaxTargetProgress = maxTargets;
        }

        private void OnTargetProgressViewCanceled()
        {
            targetProgressView.Applyed -= OnTargetProgressViewApplyed;
            targetProgressView.Canceled -= OnTargetProgressViewCanceled;
        }

        public void OnSelected()
        {
            EditRequest?.Invoke(this);
        }

        private IEnumerator RepositionGrids()
        {
            yield return null;
            // Deferred one frame so elements parented this frame are laid out.
            blocksGrid.Reposition();
        }
    }
}

/*
 * Tracks a cell-clearing goal. The model's target ids become cell models, the count left starts at
 * the required count, and the first target's view is shown as the goal icon. Once the grid is
 * built, every layer of every board cell that matches a target is noted, and cells created later
 * are noted through the cell factory's event. Each noted cell is watched for destruction once.
 * Each destruction lowers the count left, refreshes the label, animator and icon pulse, reports
 * progress, and completes the goal when nothing is left. All subscriptions are dropped on destroy.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using UnityEngine;

namespace Assets.Scripts.inGame.winCondition.getSomeCell
{
    /// <summary>
    /// Win condition "get some cell": clear the given number of target cells (jelly, ice...). Every
    /// target cell layer on the board, and every one made later, is watched; each one destroyed
    /// counts.
    /// </summary>
    public class WinConditionGetSomeCell : WinCondition
    {
        /// <summary>
        /// Maps the views of damaged stages onto the base view a goal names, so any stage of a
        /// multi-stage cell matches that goal.
        /// </summary>
        public static Dictionary<string, string> TARGET_VIEW_MAP = new Dictionary<string, string>
        {
            { "jb_ice2", "jb_ice1" },
            { "jb_ice3", "jb_ice1" },
        };

        [Header("UI")]
        public UILabel counter;
        public Transform cellAnchor;
        /// <summary>
        /// Where the flying parts of collected cells land.
        /// </summary>
        public Transform blockAnchor;
        public UIToggle isCompleteToggle;
        public CellViewFactoryController cellViewFactory;
        public Animator animator;
        public bool withSlash = false;

        [Header("Target Scaling Params")]
        [SerializeField] protected Transform scaleTarget;
        [SerializeField] private float stepPerCell = 0.2f;
        [SerializeField] private float scaleTime = 0.1f;
        protected float originalScale = 1f;

        /// <summary>
        /// Filled from the model's ids in SetWinConditionModel; an id whose model is not a
        /// CellModel leaves a null entry, which IsValidCellForTarget skips.
        /// </summary>
        protected List<CellModel> targetCellModels;
        protected int _targetCellCount;
        protected int _cCellCount;
        protected CellFactoryController cFactory;
        protected ModelBankProvider cellModelBankProvider;

        /// <summary>
        /// Cells already subscribed to, so a cell found both by the grid scan and by the factory
        /// event is counted only once.
        /// </summary>
        private List<Cell> targetCells = new List<Cell>();

        public List<CellModel> TargetCells { get { return targetCellModels; } }
        public int targetCellCount { get { return _targetCellCount; } }
        /// <summary>
        /// Cells still to get.
        /// </summary>
        public int cCellCount { get { return _cCellCount; } }

        /// <summary>
        /// Cells got so far, e.g. 10 required with 4 left gives 6.
        /// </summary>
        public override int CurrentValue { get { return targetCellCount - _cCellCount; } }
        public override int RequiredValue { get { return targetCellCount; } }

        /// <summary>
        /// Fraction got so far, e.g. 10 required with 4 left gives 0.6.
        /// </summary>
        public override float Progress { get { return targetCellCount > 0 ? (float)(targetCellCount - _cCellCount) / targetCellCount : 1f; } }

        public override void SetWinConditionModel(WinConditionModel winConditionModel)
        {
            base.SetWinConditionModel(winConditionModel);

            var cellWinCondition = (CellWinConditionModel)winConditionModel;

            targetCellModels = new List<CellModel>();
            foreach (int cellId in cellWinCondition.TargetCells)
            {
                // Reads cellModelBankProvider, which RegisterComponents fills, so that must have
                // run first.
                targetCellModels.Add(cellModelBankProvider.modelBank.getModelById(cellId) as CellModel);
            }

            _targetCellCount = cellWinCondition.TargetCellCount;
            // The count left starts full and only goes down in OnCellDestroyEvent.
            _cCellCount = _targetCellCount;

            // Only the first target's view becomes the goal icon; no icon is made without a
            // factory, a first target or its view.
            if (cellViewFactory != null && targetCellModels.Count > 0 && targetCellModels[0] != null && !string.IsNullOrEmpty(targetCellModels[0].View))
            {
                var cellView = cellViewFactory.createCellView(targetCellModels[0].View);
                if (cellView != null)
                {
                    cellView.transform.parent = cellAnchor.transform;
                    cellView.transform.localPosition = Vector3.zero;
                    cellView.transform.localScale = Vector3.one;
                    SetEqualLayer(cellView.transform, cellAnchor.transform);
                }
            }
        }

        public override bool checkOnWin()
        {
            return isComplete;
        }

        public bool IsValidCellForTarget(CellModel cellModel)
        {
            foreach (CellModel targetModel in targetCellModels)
            {
                if (targetModel == null)
                {
                    continue;
                }
                // A cell matches by the same id, or when its view is a damaged stage mapped onto
                // the target's view, e.g. a jb_ice2 cell matches a goal whose view is jb_ice1.
                if (cellModel.Id == targetModel.Id)
                {
                    return true;
                }
                if (TARGET_VIEW_MAP.ContainsKey(cellModel.View) && TARGET_VIEW_MAP[cellModel.View] == targetModel.View)
                {
                    return true;
                }
            }
            return false;
        }

        protected override void Start()
        {
            base.Start();

            if (scaleTarget != null)
            {
                // The rest size of the pulse in NotifiOnFlown; only x is read, but the pulse
                // scales all three axes by it.
                originalScale = scaleTarget.localScale.x;
            }

            if (counter != null)
            {
                counter.text = CalcLabelText();
            }

            StartCoroutine(Initialize());

            // A goal that needs no cells completes here, since no destruction would ever complete
            // it.
            if (_cCellCount <= 0 && !isComplete)
            {
                isComplete = true;
                onComplete();
            }
        }

        /// <summary>
        /// Existing target cells can only be listed once the grid is built.
        /// </summary>
        private IEnumerator Initialize()
        {
            yield return null;

            while (!grid.isBuildComplete)
            {
                yield return null;
            }

            // Subscribing only after the build lets the scan below find cells made during the
            // build and the event find later ones; noteCell drops a cell seen by both.
            cFactory.onCellCreateEvent += OnCellCreateEvent;

            List<CellPosition> cellPositions = grid.globalCellPositionList;
            for (int i = cellPositions.Count - 1; i >= 0; i--)
            {
                // Walks the chain of decorated cells under each position, so a target layer lying
                // under another layer is noted too.
                for (Cell cell = cellPositions[i].cell; cell != null; cell = cell.decoratedCell)
                {
                    if (IsValidCellForTarget(cell.cellModel))
                    {
                        noteCell(cell);
                    }
                }
            }
        }

        protected override void RegisterComponents()
        {
            base.RegisterComponents();
            cellModelBankProvider = (CellModelBankProvider)SceneComponentProvider.GetComponent(typeof(CellModelBankProvider));
            cFactory = (CellFactoryController)SceneComponentProvider.GetComponent(typeof(CellFactoryController));
        }

        protected override void onComplete()
        {
            if (isCompleteToggle != null)
            {
                isCompleteToggle.value = true;
            }
            base.onComplete();
        }

        protected override void OnDestroy()
        {
            if (cFactory != null)
            {
                cFactory.onCellCreateEvent -= OnCellCreateEvent;
            }
            // Each noted cell still holds a handler on this object; removing them stops destroyed
            // cells from calling into a destroyed goal.
            targetCells.ForEach(cell => { cell.DestroyEventHandler -= OnCellDestroyEvent; });
            targetCells.Clear();
            base.OnDestroy();
        }

        /// <summary>
        /// A short pulse of the goal icon for each cell got.
        /// </summary>
        protected void NotifiOnFlown()
        {
            if (scaleTarget != null)
            {
                // Cancelling the running tween and resetting the scale first keeps quick
                // successive pulses from stacking. The ping-pong grows by stepPerCell, e.g. 1 to
                // 1.2, and back.
                LeanTween.cancel(scaleTarget.gameObject);
                scaleTarget.localScale = Vector3.one * originalScale;
                LeanTween.scale(scaleTarget.gameObject, Vector3.one * originalScale * (1f + stepPerCell), scaleTime).setLoopPingPong(1);
            }
        }

        /// <summary>
        /// "left/required", e.g. "4/10", when withSlash is on, otherwise just the number left.
        /// </summary>
        protected virtual string CalcLabelText()
        {
            if (withSlash)
            {
                return _cCellCount + "/" + _targetCellCount;
            }
            return _cCellCount.ToString();
        }

        private void OnCellCreateEvent(Cell cell)
        {
            // Cells made after completion are not watched at all.
            if (isComplete || cell == null)
            {
                return;
            }
            if (IsValidCellForTarget(cell.cellModel))
            {
                noteCell(cell);
            }
        }

        private void noteCell(Cell cell)
        {
            if (targetCells.Contains(cell))
            {
                return;
            }
            targetCells.Add(cell);
            cell.DestroyEventHandler += OnCellDestroyEvent;
        }

        private void OnCellDestroyEvent(Cell cell)
        {
            // Unsubscribing and forgetting the cell first means it can count only once, and the
            // list stays current even after completion.
            cell.DestroyEventHandler -= OnCellDestroyEvent;
            targetCells.Remove(cell);

            if (isComplete)
            {
                return;
            }

            // The value before the decrement goes to OnProgressChanged, e.g. 6 got of 10 becomes
            // 7.
            int old = CurrentValue;
            _cCellCount--;

            if (counter != null)
            {
                counter.text = CalcLabelText();
            }
            if (animator != null)
            {
                animator.enabled = true;
                animator.SetTrigger("changed");
            }

            NotifiOnFlown();
            OnProgressChanged(old);

            // Together with the isComplete return above, this makes onComplete run only once.
            if (_cCellCount <= 0)
            {
                isComplete = true;
                onComplete();
            }
        }
    }
}

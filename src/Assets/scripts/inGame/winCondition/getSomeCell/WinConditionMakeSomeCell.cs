/*
 * Tracks a goal of turning board cells into target cells, counting how many occupied positions
 * still lack a target cell. SetWinConditionModel resolves the target model ids and builds the goal
 * icon from the first one. Start then recounts the goal from the board. Each creation event from
 * cFactory lowers the count until it reaches zero and the condition completes.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.scripts.inGame;
using JetBrains.Annotations;
using UnityEngine;
using NonGridCell = InGame.NonGridCell;

namespace Assets.Scripts.inGame.winCondition.getSomeCell
{
    [UsedImplicitly]
    public class WinConditionMakeSomeCell : WinConditionGetSomeCell
    {
        public override bool checkOnWin()
        {
            return CurrentValue >= RequiredValue;
        }
        
        protected override void Start()
        {
            if (scaleTarget != null)
            {
                originalScale = scaleTarget.localScale.x;
                scaleTarget.GetChild(0).localScale = Vector3.one;
            }

            // Start replaces the counts taken from the model with counts taken from the board.
            _cCellCount = 0;
            _targetCellCount = 0;

            var gridCells = grid.globalCellPositionList;

            // Every occupied global position adds one to the target; each layer in its
            // decorated-cell chain subtracts one for each target model with the same View.
            for (var i = gridCells.Count - 1; i >= 0; i--)
            {
                var actCell = gridCells[i];
                if (actCell.cell != null)
                {
                    _targetCellCount++;
                    Cell cell = actCell.cell;
                    while (cell != null)
                    {
                        foreach (var t in targetCellModels.Where(t => cell.cellModel.View == t.View))
                        {
                            _cCellCount--;
                        }

                        cell = cell.decoratedCell;
                    }
                }
            }

            // Remaining equals occupied positions minus matching layers, and then minus matching
            // non-grid cells below. Example: 10 occupied positions, 3 already holding the target
            // layer and 1 matching non-grid cell leave 10 - 3 - 1 = 6.
            _cCellCount += _targetCellCount;
            foreach (NonGridCell noneGridCell in grid.nonGridCells)
            {
                Cell cell = noneGridCell;
                foreach (var t in TargetCells.Where(t => cell.cellModel.View == t.View))
                {
                    _cCellCount--;
                }
            }

            if (counter != null)
            {
                counter.text = CalcLabelText();
            }

            cFactory.onCellCreateEvent += OnCellCreateEventHandler;
        }

        override public void SetWinConditionModel(WinConditionModel winConditionModel)
        {
            // Runs before cellModelBankProvider and cellViewFactory are used below.
            RegisterComponents();

            this.winConditionModel = winConditionModel;
            CellWinConditionModel cwcModel = winConditionModel as CellWinConditionModel;

            targetCellModels = new List<CellModel>();
            foreach (int cellModelId in cwcModel.TargetCells)
            {
                targetCellModels.Add(cellModelBankProvider.modelBank.getModelById(cellModelId) as CellModel);
            }

            _targetCellCount = cwcModel.TargetCellCount;
            _cCellCount = _targetCellCount;

            // Only the first target model supplies the icon, and nothing is shown when it has no
            // View.
            if (targetCellModels[0] != null && !string.IsNullOrEmpty(targetCellModels[0].View))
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

        private void OnCellCreateEventHandler(Cell cell)
        {
            if (TargetCells.Contains(cell.cellModel))
            {
                // Raised for every matching creation, even after the condition is complete.
                NotifiOnFlown();
                if (isComplete)
                {
                    return;
                }

                var prevCount = this.CurrentValue;

                _cCellCount--;

                if (counter != null)
                {
                    counter.text = CalcLabelText();
                }

                if (animator != null)
                {
                    animator.SetTrigger("changed");
                }

                // The isComplete check stops onComplete from running twice once the count passes
                // zero.
                if (_cCellCount <= 0 && isComplete == false)
                {
                    isComplete = true;
                    onComplete();
                }
            }
        }

        protected override string CalcLabelText()
        {
            if (withSlash)
            {
                // With a slash the label shows progress, otherwise what is left. Example:
                // targetCellCount 10 and cCellCount 6 give "4/10", or "6" without the slash.
                return (targetCellCount - cCellCount) + "/" + targetCellCount;
            }
            return cCellCount.ToString();
        }
    }
}

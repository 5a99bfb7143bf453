/*
 * Grows ice under this movable block. After each finished step it creates a cell from the target
 * cell model and sets it as the decorated cell of the cell at its position. It skips this when
 * that cell, or any cell in its decoration chain, already has an excluded model id. setBlockModel
 * stores the model and then calls BankChanged itself, which resolves the target cell model and the
 * excluded ids from the cell bank before the base rebuilds the movable-block ids.
 */
using System.Collections.Generic;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.JewelBay.inGame.gridElement.blocks
{
    public class IceGeneratorBlock : IterationMovableBlock
    {
        public BlockFactoryController BlockFactoryController;
        public CellFactoryController _cellFactory;
        public List<CellModelProvider> _excludedCells;
        public ModelBankProvider cellModelBankProvider;
        IceGeneratorBlockModel _iceGeneratorBlockModel;
        /// <summary>
        /// Ids of the excluded cell models, rebuilt from _excludedCells on every bank change.
        /// </summary>
        List<int> _cellModels = new List<int>();
        CellModel _generatedModel;

        public override void setBlockModel(BlockModel blockModel)
        {
            base.setBlockModel(blockModel);
            _iceGeneratorBlockModel = (IceGeneratorBlockModel)blockModel;
            // BankChanged returns early while the model is unset, so it is run here once the model
            // exists.
            BankChanged(_blocksModelBankProvider, null);
        }

        protected override void BankChanged(ModelBankProvider modelBankProvider, ModelBank modelBank)
        {
            if (_iceGeneratorBlockModel == null || modelBankProvider == null || modelBankProvider.modelBank == null)
            {
                return;
            }
            _cellModels.Clear();
            // TargetCell is looked up by id in the cell bank, not in the block bank passed in.
            _generatedModel = cellModelBankProvider.modelBank.getModelById(_iceGeneratorBlockModel.TargetCell) as CellModel;

            base.BankChanged(modelBankProvider, modelBank);

            foreach (var exceptionModel in _excludedCells)
            {
                _cellModels.Add((cellModelBankProvider.modelBank.getModelFromBank(exceptionModel.Model) as CellModel).Id);
            }
        }
        protected override void OnFinishStepEvent(AbstractInGameCycleController.UserIntervention intervention)
        {
            base.OnFinishStepEvent(intervention);

            // Nothing grows under a missing or locked position.
            if (cellPosition == null || cellPosition.IsLock)
                return;

            var cell = cellPosition.cell;
            // Walks from the top cell down through decoratedCell, so an excluded model at any
            // depth stops generation.
            while (cell != null)
            {
                if (_cellModels.Contains(cell.cellModel.Id))
                {
                    return;
                }
                cell = cell.decoratedCell;
            }

            var iceCell = _cellFactory.createCell(_generatedModel);
            cellPosition.cell.SetDecoratedCell(iceCell);
        }
    }
}

/*
 * Handles two helper blocks swapped together. Both cells are locked from construction until damage
 * finishes, the target's block model is copied into a new block set on the other cell, and then
 * both cells take combo damage. Completion is reported from the damage controller's finish
 * callback, so the combo stays active while the damage queue runs.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.blockChain;
namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class HelperAndHelperCombo : AbstractShuffleCombo
    {
        private AbstractBlockSetter blockSetter;

        public HelperAndHelperCombo(AbstractBlockSetter blockSetter, CellPosition targetCellPos, CellPosition otherCellPos, string comboSoundVariation) : base(targetCellPos, otherCellPos, comboSoundVariation)
        {
            this.blockSetter = blockSetter;
            targetCellPos.IsLock = true;
            otherCellPos.IsLock = true;
        }

        /// <summary>
        /// Looked up from the scene provider on every access rather than cached.
        /// </summary>
        private BlockFactoryController BlockFactory
        {
            get { return (BlockFactoryController) SceneComponentProvider.GetComponent(typeof (BlockFactoryController)); }
        }

        public override HashSet<CellPosition> GetAffectedCellPositions()
        {
            return new HashSet<CellPosition>() {targetCellPos, otherCellPos};
        }

        public override void Activate(Assets.Scripts.inGame.grid.InGameGrid grid)
        {
            base.Activate(grid);
            // The copy is built from the target cell's block model and handed to blockSetter for
            // otherCellPos before either cell is queued for damage.
            blockSetter.setBlocks(new List<Block>() {BlockFactory.createBlock(targetCellPos.cell.block.blockModel)},
                otherCellPos);
            CellPositionDamagingController damaging = CellPosDmgControllerFactory.CreateCellPositionDamagingController(DamageType.Combo, 0);
            damaging.AddCellPos(targetCellPos, true);
            damaging.AddCellPos(otherCellPos, true);
            damaging.FinishQueueDamagingEventHandler += OnDamageCompleted;
            damaging.Damage(false);
        }

        /// <summary>
        /// Detaches before unlocking and completing, so this combo acts on just one finish event.
        /// </summary>
        protected void OnDamageCompleted(CellPositionDamagingController dmgController)
        {
            dmgController.FinishQueueDamagingEventHandler -= OnDamageCompleted;
            targetCellPos.IsLock = false;
            otherCellPos.IsLock = false;
            CompleteCombo();
        }
    }
}

/*
 * Converts each target the way ConversionComboAction does, and damages it right after. With a
 * separate per-target effect, each cell gets its own damaging controller that fires at once, and
 * the action completes when conversion ends. Otherwise the cells are queued on one shared
 * controller and damaged together once all are converted. In that case completion waits for the
 * controller's FinishQueueDamagingEventHandler.
 */
using Assets.scripts.inGame;
using Assets.scripts.inGame.blockChain;
using Assets.scripts.inGame.shuffle;

namespace Assets.Scripts.inGame.shuffle.shuffleCombo
{
    public class ConversionAndDamageComboAction : ConversionComboAction
    {
        protected bool separatedDamage;

        protected CellPositionDamagingController dmgController;


        public ConversionAndDamageComboAction(BlockModel targetBlockModel, SpecialConversionRule[] specialConversions, AbstractBlockSetter blockSetter, CellPosition[] targets, AbstractComboEffect effect, float startDelay)
            :base(targetBlockModel, specialConversions, blockSetter, targets, effect, startDelay)
        {
            if (effect is GenericSeparateComboEffect<CellPosition>)
                separatedDamage = true;
            else
            {
                separatedDamage = false;
                // The shared controller exists only in queued mode; in separate mode it stays
                // null.
                dmgController = DmgControllerFactory.CreateCellPositionDamagingController(DamageType.Combo, 0);
            }
        }

        protected override void TryConvertCellPos(CellPosition cellPos)
        {
            // Conversion runs first, so the damage reaches the block just placed in the cell.
            base.TryConvertCellPos(cellPos);
            TryDamage(cellPos);
        }

        protected override void OnAllConverted()
        {
            if (!separatedDamage)
            {
                dmgController.FinishQueueDamagingEventHandler += OnAllDamaged;
                dmgController.Damage(false);
            }
            else
                CompleteAction();
        }
        protected void OnAllDamaged(CellPositionDamagingController dmgController)
        {
            dmgController.FinishQueueDamagingEventHandler -= OnAllDamaged;
            CompleteAction();
        }

        protected void TryDamage(CellPosition cellPos)
        {
            // Positions without a cell are neither queued nor damaged.
            if (cellPos == null || cellPos.cell == null)
                return;

            if (separatedDamage)
                CreateAndDamage(cellPos);
            else
                dmgController.AddCellPos(cellPos, true);
        }
        protected void CreateAndDamage(CellPosition cellPos)
        {
            CellPositionDamagingController dmg = DmgControllerFactory.CreateCellPositionDamagingController(DamageType.Combo, 0);
            dmg.AddCellPos(cellPos, true);
            dmg.Damage(false);
        }
    }
}

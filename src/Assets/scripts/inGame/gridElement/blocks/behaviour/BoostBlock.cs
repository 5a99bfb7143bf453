/*
 * Block whose damage adds one extra Elements-type damaging controller to those the base block
 * supplies. After a hit its sub-cell damage stays off until its BoostBlockView raises
 * ReadyToSubDamage, which that view does while handling its destroy event.
 */
using Assets.scripts.inGame.blockChain;
using System.Collections.Generic;

namespace Assets.Scripts.inGame.gridElement.blocks.behaviour
{
    public class BoostBlock : Block
    {
        public override List<CellPositionDamagingController> GetSubCellPosDmgController(CellPositionDamagingControllerFactory cpDmgControllerFactoy, CellPositionDamagingController cpDmgController, CellPosition myCellPos, global::Assets.Scripts.inGame.grid.InGameGrid grid, bool makeCarpet)
        {
            var cpdms = base.GetSubCellPosDmgController(cpDmgControllerFactoy, cpDmgController, myCellPos, grid, makeCarpet);

            var cpdm = cpDmgControllerFactoy.CreateCellPositionDamagingController(DamageType.Elements);
            cpdms.Add(cpdm);
            return cpdms;
        }

        /// <summary>
        /// Assumes view is a BoostBlockView, since the cast throws otherwise; the handler is
        /// attached and the flag cleared before base damage runs.
        /// </summary>
        public override bool damage(DamageType dmgType, bool makeCarpet = false)
        {
            ((BoostBlockView)view).ReadyToSubDamage += OnReadyToSubDamage;
            allowSubCellsDamage =false;
            return base.damage(dmgType, makeCarpet);
        }

        private void OnReadyToSubDamage()
        {
            allowSubCellsDamage = true;
        }
    }
}

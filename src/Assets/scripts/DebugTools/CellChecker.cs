/*
 * Reports the full state of one touched cell position for debugging. ToolAction subscribes to
 * touch-down on every cell position in the grid's current sector. The first touch removes all
 * those subscriptions, so only one position is reported per use. The report is a text dump of the
 * position, then its cell and that cell's chain of decorated cells, then the cell's block and its
 * chain of decorated blocks. It is written to the log and shown through msg.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.grid;
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class CellChecker : BaseDebugTool
    {
        public DebugToolsMessage msg;

        /// <summary>
        /// Looked up again on each access. The as-cast yields null if the provider returns
        /// something that is not an InGameGrid.
        /// </summary>
        protected static InGameGrid grid => SceneComponentProvider.GetComponent(typeof (InGameGrid)) as InGameGrid;

        protected override void ToolAction()
        {
            var positions = grid.currentSector.allCellPositionList;

            for (var i = 0; i < positions.Count; i++)
            {
                positions[i].onTouchDownEvent += OnCellPositionTouchDown;
            }
        }

        protected void OnCellPositionTouchDown(CellPosition cp)
        {
            // Unsubscribes from every position, not just the touched one, so later touches on
            // other cells do nothing until the tool is used again.
            var positions = grid.currentSector.allCellPositionList;
            for (var i = 0; i < positions.Count; i++)
            {
                positions[i].onTouchDownEvent -= OnCellPositionTouchDown;
            }

            var info = GetCellPosInfo(cp);
            Debug.Log(info);
            msg.Show(info, this);
        }

        protected string GetCellPosInfo(CellPosition cp)
        {
            if (cp == null)
            {
                return "CellPosition is null";
            }

            var resStr = "CellPosition" +
                         "\nname: " + cp.name +
                         "\nc: " + cp.currentSectorLocalCol + " (" + cp.globalCol + ")" +
                         " r: " + cp.currentSectorLocalRow + " (" + cp.globalRow + ")" +
                         "\nIsLock: " + cp.IsLock +
                         "\nshuffleLockBit: " + cp.shuffleLockBit +
                         "\nposition: " + cp.transform.position +
                         "\n";
            // The cell report is separated from the position header by a blank line.
            resStr += "\n" + GetCellInfo(cp.cell);
            return resStr;
        }

        /// <summary>
        /// Recurses down the decoratedCell chain with decorated set to true, stopping at the first
        /// null, which contributes just a newline. For a cell with one decorated cell, the output
        /// is "Cell…", then "Decorated Cell…", then a closing newline. After that, the block report
        /// is added only by the outermost call.
        /// </summary>
        protected string GetCellInfo(Cell c, bool decorated = false)
        {
            if (c == null)
            {
                return decorated ? "\n" : "Cell is null\n";
            }

            var resStr = decorated ? "Decorated " : string.Empty;

            resStr += "Cell" +
                      "\nname: " + c.name +
                      "\ncellModel.Type: " + c.cellModel.Type +
                      "\ncellModelView: " + c.cellModel.View +
                      "\nlockBit: " + c.LockBit +
                      "\nlifeCount: " + c.lifeCount +
                      "\nposition: " + c.transform.position +
                      "\n";
            resStr += "\n" + GetCellInfo(c.decoratedCell, true);
            if (!decorated)
            {
                resStr += GetBlockInfo(c.block);
            }
            return resStr;
        }

        /// <summary>
        /// Walks the decoratedBlock chain in the same way as GetCellInfo: every nested block is
        /// prefixed "Decorated ", and the null at the end of the chain adds only a newline.
        /// </summary>
        protected string GetBlockInfo(Block b, bool decorated = false)
        {
            if (b == null)
            {
                return decorated ? "\n" : "Block is null\n";
            }

            var resStr = decorated ? "Decorated " : string.Empty;

            resStr += "Block" +
                      "\nname: " + b.name +
                      "\nblockmodel.Type: " + b.blockModel.Type +
                      "\nblockModel.View: " + b.blockModel.View +
                      "\ndamageBypass: " + b.damageBypass +
                      "\ndynamic: " + b.dynamic +
                      "\nIsCollapsing: " + b.isCollapsing +
                      "\nIsKindaCollapsing: " + b.IsKindaCollapsing +
                      "\nlifeCount: " + b.lifeCount +
                      "\nlinkBit: " + b.linkBit +
                      "\nposition: " + b.transform.position +
                      "\n";
            resStr += "\n" + GetBlockInfo(b.decoratedBlock, true);
            return resStr;
        }
    }
}

/*
 * Places a newly built arising block on this cell's own position. It does so only when that
 * position already holds an unlocked block that is either basic coloured or one of a few listed
 * views. Generate asks IsValidForGeneration, which chains IsBlockExistAndNoLock and IsBasicOrIce.
 * If the check passes, Generate gets the block from the scene's BlockFactoryController and hands
 * it to StaticBlockSetter to be placed.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.inGame.gridElement.blocks.behaviour;
using Assets.scripts.inGame.gridElement.blocks;
using System.Collections.Generic;
using UnityEngine;

public class ArisingBlockGeneratorCell : Cell {

    /// <summary>
    /// Fetched from SceneComponentProvider on every access; the as cast yields null if the returned
    /// component is not a BlockFactoryController.
    /// </summary>
    private static BlockFactoryController blockFactoryController
    {
        get { return SceneComponentProvider.GetComponent(typeof(BlockFactoryController)) as BlockFactoryController; }
    }

    public ArisingBlock Generate(ArisingBlockModel model) {
        if (IsValidForGeneration(cellPosition)) {
            Block newBlock = blockFactoryController.createBlock(model);
            StaticBlockSetter.SetBlocks(new List<Block>() { newBlock }, cellPosition, true, true, false);
            // Gives null, not the placed block, if the factory built something that is not an
            // ArisingBlock.
            return newBlock as ArisingBlock;
        }
        else {
            return null;
        }
    }

    public static bool IsBlockExistAndNoLock(CellPosition cellPosition) {
        // The null checks run before any member access, so a missing position, cell or block gives
        // false instead of throwing.
        if (cellPosition == null || cellPosition.cell == null || cellPosition.cell.block == null || cellPosition.shuffleLockBit == (int)BlockShuffleLockFlagEnum.Locked) {
            return false;
        }
        else {
            return true;
        }
    }

    public static bool IsValidForGeneration(CellPosition cellPosition) {
        if (IsBlockExistAndNoLock(cellPosition) && IsBasicOrIce(cellPosition)) {
            return true;
        }
        else {
            return false;
        }
    }

    /// <summary>
    /// Assumes the position, its cell and its block are non-null; IsValidForGeneration ensures this
    /// because &amp;&amp; stops after a false IsBlockExistAndNoLock.
    /// </summary>
    public static bool IsBasicOrIce(CellPosition cellPosition) {
        if (cellPosition.cell.block.blockModel.IsBasicColored()) {
            return true;
        }
        if (cellPosition.cell.block.blockModel.View == "iceBlock1" ||
            cellPosition.cell.block.blockModel.View == "iceBlock2" ||
            cellPosition.cell.block.blockModel.View == "pearl" ||
            cellPosition.cell.block.blockModel.View == "pearl2" ||
            cellPosition.cell.block.blockModel.View == "dirtyBlockView" ) {
            return true;
        }
        return false;
    }
}

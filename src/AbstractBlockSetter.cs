/*
 * Declares the single operation every block setter provides: putting a list of blocks onto a
 * destination cell position.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractBlockSetter : MonoBehaviour {
    public abstract void setBlocks(List<Block> blocks, CellPosition dstCellPos);
}

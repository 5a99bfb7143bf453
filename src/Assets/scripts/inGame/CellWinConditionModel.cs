/*
 * Cell win condition that adds a shown cell, a target cell list and a count to the base, and
 * includes all three in equality, hashing and cloning. MakeCellWinConditionModel reuses it with no
 * members of its own.
 */
using System;
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.scripts.inGame
{
    /// <summary>
    /// Win condition "get some cell": clear TargetCellCount cells of TargetCells (cell bank ids);
    /// TargetCell is the first of them, the one shown.
    /// </summary>
    [Serializable]
    public class CellWinConditionModel : WinConditionModel
    {
        public CellWinConditionModel()
        {
            TargetCells = new List<int>();
        }

        [ModelField("targetCell")]
        public int TargetCell { get; set; }

        [ModelField("targetCells")]
        public List<int> TargetCells { get; set; }

        [ModelField("targetCellCount")]
        public int TargetCellCount { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var other = obj as CellWinConditionModel;
            if (other == null)
                return false;

            // Reached only after the base check and the type check pass; the ints are compared
            // directly and the list through CollectionUtils.
            return TargetCell == other.TargetCell && TargetCellCount == other.TargetCellCount
                && CollectionUtils.IsEquals(TargetCells, other.TargetCells);
        }

        public override int GetHashCode()
        {
            // With XOR, equal values cancel: TargetCell 4 and TargetCellCount 4 give 4 ^ 4 = 0,
            // the same as 0 and 0.
            return base.GetHashCode() ^ TargetCell ^ TargetCellCount ^ TargetCells.GetElementsHashCode();
        }

        public override object Clone()
        {
            var clone = (CellWinConditionModel)base.Clone();
            // The clone gets its own target list, so edits to it do not reach this model.
            clone.TargetCells = new List<int>(TargetCells);
            return clone;
        }
    }
}

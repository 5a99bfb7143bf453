/*
 * Abstract cell whose subclasses supply the cell positions they cover and observe.
 */
using System.Collections.Generic;
using UnityEngine;

namespace InGame
{
    public abstract class NonGridCell : Cell
    {
        public abstract List<CellPosition> CoveredCellPositions { get; }
        public abstract List<CellPosition> ObservingCellPositions { get; }
    }
}

/*
 * Holds a hint mask whose properties are set only by the constructor. The arrays are kept as
 * passed, not copied, so changing one afterwards changes the mask. Every array must be non-null,
 * since both Equals and GetHashCode walk them.
 */
using System.Linq;

/// <summary>
/// The mask of a hint, set once; two masks are equal when every part is.
/// </summary>
public class InGameUIMaskModel : IInGameUIMaskModel
{
    public int[] visibleTargetIndexes { get; private set; }
    public bool isShowResource { get; private set; }
    public bool isShowStarBar { get; private set; }
    public bool isShowScores { get; private set; }
    public int[] visibleBoostIndexes { get; private set; }
    public int[] cellPosColumns { get; private set; }
    public int[] cellPosRows { get; private set; }

    public InGameUIMaskModel(int[] visibleTargetIndexes, bool isShowResource, bool isShowStarBar, bool isShowScores,
        int[] visibleBoostIndexes, int[] cellPosColumns, int[] cellPosRows)
    {
        this.visibleTargetIndexes = visibleTargetIndexes;
        this.isShowResource = isShowResource;
        this.isShowStarBar = isShowStarBar;
        this.isShowScores = isShowScores;
        this.visibleBoostIndexes = visibleBoostIndexes;
        this.cellPosColumns = cellPosColumns;
        this.cellPosRows = cellPosRows;
    }

    public override bool Equals(object obj)
    {
        var other = obj as InGameUIMaskModel;
        if (other == null)
            return false;

        // SequenceEqual compares element by element in order, so targets {1, 2} and {2, 1} make
        // different masks.
        return isShowResource == other.isShowResource
               && isShowStarBar == other.isShowStarBar
               && isShowScores == other.isShowScores
               && visibleTargetIndexes.SequenceEqual(other.visibleTargetIndexes)
               && visibleBoostIndexes.SequenceEqual(other.visibleBoostIndexes)
               && cellPosColumns.SequenceEqual(other.cellPosColumns)
               && cellPosRows.SequenceEqual(other.cellPosRows);
    }

    public override int GetHashCode()
    {
        // Example: with all flags false the start is 0; targets {2} and boosts {1} then fold to 2
        // and 2 * 31 + 1 = 63. The arrays fold in a fixed order, and overflow wraps in the default
        // unchecked context.
        int hash = isShowResource.GetHashCode() ^ isShowStarBar.GetHashCode() ^ isShowScores.GetHashCode();
        foreach (int[] array in new[] { visibleTargetIndexes, visibleBoostIndexes, cellPosColumns, cellPosRows })
        {
            foreach (int value in array)
                hash = hash * 31 + value;
        }
        return hash;
    }
}

/// <summary>
/// What a tutorial hint leaves visible over its dark mask: the targets, the resource, the star bar,
/// the score, the boosts (indexes) and the cells (columns and rows, read with the same index).
/// </summary>
public interface IInGameUIMaskModel
{
    int[] visibleTargetIndexes { get; }
    bool isShowResource { get; }
    bool isShowStarBar { get; }
    bool isShowScores { get; }
    int[] visibleBoostIndexes { get; }
    int[] cellPosColumns { get; }
    int[] cellPosRows { get; }
}

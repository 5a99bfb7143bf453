using System;

namespace Assets.scripts.inGame
{
    /// <summary>
    /// Win condition "make some cell": the target cells must be made (spread) rather than cleared;
    /// the fields are those of "get some cell".
    /// </summary>
    [Serializable]
    public class MakeCellWinConditionModel : CellWinConditionModel
    {
    }
}

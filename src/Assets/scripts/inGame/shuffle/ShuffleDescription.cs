using System.Collections.Generic;
using Assets.Scripts.inGame.shuffle.shuffleCombo;

namespace Assets.scripts.inGame.shuffle
{
    /// <summary>
    /// Представляет информацию о положении блоков на поле, участвующих в обмене, новых элементов и комбинаций блоков на доске.
    /// </summary>
    public class ShuffleDescription
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="sourceCellPosition">Исходная позиция блока.</param>
        /// <param name="targetCellPosition">Позиция блока в которой он передвинулся.</param>
        /// <param name="chain">Набор блоков, которые изменили свое положение на доске.</param>
        /// <param name="isCombo">Известно ли заранне, что после этого обмена должна появиться какая нибудь спец конфета.</param>
        public ShuffleDescription(
                CellPosition sourceCellPosition,
                CellPosition targetCellPosition,
                HashSet<CellPosition> chain,
                bool isCombo = false)
        {
            this.SourceCellPosition = sourceCellPosition;
            this.TargetCellPosition = targetCellPosition;
            // A null chain becomes an empty set, so callers can iterate ShuffleChain without a
            // null check.
            this.ShuffleChain = chain ?? new HashSet<CellPosition>();
            this.IsCombo = isCombo;
        }

        /// <summary>
        /// Исходная позиция блока.
        /// </summary>
        public CellPosition SourceCellPosition { get; protected set; }

        /// <summary>
        /// Позиция блока в которой он передвинулся.
        /// </summary>
        public CellPosition TargetCellPosition { get; protected set; }

        /// <summary>
        /// Набор блоков, которые изменили свое положение на доске.
        /// </summary>
        public HashSet<CellPosition> ShuffleChain { get; protected set; }

        /// <summary>
        /// Фигура, которая находится в седиале цепочки <see cref="ShuffleChain"/>.
        /// </summary>
        public IShuffleFigure FigureWithSourceCellPosition { get; set; }

        /// <summary>
        /// Фигура, которая находится в метке <see cref="CellPosition"/> из цепочки <see cref="ShuffleChain"/>.
        /// </summary>
        public IShuffleFigure FigureWithTargetCellPosition { get; set; }

        /// <summary>
        /// Известно ли заранне, что после этого обмена должна появиться какая нибудь спец конфета.
        /// </summary>
        public bool IsCombo { get; set; }

        /// <summary>
        /// Выбиратель комбо - это класс, который определяет, что надо сделать в случае, если значение <see cref="IsCombo" /> = true.
        /// Может вернуть бустер или какое нибудь другое значение.
        /// </summary>
        public AbstractShuffleComboSelector ComboSelector { get; set; }
    }
}

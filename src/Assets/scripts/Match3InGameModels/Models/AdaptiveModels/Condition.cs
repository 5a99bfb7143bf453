using System;

namespace Assets.Scripts.Match3InGameModels.Models.AdaptiveModels
{
    /// <summary>
    /// One test of an adaptive rule: the value the rule watches (for example the moves a player
    /// had left on a level) compared with Value. A rule holds its conditions in Rule and, at the
    /// same index, the moves to give in MovesAmount.
    /// </summary>
    [Serializable]
    public class Condition
    {
        public enum Comparison
        {
            Less,
            LessOrEqual,
            Equal,
            GreaterOrEqual,
            Greater,
        }

        public Comparison Operator;
        public float Value;
    }
}

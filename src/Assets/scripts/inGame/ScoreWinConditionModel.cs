using System;

namespace Assets.scripts.inGame
{
    /// <summary>
    /// Win condition "scores on stars": met once the level score reaches TargetScore. A level
    /// has one per star.
    /// </summary>
    [Serializable]
    public class ScoreWinConditionModel : WinConditionModel
    {
        [ModelField("targetScore")]
        public int TargetScore { get; set; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var other = obj as ScoreWinConditionModel;
            if (other == null)
                return false;

            return TargetScore == other.TargetScore;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ TargetScore;
        }
    }
}

/*
 * Move-count resource: StartAmount returns StepCount, so a stepCount of 25 reports a start amount
 * of 25. StepCount joins the base in equality and hashing.
 */
using Assets.Scripts.Utils.MVVMUtils;
using System;

namespace Assets.scripts.inGame
{
    /// <summary>
    /// Move-limited resource whose starting amount is the number of moves (steps) of the level.
    /// </summary>
    public class StepsInGameResourceModel : InGameResourceModel
    {
        public StepsInGameResourceModel() : base() {}

        [ModelField("stepCount")]
        public int StepCount { get; set; }

        public override int StartAmount
        {
            get
            {
                return StepCount;
            }
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            StepsInGameResourceModel model = obj as StepsInGameResourceModel;
            if (model == null)
                return false;

            // Reached only when the base matches and obj is this type, so at this point two
            // resources can differ only by their step counts.
            return StepCount == model.StepCount;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode() ^ StepCount;
        }
    }
}

/*
 * Resource model carrying a step count, serialized under "stepCount".
 */
using System;
using Assets.Scripts.Utils.MVVMUtils;
using Assets.modules.utils.Json;

namespace Assets.scripts.inGame
{
    public class TntInGameResourceModel : InGameResourceModel
    {
        [ModelField("stepCount")]
        public int StepCount { get; set; }

        /// <summary>
        /// The as-cast rejects objects of other classes. Type strings are then compared with
        /// ordinal string.Equals, so two null Types also count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            TntInGameResourceModel model = obj as TntInGameResourceModel;

            if (model == null)
                return false;

            if (!string.Equals(this.Type, model.Type))
                return false;

            return true;
        }

        /// <summary>
        /// Uses the base hash; StepCount does not take part, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}

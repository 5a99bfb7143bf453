/*
 * Adaptive rule keyed by a list of target ids, plus an IfActive flag.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Match3InGameModels.Models.AdaptiveModels
{
    [Serializable]
    public class TargetsAdaptiveRuleModel : AdaptiveRuleModel
    {
        public List<String> TargetId;
        /// <summary>
        /// Defaults to true when no other value is assigned.
        /// </summary>
        public bool IfActive = true;
        
        public override object Clone()
        {
            var clone = (TargetsAdaptiveRuleModel)base.Clone();
            clone.TargetId = new List<String>(TargetId);
            return clone;
        }
    }
}

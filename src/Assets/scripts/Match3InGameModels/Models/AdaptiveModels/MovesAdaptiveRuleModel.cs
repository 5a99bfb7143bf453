/*
 * Adaptive rule holding a list of move amounts as strings and a list of Condition entries, with a
 * clone that copies both lists.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Match3InGameModels.Models.AdaptiveModels
{
    [Serializable]
    public class MovesAdaptiveRuleModel : AdaptiveRuleModel
    {
        public List<String> MovesAmount;
        public List<Condition> Rule;
        
        /// <summary>
        /// Both lists must be non-null, because new List&lt;T&gt;(null) throws
        /// ArgumentNullException.
        /// </summary>
        public override object Clone()
        {
            var clone = (MovesAdaptiveRuleModel)base.Clone();
            clone.MovesAmount = new List<string>(MovesAmount);
            clone.Rule = new List<Condition>(Rule);
            return clone;
        }
    }
}

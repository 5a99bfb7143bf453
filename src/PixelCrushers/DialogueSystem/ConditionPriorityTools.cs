using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Conversation condition priorities.
    /// </summary>
    public static class ConditionPriorityTools
    {
        /// <summary>
        /// Converts a string into a condition priority.
        /// </summary>
        /// <returns>The to condition priority.</returns>
        /// <param name="s">S.</param>
        public static ConditionPriority StringToConditionPriority(string s)
        {
            // Matching is exact and case-sensitive. Null or unrecognised text, including other
            // casing such as "high", falls back to Normal.
            if (string.Equals(s, "High")) return ConditionPriority.High;
            else if (string.Equals(s, "AboveNormal")) return ConditionPriority.AboveNormal;
            else if (string.Equals(s, "BelowNormal")) return ConditionPriority.BelowNormal;
            else if (string.Equals(s, "Low")) return ConditionPriority.Low;
            else return ConditionPriority.Normal;
        }

    }
}

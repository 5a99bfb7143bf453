/*
 * Moves rule subtype with no fields of its own; only its type sets it apart.
 */
using System;

namespace Assets.Scripts.Match3InGameModels.Models.AdaptiveModels
{
    [Serializable]
    public class LevelUnusedMovesAdaptiveRuleModel : MovesAdaptiveRuleModel
    {
    }
}

/*
 * Serializable base class for adaptive rule models; it adds nothing to BaseModel.
 */
using System;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.Scripts.Match3InGameModels.Models.AdaptiveModels
{
    [Serializable]
    public class AdaptiveRuleModel : BaseModel
    {
    }
}

/*
 * Settings for locking shuffles: start and stop trigger names, target row indices, an
 * available-moves count and a locking period.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;

namespace Assets.Scripts.Match3InGameModels.Models.AdaptiveModels
{
    [Serializable]
    public class ShuffleLockerModel : BaseModel
    {
        public List<string> Triggers;
        public List<string> StopTriggers;
        public List<int> TargetRows;
        public int AvailableMoves;
        public int LockingPeriod;
        
        /// <summary>
        /// The three lists are rebuilt, so adding to or removing from the clone's lists leaves the
        /// original's lists unchanged; all three must be non-null.
        /// </summary>
        public override object Clone()
        {
            var clone = (ShuffleLockerModel)base.Clone();
            clone.Triggers = new List<string>(Triggers);
            clone.StopTriggers = new List<string>(StopTriggers);
            clone.TargetRows = new List<int>(TargetRows);
            return clone;
        }
    }
}

/*
 * Abstract serializable model of one win condition. It holds a type string, a list of modification
 * ids, a required flag and two 20-point curves for minimum and maximum target progress. f1 and f2
 * sample those curves at a point in [0,1] by linear interpolation. Equality and hashing compare
 * the type, flag and list but not the curves, while Clone copies all of them.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;
using Assets.modules.utils;

namespace Assets.scripts.inGame
{
    [System.Serializable]
    public abstract class WinConditionModel : BaseModel
    {
        public const int TargetProgressLength = 20;

        public WinConditionModel()
        {
            Modifications = new List<int>();
            Type = string.Empty;

            // By default the minimum curve is flat at 0 and the maximum curve is flat at 1.
            MinTargetProgress = new float[TargetProgressLength];
            MaxTargetProgress = new float[TargetProgressLength];

            for (var i = 0; i < TargetProgressLength; i++)
            {
                MinTargetProgress[i] = 0;
                MaxTargetProgress[i] = 1;
            }
        }

        [ModelField("type")]
        public string Type { get; set; }

        [ModelField("udModifications")]
        public List<int> Modifications { get; set; }

        [ModelField("required")]
        public bool Required { get; set; }

        [ModelField("minTargetProgress")]
        public float[] MinTargetProgress { get; set; }

        [ModelField("maxTargetProgress")]
        public float[] MaxTargetProgress { get; set; }

        public float f1(float x)
        {
            return f(MinTargetProgress, x);
        }

        public float f2(float x)
        {
            return f(MaxTargetProgress, x);
        }

        static float f(float[] v, float x)
        {
            // x maps onto the array's index range. With 20 entries, x = 0.5 gives 9.5, so the
            // result blends v[9] and v[10] with weight 0.5. Values of x outside [0,1] are clamped
            // first, and x = 1 returns the last entry.
            x = Mathf.Clamp01(x)*(v.Length-1);
            int i1 = (int)Mathf.Ceil(x);
            int i2 = (int)Mathf.Floor(x);
            return Mathf.Lerp(v[i2], v[i1], x - i2);
        }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj))
                return false;

            var other = obj as WinConditionModel;

            if (other == null)
                return false;

            // The progress curves take no part in equality, so two models that differ only in
            // their curves compare equal.
            return Required == other.Required &&
                   CollectionUtils.IsEquals(Modifications, other.Modifications) &&
                   string.Equals(Type, other.Type);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode()
                ^ Type.GetHashCode()
                ^ Convert.ToInt32(Required)
                ^ Modifications.GetElementsHashCode();
        }

        public override object Clone()
        {
            WinConditionModel clone = (WinConditionModel)base.Clone();
            // The list and both arrays are given new copies, so edits to the clone never reach
            // this instance.
            clone.Modifications = new List<int>(Modifications);
            clone.MinTargetProgress = MinTargetProgress != null ? (float [])MinTargetProgress.Clone() : null;
            clone.MaxTargetProgress = MaxTargetProgress != null ? (float [])MaxTargetProgress.Clone() : null;
            return clone;
        }
    }
}

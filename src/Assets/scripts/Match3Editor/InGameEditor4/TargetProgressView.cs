/*
 * Opens a min and a max progress graph for editing. Apply closes the view and raises Applyed with
 * the min graph's, then the max graph's, 0–1 arrays. Cancel closes it and raises Canceled.
 */
using System;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    public class TargetProgressView : MonoBehaviour
    {
        [SerializeField]
        private Graph maxGraph;
        [SerializeField]
        private Graph minGraph;
        [SerializeField]
        private InGameSettings settings;

        public event Action<float[], float[]> Applyed;

        public event Action Canceled;
        public void Init(float[] minPoints, float[] maxPoints, int targetAmount)
        {
            this.gameObject.SetActive(true);
            this.minGraph.Init(minPoints);
            // Only the max graph gets axis labels, stepping by a fifteenth of each amount, floored
            // at 1. A target of 10 gives 10/15 = 0, so the step becomes 1.
            this.maxGraph.Init(maxPoints, targetAmount, Math.Max(1, targetAmount/15), this.settings.ResourceAmount, Math.Max(1, this.settings.ResourceAmount/15));
        }
        public void _OnApplyBtnClick()
        {
            this.gameObject.SetActive(false);
            if (this.Applyed != null)
            {
                this.Applyed(this.minGraph.GenerateYArray(),this.maxGraph.GenerateYArray());
            }
        }
        public void _OnCancelBtnClick()
        {
            this.gameObject.SetActive(false);
            if (this.Canceled != null)
            {
                this.Canceled();
            }
        }
    }
}

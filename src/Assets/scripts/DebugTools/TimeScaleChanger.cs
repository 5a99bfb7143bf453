/*
 * Debug control that moves the global time scale up or down in steps of 0.1, clamped to the range
 * 0 to 5, and shows the current value in a label. OnEnable reads the current scale so that steps
 * start from whatever value is already in effect.
 */
using UnityEngine;

namespace Assets.Scripts.DebugTools
{
    public class TimeScaleChanger : BaseDebugComponent
    {
        #region Fields
        private const float MAX_TIME_SCALE = 5f;
        private const float MIN_TIME_SCALE = 0f;
        private float amount;
        #endregion

        #region Properties
        public UILabel amountLabel;
        #endregion

        #region Methods
        public void IncreaseTimeScale()
        {
            amount += .1f;
            if(amount > MAX_TIME_SCALE)
            {
                amount = MAX_TIME_SCALE;
            }

            Time.timeScale = amount;
            amountLabel.text = amount.ToString();
        }

        public void DecreaseTimeScale()
        {
            amount -= .1f;
            // A scale of 0 freezes scaled time and is the lowest value allowed here.
            if(amount < MIN_TIME_SCALE)
            {
                amount = MIN_TIME_SCALE;
            }

            Time.timeScale = amount;
            amountLabel.text = amount.ToString();
        }
        #endregion

        #region MonoBehaviour Callbacks
        private void OnEnable()
        {
            amount = Time.timeScale;
            amountLabel.text = amount.ToString();
        }
        #endregion
    }
}

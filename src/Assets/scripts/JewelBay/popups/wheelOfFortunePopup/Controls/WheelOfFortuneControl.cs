using System;
using System.Collections;
using UnityEngine;

namespace Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls
{
    /// <summary>
    /// The wheel is split into one equal segment per reward, segment i at i * 360 / count degrees,
    /// and the pointer stands at 0. A spin picks the winner by the rewards' weights, turns the
    /// wheel clockwise through fullTurns turns onto that segment along spinCurve, then reports it.
    /// The spin runs on unscaled time: the popup manager stops game time while the wheel's popup is up.
    /// </summary>
    public class WheelOfFortuneControl : MonoBehaviour, IWheelOfFortuneControl
    {
        [SerializeField]
        private GameObject wheel;

        [SerializeField]
        private GameObject shadow;

        [SerializeField]
        private float spinDuration = 4f;

        [SerializeField]
        private int fullTurns = 5;

        [SerializeField]
        private AnimationCurve spinCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        private WheelReward[] rewards = new WheelReward[0];
        private bool isSpinning;

        public event Action<int> SpinCompleted;

        public bool IsShadowEnabled
        {
            get { return shadow != null && shadow.activeSelf; }
            set
            {
                if (shadow != null)
                {
                    shadow.SetActive(value);
                }
            }
        }

        public GameObject Wheel
        {
            get { return wheel; }
        }

        public void Setup(WheelReward[] rewards)
        {
            this.rewards = rewards ?? new WheelReward[0];
        }

        /// <summary>
        /// Ignored while the wheel is turning. Without rewards, or with no weight at all, it
        /// reports -1 at once.
        /// </summary>
        public void Rotate()
        {
            if (isSpinning)
            {
                return;
            }

            int winner = PickReward();
            if (winner < 0)
            {
                OnSpinCompleted(winner);
                return;
            }
            StartCoroutine(Spin(winner));
        }

        private int PickReward()
        {
            float total = 0f;
            for (int i = 0; i < rewards.Length; i++)
            {
                total += Mathf.Max(0f, rewards[i].probabilty);
            }
            if (total <= 0f)
            {
                return -1;
            }

            float roll = UnityEngine.Random.Range(0f, total);
            for (int i = 0; i < rewards.Length; i++)
            {
                float weight = Mathf.Max(0f, rewards[i].probabilty);
                if (roll < weight)
                {
                    return i;
                }
                roll -= weight;
            }
            // The roll can equal the total; it then falls to the last weighted reward.
            for (int i = rewards.Length - 1; i >= 0; i--)
            {
                if (rewards[i].probabilty > 0f)
                {
                    return i;
                }
            }
            return -1;
        }

        private IEnumerator Spin(int winner)
        {
            isSpinning = true;

            float step = 360f / rewards.Length;
            float start = wheel.transform.localEulerAngles.z;
            // Clockwise lowers the angle: the turn left to reach the segment, plus the full turns.
            float turn = fullTurns * 360f + Mathf.Repeat(start - winner * step, 360f);

            float elapsed = 0f;
            while (elapsed < spinDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                float progress = spinCurve.Evaluate(Mathf.Clamp01(elapsed / spinDuration));
                wheel.transform.localEulerAngles = new Vector3(0f, 0f, start - turn * progress);
                yield return null;
            }
            wheel.transform.localEulerAngles = new Vector3(0f, 0f, start - turn);

            isSpinning = false;
            OnSpinCompleted(winner);
        }

        private void OnSpinCompleted(int winner)
        {
            if (SpinCompleted != null)
            {
                SpinCompleted(winner);
            }
        }
    }
}

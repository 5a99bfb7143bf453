/*
 * Counts down from Duration in whole real-time seconds, shows the remainder as mm:ss in a label,
 * and raises Timeout when the count reaches zero. StartTimer launches the coroutine, asks an
 * attached timer popup to run its own timer, and plays a start sound. StopTimer halts the
 * coroutine and plays the end sound only when the count has run out. Start shows the label and
 * starts the timer at once, and the timeout path stops the timer before invoking listeners.
 */
using System;
using System.Collections;
using Assets.scripts.Sounds;
using Popups;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controls
{
    public class TimerControl : MonoBehaviour
    {
        public float _duration = 10f;
        
        public UILabel Label;
        public SoundEvent _startTimerAudioSource;
        public SoundEvent _endTimerAudioSource;
        public SoundEvent _stopTimerAudioSource;
        
        [SerializeField] private Popup _popupWithTimer;
        
        public float Duration
        {
            get { return _duration; }
            set { _duration = value; }
        }

        /// <summary>
        /// Guards against starting twice; only StopTimer clears it.
        /// </summary>
        private bool _isStarted;
        
        private Coroutine _timer;        
        
        public event Action<TimerControl> Timeout;

        public void StopTimer()
        {
            if (!_isStarted || _timer == null)
            {
                return;
            }
            
            try
            {
                StopCoroutine(_timer);
            }
            catch (NullReferenceException)
            {
                // ignored
            }

            _timer = null;
            
            if (_endTimerAudioSource != null && Duration <= 0f)
            {
                _endTimerAudioSource.Play();
            }
            _isStarted = false;
        }

        public void StartTimer()
        {
            if (_isStarted) return;

            _timer = StartCoroutine(OnTimedEvent());

            if (_popupWithTimer != null)
            {
                (_popupWithTimer as ITimerPopup)?.RunTimer();
            }
            
            if (_startTimerAudioSource != null)
            {
                _startTimerAudioSource.Play();
            }           
            _isStarted = true;
        }

        /// <summary>
        /// Each step shows the label, waits one unscaled second, then lowers Duration by one. With
        /// Duration 3 the label reads 00:03, 00:02, 00:01, then 00:00; at that point Duration is
        /// clamped to 0 and OnTimeout runs without a further wait.
        /// </summary>
        IEnumerator OnTimedEvent()
        {

            while (Duration >= 0f)
            {
                SetTimerLabel();

                if (Duration <= 0f)
                {
                    Duration = 0f;
                    OnTimeout();
                }
                else
                {
                    yield return new WaitForSecondsRealtime(1f);
                }

                Duration--;
            }
        }

        /// <summary>
        /// Rounds up, so 2.4 seconds shows 00:03. For 75 seconds, 75 / 60 = 1 and 75 % 60 = 15,
        /// shown as 01:15.
        /// </summary>
        protected virtual void SetTimerLabel()
        {
            var seconds = Mathf.CeilToInt(_duration);
            Label.text = string.Format("{0:00}:{1:00}", seconds / 60, seconds % 60);
        }

        /// <summary>
        /// StopTimer runs before the listeners, so a handler that calls StartTimer again finds
        /// _isStarted already cleared.
        /// </summary>
        private void OnTimeout()
        {
            StopTimer();

            if (Timeout == null) return;
            Timeout(this);
        }

        protected virtual void Start()
        {
            SetTimerLabel();
            StartTimer();
        }

        /// <summary>
        /// The stop sound plays whenever the component is destroyed, whether or not the timer was
        /// running.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (_stopTimerAudioSource != null)
            {
                _stopTimerAudioSource.Play();
            }
        }
    }
}

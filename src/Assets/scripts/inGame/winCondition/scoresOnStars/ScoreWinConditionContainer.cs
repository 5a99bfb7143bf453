using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.DeviceStatus;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;
using UnityEngine;

namespace Assets.Scripts.inGame.winCondition.scoresOnStars
{
    /// <summary>
    /// The score bar: it fills with the level score up to the last star's score and carries the
    /// stars of the level's score win conditions, each at its score along the bar.
    /// </summary>
    public class ScoreWinConditionContainer : MonoBehaviour
    {
        [SerializeField]
        protected UIProgressBar _bar;
        [SerializeField]
        protected Transform _startPointer;
        [SerializeField]
        protected Transform _endPointer;
        /// <summary>
        /// The part of the bar at which the last star sits.
        /// </summary>
        [SerializeField]
        protected float _lastStarPos = 1f;

        protected AbstractInGameCycleController _inGameCycleController;
        protected List<WinConditionScoresOnStars> starWCList = new List<WinConditionScoresOnStars>();

        private DeviceStatus deviceStatus;

        protected virtual void Awake()
        {
            _inGameCycleController = (AbstractInGameCycleController)SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
        }

        protected virtual void Start()
        {
            StartCoroutine(WaitForWinConditions());
        }

        protected virtual void OnDestroy()
        {
            if (_inGameCycleController != null && _inGameCycleController.ScoreManager != null)
            {
                _inGameCycleController.ScoreManager.ScoreChangedEvent -= OnScoreChngedEvent;
            }
            if (deviceStatus != null)
            {
                deviceStatus.OnResolutionChange -= ResolutionChange;
            }
        }

        /// <summary>
        /// The stars are known once the level is loaded; they are kept in ascending score order.
        /// </summary>
        private IEnumerator WaitForWinConditions()
        {
            while (_inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.notInited
                || _inGameCycleController.CurrentInGameState == AbstractInGameCycleController.InGameState.inited)
            {
                yield return null;
            }

            starWCList = new List<WinConditionScoresOnStars>();
            foreach (WinCondition winCondition in _inGameCycleController.CurrentWinConditions)
            {
                var star = winCondition as WinConditionScoresOnStars;
                if (star != null)
                {
                    starWCList.Add(star);
                }
            }
            starWCList.Sort((x, y) => x.ScoresOnStar.CompareTo(y.ScoresOnStar));

            if (starWCList.Count > 0)
            {
                StarsPosition();
            }

            _inGameCycleController.ScoreManager.ScoreChangedEvent += OnScoreChngedEvent;
            OnScoreChngedEvent(0, _inGameCycleController.ScoreManager.Score);

            deviceStatus = ComponentProvider.GetProviderComponent(typeof(DeviceStatus)) as DeviceStatus;
            if (deviceStatus != null && deviceStatus.IsRotationForbidden == false)
            {
                deviceStatus.OnResolutionChange += ResolutionChange;
            }
        }

        /// <summary>
        /// The bar is full at the last star's score, e.g. 450 of 900 with the last star at 1 gives
        /// half a bar.
        /// </summary>
        protected virtual void OnScoreChngedEvent(int prevScore, int currentScore)
        {
            if (_bar == null || starWCList.Count == 0)
            {
                return;
            }
            float wholeScore = starWCList[starWCList.Count - 1].ScoresOnStar;
            _bar.value = wholeScore > 0 ? Mathf.Clamp01(currentScore / wholeScore * _lastStarPos) : 1f;
        }

        /// <summary>
        /// Each star sits between the pointers in proportion to its score over the last star's.
        /// </summary>
        protected virtual void StarsPosition()
        {
            float wholeScore = starWCList[starWCList.Count - 1].ScoresOnStar;
            foreach (WinConditionScoresOnStars star in starWCList)
            {
                if (star.ScoreBarStar == null || _startPointer == null || _endPointer == null)
                {
                    continue;
                }
                star.ScoreBarStar.position = _startPointer.position + (_endPointer.position - _startPointer.position) * star.ScoresOnStar / wholeScore * _lastStarPos;
            }
        }

        protected virtual void ResolutionChange(Vector2 resolution)
        {
            StartCoroutine(StarsPositionWait());
        }

        /// <summary>
        /// Waits a frame for the layout to settle.
        /// </summary>
        protected virtual IEnumerator StarsPositionWait()
        {
            yield return null;
            StarsPosition();
        }
    }
}

/*
 * Holds inspector-tuned timings and curves for the board collapse. These cover falls between
 * cells, row-based fall delays, drops from generators and their speed-up, and collapse pauses. A
 * single scene instance is exposed through the static Instance, which is set in Awake and cleared
 * in OnDestroy. The setter logs when a second instance registers but still replaces the first; the
 * getter logs when none exists and returns null. Awake also precomputes the diagonal falling and
 * racing times by multiplying the straight times by the base SQRT_2 constant, so reads before
 * Awake return zero.
 */
using UnityEngine;

namespace Tweeners
{
    public class CollapseTweenParams : AbstractTweenParams
    {
        [HeaderAttribute("Коэффициент первого опадения элемента между клетками")]
        public float fallingStartWayTime = 1;

        [HeaderAttribute("Falling")]
        [HeaderAttribute("Время падения между клетками (Анимация перелета из одной клетки в другую)")]
        public float fallingTime;

        [HeaderAttribute("Кривая первого опадения элемента между клетками")]
        public AnimationCurve fallingStartCurve;

        [HeaderAttribute("Кривая следующих опадений элемента между клетками")]
        public AnimationCurve fallingLinearCurve;

        [HeaderAttribute("Задержка первого опадения элемента между клетками")]
        public float fallingStartDelay;

        [HeaderAttribute("Задержка следующих опадений  элемента между клетками (Пока отпилено)")]
        public float fallingDelay;

        [Tooltip("Кривая задержек старта опадений между строками, значения абсолютные " +
                 "(какие значения на кривой, такие и будут тайминги")]
        public AnimationCurve fallingDelayCurve;

        /// <summary>
        /// The left bound of the allowed timing window starts here, within 0..1. The default is 0,
        /// next to a right bound of 0.5.
        /// </summary>
        [Tooltip("Начальное положение левой границы отрезка " +
                 "допустимых значений таймингов")]
        [Range(0f, 1f)]
        public float startingDelayXMin;

        [Tooltip("Начальное положение правой границы отрезка " +
                 "допустимых значений таймингов")]
        [Range(0f, 1f)]
        public float startingDelayXMax = 0.5f;

        /// <summary>
        /// The distance both window bounds shift per second.
        /// </summary>
        [Tooltip("Величина, на которую будут смещаться границы " +
                 "допустимых значений, за одну секунду")]
        public float fallingDelayDx;

        [HeaderAttribute("Delays")]
        public float timeBetweenGenerations = 0.1f;

        [Header("Выпадение из генераторов")]
        public AnimationCurve racingCurve;

        public float racingTime;

        private float diagonalFallingTime;

        private float diagonalRacingTime;

        private static CollapseTweenParams _self;

        [HeaderAttribute("Генераторы")]
        [HeaderAttribute("Количество выпадений из генератора для ускорения")]
        public int generatorsStepsToFastFall = 3;

        /// <summary>
        /// The per-step speed-up amount, 0.01 by default.
        /// </summary>
        [HeaderAttribute("Шаг ускорения выпадения из генераторов")]
        public float generatorsStepsToFastFallStep = 0.01f;

        /// <summary>
        /// Drops closer together than this (0.3 s by default) count as one continuous sequence.
        /// </summary>
        [HeaderAttribute("Время между выпадениями, которое предполагает выпадение элементов друг за другом")]
        public float timeToCountFastGeneration = 0.3f;

        [HeaderAttribute("Collapse timings")]
        [Tooltip("Пауза перед стартом коллапса")]
        public float collapseDelay;

        [Tooltip("Время неактивности коллапса, по прошествию которого будут сброшены параметры коллапса")]
        public float collapseResetTime;

        public float DiagonalFallingTime
        {
            get
            {
                return diagonalFallingTime;
            }
        }

        public float DiagonalRacingTime
        {
            get
            {
                return diagonalRacingTime;
            }
        }

        public static CollapseTweenParams Instance
        {
            get
            {
                if (_self == null)
                {
                    Debug.LogError("BlockFallTweenParams was not created or wasnt awaken");
                }
                return _self;
            }
            set
            {
                // A duplicate is logged but still overwrites the instance, so the last one to wake
                // wins.
                if (_self != null && value != null)
                {
                    Debug.LogError("Multiple BlockFallTweenParams objects");
                }
                _self = value;
            }
        }

        private void Awake()
        {
            Instance = this;
            diagonalFallingTime = fallingTime * SQRT_2;
            diagonalRacingTime = racingTime * SQRT_2;
        }


        private void OnDestroy()
        {
            Instance = null;
        }
    }
}

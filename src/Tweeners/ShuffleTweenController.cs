/*
 * Holds scene-set tuning for the shuffle animation: duration, timing curve, scale vector, cursor
 * following and animation type. It exposes a single instance through a static Instance that is set
 * in Awake and cleared in OnDestroy.
 */
using UnityEngine;

namespace Tweeners
{
    public class ShuffleTweenController : AbstractTweenParams
    {
        public enum CellAnimationType
        {
            move,
            movaAndScale
        }

        #region singleton

        private static ShuffleTweenController _self;

        /// <summary>
        /// The getter logs an error but still returns null before Awake has run; the setter logs
        /// when a second instance arrives, yet still replaces the first.
        /// </summary>
        public static ShuffleTweenController Instance
        {
            get
            {
                if (_self == null)
                {
                    Debug.LogError("ShuffleTweenController was not created or wasnt awaken");
                }
                return _self;
            }

            set
            {
                // Assigning null never logs, so OnDestroy can clear the slot quietly.
                if (_self != null && value != null)
                {
                    Debug.LogError("Multiple ShuffleTweenController objects");
                }
                _self = value;
            }
        }

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            Instance = null;
        }
        #endregion

        [Tooltip("Продолжительность шаффла")]
        public float shuffleDuration;

        [Tooltip("Кривая таймингов")] 
        public AnimationCurve animationCurve;

        [Tooltip("Вектор анимации скейла")] 
        public Vector3 ScaleVector = new Vector3(0.3f, 0.3f, 0.3f);

        [Tooltip("Следит ли за курсором камень при нажатии")]
		public bool MoveForMouse = false;

        [Tooltip("Тип анимации")]
        public CellAnimationType animationType = CellAnimationType.move;
    }
}

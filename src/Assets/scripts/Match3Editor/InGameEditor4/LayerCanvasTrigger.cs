/*
 * Turns an NGUI toggle into a layer switch: it exposes a configured layer number and the toggle's
 * on/off state. It raises ValueChanged with itself whenever the toggle changes, so listeners can
 * read both.
 */
using System;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4
{
    [RequireComponent(typeof(UIToggle))]
    public class LayerCanvasTrigger : MonoBehaviour
    {
        [SerializeField]
        private int layer;

        private UIToggle _toggle;

        public Action<LayerCanvasTrigger> ValueChanged;


        /// <summary>
        /// Fetched lazily and cached, so Value can be read even before Awake runs.
        /// </summary>
        private UIToggle toggle
        {
            get
            {
                if (_toggle == null)
                {
                    _toggle = GetComponent<UIToggle>();
                }
                return _toggle;
            }
        }

        public int Layer
        {
            get
            {
                return layer;
            }
        }

        public bool Value
        {
            get
            {
                return toggle.value;
            }
        }

        #region monobehaviour

        /// <summary>
        /// Registers with the toggle's change list once, when the component wakes.
        /// </summary>
        private void Awake()
        {
            toggle.onChange.Add(new EventDelegate(OnToggleValueChanged));
        }

        #endregion

        void OnToggleValueChanged()
        {
            if (ValueChanged != null)
                ValueChanged(this);
        }
    }
}

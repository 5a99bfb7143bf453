/*
 * Generic toggle row that holds one model and reports changes: Init stores the model, subclasses
 * add label text, and OnToggleValueChanged raises ValueChangedEvent with this row.
 */
using UnityEngine;

namespace LevelCloning
{
    public class MapToggle<T> : MonoBehaviour
    {
        [SerializeField]
        UIToggle toggle;
        [SerializeField]
        UILabel label;

        public UIToggle Toggle { get { return toggle; } }
        public UILabel Label { get { return label; } }
        public T Model { get; private set; }

        public event System.Action<MapToggle<T>> ValueChangedEvent;

        /// <summary>
        /// Overrides call this first so Model is set before they use the model.
        /// </summary>
        public virtual void Init(T model)
        {
            Model = model;
        }

        public void OnToggleValueChanged()
        {
            if (ValueChangedEvent != null)
                ValueChangedEvent(this);
        }
    }
}

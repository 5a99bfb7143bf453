/*
 * Wraps a single placed element on a cell: its first UIWidget, found on Awake, gives the drawing
 * depth and on/off display state. GetModel finds a model provider in the element's hierarchy and
 * returns its BaseModel, or null when there is none.
 */
using Assets.Scripts.Utils.MVVMUtils;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4 {
    public class ElementLayout : MonoBehaviour {
        private UIWidget sprite;

        public int Layer {
            get {
                return sprite.depth;
            }
        }

        public bool IsDisplay {
            get { return sprite.enabled; }
            set {
                sprite.enabled = value;
            }
        }

        void Awake() {
            sprite = GetComponentInChildren<UIWidget>();
            if (sprite == null) {
                Debug.LogWarning("sprite == null!");
            }
        }

        public BaseModel GetModel() {
            var modelProvider = GetComponentInChildren<MonoBehavioursModelProvider>();
            if (modelProvider == null) {
                return null;
            } else {
                return modelProvider.GetModel(typeof(BaseModel)) as BaseModel;
            }
        }
    }
}

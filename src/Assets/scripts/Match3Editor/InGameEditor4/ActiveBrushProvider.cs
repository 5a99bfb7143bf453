/*
 * Tracks which editor brush is selected through UI toggles. When a toggle turns on, the previously
 * stored brush's toggle is switched off and the toggle's child brush becomes the stored one. The
 * getters report brushes only while they are active and enabled.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.scripts.Match3Editor.InGameEditor4 {
    public class ActiveBrushProvider : MonoBehaviour {
        Brush activeBrush = null;
        public Brush ActiveBrush {
            get {
                return (
                    activeBrush != null && 
                    activeBrush.isActiveAndEnabled 
                    ) ? activeBrush: null;
            }
        }

        [SerializeField]
        List<Brush> cleanerBrushes;
        public Brush CleanerActiveBrush {
            get {
                return cleanerBrushes.FirstOrDefault(b => b.isActiveAndEnabled);
            }
        }

        /// <summary>
        /// Turning a toggle off clears the selection only if its brush is the stored one, so the
        /// late off-event from a replaced toggle keeps the new choice.
        /// </summary>
        public void _OnToggleValueChange( UIToggle aToggle ) {
            if (aToggle.value) {
                if (activeBrush != null) {
                    activeBrush.GetComponent<UIToggle>().value = false;
                }
                activeBrush = aToggle.GetComponentInChildren<Brush>();
            } else if (activeBrush == aToggle.GetComponentInChildren<Brush>()) {
                activeBrush = null;
            }
        }
    }
}

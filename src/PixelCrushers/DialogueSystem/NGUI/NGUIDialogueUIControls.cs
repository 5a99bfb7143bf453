/*
 * Shows or hides an NGUI control, playing any DialogueUITweener on it forward when shown and
 * backward when hidden, so it deactivates only after the hide tween ends.
 */
using System;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI
{
    [Serializable]
    public static class NGUIDialogueUIControls
    {

        public static void SetControlActive(GameObject control, bool value)
        {
            // A null control is ignored.
            if (control != null)
            {
                if (value)
                {
                    // The control is activated before its tween plays, and is left as is if
                    // already active.
                    if (!control.activeSelf) NGUITools.SetActive(control, true);
                    var tween = control.GetComponent<DialogueUITweener>();
                    if (tween != null) tween.PlayForward(null, float.NaN);
                }
                else if (control.activeSelf)
                {
                    var tween = control.GetComponent<DialogueUITweener>();
                    if (tween != null)
                    {
                        // Deactivation waits for the tween's completion callback so the hide
                        // animation stays visible.
                        tween.PlayBackward(() => { NGUITools.SetActive(control, false); }, float.NaN);
                    }
                    else
                    {
                        NGUITools.SetActive(control, false);
                    }
                }
            }
        }
    }
}

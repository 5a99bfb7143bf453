/*
 * Fades a circular blackout overlay in or out, optionally around an iso object, and keeps the
 * sequencer waiting until the tween completes. A fade-in creates the overlay under the popup
 * parent and plays it forward. A later fade-out command plays that same overlay in reverse and
 * destroys it when done. The overlay is held in a static field, so separate command instances
 * share it.
 */
using System;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Commands circle blackout.
    /// 
    /// Parameters:
    /// 
    /// 0 - is fadeOut or fadeIn;
    /// 1 - optional iso object name.
    /// </summary>
    public class SequencerCommandCircleBlackOut : SequencerCommand {
        
        /// <summary>
        /// Shared by all instances so that a fade-out finds the overlay a fade-in created. It is
        /// not cleared after Destroy; later checks rely on Unity's overloaded null comparison for
        /// destroyed objects.
        /// </summary>
        private static CircleBlackOutController activeBlackOut;
        /// <summary>
        /// Kept so that OnTweenCompleted knows whether to destroy the overlay.
        /// </summary>
        private bool fadeIn;

        public SequencerCommandCircleBlackOut() {
        }

        private void Start() {

            fadeIn = GetParameterAsBool(0, false);

            string isoObjectName = GetParameter(1);

            IsoFieldObject isoObject = null;

            if (string.IsNullOrEmpty(isoObjectName) == false) {
                isoObject = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(isoObjectName);

                // A failed lookup is only logged, and the tween then runs with a null target
                // object.
                if (isoObject == null) {
                    SendErrorLog("Failed to get isoObject " + isoObjectName);
                }
            }

            if (fadeIn) {

                // Only one overlay is kept: any leftover is destroyed before a new one takes the
                // field.
                if (activeBlackOut != null) {

                    SendErrorLog("There is active blackout, destroying it");
                    UnityEngine.Object.Destroy(activeBlackOut.gameObject);
                }
                
                activeBlackOut = NGUITools.AddChild(Singleton<PopupManager>.Instance.PopupParent.gameObject, CircleBlackOutController.LoadedInstance.gameObject).GetComponent<CircleBlackOutController>();

                activeBlackOut.PlayForward(OnTweenCompleted, isoObject == null ? null : isoObject.gameObject);
            } else {

                if (activeBlackOut != null) {
                    activeBlackOut.PlayReverse(OnTweenCompleted, isoObject == null ? null : isoObject.gameObject);
                } else {
                    SendErrorLog("There is no active blackout, cant do fadeout");

                    // With no overlay nothing plays, so the command ends here instead of in
                    // OnTweenCompleted.
                    Stop();
                }
            }
        }

        private void OnTweenCompleted() {

            if (fadeIn == false) {
                UnityEngine.Object.Destroy(activeBlackOut.gameObject);
            }

            Stop();
        }
    }
}

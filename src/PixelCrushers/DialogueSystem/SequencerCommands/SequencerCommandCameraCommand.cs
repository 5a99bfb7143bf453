/*
 * Shared base for the camera sequencer commands: it looks up the scene's CameraController, parses
 * zoom parameters and resolves a target name to a focus Transform. Subclasses read their own
 * parameters, call TryGetZoomValue and GetTargetTransform, then pass the results to the
 * controller. The two type constants are the strings a command's type parameter must match for a
 * target to be resolved.
 */
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Abstract class for camera commands.
    /// </summary>
    public abstract class SequencerCommandCameraCommand : SequencerCommand {

        public const string ISO_OBJECT_TYPE = "isoObject";
        public const string ONE_SHOT_ANIM_TYPE = "oneShotAnim";

        protected SequencerCommandCameraCommand() {
        }

        /// <summary>
        /// Looked up again on every read; it is null when the scene provides no CameraController,
        /// which subclasses check before use.
        /// </summary>
        public CameraController CameraController {
            get { return SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController; }
        }

        /// <summary>
        /// Exactly one output gets a parsed value and the other stays NaN, so callers tell the mode
        /// by which one is NaN. For example, "50%" gives percent 50 and size NaN, while "100" gives
        /// size 100 and percent NaN. On a failed parse, TryParse writes 0, so "abc%" leaves percent
        /// 0 and returns false.
        /// </summary>
        public bool TryGetZoomValue(string zoomString, out float zoomPercentValue, out float zoomSizeValue) {
            bool result = true;
            zoomPercentValue = float.NaN;
            zoomSizeValue = float.NaN;

            if (zoomString.Contains("%")) // zoomString == "50%"
                result = float.TryParse(zoomString.Replace("%", string.Empty), out zoomPercentValue);
            else // zoomString == "100" just number
                result = float.TryParse(zoomString, out zoomSizeValue);

            return result;
        }

        public Transform GetTargetTransform(string objectName, string objectType) {
            if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(objectType))
                return null;

            // The literal text "null" lets a script ask for no target on purpose.
            if (objectName == "null")
                return null;

            Transform returnTransform = null;

            switch (objectType) {
                case ISO_OBJECT_TYPE:
                    returnTransform = GetIsoObjectFocusTransform(objectName);
                    break;
                case ONE_SHOT_ANIM_TYPE:
                    returnTransform = GetOneShotAnimFocusTransform(objectName);
                    break;
                // An unrecognised type string yields null without logging.
                default:
                    break;
            }

            return returnTransform;
        }

        private Transform GetIsoObjectFocusTransform(string objectName) {

            var isoObjectTransform = BaseIsoFieldController.Instance.GetIsoFieldObjectByName(objectName);

            if (isoObjectTransform == null) {
                SendErrorLog("There is no object " + objectName);
                return null;
            }

            var focusTransform = isoObjectTransform.FocusTransform;

            return focusTransform;
        }

        private Transform GetOneShotAnimFocusTransform(string objectName) {

            // A missing key and a null entry are both logged and both yield null.
            if (OneShotAnim.spawnedObjects.ContainsKey(objectName) == false || OneShotAnim.spawnedObjects[objectName] == null) {
                SendErrorLog("There is no object " + objectName);
                return null;
            }

            var oneShotAnimObject = OneShotAnim.spawnedObjects[objectName] as OneShotAnim;
            var focusTransform = oneShotAnimObject.FocusTransform;

            return focusTransform;
        }
    }
}

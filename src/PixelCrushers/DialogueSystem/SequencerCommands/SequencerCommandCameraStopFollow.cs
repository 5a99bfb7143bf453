/*
 * Stops camera following, either right away or, when parameter 0 is true, only after the camera
 * has come to rest. The command ends as soon as following is stopped.
 */
using System.Collections;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.SequencerCommands {

    /// <summary>
    /// Commands the camera to stop follow.
    ///
    /// Parameters:
    /// 0 - is wait or not.
    /// </summary>
    public class SequencerCommandCameraStopFollow : SequencerCommandCameraCommand {

        public SequencerCommandCameraStopFollow() {
        }

        public void Start() {

            var targetController = CameraController;
            if (targetController == null) {
                Stop();
                return;
            }

            bool waitForStop = GetParameterAsBool(0, false);

            if (waitForStop) {
                StartCoroutine(WaitForStopCoroutine(targetController));
            } else {
                targetController.StopFollowing();
                Stop();
            }
        }

        private IEnumerator WaitForStopCoroutine(CameraController cc) {

            var pos = (Vector2) cc.transform.position;
            var lastPos = (Vector2) cc.transform.position;

            // The do-while yields at least one frame before the first comparison. The loop ends on
            // the first frame the camera's 2D position has moved no more than 0.00001 since the
            // previous frame.
            do {
                lastPos = pos;
                yield return null;
                pos = (Vector2) cc.transform.position;
            } while (Vector2.Distance(pos, lastPos) > 0.00001f);

            cc.StopFollowing();
            Stop();
        }
    }
}

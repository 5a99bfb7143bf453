/*
 * Points the finger at the first active boost button found in the boost controller's buttonMap,
 * ignoring the hint model and index. It returns null when no button is active in the hierarchy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.scripts.inGame.blob.BlobComponents {
    public class FingerInGameHammerBlobComponent : FingerInGameHintBlobComponent {

        protected override Vector3? GetBoostButtonPos(InGameHintModel hintModel, int index) {
            var buttonMap = inGameCycleController.BoostController.buttonMap;
            foreach (KeyValuePair<UIButton, Boost> buttonToBoost in buttonMap) {
                var button = buttonToBoost.Key;
                if (button.gameObject.activeInHierarchy) {
                    return button.gameObject.transform.position;
                }
            }
            return null;
        }
    }
}

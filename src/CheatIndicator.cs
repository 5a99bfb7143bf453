/*
 * Every frame, shows whether the cheater-detection key is present in PlayerPrefs.
 */
using UnityEngine;

public class CheatIndicator : MonoBehaviour {

    public UILabel label;

    void Update() {
        if (PlayerPrefs.HasKey(CheaterDetector.CheaterDetectedPrefsKey)) {
            label.text = "CHEATER";
        } else {
            label.text = "NO_CHEATER";
        }
    }
}

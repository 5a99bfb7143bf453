/*
 * Exposes the static VibrationController.Vibrate as a method on a component instance.
 */
using UnityEngine;

public class DeviceVibrationComponent : MonoBehaviour {

    public void Vibrate(float duration)
    {
        VibrationController.Vibrate(duration);
    }
}

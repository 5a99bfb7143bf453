using UnityEngine;

public class DayTimeChanger : MonoBehaviour {

    bool isDay = true;

    /// <summary>
    /// The state starts as day, so the first click switches to night.
    /// </summary>
    public void OnClick() {
        isDay = !isDay;
        if (isDay) {
            FXController.Instance.SetDay();
        } else {
            FXController.Instance.SetNight();
        }
    }
}

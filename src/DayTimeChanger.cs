/*
 * Switches the scene between day and night effects on each click, starting from day.
 */
using UnityEngine;

public class DayTimeChanger : MonoBehaviour {

    bool isDay = true;

    public void OnClick() {
        isDay = !isDay;
        if (isDay) {
            FXController.Instance.SetDay(0f);
        } else {
            FXController.Instance.SetNight(0f);
        }
    }
}

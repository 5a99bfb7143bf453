/*
 * Draws a slider on every GUI pass that sets Time.timeScale between 1 and 10.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class TimeScaleView : MonoBehaviour
{
    private void OnGUI()
    {
        Time.timeScale = GUI.HorizontalSlider(new Rect(10, 10, 200, 20), Time.timeScale, 1.0f, 10.0f);
    }
}

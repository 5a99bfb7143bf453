/*
 * Writes the duration followed by a localized seconds word into the label, picking the key by
 * count.
 */
using Assets.scripts.JewelBay.Controls;
using UnityEngine;

public class CatsTimerControl : TimerControl
{
  protected override void SetTimerLabel()
  {
    string secondsTranslation = "seconds";
    // Example: 3 picks seconds2, 1 picks second, and 0 or 5 and above keep seconds.
    if (_duration < 5 && _duration > 1)
    {
      secondsTranslation = "seconds2";
    }
    if (_duration == 1)
    {
      secondsTranslation = "second";
    }

    Label.text = string.Format(_duration + " " + Localization.Get(secondsTranslation));
  }
}

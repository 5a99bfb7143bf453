/*
 * Shows a countdown in a text label, refreshed every frame, from either a live timer given to Init
 * or a fixed number of seconds given to InitStatic. The live timer takes priority once set. The
 * seconds are split into their two largest units and passed to a localized format string.
 */
using Assets.modules.utils.timer;
using UnityEngine;

public class NGUITimerView : MonoBehaviour
{
	public UILabel label;

	public string localizedFormatKey;

	public string separator = string.Empty;

	public bool useTimeLocalization = true;

	public string daysLocalizationKey = "days_icon";

	public string hoursLocalizationKey = "hours_icon";

	public string minutesLocalizationKey = "minutes_icon";

	public string secondsLocalizationKey = "seconds_icon";

	private ITimer timer;

	private int staticTime;

	public void Init(ITimer timer)
	{
		this.timer = timer;
	}

	public void InitStatic(int staticTime)
	{
		this.staticTime = staticTime;
	}

	private void Update()
	{
		if (timer != null)
		{
			// Rounding up keeps a remaining 0.2 seconds showing as 1 instead of 0.
			UpdateLabel(Mathf.CeilToInt(timer.TimeToStop));
		}
		else
		{
			UpdateLabel(staticTime);
		}
	}

	private void UpdateLabel(int timeToStop)
	{
		int majorValue;
		int minorValue;
		// With localization off, the separator stands in for the major unit and the minor unit
		// stays empty.
		string majorUnit = separator;
		string minorUnit = string.Empty;
		// For example, 90061 seconds gives 1 day and 3661 % 86400 / 3600 = 1 hour.
		if (timeToStop >= 86400)
		{
			majorValue = timeToStop / 86400;
			minorValue = timeToStop % 86400 / 3600;
			if (useTimeLocalization)
			{
				majorUnit = Localization.Get(daysLocalizationKey);
				minorUnit = Localization.Get(hoursLocalizationKey);
			}
		}
		else if (timeToStop >= 3600)
		{
			majorValue = timeToStop / 3600;
			minorValue = timeToStop % 3600 / 60;
			if (useTimeLocalization)
			{
				majorUnit = Localization.Get(hoursLocalizationKey);
				minorUnit = Localization.Get(minutesLocalizationKey);
			}
		}
		else
		{
			majorValue = timeToStop / 60;
			minorValue = timeToStop % 60;
			if (useTimeLocalization)
			{
				majorUnit = Localization.Get(minutesLocalizationKey);
				minorUnit = Localization.Get(secondsLocalizationKey);
			}
		}
		// The format string receives {0} major value, {1} major unit, {2} minor value and {3}
		// minor unit.
		label.text = string.Format(Localization.Get(localizedFormatKey), majorValue, majorUnit, minorValue, minorUnit);
	}
}

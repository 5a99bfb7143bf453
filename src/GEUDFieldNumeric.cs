/*
 * Holds one integer user-data field with optional range clamping and a per-instance merge rule,
 * and reports the previous value to ValueChangeEvent subscribers. SetValue and limit changes both
 * go through UpdateValue, which applies the sync strategy, sets IsChanged and raises the event.
 * Init assigns directly, with no clamping and no IsChanged. Reset restores the constructor default
 * without raising the event.
 */
using System;
using UnityEngine;

public class GEUDFieldNumeric : GEUDField
{
	/// <summary>
	/// Selects how UpdateValue merges input: Max keeps the larger of the current value and the
	/// clamped input, LastChange stores the input unclamped, and Delta clamps and replaces.
	/// </summary>
	public enum SyncStrategy
	{
		Delta,
		Max,
		LastChange
	}

	private readonly SyncStrategy syncStrategy;

	private int minValue;

	private int maxValue;

	private int defaultValue;

	private bool autoClamp = true;

	public int Value { get; private set; }

	public int MaxValue
	{
		get
		{
			return maxValue;
		}
		set
		{
			// A new maximum below minValue is ignored. An accepted one re-runs UpdateValue on the
			// current value, which can clamp it down, set IsChanged and fire the event.
			if (maxValue != value)
			{
				if (value >= minValue)
				{
					UpdateLimits(minValue, value);
				}
			}
		}
	}

	public int MinValue => minValue;

	public bool AutoClamp
	{
		get
		{
			return autoClamp;
		}
		set
		{
			// Turning clamping on clamps the stored value at once, without an event or IsChanged.
			if (autoClamp != value && value)
			{
				autoClamp = value;
				Value = ClampValue(Value);
			}
			else
			{
				autoClamp = value;
			}
		}
	}

	public event Action<GEUDFieldNumeric, int> ValueChangeEvent;

	public GEUDFieldNumeric(string name, int defaultValue, SyncStrategy syncStrategy, int minValue = 0, int maxValue = int.MaxValue)
		: base(name)
	{
		this.syncStrategy = syncStrategy;
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.defaultValue = defaultValue;
		Value = defaultValue;
	}

	public GEUDFieldNumeric(GEUDFieldNumeric srcField)
		: base(srcField)
	{
		syncStrategy = srcField.syncStrategy;
		minValue = srcField.minValue;
		maxValue = srcField.maxValue;
		Value = srcField.Value;
	}

	public void Init(int value)
	{
		int prevValue = Value;
		Value = value;
		OnValueChanged(prevValue);
	}

	public void SetValue(int value, bool serverSync = false)
	{
		UpdateValue(value, serverSync);
	}

	public bool CheckValueOnOutOfRange(int value)
	{
		return value >= minValue && value <= maxValue;
	}

	/// <summary>
	/// Example with Max, range 0..10 and Value 5: input 3 keeps 5, and input 15 clamps to 10. The
	/// result is true when the stored value differs from the input.
	/// </summary>
	private bool UpdateValue(int value, bool serverSync = false)
	{
		int prevValue = Value;
		if (syncStrategy == SyncStrategy.Max)
		{
			Value = Math.Max(Value, ClampValue(value, serverSync));
		}
		else if (syncStrategy == SyncStrategy.LastChange)
		{
			Value = value;
		}
		else
		{
			Value = ClampValue(value, serverSync);
		}
		IsChanged = true;
		OnValueChanged(prevValue);
		if (Value != value)
		{
			return true;
		}
		return false;
	}

	private int ClampValue(int value, bool serverSync = false)
	{
		// serverSync skips the range, so values from the server are stored exactly as sent.
		if (serverSync || !autoClamp)
		{
			return value;
		}
		return Mathf.Clamp(value, minValue, maxValue);
	}

	private void OnValueChanged(int prevValue)
	{
		if (this.ValueChangeEvent != null)
		{
			this.ValueChangeEvent(this, prevValue);
		}
	}

	private void UpdateLimits(int newMinValue, int newMaxValue)
	{
		minValue = newMinValue;
		maxValue = newMaxValue;
		UpdateValue(Value);
	}

	public override void Reset()
	{
		if (Value != defaultValue)
		{
			Value = defaultValue;
			IsChanged = true;
		}
	}
}

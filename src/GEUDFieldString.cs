/*
 * Holds one string user-data field, stamps LastModificationTime on every SetValue, and reports the
 * previous value to ValueChangeEvent subscribers.
 */
using System;
using Assets.modules.utils;

public class GEUDFieldString : GEUDField
{
	private string defaultValue;

	public string Value { get; private set; }

	public int LastModificationTime { get; private set; }

	public int SyncingLastModificationTime { get; private set; }

	public event Action<GEUDFieldString, string> ValueChangeEvent;

	public GEUDFieldString(GEUDFieldString src)
		: base(src)
	{
		Value = src.Value;
		defaultValue = src.defaultValue;
		LastModificationTime = src.LastModificationTime;
	}

	public GEUDFieldString(string name, string value)
		: base(name)
	{
		Value = value;
		LastModificationTime = 0;
		defaultValue = value;
	}

	/// <summary>
	/// Returns the previous value. IsChanged is set even when the new value equals the old one.
	/// </summary>
	public string SetValue(string newValue)
	{
		string prevValue = Value;
		Value = newValue;
		IsChanged = true;
		LastModificationTime = TimeUtils.GetUnixTimeStamp();
		if (this.ValueChangeEvent != null)
		{
			this.ValueChangeEvent(this, prevValue);
		}
		return prevValue;
	}

	/// <summary>
	/// This is the load-time path: it updates Value and raises the event, but leaves IsChanged and
	/// LastModificationTime untouched.
	/// </summary>
	public string Init(string value)
	{
		string prevValue = Value;
		Value = value;
		if (this.ValueChangeEvent != null)
		{
			this.ValueChangeEvent(this, prevValue);
		}
		return prevValue;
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

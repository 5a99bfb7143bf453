// Stand-in for NGUI: UIPopupList, a drop-down list: its items with their data, the chosen item
// (value) and its data, and onChange when the choice changes, with UIPopupList.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : MonoBehaviour
{
	/// <summary>
	/// The list whose onChange is being run.
	/// </summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();

	/// <summary>
	/// The data of each item, by the item's index.
	/// </summary>
	public List<object> itemData = new List<object>();

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;

	/// <summary>
	/// The chosen item; choosing another one runs onChange.
	/// </summary>
	public string value
	{
		get { return mSelectedItem; }
		set { Set(value, true); }
	}

	/// <summary>
	/// The data of the chosen item, or null.
	/// </summary>
	public object data
	{
		get
		{
			int index = items.IndexOf(mSelectedItem);
			return index > -1 && index < itemData.Count ? itemData[index] : null;
		}
	}

	public void Set(string value, bool notify = true)
	{
		if (mSelectedItem == value) return;
		mSelectedItem = value;
		if (notify) TriggerCallbacks();
	}

	/// <summary>
	/// At start the chosen item (the first one when none is) is told to onChange.
	/// </summary>
	void Start()
	{
		if (string.IsNullOrEmpty(mSelectedItem))
		{
			if (items.Count > 0) value = items[0];
		}
		else TriggerCallbacks();
	}

	public void Clear()
	{
		items.Clear();
		itemData.Clear();
	}

	public void AddItem(string text)
	{
		items.Add(text);
		itemData.Add(text);
	}

	public void AddItem(string text, object data)
	{
		items.Add(text);
		itemData.Add(data);
	}

	protected void TriggerCallbacks()
	{
		if (current == this) return;
		UIPopupList before = current;
		current = this;
		EventDelegate.Execute(onChange);
		current = before;
	}
}

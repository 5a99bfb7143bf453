// Stand-in for NGUI: UIInput, a text field: its value shown on its label (the default text while
// empty), onChange on each change and onSubmit on Submit, with UIInput.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>
	/// The input whose onChange or onSubmit is being run.
	/// </summary>
	public static UIInput current;

	public UILabel label;

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected string mValue = "";
	[SerializeField] protected string mDefaultText = "";

	bool mInitDone = false;

	/// <summary>
	/// Shown on the label while the value is empty; the label's own text at first.
	/// </summary>
	public string defaultText
	{
		get
		{
			Init();
			return mDefaultText;
		}
		set
		{
			Init();
			mDefaultText = value;
			UpdateLabel();
		}
	}

	public string value
	{
		get
		{
			Init();
			return mValue;
		}
		set
		{
			Init();
			if (value == null) value = "";
			if (mValue == value) return;
			mValue = value;
			UpdateLabel();
			ExecuteOnChange();
		}
	}

	/// <summary>
	/// The value, by its older name.
	/// </summary>
	public string text
	{
		get { return value; }
		set { this.value = value; }
	}

	void Init()
	{
		if (mInitDone) return;
		mInitDone = true;
		if (label != null && string.IsNullOrEmpty(mDefaultText) && string.IsNullOrEmpty(mValue)) mDefaultText = label.text;
	}

	void Start()
	{
		Init();
		UpdateLabel();
	}

	/// <summary>
	/// Ends the typing: onSubmit runs.
	/// </summary>
	public void Submit()
	{
		if (!NGUITools.GetActive(this)) return;
		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onSubmit);
			current = null;
		}
	}

	protected void ExecuteOnChange()
	{
		if (current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	public void UpdateLabel()
	{
		if (label == null) return;
		label.text = string.IsNullOrEmpty(mValue) ? mDefaultText : mValue;
	}
}

// Stand-in for NGUI: UIToggle, a check box; toggles of the same group (not 0) are radio buttons:
// turning one on turns the others off. onChange runs on each change, with UIToggle.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : MonoBehaviour
{
	/// <summary>
	/// The enabled toggles.
	/// </summary>
	public static List<UIToggle> list = new List<UIToggle>();

	/// <summary>
	/// The toggle whose onChange is being run.
	/// </summary>
	public static UIToggle current;

	public int group = 0;

	/// <summary>
	/// The check mark: shown (alpha 1) while on, hidden while off.
	/// </summary>
	public UIWidget activeSprite;

	public bool startsActive = false;

	/// <summary>
	/// Whether a click may turn off the one toggle that is on in its group.
	/// </summary>
	public bool optionCanBeNone = false;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive = true;
	bool mStarted = false;

	/// <summary>
	/// On or off. Before the toggle starts this only sets the state it starts in.
	/// </summary>
	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set
		{
			if (!mStarted) startsActive = value;
			else if (group == 0 || value || optionCanBeNone) Set(value);
		}
	}

	void OnEnable()
	{
		if (!list.Contains(this)) list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}

	/// <summary>
	/// The toggle starts in startsActive, telling onChange.
	/// </summary>
	void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	void OnClick()
	{
		if (enabled) value = !value;
	}

	/// <summary>
	/// Sets the state; turning on also turns the group's other toggles off. onChange is told when
	/// notify is set and no other toggle's onChange is running.
	/// </summary>
	public void Set(bool state, bool notify = true)
	{
		if (!mStarted)
		{
			mIsActive = state;
			startsActive = state;
			ShowState();
			return;
		}
		if (mIsActive == state) return;

		if (group != 0 && state)
		{
			for (int i = 0; i < list.Count; )
			{
				UIToggle cb = list[i];
				if (cb != this && cb.group == group) cb.Set(false);
				if (i < list.Count && list[i] == cb) ++i;
			}
		}

		mIsActive = state;
		ShowState();

		if (notify && current == null)
		{
			current = this;
			EventDelegate.Execute(onChange);
			current = null;
		}
	}

	void ShowState()
	{
		if (activeSprite != null) activeSprite.alpha = mIsActive ? 1f : 0f;
	}
}

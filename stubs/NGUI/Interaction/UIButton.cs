// Stand-in for NGUI: UIButton, runs its onClick EventDelegates when clicked while enabled, and
// shows its state by color and by sprite name.
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIButtonColor
{
	/// <summary>
	/// The button whose onClick is being run.
	/// </summary>
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	[SerializeField] string mNormalSprite;
	public string hoverSprite;
	public string pressedSprite;
	public string disabledSprite;

	/// <summary>
	/// The sprite of the normal state: the target sprite's name when the button starts.
	/// </summary>
	public string normalSprite
	{
		get
		{
			if (!mInitDone) OnInit();
			return mNormalSprite;
		}
		set
		{
			if (!mInitDone) OnInit();
			mNormalSprite = value;
			if (mState == State.Normal) ApplySprite();
		}
	}

	/// <summary>
	/// A button takes clicks while it and its collider are enabled; turning it off disables the
	/// collider (the script itself when there is none) and shows the disabled state.
	/// </summary>
	public override bool isEnabled
	{
		get
		{
			if (!enabled) return false;
			Collider2D c2d = GetComponent<Collider2D>();
			if (c2d != null) return c2d.enabled;
			Collider col = GetComponent<Collider>();
			if (col != null) return col.enabled;
			return true;
		}
		set
		{
			if (isEnabled == value) return;
			Collider2D c2d = GetComponent<Collider2D>();
			Collider col = GetComponent<Collider>();
			if (c2d != null) c2d.enabled = value;
			else if (col != null) col.enabled = value;
			else enabled = value;
			SetState(value ? State.Normal : State.Disabled, false);
		}
	}

	protected override void OnInit()
	{
		base.OnInit();
		UISprite sp = mWidget as UISprite;
		if (sp != null && string.IsNullOrEmpty(mNormalSprite)) mNormalSprite = sp.spriteName;
	}

	public override void SetState(State state, bool instant)
	{
		base.SetState(state, instant);
		ApplySprite();
	}

	void ApplySprite()
	{
		UISprite sp = mWidget as UISprite;
		if (sp == null) return;
		string name;
		switch (mState)
		{
			case State.Hover: name = hoverSprite; break;
			case State.Pressed: name = pressedSprite; break;
			case State.Disabled: name = disabledSprite; break;
			default: name = mNormalSprite; break;
		}
		if (!string.IsNullOrEmpty(name)) sp.spriteName = name;
	}

	protected virtual void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			EventDelegate.Execute(onClick);
			current = null;
		}
	}
}

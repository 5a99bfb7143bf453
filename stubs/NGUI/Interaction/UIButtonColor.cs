// Stand-in for NGUI: UIButtonColor, tints the target widget by the button's state (normal, hover,
// pressed, disabled).
using UnityEngine;

public class UIButtonColor : MonoBehaviour
{
	public enum State
	{
		Normal,
		Hover,
		Pressed,
		Disabled,
	}

	/// <summary>
	/// The object whose widget is tinted; the button's own when not set.
	/// </summary>
	public GameObject tweenTarget;

	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;

	protected State mState = State.Normal;
	protected Color mDefaultColor = Color.white;
	protected UIWidget mWidget;
	protected bool mInitDone = false;

	public State state
	{
		get { return mState; }
		set { SetState(value, false); }
	}

	/// <summary>
	/// The color of the normal state: the target widget's color when the button starts.
	/// </summary>
	public Color defaultColor
	{
		get
		{
			if (!mInitDone) OnInit();
			return mDefaultColor;
		}
		set
		{
			if (!mInitDone) OnInit();
			mDefaultColor = value;
			if (mState == State.Normal) ApplyColor();
		}
	}

	public virtual bool isEnabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	protected virtual void OnInit()
	{
		mInitDone = true;
		if (tweenTarget == null) tweenTarget = gameObject;
		mWidget = tweenTarget.GetComponent<UIWidget>();
		if (mWidget != null) mDefaultColor = mWidget.color;
	}

	protected virtual void Awake()
	{
		if (!mInitDone) OnInit();
	}

	protected virtual void OnPress(bool isPressed)
	{
		if (isEnabled) SetState(isPressed ? State.Pressed : State.Normal, false);
	}

	public virtual void SetState(State state, bool instant)
	{
		if (!mInitDone) OnInit();
		mState = state;
		ApplyColor();
	}

	void ApplyColor()
	{
		if (mWidget == null) return;
		switch (mState)
		{
			case State.Hover: mWidget.color = hover; break;
			case State.Pressed: mWidget.color = pressed; break;
			case State.Disabled: mWidget.color = disabledColor; break;
			default: mWidget.color = mDefaultColor; break;
		}
	}
}

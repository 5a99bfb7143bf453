// Stand-in for NGUI: UIProgressBar, a value from 0 to 1 shown by its foreground
// widget, with onChange on each change and UIProgressBar.current set.
using System.Collections.Generic;
using UnityEngine;

public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection
	{
		LeftToRight,
		RightToLeft,
		BottomToTop,
		TopToBottom,
	}

	/// <summary>
	/// The bar whose onChange is being run.
	/// </summary>
	public static UIProgressBar current;

	/// <summary>
	/// The widget that shows the value: a filled sprite's fill, or the drawn part of another one.
	/// </summary>
	public UIWidget foregroundWidget;

	public FillDirection fillDirection = FillDirection.LeftToRight;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] protected float mValue = 1f;

	public float value
	{
		get { return mValue; }
		set
		{
			float val = Mathf.Clamp01(value);
			if (mValue == val) return;
			mValue = val;
			ForceUpdate();
			if (current == null && NGUITools.GetActive(this))
			{
				current = this;
				EventDelegate.Execute(onChange);
				current = null;
			}
		}
	}

	protected virtual void Start()
	{
		ForceUpdate();
	}

	/// <summary>
	/// Shows the value on the foreground widget.
	/// </summary>
	public virtual void ForceUpdate()
	{
		if (foregroundWidget == null) return;
		float v = value;
		UIBasicSprite sprite = foregroundWidget as UIBasicSprite;
		if (sprite != null && sprite.type == UIBasicSprite.Type.Filled)
		{
			sprite.fillAmount = v;
			return;
		}
		switch (fillDirection)
		{
			case FillDirection.LeftToRight: foregroundWidget.drawRegion = new Vector4(0f, 0f, v, 1f); break;
			case FillDirection.RightToLeft: foregroundWidget.drawRegion = new Vector4(1f - v, 0f, 1f, 1f); break;
			case FillDirection.BottomToTop: foregroundWidget.drawRegion = new Vector4(0f, 0f, 1f, v); break;
			case FillDirection.TopToBottom: foregroundWidget.drawRegion = new Vector4(0f, 1f - v, 1f, 1f); break;
		}
	}
}

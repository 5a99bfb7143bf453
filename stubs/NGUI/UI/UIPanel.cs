// Stand-in for NGUI: UIPanel, the holder of widgets: their alpha and depth, and the clip region
// (plus the offset a scroll view moves it by) that shows part of them.
using System;
using UnityEngine;

public class UIPanel : UIRect
{
	public delegate void OnClippingMoved(UIPanel panel);

	/// <summary>
	/// Called when the clip region moved (a scroll view scrolled).
	/// </summary>
	[NonSerialized] public OnClippingMoved onClipMove;

	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth = 0;
	[SerializeField] UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset = Vector2.zero;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	public UIDrawCall.Clipping clipping
	{
		get { return mClipping; }
		set { mClipping = value; }
	}

	/// <summary>
	/// The clip region in the panel's space: center x, y and size x, y.
	/// </summary>
	public Vector4 baseClipRegion
	{
		get { return mClipRange; }
		set { mClipRange = value; }
	}

	public Vector2 clipOffset
	{
		get { return mClipOffset; }
		set
		{
			if (mClipOffset == value) return;
			mClipOffset = value;
			if (onClipMove != null) onClipMove(this);
		}
	}

	/// <summary>
	/// The region shown: the clip region moved by the clip offset, or the whole window when the
	/// panel does not clip.
	/// </summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (mClipping == UIDrawCall.Clipping.None)
			{
				Vector2 size = GetWindowSize();
				return new Vector4(mClipOffset.x, mClipOffset.y, size.x, size.y);
			}
			return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
		}
	}

	public float width { get { return finalClipRegion.z; } }

	public override Vector3[] worldCorners
	{
		get
		{
			Vector4 cr = finalClipRegion;
			float x0 = cr.x - cr.z * 0.5f;
			float y0 = cr.y - cr.w * 0.5f;
			float x1 = x0 + cr.z;
			float y1 = y0 + cr.w;
			Transform t = cachedTransform;
			return new Vector3[] { t.TransformPoint(x0, y0, 0f), t.TransformPoint(x0, y1, 0f), t.TransformPoint(x1, y1, 0f), t.TransformPoint(x1, y0, 0f) };
		}
	}

	/// <summary>
	/// The screen's size in the UI's units (pixels scaled by the UIRoot).
	/// </summary>
	public Vector2 GetWindowSize()
	{
		Vector2 size = new Vector2(Screen.width, Screen.height);
		UIRoot rt = root;
		if (rt != null) size *= rt.GetPixelSizeAdjustment(Screen.height);
		return size;
	}

	/// <summary>
	/// Brings the rectangles under the panel up to date with its region at once.
	/// </summary>
	public void Refresh()
	{
		UIRect[] rects = GetComponentsInChildren<UIRect>();
		for (int i = 0; i < rects.Length; ++i)
			if (rects[i] != this) rects[i].UpdateAnchors();
	}
}

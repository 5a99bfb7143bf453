// Stand-in for NGUI: UIWidget, a rectangle of the UI (size, pivot, depth, color and alpha) and the
// base of labels, sprites and textures. Nothing is drawn; the rectangle is what layout works with.
using System;
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected Vector4 mDrawRegion = new Vector4(0f, 0f, 1f, 1f);

	/// <summary>
	/// The box collider of the object follows the widget's size.
	/// </summary>
	public bool autoResizeBoxCollider = false;

	[NonSerialized] public UIDrawCall drawCall;

	protected UIPanel mPanel;

	public Color color
	{
		get { return mColor; }
		set
		{
			if (mColor != value)
			{
				mColor = value;
				MarkAsChanged();
			}
		}
	}

	public override float alpha
	{
		get { return mColor.a; }
		set
		{
			if (mColor.a != value)
			{
				mColor.a = value;
				MarkAsChanged();
			}
		}
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { mPivot = value; }
	}

	public Vector2 pivotOffset { get { return NGUIMath.GetPivotOffset(mPivot); } }

	public int width
	{
		get { return mWidth; }
		set { SetDimensions(value, mHeight); }
	}

	public int height
	{
		get { return mHeight; }
		set { SetDimensions(mWidth, value); }
	}

	/// <summary>
	/// The part of the rectangle drawn, as left, bottom, right, top from 0 to 1.
	/// </summary>
	public Vector4 drawRegion
	{
		get { return mDrawRegion; }
		set
		{
			if (mDrawRegion != value)
			{
				mDrawRegion = value;
				MarkAsChanged();
			}
		}
	}

	public int depth
	{
		get { return mDepth; }
		set { mDepth = value; }
	}

	/// <summary>
	/// The panel above the widget.
	/// </summary>
	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponentInParent<UIPanel>();
			return mPanel;
		}
	}

	public virtual Material material { get { return null; } set { } }

	/// <summary>
	/// The texture the widget shows; a plain widget shows none.
	/// </summary>
	public virtual Texture mainTexture
	{
		get
		{
			Material mat = material;
			return mat != null ? mat.mainTexture : null;
		}
		set { }
	}

	/// <summary>
	/// Bottom-left, top-left, top-right, bottom-right, in the widget's own space.
	/// </summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 po = pivotOffset;
			float x0 = -po.x * mWidth;
			float y0 = -po.y * mHeight;
			float x1 = x0 + mWidth;
			float y1 = y0 + mHeight;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public override Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			Transform t = cachedTransform;
			for (int i = 0; i < 4; ++i) c[i] = t.TransformPoint(c[i]);
			return c;
		}
	}

	public void SetDimensions(int w, int h)
	{
		w = Mathf.Max(w, 2);
		h = Mathf.Max(h, 2);
		if (mWidth == w && mHeight == h) return;
		mWidth = w;
		mHeight = h;
		if (autoResizeBoxCollider) ResizeCollider();
		MarkAsChanged();
	}

	/// <summary>
	/// Places the widget over the rectangle (x, y, width, height) of the parent's space.
	/// </summary>
	public virtual void SetRect(float x, float y, float width, float height)
	{
		Vector2 po = pivotOffset;
		int w = Mathf.Max(Mathf.RoundToInt(width), 2);
		int h = Mathf.Max(Mathf.RoundToInt(height), 2);
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Lerp(x, x + w, po.x);
		pos.y = Mathf.Lerp(y, y + h, po.y);
		t.localPosition = pos;
		SetDimensions(w, h);
	}

	/// <summary>
	/// Fits the object's box collider to the widget's rectangle.
	/// </summary>
	public void ResizeCollider()
	{
		BoxCollider2D box = GetComponent<BoxCollider2D>();
		if (box == null) return;
		Vector3[] c = localCorners;
		box.offset = (c[0] + c[2]) * 0.5f;
		box.size = new Vector2(mWidth, mHeight);
	}

	/// <summary>
	/// Rounds the position to whole pixels; a widget with its own picture also takes its size.
	/// </summary>
	public virtual void MakePixelPerfect()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x = Mathf.Round(pos.x);
		pos.y = Mathf.Round(pos.y);
		t.localPosition = pos;
	}

	/// <summary>
	/// A change the panel would draw again; nothing is drawn here.
	/// </summary>
	public virtual void MarkAsChanged() { }

	public void RemoveFromPanel()
	{
		mPanel = null;
		drawCall = null;
	}

	public override void ParentHasChanged()
	{
		base.ParentHasChanged();
		RemoveFromPanel();
	}

	/// <summary>
	/// Moves and sizes the widget so that each anchored side sits on its anchor.
	/// </summary>
	protected override void OnAnchor()
	{
		Transform t = cachedTransform;
		Vector3 pos = t.localPosition;
		Vector3 scale = t.localScale;
		Vector2 po = pivotOffset;
		float w = mWidth * scale.x;
		float h = mHeight * scale.y;
		float left = pos.x - po.x * w;
		float right = left + w;
		float bottom = pos.y - po.y * h;
		float top = bottom + h;

		if (leftAnchor.target != null) left = GetAnchorSide(leftAnchor, true);
		if (rightAnchor.target != null) right = GetAnchorSide(rightAnchor, true);
		if (bottomAnchor.target != null) bottom = GetAnchorSide(bottomAnchor, false);
		if (topAnchor.target != null) top = GetAnchorSide(topAnchor, false);

		int newWidth = scale.x != 0f ? Mathf.Max(2, Mathf.RoundToInt((right - left) / scale.x)) : mWidth;
		int newHeight = scale.y != 0f ? Mathf.Max(2, Mathf.RoundToInt((top - bottom) / scale.y)) : mHeight;
		pos.x = left + po.x * newWidth * scale.x;
		pos.y = bottom + po.y * newHeight * scale.y;
		if (t.localPosition != pos) t.localPosition = pos;
		SetDimensions(newWidth, newHeight);
	}
}

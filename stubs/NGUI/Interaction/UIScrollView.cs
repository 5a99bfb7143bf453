// Stand-in for NGUI: UIScrollView, moves its content inside the clip region of its panel: by the
// dragged amount (MoveRelative), back within the content's bounds, or to the content's start
// (ResetPosition). The panel's clip offset follows, so the region stays where it is on screen.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
		Unrestricted,
		Custom,
	}

	public Movement movement = Movement.Horizontal;

	/// <summary>
	/// With Custom movement, how much of a drag moves the content on each axis.
	/// </summary>
	public Vector2 customMovement = new Vector2(1f, 0f);

	/// <summary>
	/// The drag momentum of the view, which the game's scroll views read and set; the content
	/// here moves only by the amounts it is given.
	/// </summary>
	public float momentumAmount = 35f;

	/// <summary>
	/// The content's point that ResetPosition puts on the same point of the clip region.
	/// </summary>
	public UIWidget.Pivot contentPivot = UIWidget.Pivot.TopLeft;

	protected Transform mTrans;
	protected UIPanel mPanel;
	protected bool mPressed = false;

	public UIPanel panel
	{
		get
		{
			if (mPanel == null) mPanel = GetComponent<UIPanel>();
			return mPanel;
		}
	}

	public bool canMoveHorizontally
	{
		get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
	}

	public bool canMoveVertically
	{
		get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
	}

	/// <summary>
	/// The box of the content's widgets, in the scroll view's space.
	/// </summary>
	public Bounds bounds
	{
		get { return NGUIMath.CalculateRelativeWidgetBounds(CachedTransform, CachedTransform); }
	}

	Transform CachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	protected virtual void Awake()
	{
		mTrans = transform;
		mPanel = GetComponent<UIPanel>();
	}

	/// <summary>
	/// Moves the content by the amount (the view is taken as unscaled and unrotated, so the
	/// parent's space and its own are the same).
	/// </summary>
	public virtual void MoveRelative(Vector3 relative)
	{
		Transform t = CachedTransform;
		t.localPosition += relative;
		Vector2 co = panel.clipOffset;
		co.x -= relative.x;
		co.y -= relative.y;
		panel.clipOffset = co;
	}

	/// <summary>
	/// A press on the content starts a drag; the release puts it back within its bounds.
	/// </summary>
	public virtual void Press(bool pressed)
	{
		mPressed = pressed;
		if (!pressed) RestrictWithinBounds();
	}

	/// <summary>
	/// Puts the content's start (its contentPivot point) on the same point of the clip region.
	/// </summary>
	public void ResetPosition()
	{
		if (!NGUITools.GetActive(this)) return;
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		Vector2 po = NGUIMath.GetPivotOffset(contentPivot);
		float clipX = clip.x - clip.z * 0.5f + clip.z * po.x;
		float clipY = clip.y - clip.w * 0.5f + clip.w * po.y;
		float contentX = Mathf.Lerp(b.min.x, b.max.x, po.x);
		float contentY = Mathf.Lerp(b.min.y, b.max.y, po.y);
		Vector3 offset = new Vector3(canMoveHorizontally ? clipX - contentX : 0f, canMoveVertically ? clipY - contentY : 0f, 0f);
		if (offset.x != 0f || offset.y != 0f) MoveRelative(offset);
	}

	/// <summary>
	/// Keeps the content where it is after it changed, only bringing it back within its bounds.
	/// </summary>
	public void UpdatePosition()
	{
		RestrictWithinBounds();
	}

	/// <summary>
	/// Moves the content so that it leaves no empty space in the clip region where it could fill
	/// it; a content smaller than the region goes to the region's start.
	/// </summary>
	public bool RestrictWithinBounds()
	{
		Bounds b = bounds;
		Vector4 clip = panel.finalClipRegion;
		float left = clip.x - clip.z * 0.5f;
		float right = clip.x + clip.z * 0.5f;
		float bottom = clip.y - clip.w * 0.5f;
		float top = clip.y + clip.w * 0.5f;
		Vector3 offset = Vector3.zero;
		if (canMoveHorizontally)
		{
			if (b.size.x <= clip.z || b.min.x > left) offset.x = left - b.min.x;
			else if (b.max.x < right) offset.x = right - b.max.x;
		}
		if (canMoveVertically)
		{
			if (b.size.y <= clip.w || b.max.y < top) offset.y = top - b.max.y;
			else if (b.min.y > bottom) offset.y = bottom - b.min.y;
		}
		if (offset.x == 0f && offset.y == 0f) return false;
		MoveRelative(offset);
		return true;
	}
}

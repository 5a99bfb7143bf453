// Stand-in for NGUI: UIRect, the base of widgets and panels: alpha, corners, the UIRoot above, and
// the four side anchors that tie a rectangle to another one.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>
	/// One side's anchor: the point at relative (0 = left/bottom, 1 = right/top) along the target's
	/// rectangle, plus absolute pixels.
	/// </summary>
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative = 0f;
		public int absolute = 0;

		public AnchorPoint() { }

		public AnchorPoint(float relative) { this.relative = relative; }

		public void Set(Transform target, float relative, float absolute)
		{
			this.target = target;
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint(1f);
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint(1f);

	protected Transform mTrans;
	UIRoot mRoot;
	bool mRootFound;

	public Transform cachedTransform
	{
		get
		{
			if (mTrans == null) mTrans = transform;
			return mTrans;
		}
	}

	public UIRoot root
	{
		get
		{
			if (!mRootFound)
			{
				mRoot = GetComponentInParent<UIRoot>();
				mRootFound = true;
			}
			return mRoot;
		}
	}

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	public abstract float alpha { get; set; }

	/// <summary>
	/// Bottom-left, top-left, top-right, bottom-right, in world space.
	/// </summary>
	public abstract Vector3[] worldCorners { get; }

	/// <summary>
	/// Called after the object was moved under another parent: what was found above is looked up again.
	/// </summary>
	public virtual void ParentHasChanged()
	{
		mRoot = null;
		mRootFound = false;
	}

	public void ResetAndUpdateAnchors()
	{
		UpdateAnchors();
	}

	public void UpdateAnchors()
	{
		if (isAnchored) OnAnchor();
	}

	protected virtual void OnAnchor() { }

	protected virtual void Update()
	{
		if (isAnchored) OnAnchor();
	}

	/// <summary>
	/// Where the anchor's side lies in the parent's space (x for left/right, y for bottom/top).
	/// </summary>
	protected float GetAnchorSide(AnchorPoint ap, bool horizontal)
	{
		Vector3 world;
		UIRect rect = ap.target.GetComponent<UIRect>();
		if (rect != null)
		{
			Vector3[] c = rect.worldCorners;
			world = horizontal ? Vector3.Lerp(c[0], c[3], ap.relative) : Vector3.Lerp(c[0], c[1], ap.relative);
		}
		else world = ap.target.position;
		Transform parent = cachedTransform.parent;
		Vector3 local = parent != null ? parent.InverseTransformPoint(world) : world;
		return (horizontal ? local.x : local.y) + ap.absolute;
	}
}

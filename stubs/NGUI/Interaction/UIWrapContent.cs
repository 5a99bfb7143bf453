// Stand-in for NGUI: UIWrapContent, a long list shown with a few rows: its children are laid out
// itemSize apart along the scroll view's direction, and a row that leaves the clip region on one
// side moves to the other side and is filled again through onInitializeItem.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
	/// <summary>
	/// Fills a row: its place among the rows, and the index of the list item it now shows
	/// (position / itemSize: going down, the index is negative).
	/// </summary>
	public delegate void OnInitializeItem(GameObject go, int wrapIndex, int realIndex);

	public int itemSize = 100;

	/// <summary>
	/// The item indexes a row may show; both 0: no limit.
	/// </summary>
	public int minIndex = 0;
	public int maxIndex = 0;

	[NonSerialized] public OnInitializeItem onInitializeItem;

	Transform mTrans;
	UIPanel mPanel;
	UIScrollView mScroll;
	bool mHorizontal = false;
	List<Transform> mChildren = new List<Transform>();

	void Start()
	{
		SortBasedOnScrollMovement();
		WrapContent();
		if (mScroll != null) mScroll.panel.onClipMove += OnMove;
	}

	void OnDestroy()
	{
		if (mScroll != null && mScroll.panel != null) mScroll.panel.onClipMove -= OnMove;
	}

	void OnMove(UIPanel panel)
	{
		WrapContent();
	}

	bool CacheScrollView()
	{
		mTrans = transform;
		mScroll = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (mScroll == null) return false;
		mPanel = mScroll.panel;
		mHorizontal = mScroll.movement == UIScrollView.Movement.Horizontal
			|| (mScroll.movement == UIScrollView.Movement.Custom && mScroll.customMovement.x != 0f && mScroll.customMovement.y == 0f);
		return true;
	}

	/// <summary>
	/// Orders the active rows by their place along the scroll direction and lays them out from the
	/// origin.
	/// </summary>
	void SortBasedOnScrollMovement()
	{
		if (!CacheScrollView()) return;
		mChildren.Clear();
		for (int i = 0; i < mTrans.childCount; ++i)
		{
			Transform t = mTrans.GetChild(i);
			if (t.gameObject.activeInHierarchy) mChildren.Add(t);
		}
		if (mHorizontal) mChildren.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else mChildren.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));

		for (int i = 0; i < mChildren.Count; ++i)
		{
			Transform t = mChildren[i];
			t.localPosition = mHorizontal ? new Vector3(i * itemSize, 0f, 0f) : new Vector3(0f, -i * itemSize, 0f);
			UpdateItem(t, i);
		}
	}

	/// <summary>
	/// Moves each row that is farther than half the rows' length from the middle of the clip
	/// region to the other end, when the item it would show is within the limits.
	/// </summary>
	void WrapContent()
	{
		if (mPanel == null || mChildren.Count == 0) return;
		float extents = itemSize * mChildren.Count * 0.5f;
		Vector3[] corners = mPanel.worldCorners;
		Vector3 center = Vector3.Lerp(mTrans.InverseTransformPoint(corners[0]), mTrans.InverseTransformPoint(corners[2]), 0.5f);
		for (int i = 0; i < mChildren.Count; ++i)
		{
			Transform t = mChildren[i];
			Vector3 pos = t.localPosition;
			float distance = mHorizontal ? pos.x - center.x : pos.y - center.y;
			float shift;
			if (distance < -extents) shift = extents * 2f;
			else if (distance > extents) shift = -extents * 2f;
			else continue;
			if (mHorizontal) pos.x += shift;
			else pos.y += shift;
			int realIndex = Mathf.RoundToInt((mHorizontal ? pos.x : pos.y) / itemSize);
			if (minIndex == maxIndex || (minIndex <= realIndex && realIndex <= maxIndex))
			{
				t.localPosition = pos;
				UpdateItem(t, i);
			}
		}
	}

	void UpdateItem(Transform item, int index)
	{
		if (onInitializeItem == null) return;
		Vector3 pos = item.localPosition;
		int realIndex = Mathf.RoundToInt((mHorizontal ? pos.x : pos.y) / itemSize);
		onInitializeItem(item.gameObject, index, realIndex);
	}
}

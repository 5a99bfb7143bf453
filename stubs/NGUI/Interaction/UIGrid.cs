// Stand-in for NGUI: UIGrid, lays its children out in cells of cellWidth x cellHeight, maxPerLine
// a line (0: one line), in child order or sorted, when it starts and when asked (Reposition,
// repositionNow).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
		CellSnap,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	/// <summary>
	/// Horizontal fills lines left to right, one line under another; Vertical fills columns top
	/// to bottom; CellSnap only rounds each child's position to the cells.
	/// </summary>
	public Arrangement arrangement = Arrangement.Horizontal;

	public Sorting sorting = Sorting.None;

	/// <summary>
	/// The point of the laid-out block that sits at the grid's origin.
	/// </summary>
	public UIWidget.Pivot pivot = UIWidget.Pivot.TopLeft;

	public int maxPerLine = 0;
	public float cellWidth = 200f;
	public float cellHeight = 200f;

	/// <summary>
	/// Inactive children take no cell.
	/// </summary>
	public bool hideInactive = false;

	/// <summary>
	/// The order of the children when sorting is Custom (or None and this is set).
	/// </summary>
	[NonSerialized] public Comparison<Transform> onCustomSort;

	protected bool mReposition = false;

	/// <summary>
	/// Asks for a Reposition in the next Update.
	/// </summary>
	public bool repositionNow
	{
		set
		{
			if (value)
			{
				mReposition = true;
				enabled = true;
			}
		}
	}

	protected virtual void Start()
	{
		Reposition();
	}

	protected virtual void Update()
	{
		if (mReposition) Reposition();
	}

	/// <summary>
	/// The children that take a cell, in the order of their cells.
	/// </summary>
	public List<Transform> GetChildList()
	{
		Transform myTrans = transform;
		List<Transform> list = new List<Transform>();
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!hideInactive || t.gameObject.activeSelf) list.Add(t);
		}
		if (sorting == Sorting.Alphabetic) list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		else if (sorting == Sorting.Horizontal) list.Sort((a, b) => a.localPosition.x.CompareTo(b.localPosition.x));
		else if (sorting == Sorting.Vertical) list.Sort((a, b) => b.localPosition.y.CompareTo(a.localPosition.y));
		else if (onCustomSort != null) list.Sort(onCustomSort);
		return list;
	}

	/// <summary>
	/// Puts the object under the grid and lays the grid out again.
	/// </summary>
	public void AddChild(Transform trans)
	{
		if (trans == null) return;
		trans.parent = transform;
		ResetPosition(GetChildList());
	}

	/// <summary>
	/// Takes the child out of the grid (it leaves the grid's object) and lays the rest out again.
	/// </summary>
	public bool RemoveChild(Transform t)
	{
		List<Transform> list = GetChildList();
		if (!list.Remove(t)) return false;
		t.parent = null;
		ResetPosition(list);
		return true;
	}

	public virtual void Reposition()
	{
		mReposition = false;
		ResetPosition(GetChildList());
	}

	protected void ResetPosition(List<Transform> list)
	{
		int x = 0;
		int y = 0;
		int maxX = 0;
		int maxY = 0;
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			Vector3 pos = t.localPosition;
			if (arrangement == Arrangement.CellSnap)
			{
				if (cellWidth > 0f) pos.x = Mathf.Round(pos.x / cellWidth) * cellWidth;
				if (cellHeight > 0f) pos.y = Mathf.Round(pos.y / cellHeight) * cellHeight;
			}
			else if (arrangement == Arrangement.Horizontal)
			{
				pos.x = cellWidth * x;
				pos.y = -cellHeight * y;
			}
			else
			{
				pos.x = cellWidth * y;
				pos.y = -cellHeight * x;
			}
			t.localPosition = pos;

			maxX = Mathf.Max(maxX, x);
			maxY = Mathf.Max(maxY, y);
			if (++x >= maxPerLine && maxPerLine > 0)
			{
				x = 0;
				++y;
			}
		}

		if (pivot == UIWidget.Pivot.TopLeft || arrangement == Arrangement.CellSnap) return;

		// The block spans (0, 0) to its last cell; the pivot's point of it goes to the origin.
		Vector2 po = NGUIMath.GetPivotOffset(pivot);
		float right = (arrangement == Arrangement.Horizontal ? maxX : maxY) * cellWidth;
		float bottom = -(arrangement == Arrangement.Horizontal ? maxY : maxX) * cellHeight;
		float dx = Mathf.Lerp(0f, right, po.x);
		float dy = Mathf.Lerp(bottom, 0f, po.y);
		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			Vector3 pos = t.localPosition;
			pos.x -= dx;
			pos.y -= dy;
			t.localPosition = pos;
		}
	}
}

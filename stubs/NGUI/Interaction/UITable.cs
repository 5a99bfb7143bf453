// Stand-in for NGUI: UITable, lays its children out in rows of `columns` cells (0: one row), each
// column as wide as its widest child and each row as tall as its tallest, by the bounds of the
// children's widgets, when it starts and when asked (Reposition, repositionNow).
using System;
using System.Collections.Generic;
using UnityEngine;

public class UITable : MonoBehaviour
{
	public enum Direction
	{
		Down,
		Up,
	}

	public enum Sorting
	{
		None,
		Alphabetic,
		Horizontal,
		Vertical,
		Custom,
	}

	public int columns = 0;

	/// <summary>
	/// Down: the rows go down from the origin; Up: they go up.
	/// </summary>
	public Direction direction = Direction.Down;

	public Sorting sorting = Sorting.None;

	/// <summary>
	/// Inactive children take no cell.
	/// </summary>
	public bool hideInactive = true;

	/// <summary>
	/// Space around each child.
	/// </summary>
	public Vector2 padding = Vector2.zero;

	[NonSerialized] public Comparison<Transform> onCustomSort;

	protected bool mReposition = false;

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

	public virtual void Reposition()
	{
		mReposition = false;
		List<Transform> list = GetChildList();
		int cols = columns > 0 ? columns : Mathf.Max(1, list.Count);
		int rows = (list.Count + cols - 1) / cols;
		Vector3[] mins = new Vector3[list.Count];
		Vector3[] maxs = new Vector3[list.Count];
		float[] colWidth = new float[cols];
		float[] rowHeight = new float[rows];

		for (int i = 0; i < list.Count; ++i)
		{
			Transform t = list[i];
			Bounds b = NGUIMath.CalculateRelativeWidgetBounds(t, t, !hideInactive);
			Vector3 scale = t.localScale;
			mins[i] = Vector3.Scale(b.min, scale);
			maxs[i] = Vector3.Scale(b.max, scale);
			colWidth[i % cols] = Mathf.Max(colWidth[i % cols], maxs[i].x - mins[i].x);
			rowHeight[i / cols] = Mathf.Max(rowHeight[i / cols], maxs[i].y - mins[i].y);
		}

		// Each child's box goes to the top-left corner of its cell (bottom-left when going up).
		for (int i = 0; i < list.Count; ++i)
		{
			int col = i % cols;
			int row = i / cols;
			float x = padding.x;
			for (int k = 0; k < col; ++k) x += colWidth[k] + 2f * padding.x;
			float y = padding.y;
			for (int k = 0; k < row; ++k) y += rowHeight[k] + 2f * padding.y;

			Transform t = list[i];
			Vector3 pos = t.localPosition;
			pos.x = x - mins[i].x;
			pos.y = direction == Direction.Down ? -y - maxs[i].y : y - mins[i].y;
			t.localPosition = pos;
		}
	}
}

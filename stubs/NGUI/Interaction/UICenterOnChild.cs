// Stand-in for NGUI: UICenterOnChild, moves the scroll view above it so that a child of its object
// sits in the middle of the clip region, and tells onCenter which one.
using System;
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnCenterCallback(GameObject centeredObject);

	[NonSerialized] public OnCenterCallback onCenter;

	void Start()
	{
		Recenter();
	}

	/// <summary>
	/// Centers on the active child nearest to the middle of the clip region.
	/// </summary>
	public void Recenter()
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (sv == null) return;
		Transform pt = sv.panel.cachedTransform;
		Vector4 clip = sv.panel.finalClipRegion;
		Transform closest = null;
		float min = float.MaxValue;
		Transform myTrans = transform;
		for (int i = 0; i < myTrans.childCount; ++i)
		{
			Transform t = myTrans.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			Vector3 cp = pt.InverseTransformPoint(t.position);
			float dx = cp.x - clip.x;
			float dy = cp.y - clip.y;
			float sqr = dx * dx + dy * dy;
			if (sqr < min)
			{
				min = sqr;
				closest = t;
			}
		}
		if (closest != null) CenterOn(closest);
	}

	public void CenterOn(Transform target)
	{
		UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (sv == null || target == null) return;
		Transform pt = sv.panel.cachedTransform;
		Vector4 clip = sv.panel.finalClipRegion;
		Vector3 cp = pt.InverseTransformPoint(target.position);
		Vector3 offset = new Vector3(sv.canMoveHorizontally ? clip.x - cp.x : 0f, sv.canMoveVertically ? clip.y - cp.y : 0f, 0f);
		if (offset.x != 0f || offset.y != 0f) sv.MoveRelative(offset);
		if (onCenter != null) onCenter(target.gameObject);
	}
}

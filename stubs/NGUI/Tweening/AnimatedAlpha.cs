// Stand-in for NGUI: AnimatedAlpha, puts its alpha (set by an animation or a tween) on the widget
// or panel of its object each frame.
using UnityEngine;

public class AnimatedAlpha : MonoBehaviour
{
	[Range(0f, 1f)] public float alpha = 1f;

	UIWidget mWidget;
	UIPanel mPanel;

	void OnEnable()
	{
		mWidget = GetComponent<UIWidget>();
		mPanel = GetComponent<UIPanel>();
		LateUpdate();
	}

	void LateUpdate()
	{
		if (mWidget != null) mWidget.alpha = alpha;
		if (mPanel != null) mPanel.alpha = alpha;
	}
}

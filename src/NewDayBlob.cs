/*
 * Shows a blob by playing its tweener forward. Hides it by playing in reverse, then passes itself
 * to the hide callback and destroys its GameObject.
 */
using System;
using UnityEngine;

public class NewDayBlob : MonoBehaviour
{
	public UITweener tweener;

	private Action<NewDayBlob> onHiddenCallback;

	public void Hide(Action<NewDayBlob> onHidden)
	{
		this.onHiddenCallback = onHidden;
		tweener.AddOnFinished(OnHidden);
		tweener.PlayReverse();
	}

	private void OnHidden()
	{
		this.onHiddenCallback?.Invoke(this);
		Destroy(gameObject);
	}

	internal void Show()
	{
		gameObject.SetActive(true);
		tweener.PlayForward();
	}
}

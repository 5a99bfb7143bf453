/*
 * Shows text by activating the object and playing the tween forward; hiding plays it in reverse,
 * then on finish passes this blob to the stored callback and destroys the object.
 */
using System;
using UnityEngine;

public class SimpleTextBlob : MonoBehaviour
{
    public UILabel label;
    public UITweener tweener;

    private Action<SimpleTextBlob> onHiddenCallback;

    public void Show(string text)
    {
        gameObject.SetActive(true);
        label.text = text;
        tweener.PlayForward();
    }

    public void Hide(Action<SimpleTextBlob> onHidden)
    {
        // Only the latest callback is kept, so a second Hide replaces the first.
        onHiddenCallback = onHidden;
        tweener.AddOnFinished(OnHidden);
        tweener.PlayReverse();
    }

    private void OnHidden()
    {
        if (onHiddenCallback != null)
        {
            onHiddenCallback.Invoke(this);
        }
        Destroy(gameObject);
    }
}

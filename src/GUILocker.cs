/*
 * Shows and hides a blocking object with an optional tween: Show activates it and plays the tween
 * forward, and Hide plays it in reverse. The object is deactivated only when OnAnimComplete runs
 * while hidden, and Hide calls that directly when there is no tween. isShowed turns repeated Show
 * or Hide calls into no-ops. Awake starts the object inactive, and destruction raises
 * DestroyedEvent.
 */
using System;
using Assets.Modules.PopupManager;
using UnityEngine;

public class GUILocker : MonoBehaviour
{
    [SerializeField]
    private UITweener _anim;

    private bool isShowed;

    public event Action<GUILocker> DestroyedEvent;

    public void Show()
    {
        if (!isShowed)
        {
            isShowed = true;
            base.gameObject.SetActive(value: true);
            if (_anim != null)
            {
                _anim.PlayForward();
            }
        }
    }

    public void Hide()
    {
        if (isShowed)
        {
            isShowed = false;
            if (_anim != null)
            {
                _anim.PlayReverse();
            }
            else
            {
                OnAnimComplete();
            }
        }
    }

    private void Awake()
    {
        base.gameObject.SetActive(value: false);
    }

    private void OnDestroy()
    {
        if (this.DestroyedEvent != null)
        {
            this.DestroyedEvent(this);
        }
    }

    /// <summary>
    /// If Show ran again before completion, isShowed is true and the object stays active; after a
    /// forward play it also stays active.
    /// </summary>
    public void OnAnimComplete()
    {
        if (!isShowed)
        {
            base.gameObject.SetActive(value: false);
        }
    }
}

/*
 * Slides an object in from beyond the left edge of its parent UIPanel and back out again. It uses
 * two TweenPosition components whose x values are recomputed from the panel width whenever the
 * orientation changes. The first tween moves the object in and the second reverses it.
 */
using Assets.Modules.utils.OrientationUpdater;
using UnityEngine;

public class HorizontalTweenOffScreen : OrientationUpdaterMeta
{
    public int tweenAmount;
    private UIPanel _panel;
    private TweenPosition[] _tweens;
    private float eps = 0.001f;
    
    protected override void Start()
    {
        if (transform.parent == null)
        {
            Debug.Log("no parent");
            return;
        }
        _panel = transform.parent.GetComponent<UIPanel>();
        if (_panel == null)
        {
            Debug.Log("no panel");
            return;
        }

        _tweens = GetComponents<TweenPosition>();
        if (_tweens == null)
        {
            Debug.Log("no tweens");
            return;
        }
        SetTweens();
        transform.localPosition = _tweens[0].@from;
        base.Start();
    }

    public Vector3 GetFrom(Vector3 defaultFrom)
    {
        // x sits tweenAmount past the left edge. A 1280-wide panel with tweenAmount 100 gives -740
        // here and -540 in GetTo; y and z are kept.
        return new Vector3(-_panel.GetWindowSize().x / 2 - tweenAmount, defaultFrom.y, defaultFrom.z);
    }
    
    public Vector3 GetTo(Vector3 defaultTo)
    {
        return new Vector3(-_panel.GetWindowSize().x / 2 + tweenAmount, defaultTo.y, defaultTo.z);
    }

    private void SetTweens()
    {
        // Needs at least two TweenPosition components on the object.
        _tweens[0].from = GetFrom(_tweens[0].@from);
        _tweens[0].to = GetTo(_tweens[0].to);
        _tweens[1].from = _tweens[0].to;
        _tweens[1].to = _tweens[0].from;
    }
    protected override void OrientationChanged()
    {
        // The old on-screen spot is saved before recalculating. A running tween restarts from its
        // new start, and an idle object resting at the old spot (within eps) snaps to the new one.
        var onScreenPosition = _tweens[0].to;
        SetTweens();
        if (_tweens[0].isActiveAndEnabled)
        {
            _tweens[0].ResetToBeginning();
        }
        else if (_tweens[1].isActiveAndEnabled)
        {
            _tweens[1].ResetToBeginning();
        }
        else
        {
            if (Vector3.Distance(transform.localPosition, onScreenPosition) <= eps)
            {
                transform.localPosition = _tweens[0].to;
            }
        }
    }
}

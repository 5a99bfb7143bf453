/*
 * Extends NGUI's UIScrollView so drags can be stopped at the grid's outermost active children, on
 * the sides chosen by the four forbid flags. Press restores the momentum captured in Start and
 * recomputes the bounds from _grid. MoveRelative then drops the blocked axis of each move and sets
 * momentum to zero whenever a side is hit.
 */
using UnityEngine;

public class UIScrollViewExtended : UIScrollView
{
    [Header("Extended fields")]
    public bool _forbidLeftSideEmptyDrag;
    public bool _forbidRightSideEmptyDrag;
    public bool _forbidTopSideEmptyDrag;
    public bool _forbidBottomSideEmptyDrag;

    public UIGridExtended _grid;

    protected float _hMin;
    protected float _hMax;
    protected float _vMin;
    protected float _vMax;

    protected float _initialMomentum;

    public override void Press(bool pressed)
    {
        // Bounds are refreshed only here or by an outside call, so a drag uses the layout as it
        // was when pressed.
        momentumAmount = _initialMomentum;
        UpdateBounds();
        base.Press(pressed);
    }

    public override void MoveRelative(Vector3 relative)
    {
        bool at_boundary = false;

        if (_forbidLeftSideEmptyDrag)
        {
            // Example: with _hMin = 0 and panel x = -5, a move of +10 gives 5 > 0, so the whole x
            // delta is dropped rather than reduced to +5.
            if (mTrans.localPosition.x + relative.x > _hMin)
            {
                relative.x = 0;
                at_boundary = true;
            }
        }

        if (_forbidRightSideEmptyDrag)
        {
            if (mTrans.localPosition.x + relative.x < -_hMax)
            {
                relative.x = 0;
                at_boundary = true;
            }
        }

        if (_forbidTopSideEmptyDrag)
        {
            if (mTrans.localPosition.y + relative.y < -_vMax)
            {
                relative.y = 0;
                at_boundary = true;
            }
        }

        if (_forbidBottomSideEmptyDrag)
        {
            if (mTrans.localPosition.y + relative.y > _vMin)
            {
                relative.y = 0;
                at_boundary = true;
            }
        }

        momentumAmount = at_boundary ? 0f : _initialMomentum;

        base.MoveRelative(relative);
    }

    public void UpdateBounds()
    {
        if (_forbidLeftSideEmptyDrag)
        {
            var leftActive = _grid.leftActive;
            _hMin = leftActive == null ? float.MinValue : leftActive.localPosition.x;
        }

        if (_forbidRightSideEmptyDrag)
        {
            var rightActive = _grid.rightActive;
            _hMax = rightActive == null ? float.MaxValue : rightActive.localPosition.x;
        }

        if (_forbidTopSideEmptyDrag)
        {
            var topActive = _grid.topActive;
            // The top bound adds one cellHeight to the top child's y; the other three bounds use
            // the child position alone.
            _vMax = topActive == null ? float.MaxValue : topActive.localPosition.y + _grid.cellHeight;
        }

        if (_forbidBottomSideEmptyDrag)
        {
            var botActive = _grid.botActive;
            _vMin = botActive == null ? float.MinValue : botActive.localPosition.y;
        }
    }

    protected virtual void Start()
    {
        _initialMomentum = momentumAmount;
    }
}

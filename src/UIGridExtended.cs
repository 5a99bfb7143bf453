/*
 * Adds queries over an NGUI UIGrid's direct children and their local positions. Four properties
 * return the active child that lies furthest left, right, down or up, or null when no child is
 * active. Two more measure the spread between the outermost child centres, one over all children
 * and one over active ones only. Activity is each child's own activeSelf flag, not whether it is
 * active in the hierarchy.
 */
using UnityEngine;

public class UIGridExtended : UIGrid
{
    public Transform leftActive
    {
        get
        {
            Transform result = null;
            float result_x = Mathf.Infinity;

            // The strict comparison keeps the earlier child on ties, so of two active children at
            // x = 10, the one with the lower sibling index wins.
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    if (child.localPosition.x < result_x)
                    {
                        result_x = child.localPosition.x;
                        result = child;
                    }
                }
            }

            return result;
        }
    }

    public Transform rightActive
    {
        get
        {
            Transform result = null;
            // Starts at negative infinity so any active child at a finite x replaces it.
            float result_x = Mathf.NegativeInfinity;

            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    if (child.localPosition.x > result_x)
                    {
                        result_x = child.localPosition.x;
                        result = child;
                    }
                }
            }

            return result;
        }
    }

    public Transform botActive
    {
        get
        {
            Transform result = null;
            float result_y = Mathf.Infinity;

            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    if (child.localPosition.y < result_y)
                    {
                        result_y = child.localPosition.y;
                        result = child;
                    }
                }
            }

            return result;
        }
    }

    public Transform topActive
    {
        get
        {
            Transform result = null;
            float result_y = Mathf.NegativeInfinity;

            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);
                if (child.gameObject.activeSelf)
                {
                    if (child.localPosition.y > result_y)
                    {
                        result_y = child.localPosition.y;
                        result = child;
                    }
                }
            }

            return result;
        }
    }

    public Vector2 sizeCenters
    {
        get
        {
            // Returns zero for no children; a single child also gives (0, 0), since both extremes
            // are that child.
            if (transform.childCount == 0)
                return Vector2.zero;

            var left_x = Mathf.Infinity;
            var right_x = Mathf.NegativeInfinity;
            var bot_y = Mathf.Infinity;
            var top_y = Mathf.NegativeInfinity;

            // Includes inactive children. Example: children at (-50, 0), (0, 20) and (70, 10) give
            // (70 - -50, 20 - 0) = (120, 20).
            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);

                if (child.localPosition.x < left_x)  left_x = child.localPosition.x;
                if (child.localPosition.x > right_x) right_x = child.localPosition.x;

                if (child.localPosition.y < bot_y) bot_y = child.localPosition.y;
                if (child.localPosition.y > top_y) top_y = child.localPosition.y;
            }

            return new Vector2(right_x - left_x, top_y - bot_y);
        }
    }

    public Vector2 sizeActiveCenters
    {
        get
        {
            if (transform.childCount == 0)
                return Vector2.zero;

            var left_x = Mathf.Infinity;
            var right_x = Mathf.NegativeInfinity;
            var bot_y = Mathf.Infinity;
            var top_y = Mathf.NegativeInfinity;

            for (int i = 0; i < transform.childCount; i++)
            {
                var child = transform.GetChild(i);

                if (!child.gameObject.activeSelf)
                    continue;

                if (child.localPosition.x < left_x)  left_x = child.localPosition.x;
                if (child.localPosition.x > right_x) right_x = child.localPosition.x;

                if (child.localPosition.y < bot_y) bot_y = child.localPosition.y;
                if (child.localPosition.y > top_y) top_y = child.localPosition.y;
            }

            // If every child is inactive, left_x is still infinity, and the result is zero rather
            // than a negative infinite size.
            return left_x < Mathf.Infinity ? new Vector2(right_x - left_x, top_y - bot_y) : Vector2.zero;
        }
    }
}

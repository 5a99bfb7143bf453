using UnityEngine;

/// <summary>
/// Draws objects into a point along a spiral, as a vortex sucking them in.
/// </summary>
public static class TweenVortex
{
    /// <summary>
    /// Each object turns round center `turns` times while its distance to it shrinks to nothing
    /// over duration seconds; with shrink the objects also scale down to zero. Objects already gone
    /// are skipped.
    /// </summary>
    public static void SimpleVortex(GameObject[] objects, GameObject center, float duration, float turns, bool shrink)
    {
        if (objects == null || center == null)
        {
            return;
        }

        for (int i = 0; i < objects.Length; i++)
        {
            GameObject go = objects[i];
            if (go == null)
            {
                continue;
            }

            Transform t = go.transform;
            Vector3 offset = t.position - center.transform.position;
            float startRadius = new Vector2(offset.x, offset.y).magnitude;
            float startAngle = Mathf.Atan2(offset.y, offset.x);
            float z = t.position.z;
            Vector3 startScale = t.localScale;

            LeanTween.value(go, p =>
            {
                if (go == null || center == null)
                {
                    return;
                }
                float radius = startRadius * (1f - p);
                float angle = startAngle + p * turns * 2f * Mathf.PI;
                Vector3 c = center.transform.position;
                t.position = new Vector3(c.x + Mathf.Cos(angle) * radius, c.y + Mathf.Sin(angle) * radius, z);
                if (shrink)
                {
                    t.localScale = startScale * (1f - p);
                }
            }, 0f, 1f, duration).setEase(LeanTweenType.easeInCubic);
        }
    }
}

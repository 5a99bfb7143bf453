using System;
using UnityEngine;

/// <summary>
/// A trail behind a moving object that can be used again. Init starts a new run; once the
/// object has moved and then stood still for the trail's lifetime (time seconds), the last of the
/// trail has faded and FadeCompleted is raised, once per run.
/// </summary>
public class TrailReusable : MonoBehaviour
{
    /// <summary>
    /// How long a piece of trail stays visible, in seconds.
    /// </summary>
    [SerializeField]
    private float time = 0.5f;

    public event Action<TrailReusable> FadeCompleted;

    private Vector3 lastPosition;
    private bool running;
    private bool moved;
    private float stillTime;

    public void Init()
    {
        lastPosition = transform.position;
        running = true;
        moved = false;
        stillTime = 0;
    }

    private void Update()
    {
        if (!running)
        {
            return;
        }

        Vector3 position = transform.position;
        if (position != lastPosition)
        {
            lastPosition = position;
            moved = true;
            stillTime = 0;
            return;
        }

        if (!moved)
        {
            return;
        }

        stillTime += Time.deltaTime;
        if (stillTime >= time)
        {
            running = false;
            if (FadeCompleted != null)
            {
                FadeCompleted(this);
            }
        }
    }
}

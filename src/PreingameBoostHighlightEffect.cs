/*
 * Toggles a boost highlight by activating its game object; its length is the particle system's
 * main duration.
 */
using UnityEngine;

public class PreingameBoostHighlightEffect : MonoBehaviour
{
    public ParticleSystem particles;

    public float Duration
    {
        get
        {
            return particles.main.duration;
        }
    }

    public void EnableHighlight()
    {
        gameObject.SetActive(true);
    }

    public void DisableHighlight()
    {
        gameObject.SetActive(false);
    }
}

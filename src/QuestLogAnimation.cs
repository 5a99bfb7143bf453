/*
 * This is the base for quest-log animation steps. Subclasses begin work in StartAnimation, and
 * FinishAnimation raises AnimationFinished with the step itself.
 */
using System;
using UnityEngine;

public class QuestLogAnimation : MonoBehaviour
{
    
public event Action<object> AnimationFinished;
    
    public string animationName;

    public virtual void StartAnimation(GameObject additionalObject)
    {
    }

    protected virtual void FinishAnimation()
    {
        if (AnimationFinished != null)
        {
            AnimationFinished(this);
        }
    }
}

/*
 * Base for pooled score labels. Setting scoreValue lets the subclass render the value, then raises
 * onChangeScoreValueEvent. moveTo tweens the label to a position; without an Animator the label is
 * destroyed when the tween ends. destroySelf runs the onDestroy hook and event, then either fires
 * the Animator's onDestroy trigger or, with no Animator, calls _destroySelfImmediate, which
 * cancels tweens and calls onReadyToRelease.
 */
using UnityEngine;
using System;
using Assets.modules.utils.pool;

public abstract class ScoreLabel : PoolableMonoBehaviour
{
	public Animator _animator;
	
	/*** AINMATION start***/
	public float _moveToDuration;
	public float _moveToDelay = 0.1f;
	public LeanTweenType _motionEasingType = LeanTweenType.easeOutCubic;
	/*** AINMATION end ***/
    
    public event Action<ScoreLabel> onDestroyEvent;    
	public event Action<ScoreLabel> onChangeScoreValueEvent;

	private int _scoreValue;
	public int scoreValue
	{
		get { return _scoreValue;}
		set 
		{           
			// The subclass hook runs before listeners are told, so the display already shows the
			// new value when they react.
			int prevScoreValue = _scoreValue;
			_scoreValue = value;
			
			onChangeScoreValue(value, prevScoreValue);
            
			if(onChangeScoreValueEvent != null)
            {
				onChangeScoreValueEvent(this);
            }
		}
	}

	
	public void moveTo(Vector3 dstPos)
	{
		LTDescr lTDescr = LeanTween.move(gameObject, dstPos, _moveToDuration)
			.setDelay(_moveToDelay).setEase(_motionEasingType);
			
		// With an Animator, the tween gets no completion callback, and the label stays until
		// destroySelf is called.
		if(_animator != null)
		{
			_animator.SetTrigger("moveTo");
		}
		else
		{		
			lTDescr.setOnComplete(destroySelf);		
		}
	}
    
    public virtual void setColor(Color color)
    {
    }
    
    public virtual Color? getColor()
    {
        return null;
    }
    
    public virtual void destroySelf()
    {
        onDestroy();
        
        if(onDestroyEvent != null)
        {
            onDestroyEvent(this);
        }
        
		if(_animator != null)
		{
			_animator.SetTrigger("onDestroy");        
		}
		else
		{
			_destroySelfImmediate();
		}
    }

    protected virtual void onDestroy()
    {
        //do nothing
    }

    protected virtual void onDestroyImmediate()
    {
        //do nothing
    }

    public void _destroySelfImmediate()
    {
        onDestroyImmediate();
        LeanTween.cancel(this.gameObject);

		// With an Animator, the state is reset and the label is moved to x = -1000 before
		// onReadyToRelease is called with 1.0 instead of the default.
		if(_animator != null)
		{		
			_animator.Play("resetState");
			this.transform.position = new Vector3(-1000.0f,0.0f,0.0f);
			onReadyToRelease(1.0f);
		}
		else
		{
			onReadyToRelease();
		}
    }


	protected abstract void onChangeScoreValue(int currentScore, int prevScore);
}

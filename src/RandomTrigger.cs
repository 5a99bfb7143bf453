/*
 * Animator state behaviour that fires a trigger named "rand" plus N, with N between 0 and
 * maxRandomNumber inclusive. It avoids repeating the previous N when another value exists. With
 * idlePeriod 0 the trigger fires on entering the state; otherwise it fires once per entry, after
 * the state's playback reaches idlePeriod.
 */
using UnityEngine;
using System;
public class RandomTrigger : StateMachineBehaviour
{
	[SerializeField]
	private int maxRandomNumber;
	[SerializeField]
	private int idlePeriod = 1;
	private bool triggerIsSet = false;
	private int lastUsedRandom = -1;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		triggerIsSet = false;
		if(idlePeriod == 0)
		{
			// Unity's integer Random.Range excludes its upper bound, hence the +1.
			int newRandom = UnityEngine.Random.Range(0, maxRandomNumber + 1);
			// A repeat is shifted up, or down when already at the top. For example, with max 2 and
			// last 2, a roll of 2 becomes 1. With max 0 the repeat of 0 is unavoidable.
			if(newRandom == lastUsedRandom)
			{
				if(newRandom + 1 <= maxRandomNumber)
					newRandom = newRandom + 1;
				else if(newRandom - 1 >= 0)
					newRandom = newRandom - 1;
			}
			lastUsedRandom = newRandom;
			animator.SetTrigger("rand" + newRandom);
			triggerIsSet = true;
		}
	}

	override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		// The ceiling makes idlePeriod 1 fire on the first update with any positive
		// normalizedTime. With idlePeriod 2, it fires once normalizedTime exceeds 1, during the
		// second loop.
		if(!triggerIsSet && Mathf.CeilToInt(stateInfo.normalizedTime) >= idlePeriod)
		{
			int newRandom = UnityEngine.Random.Range(0, maxRandomNumber + 1);
			if(newRandom == lastUsedRandom)
			{
				if(newRandom + 1 <= maxRandomNumber)
					newRandom = newRandom + 1;
				else if(newRandom - 1 >= 0)
					newRandom = newRandom - 1;
			}
			lastUsedRandom = newRandom;
			animator.SetTrigger("rand" + newRandom);
			triggerIsSet = true;
		}
	}
}

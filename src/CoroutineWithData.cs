/*
 * Runs an enumerator as a coroutine on the given owner. It yields each value onward and keeps the
 * most recent one in result.
 */
using System.Collections;
using UnityEngine;

public class CoroutineWithData  
{
	public object result;
	private IEnumerator target;

	public CoroutineWithData(MonoBehaviour owner, IEnumerator target)
	{
		this.target = target;
		this.coroutine = owner.StartCoroutine(Run());
	}

	public Coroutine coroutine { get; private set; }	
	
	private IEnumerator Run()
	{
		while(target.MoveNext())
		{
			result = target.Current;
			yield return result;
		}
	}
}

/*
 * Base component holding an inited flag that Init sets and Deinit clears.
 */
using UnityEngine;

public class GridElementStrategy : MonoBehaviour
{
	public bool inited;
	
	public virtual void Init()
	{
		inited = true;
	}

	public virtual void Deinit()
	{
		inited = false;
	}
}

/*
 * From Start on, every 20 seconds until its GameObject is deactivated or destroyed, removes the
 * Authorization header from NetworkRequestManager's headers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SporadicApiSessionKiller : MonoBehaviour {

	void Start () {
		StartCoroutine(KillApiSession());
	}

	private IEnumerator KillApiSession()
	{
		while (true)
		{
			yield return new WaitForSeconds(20);
			Dictionary<string, string>  headers = NetworkRequestManager.getInstance().headers;
			headers.Remove("Authorization");
		}
	}
}

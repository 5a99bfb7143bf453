/*
 * Declares only the Start and Update callbacks, and both have empty bodies.
 */
using UnityEngine;

public class CatsBonusLevelTimeLockPopup : MonoBehaviour
{
	void Start ()
	{
	}

	void Update ()
	{
	
	}
}

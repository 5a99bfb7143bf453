/*
 * Destroys its own GameObject, first invoking the optional DestroyHandler callback if one is set.
 */
using UnityEngine;
using System;

public class ItselfDestroyer : MonoBehaviour {
    public Action DestroyHandler;
	public void destroySelf() {
        if(DestroyHandler != null)
            DestroyHandler();
        Destroy(gameObject);
    }
}

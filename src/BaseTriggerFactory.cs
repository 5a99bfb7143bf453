/*
 * Unity component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class BaseTriggerFactory : MonoBehaviour {

	void Start () {
		
	}
	
	void Update () {
		
	}
}

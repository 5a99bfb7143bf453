/*
 * Sets the local scale on Start so the object's world scale equals optimalScale on every axis.
 */
using UnityEngine;

public class OneScaler : MonoBehaviour
{
	[SerializeField] float optimalScale = 0.17f;

	// Use this for initialization
	void Start ()
	{
		var w = transform.lossyScale;
		// Divides by the current world scale. With local scale 1 under a parent scaled 0.5, local
		// becomes 0.34 and world scale becomes 0.17.
		transform.localScale = new Vector3(optimalScale / w.x, optimalScale / w.y, optimalScale / w.z);
	}
}

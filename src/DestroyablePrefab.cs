/*
 * Exposes a public method that destroys the GameObject this component is on.
 */
using UnityEngine;

public class DestroyablePrefab : MonoBehaviour {
    public void DestroyPrefab() {
        Object.Destroy(this.gameObject);
    }
}

using UnityEngine;

namespace Lean
{
	// This component resets the 2D rigidbody velocity when despawned
	[RequireComponent(typeof(Rigidbody2D))]
	public class LeanPooledRigidbody2D : MonoBehaviour
	{
		protected virtual void OnSpawn()
		{
		}

		protected virtual void OnDespawn()
		{
			var rig = GetComponent<Rigidbody2D>();

			// In 2D, angular velocity is a single float, so it resets to 0 rather than to a
			// vector.
			rig.velocity        = Vector2.zero;
			rig.angularVelocity = 0.0f;
		}
	}
}

using UnityEngine;

namespace Lean
{
	// This component resets the rigidbody velocity when despawned
	[RequireComponent(typeof(Rigidbody))]
	public class LeanPooledRigidbody : MonoBehaviour
	{
		protected virtual void OnSpawn()
		{
		}

		/// <summary>
		/// Zeroes linear and angular velocity so no motion carries over into the object's next use.
		/// </summary>
		protected virtual void OnDespawn()
		{
			var rig = GetComponent<Rigidbody>();

			rig.velocity        = Vector3.zero;
			rig.angularVelocity = Vector3.zero;
		}
	}
}

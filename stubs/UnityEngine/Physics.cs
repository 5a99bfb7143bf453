// Stand-in for the Unity engine: Physics and Physics2D queries over the colliders of active objects
// (no simulation). A ray that hits no collider returns false / an empty hit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct RaycastHit
	{
		private Collider m_Collider;
		private Vector3 m_Point;
		private float m_Distance;

		internal RaycastHit(Collider collider, Vector3 point, float distance)
		{
			m_Collider = collider;
			m_Point = point;
			m_Distance = distance;
		}

		public Collider collider { get { return m_Collider; } }
		public Vector3 point { get { return m_Point; } }
		public float distance { get { return m_Distance; } }
		/// <summary>
		/// This stub always gives the collider's own transform; Unity gives the attached
		/// rigidbody's transform when the hit collider has one.
		/// </summary>
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }
	}

	public struct RaycastHit2D
	{
		private Collider2D m_Collider;
		private Vector2 m_Point;
		private float m_Distance;

		internal RaycastHit2D(Collider2D collider, Vector2 point, float distance)
		{
			m_Collider = collider;
			m_Point = point;
			m_Distance = distance;
		}

		public Collider2D collider { get { return m_Collider; } }
		public Vector2 point { get { return m_Point; } }
		public float distance { get { return m_Distance; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = default(RaycastHit);
			var found = false;
			foreach (var collider in Object.FindObjectsOfType<Collider>())
			{
				if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
					continue;
				var d = collider.Intersect(ray);
				if (d < 0f || d > maxDistance || found && d >= hitInfo.distance)
					continue;
				hitInfo = new RaycastHit(collider, ray.GetPoint(d), d);
				found = true;
			}
			return found;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		}
	}

	public static class Physics2D
	{
		public const int DefaultRaycastLayers = Physics.DefaultRaycastLayers;

		// Hits by distance; hits at the same distance nearest the viewer (lowest z) first.
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			var hits = new List<KeyValuePair<RaycastHit2D, float>>();
			var dir = direction.normalized;
			foreach (var collider in Object.FindObjectsOfType<Collider2D>())
			{
				if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
					continue;
				var d = collider.Intersect(origin, dir, distance);
				if (d < 0f)
					continue;
				hits.Add(new KeyValuePair<RaycastHit2D, float>(new RaycastHit2D(collider, origin + dir * d, d), collider.transform.position.z));
			}
			hits.Sort((a, b) => a.Key.distance != b.Key.distance ? a.Key.distance.CompareTo(b.Key.distance) : a.Value.CompareTo(b.Value));
			var result = new RaycastHit2D[hits.Count];
			for (var i = 0; i < result.Length; i++)
				result[i] = hits[i].Key;
			return result;
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance)
		{
			return RaycastAll(origin, direction, distance, DefaultRaycastLayers);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			var hits = RaycastAll(origin, direction, distance, layerMask);
			return hits.Length > 0 ? hits[0] : default(RaycastHit2D);
		}

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
		{
			return Raycast(origin, direction, distance, DefaultRaycastLayers);
		}
	}
}

// Stand-in for the Unity engine: the colliders the game and its UI use. No physics is simulated;
// their shapes are kept so that Physics and Physics2D queries hit them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Keeps collider shapes only so that ray, segment and point queries can hit them, with a slab
	/// test for 3D boxes and polygon outlines for 2D shapes; unlike Unity, nothing here simulates
	/// physics or raises collision or trigger messages.
	/// </summary>
	public class Collider : Component
	{
		private bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		// Distance along the ray to the shape, or a negative value when the ray misses it.
		internal virtual float Intersect(Ray ray)
		{
			return -1f;
		}
	}

	public class BoxCollider : Collider
	{
		private Vector3 m_Center;
		private Vector3 m_Size = Vector3.one;

		public Vector3 center
		{
			get { return m_Center; }
			set { m_Center = value; }
		}

		public Vector3 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		// Slab test in the box's own space; distances are measured back in the world.
		internal override float Intersect(Ray ray)
		{
			var t = transform;
			var origin = t.InverseTransformPoint(ray.origin);
			var through = t.InverseTransformPoint(ray.origin + ray.direction);
			var dir = through - origin;
			var min = m_Center - m_Size * 0.5f;
			var max = m_Center + m_Size * 0.5f;
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			for (var axis = 0; axis < 3; axis++)
			{
				if (Math.Abs(dir[axis]) < 1E-12f)
				{
					if (origin[axis] < min[axis] || origin[axis] > max[axis])
						return -1f;
					continue;
				}
				var t1 = (min[axis] - origin[axis]) / dir[axis];
				var t2 = (max[axis] - origin[axis]) / dir[axis];
				enter = Math.Max(enter, Math.Min(t1, t2));
				exit = Math.Min(exit, Math.Max(t1, t2));
			}
			if (exit < Math.Max(enter, 0f))
				return -1f;
			return Math.Max(enter, 0f);
		}
	}

	public class Collider2D : Behaviour
	{
		private Vector2 m_Offset;

		public Vector2 offset
		{
			get { return m_Offset; }
			set { m_Offset = value; }
		}

		// The outline in the collider's own space.
		internal virtual IEnumerable<Vector2[]> Paths()
		{
			yield break;
		}

		/// <summary>
		/// Internal in this stub, unlike Unity, where Collider2D.OverlapPoint is public and game
		/// code can call it.
		/// </summary>
		internal bool OverlapPoint(Vector2 point)
		{
			var local = (Vector2)transform.InverseTransformPoint(point);
			foreach (var path in Paths())
				if (Inside(path, local - m_Offset))
					return true;
			return false;
		}

		// Distance along the segment to the first point of the shape, or negative when it misses.
		internal float Intersect(Vector2 origin, Vector2 direction, float distance)
		{
			if (OverlapPoint(origin))
				return 0f;
			if (direction.sqrMagnitude < 1E-12f)
				return -1f;
			var best = -1f;
			var end = origin + direction.normalized * distance;
			foreach (var path in Paths())
			{
				for (var i = 0; i < path.Length; i++)
				{
					Vector2 a = transform.TransformPoint(path[i] + m_Offset);
					Vector2 b = transform.TransformPoint(path[(i + 1) % path.Length] + m_Offset);
					var d = SegmentHit(origin, end, a, b);
					if (d >= 0f && (best < 0f || d < best))
						best = d;
				}
			}
			return best;
		}

		private static float SegmentHit(Vector2 p, Vector2 p2, Vector2 q, Vector2 q2)
		{
			var r = p2 - p;
			var s = q2 - q;
			var denominator = r.x * s.y - r.y * s.x;
			if (Math.Abs(denominator) < 1E-12f)
				return -1f;
			var qp = q - p;
			var t = (qp.x * s.y - qp.y * s.x) / denominator;
			var u = (qp.x * r.y - qp.y * r.x) / denominator;
			if (t < 0f || t > 1f || u < 0f || u > 1f)
				return -1f;
			return t * r.magnitude;
		}

		private static bool Inside(Vector2[] polygon, Vector2 point)
		{
			var inside = false;
			for (int i = 0, j = polygon.Length - 1; i < polygon.Length; j = i++)
			{
				if ((polygon[i].y > point.y) != (polygon[j].y > point.y)
					&& point.x < (polygon[j].x - polygon[i].x) * (point.y - polygon[i].y) / (polygon[j].y - polygon[i].y) + polygon[i].x)
					inside = !inside;
			}
			return inside;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		private Vector2 m_Size = Vector2.one;

		public Vector2 size
		{
			get { return m_Size; }
			set { m_Size = value; }
		}

		internal override IEnumerable<Vector2[]> Paths()
		{
			var h = m_Size * 0.5f;
			yield return new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) };
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		private List<Vector2[]> m_Paths = new List<Vector2[]>();

		public void SetPath(int index, Vector2[] points)
		{
			while (m_Paths.Count <= index)
				m_Paths.Add(new Vector2[0]);
			m_Paths[index] = (Vector2[])points.Clone();
		}

		internal override IEnumerable<Vector2[]> Paths()
		{
			return m_Paths;
		}
	}
}

// Stand-in for the Unity engine: Camera. Nothing is drawn; the conversions between screen,
// viewport and world points are worked out for real from the camera's transform, projection and
// viewport rect on the Screen.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private bool m_Orthographic;
		private float m_OrthographicSize = 5f;
		private float m_FieldOfView = 60f;
		private float m_NearClipPlane = 0.3f;
		private float m_FarClipPlane = 1000f;
		private float m_Aspect = -1f;
		private Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
		private Color m_BackgroundColor = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
		private int m_CullingMask = -1;
		private float m_Depth;

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (var camera in allCameras)
					if (camera.CompareTag("MainCamera"))
						return camera;
				return null;
			}
		}

		// The enabled cameras of active objects, by depth.
		public static Camera[] allCameras
		{
			get
			{
				var list = new List<Camera>();
				foreach (var camera in FindObjectsOfType<Camera>())
					if (camera.enabled)
						list.Add(camera);
				list.Sort((a, b) => a.m_Depth.CompareTo(b.m_Depth));
				return list.ToArray();
			}
		}

		public bool orthographic
		{
			get { return m_Orthographic; }
			set { m_Orthographic = value; }
		}

		public float orthographicSize
		{
			get { return m_OrthographicSize; }
			set { m_OrthographicSize = value; }
		}

		public float fieldOfView
		{
			get { return m_FieldOfView; }
			set { m_FieldOfView = value; }
		}

		public float nearClipPlane
		{
			get { return m_NearClipPlane; }
			set { m_NearClipPlane = value; }
		}

		public float farClipPlane
		{
			get { return m_FarClipPlane; }
			set { m_FarClipPlane = value; }
		}

		// Width over height of the camera's pixel rect unless set.
		public float aspect
		{
			get
			{
				if (m_Aspect > 0f)
					return m_Aspect;
				var r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_Aspect = value; }
		}

		// The viewport rect, in fractions of the screen.
		public Rect rect
		{
			get { return m_Rect; }
			set { m_Rect = value; }
		}

		public Rect pixelRect
		{
			get { return new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height); }
		}

		public Color backgroundColor
		{
			get { return m_BackgroundColor; }
			set { m_BackgroundColor = value; }
		}

		public int cullingMask
		{
			get { return m_CullingMask; }
			set { m_CullingMask = value; }
		}

		public float depth
		{
			get { return m_Depth; }
			set { m_Depth = value; }
		}

		// Half the view's height at the given distance in front of the camera.
		private float HalfHeight(float distance)
		{
			return m_Orthographic ? m_OrthographicSize : distance * (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			var halfHeight = HalfHeight(position.z);
			var local = new Vector3((position.x * 2f - 1f) * halfHeight * aspect, (position.y * 2f - 1f) * halfHeight, position.z);
			var t = transform;
			return t.position + t.rotation * local;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var t = transform;
			var local = Quaternion.Inverse(t.rotation) * (position - t.position);
			var halfHeight = HalfHeight(local.z);
			if (halfHeight == 0f)
				return new Vector3(0.5f, 0.5f, local.z);
			return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			var r = pixelRect;
			return new Vector3(position.x * r.width + r.x, position.y * r.height + r.y, position.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		// From the near plane through the screen point: parallel rays for an orthographic camera,
		// rays from the camera's position for a perspective one.
		public Ray ScreenPointToRay(Vector3 position)
		{
			var viewport = ScreenToViewportPoint(position);
			var near = ViewportToWorldPoint(new Vector3(viewport.x, viewport.y, m_NearClipPlane));
			if (m_Orthographic)
				return new Ray(near, transform.forward);
			return new Ray(transform.position, near - transform.position);
		}

		// Whether any part of a world box lies in this camera's view.
		internal bool Sees(Bounds box)
		{
			if (!isActiveAndEnabled)
				return false;
			var min = box.min;
			var max = box.max;
			float minX = float.MaxValue, minY = float.MaxValue, minZ = float.MaxValue;
			float maxX = float.MinValue, maxY = float.MinValue, maxZ = float.MinValue;
			for (var i = 0; i < 8; i++)
			{
				var corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
				var v = WorldToViewportPoint(corner);
				minX = Math.Min(minX, v.x); maxX = Math.Max(maxX, v.x);
				minY = Math.Min(minY, v.y); maxY = Math.Max(maxY, v.y);
				minZ = Math.Min(minZ, v.z); maxZ = Math.Max(maxZ, v.z);
			}
			return maxX >= 0f && minX <= 1f && maxY >= 0f && minY <= 1f && maxZ >= m_NearClipPlane && minZ <= m_FarClipPlane;
		}
	}
}

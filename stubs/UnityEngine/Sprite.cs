// Stand-in for the Unity engine: Sprite, a rectangle of a texture with a pivot, measured in world
// units by pixelsPerUnit (a full-rect quad: four vertices, two triangles).
namespace UnityEngine
{
	public sealed class Sprite : Object
	{
		private Texture2D m_Texture;
		private Rect m_Rect;
		private Vector2 m_Pivot;
		private float m_PixelsPerUnit = 100f;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return Create(texture, rect, pivot, 100f);
		}

		// pivot is given relative to the rect (0..1), kept in pixels as the engine reports it.
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite
			{
				m_Texture = texture,
				m_Rect = rect,
				m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
				m_PixelsPerUnit = pixelsPerUnit
			};
		}

		public Texture2D texture { get { return m_Texture; } }
		public Rect rect { get { return m_Rect; } }
		public float pixelsPerUnit { get { return m_PixelsPerUnit; } }

		public Bounds bounds
		{
			get
			{
				var size = new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0f);
				var center = new Vector3((m_Rect.width / 2f - m_Pivot.x) / m_PixelsPerUnit, (m_Rect.height / 2f - m_Pivot.y) / m_PixelsPerUnit, 0f);
				return new Bounds(center, size);
			}
		}

		public Vector2[] vertices
		{
			get
			{
				var b = bounds;
				return new[]
				{
					new Vector2(b.min.x, b.max.y),
					new Vector2(b.max.x, b.max.y),
					new Vector2(b.min.x, b.min.y),
					new Vector2(b.max.x, b.min.y)
				};
			}
		}

		public ushort[] triangles
		{
			get { return new ushort[] { 0, 1, 3, 3, 2, 0 }; }
		}

		public Vector2[] uv
		{
			get
			{
				float w = m_Texture != null && m_Texture.width > 0 ? m_Texture.width : 1f;
				float h = m_Texture != null && m_Texture.height > 0 ? m_Texture.height : 1f;
				return new[]
				{
					new Vector2(m_Rect.xMin / w, m_Rect.yMax / h),
					new Vector2(m_Rect.xMax / w, m_Rect.yMax / h),
					new Vector2(m_Rect.xMin / w, m_Rect.yMin / h),
					new Vector2(m_Rect.xMax / w, m_Rect.yMin / h)
				};
			}
		}
	}
}

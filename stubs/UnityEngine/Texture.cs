// Stand-in for the Unity engine: Texture, Texture2D and RenderTexture, which keep their size,
// settings and pixels (nothing is drawn: a render target holds the pixels copied or cleared into it).
using System;

namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public class Texture : Object
	{
		internal int m_Width;
		internal int m_Height;
		internal Color[] m_Pixels = new Color[0];
		private FilterMode m_FilterMode = FilterMode.Bilinear;
		private TextureWrapMode m_WrapMode = TextureWrapMode.Repeat;

		public virtual int width
		{
			get { return m_Width; }
			set { m_Width = value; }
		}

		public virtual int height
		{
			get { return m_Height; }
			set { m_Height = value; }
		}

		public FilterMode filterMode
		{
			get { return m_FilterMode; }
			set { m_FilterMode = value; }
		}

		public TextureWrapMode wrapMode
		{
			get { return m_WrapMode; }
			set { m_WrapMode = value; }
		}

		internal void Allocate(int w, int h)
		{
			m_Width = w;
			m_Height = h;
			m_Pixels = new Color[Math.Max(0, w) * Math.Max(0, h)];
		}

		internal override Object CloneObject()
		{
			var copy = (Texture)base.CloneObject();
			copy.m_Pixels = (Color[])m_Pixels.Clone();
			return copy;
		}
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Allocate(width, height);
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != m_Pixels.Length)
				throw new ArgumentException("SetPixels: the array size does not match the texture size.");
			Array.Copy(colors, m_Pixels, colors.Length);
		}

		private void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < m_Width && y < m_Height)
				m_Pixels[y * m_Width + x] = color;
		}

		// Uploading to a graphics card: nothing to do here.
		public void Apply()
		{
		}

		// Copies a rectangle of the active render target into this texture at (destX, destY).
		public void ReadPixels(Rect source, int destX, int destY)
		{
			var target = RenderTexture.active;
			for (var y = 0; y < (int)source.height; y++)
			{
				for (var x = 0; x < (int)source.width; x++)
				{
					var sx = (int)source.x + x;
					var sy = (int)source.y + y;
					var color = target != null && sx >= 0 && sy >= 0 && sx < target.m_Width && sy < target.m_Height
						? target.m_Pixels[sy * target.m_Width + sx]
						: Color.black;
					SetPixel(destX + x, destY + y, color);
				}
			}
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			Allocate(width, height);
		}
	}

	// Drawing calls: the render target's pixels are what they act on.
	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
			var target = RenderTexture.active;
			if (clearColor && target != null)
				for (var i = 0; i < target.m_Pixels.Length; i++)
					target.m_Pixels[i] = backgroundColor;
		}
	}

	public static class Graphics
	{
		// Copies the source's pixels into the destination (no shader runs here, so the material adds nothing).
		public static void Blit(Texture source, RenderTexture dest, Material mat)
		{
			var target = dest ?? RenderTexture.active;
			if (source == null || target == null)
				return;
			for (var y = 0; y < target.m_Height; y++)
			{
				for (var x = 0; x < target.m_Width; x++)
				{
					if (source.m_Width == 0 || source.m_Height == 0)
						continue;
					var sx = x * source.m_Width / target.m_Width;
					var sy = y * source.m_Height / target.m_Height;
					if (sy * source.m_Width + sx < source.m_Pixels.Length)
						target.m_Pixels[y * target.m_Width + x] = source.m_Pixels[sy * source.m_Width + sx];
				}
			}
		}
	}
}

// Stand-in for the Unity engine: SpriteRenderer, which keeps its sprite and colour and whose bounds
// come from the sprite.
namespace UnityEngine
{
	public class SpriteRenderer : Renderer
	{
		private Sprite m_Sprite;
		private Color m_Color = Color.white;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		internal override Bounds LocalBounds()
		{
			return m_Sprite != null ? m_Sprite.bounds : base.LocalBounds();
		}
	}
}

// Stand-in for the Unity engine: TextMesh, a 3D text that keeps its text and look (nothing is drawn).
namespace UnityEngine
{
	public enum TextAlignment
	{
		Left,
		Center,
		Right
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public sealed class TextMesh : Component
	{
		private string m_Text = "";
		private Color m_Color = Color.white;
		private int m_FontSize;
		private TextAlignment m_Alignment;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value; }
		}

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public int fontSize
		{
			get { return m_FontSize; }
			set { m_FontSize = value; }
		}

		public TextAlignment alignment
		{
			get { return m_Alignment; }
			set { m_Alignment = value; }
		}
	}
}

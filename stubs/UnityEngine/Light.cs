// Stand-in for the Unity engine: Light, which keeps its colour and intensity (nothing is lit).
namespace UnityEngine
{
	public sealed class Light : Behaviour
	{
		private Color m_Color = Color.white;
		private float m_Intensity = 1f;

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		public float intensity
		{
			get { return m_Intensity; }
			set { m_Intensity = value; }
		}
	}
}

// Stand-in for the Unity engine: RenderSettings, the scene's lighting values (kept, nothing is lit).
namespace UnityEngine
{
	public sealed class RenderSettings : Object
	{
		public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
	}
}

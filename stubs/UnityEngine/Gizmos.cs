// Stand-in for the Unity engine: Gizmos, the editor's scene-view drawing. No scene view here: the
// colour is kept and lines are not drawn.
namespace UnityEngine
{
	public class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}

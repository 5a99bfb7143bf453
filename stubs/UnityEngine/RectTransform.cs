// Stand-in for the Unity engine: RectTransform, the transform of a UI rectangle. The game only asks
// whether a transform is one; no UI layout runs here.
namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
	}
}

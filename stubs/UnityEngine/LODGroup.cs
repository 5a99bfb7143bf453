// Stand-in for the Unity engine: LODGroup, the level-of-detail switcher on a model. Nothing is
// drawn here, so it switches nothing; the game only finds and removes it.
namespace UnityEngine
{
	public class LODGroup : Component
	{
	}
}

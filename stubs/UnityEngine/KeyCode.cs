// Stand-in for the Unity engine: KeyCode, the keys the game asks about (Unity's values).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Tab = 9,
		Return = 13,
		Escape = 27,
		KeypadEnter = 271,
		RightControl = 305,
		LeftControl = 306
	}
}

// Stand-in for the Unity engine: the screen size and dpi that the player or a test gives the game (public setters).
namespace UnityEngine.StandIn
{
	// The screen the player or a test gives the game.
	public static class ScreenState
	{
		public static void SetSize(int width, int height)
		{
			Screen.s_Width = width;
			Screen.s_Height = height;
		}

		public static void SetDpi(float dpi)
		{
			Screen.s_Dpi = dpi;
		}
	}
}

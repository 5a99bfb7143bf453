// Stand-in for the Unity engine: Handheld, the phone's vibrator and movie player. There is neither
// here: a vibration does nothing and a movie is not shown (the call returns at once, as when the
// movie ends or is skipped).
namespace UnityEngine
{
	public enum FullScreenMovieControlMode
	{
		Full = 0,
		Minimal = 1,
		CancelOnInput = 2,
		Hidden = 3
	}

	public class Handheld
	{
		public static void Vibrate()
		{
		}

		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
		{
			return false;
		}
	}
}

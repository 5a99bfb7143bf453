// Stand-in for the Unity engine: Screen, a fixed 1280x720 landscape screen at 96 dpi unless the
// player or a test sets another through UnityEngine.StandIn.ScreenState.
namespace UnityEngine
{
	public static class Screen
	{
		internal static int s_Width = 1280;
		internal static int s_Height = 720;
		internal static float s_Dpi = 96f;

		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static float dpi { get { return s_Dpi; } }

		/// <summary>
		/// Setting fullScreen, orientation, autorotation or sleepTimeout here only stores the
		/// value, while in Unity it changes the real window or device.
		/// </summary>
		public static bool fullScreen { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight,
		FaceUp,
		FaceDown
	}
}

// Stand-in for the Unity engine: ColorUtility, colours written as HTML hex.
namespace UnityEngine
{
	public class ColorUtility
	{
		// "RRGGBB" in upper case, from the colour's bytes.
		public static string ToHtmlStringRGB(Color color)
		{
			Color32 c = color;
			return string.Format("{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b);
		}
	}
}

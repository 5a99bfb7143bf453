// Stand-in for the Unity engine: the immediate-mode GUI. Nothing is drawn and no one clicks it here:
// controls return what an untouched control returns (a button false, a field its value); a window
// runs its contents, as the engine does each GUI pass.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text;
		public Texture image;

		public GUIContent(string text)
		{
			this.text = text;
		}

		public GUIContent(string text, Texture image)
		{
			this.text = text;
			this.image = image;
		}
	}

	public class GUIStyle
	{
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle box { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
	}

	public sealed class GUILayoutOption
	{
		internal readonly string m_Kind;
		internal readonly object m_Value;

		internal GUILayoutOption(string kind, object value)
		{
			m_Kind = kind;
			m_Value = value;
		}
	}

	public class GUI
	{
		public delegate void WindowFunction(int id);

		private static GUISkin s_Skin;

		public static Color contentColor { get; set; } = Color.white;

		public static GUISkin skin
		{
			get { return s_Skin ?? (s_Skin = new GUISkin()); }
			set { s_Skin = value; }
		}

		public static bool Button(Rect position, string text) { return false; }
		public static void Label(Rect position, string text) { }
		public static void Box(Rect position, string text) { }

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			return value;
		}

		public static Rect ModalWindow(int id, Rect clientRect, WindowFunction func, string text)
		{
			func(id);
			return clientRect;
		}
	}

	public class GUILayout
	{
		public static bool Button(string text, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static void Label(string text, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }
		public static string TextArea(string text, params GUILayoutOption[] options) { return text; }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
		public static void FlexibleSpace() { }

		public static GUILayoutOption MaxWidth(float maxWidth) { return new GUILayoutOption("maxWidth", maxWidth); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption("maxHeight", maxHeight); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption("expandHeight", expand); }
	}

	public class GUIUtility
	{
		// The copy buffer of this process (no system clipboard is used here).
		public static string systemCopyBuffer { get; set; } = "";
	}
}

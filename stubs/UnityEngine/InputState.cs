// Stand-in for the Unity engine: the input state that the player or a test sets (public setters),
// read by UnityEngine.Input.
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
	public static class InputState
	{
		internal static Vector3 mousePosition;
		internal static bool mousePresent = true;
		internal static bool touchSupported;
		internal static DeviceOrientation deviceOrientation = DeviceOrientation.LandscapeLeft;
		internal static Touch[] touches = new Touch[0];
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

		private static readonly HashSet<string> held = new HashSet<string>();
		private static readonly HashSet<string> pendingDown = new HashSet<string>();
		private static readonly HashSet<string> pendingUp = new HashSet<string>();
		private static HashSet<string> down = new HashSet<string>();
		private static HashSet<string> up = new HashSet<string>();
		private static int frame = -1;

		public static void SetMousePosition(Vector3 position) { mousePosition = position; }
		public static void SetMousePresent(bool present) { mousePresent = present; }
		public static void SetTouchSupported(bool supported) { touchSupported = supported; }
		public static void SetDeviceOrientation(DeviceOrientation orientation) { deviceOrientation = orientation; }
		public static void SetTouches(params Touch[] current) { touches = current ?? new Touch[0]; }
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		public static void SetKey(KeyCode key, bool pressed) { Set(KeyName(key), pressed); }
		public static void SetKey(string keyName, bool pressed) { Set(keyName, pressed); }
		public static void SetMouseButton(int button, bool pressed) { Set(MouseName(button), pressed); }
		public static void SetButton(string buttonName, bool pressed) { Set(ButtonName(buttonName), pressed); }

		// Lifts every key and button and clears touches, axes and the mouse.
		public static void Reset()
		{
			held.Clear();
			pendingDown.Clear();
			pendingUp.Clear();
			down.Clear();
			up.Clear();
			axes.Clear();
			touches = new Touch[0];
			mousePosition = Vector3.zero;
		}

		private static void Set(string name, bool pressed)
		{
			if (pressed && held.Add(name))
				pendingDown.Add(name);
			else if (!pressed && held.Remove(name))
				pendingUp.Add(name);
		}

		// The changes made since the last frame that read input become this frame's downs and ups.
		private static void Roll()
		{
			var now = Time.frameCount;
			if (now == frame)
				return;
			frame = now;
			down = new HashSet<string>(pendingDown);
			up = new HashSet<string>(pendingUp);
			pendingDown.Clear();
			pendingUp.Clear();
		}

		internal static bool Held(string name)
		{
			Roll();
			return held.Contains(name);
		}

		internal static bool Down(string name)
		{
			Roll();
			return down.Contains(name);
		}

		internal static bool Up(string name)
		{
			Roll();
			return up.Contains(name);
		}

		internal static string MouseName(int button) { return "mouse " + button; }
		internal static string ButtonName(string buttonName) { return "button " + buttonName; }

		// The engine's names of keys, as Input.GetKey(string) takes them.
		internal static string KeyName(KeyCode key)
		{
			switch (key)
			{
				case KeyCode.LeftControl: return "left ctrl";
				case KeyCode.RightControl: return "right ctrl";
				case KeyCode.KeypadEnter: return "enter";
				default: return key.ToString().ToLowerInvariant();
			}
		}
	}
}

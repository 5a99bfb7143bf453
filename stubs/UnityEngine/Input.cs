// Stand-in for the Unity engine: Input. There is no device here: the player or a test sets the
// state through UnityEngine.StandIn.InputState, and Input reads it the way the engine reports it
// (a key or button is "down" or "up" in the first frame that reads it after the change).
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Input
	{
		public static Vector3 mousePosition { get { return InputState.mousePosition; } }
		public static bool mousePresent { get { return InputState.mousePresent; } }
		public static bool touchSupported { get { return InputState.touchSupported; } }
		public static DeviceOrientation deviceOrientation { get { return InputState.deviceOrientation; } }

		public static int touchCount { get { return InputState.touches.Length; } }

		public static Touch GetTouch(int index)
		{
			if (index < 0 || index >= InputState.touches.Length)
				throw new ArgumentException("Index out of bounds.");
			return InputState.touches[index];
		}

		public static bool GetKey(KeyCode key) { return InputState.Held(InputState.KeyName(key)); }
		public static bool GetKey(string name) { return InputState.Held(name); }
		public static bool GetKeyDown(KeyCode key) { return InputState.Down(InputState.KeyName(key)); }

		public static bool GetMouseButton(int button) { return InputState.Held(InputState.MouseName(button)); }
		public static bool GetMouseButtonDown(int button) { return InputState.Down(InputState.MouseName(button)); }
		public static bool GetMouseButtonUp(int button) { return InputState.Up(InputState.MouseName(button)); }

		public static bool GetButtonDown(string buttonName) { return InputState.Down(InputState.ButtonName(buttonName)); }
		public static bool GetButtonUp(string buttonName) { return InputState.Up(InputState.ButtonName(buttonName)); }

		public static float GetAxis(string axisName)
		{
			float value;
			return InputState.axes.TryGetValue(axisName, out value) ? value : 0f;
		}
	}
}

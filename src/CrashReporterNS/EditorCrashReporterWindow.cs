/*
 * Draws a crash message in a modal window once Show has been called. The message sits in a
 * scrollable text area. The Close button hides the window and destroys the GameObject the window
 * lives on.
 */
using UnityEngine;

namespace CrashReporterNS
{
	public class EditorCrashReporterWindow : MonoBehaviour
	{
		private bool isShown;
		private string message;
		private Vector2 scrollPosition;

		public void Show(string message)
		{
			this.message = message;
			isShown = true;
			// Resets the scroll so each new message starts at the top.
			scrollPosition = Vector2.zero;
		}

		void OnGUI()
		{
			if (isShown)
			{
				// The window is inset 50 pixels from each screen edge and uses window id 0.
				GUI.ModalWindow(0, new Rect(50, 50, Screen.width - 100, Screen.height - 100), InputWindow, string.Empty);
			}
		}

		void InputWindow(int id)
		{
			GUILayout.Label("This is error log for your crash. Send in to developers");
			// The scroll area is capped below the window height so the label and button still fit.
			scrollPosition = GUILayout.BeginScrollView(scrollPosition, GUILayout.MaxHeight(Screen.height - 150), GUILayout.ExpandHeight(false));
			GUILayout.TextArea(message, GUILayout.ExpandHeight(true));
			GUILayout.EndScrollView();
			if (GUILayout.Button("Close window"))
			{
				isShown = false;
				Destroy(gameObject);
			}
		}
	}
}

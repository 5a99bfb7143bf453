/*
 * Base for lobby tutorials that tracks, in one static flag shared by all subclasses, whether a
 * tutorial is running. ShowTutorial stores the callback, runs the subclass's StartTutorial and
 * then raises the flag. A subclass calls CompleteTutorial when it finishes, which hands the
 * instance to the callback. Destroying any instance lowers the flag.
 */
using System;
using UnityEngine;


namespace Assets.Scripts.Lobby
{
	public abstract class AbstractLobbyTutorial : MonoBehaviour
	{
		protected abstract void StartTutorial();
		private static bool isTutorialRunning = false;
		public static bool IsTutorialRunning
		{
			get
			{
				return isTutorialRunning;
			}
		}

		Action<AbstractLobbyTutorial> callback;
		public void ShowTutorial(Action<AbstractLobbyTutorial> callback)
		{
			this.callback = callback;
			StartTutorial();
			// The flag is raised after StartTutorial returns, so code running inside StartTutorial
			// still sees the earlier value.
			isTutorialRunning = true;
		}

		protected void CompleteTutorial()
		{
			// Without a callback, the object destroys itself, and the flag is cleared later by
			// OnDestroy rather than here.
			if (null == callback)
			{
				Destroy(this.gameObject);
				return;
			}

			callback(this);
			isTutorialRunning = false;
		}
		protected virtual void OnDestroy()
		{
			isTutorialRunning = false;
		}
	}
}

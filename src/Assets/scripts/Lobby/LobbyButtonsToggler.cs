/*
 * Shows and hides lobby buttons with two NGUI tweens. Each instance is registered between Awake
 * and OnDestroy, so ShowAll and HideAll reach all of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
	public class LobbyButtonsToggler : MonoBehaviour
	{
		public UITweener appearTween;
		public UITweener disappearTween;

		static List<LobbyButtonsToggler> toggles = new List<LobbyButtonsToggler>();

		public static void ShowAll()
		{
			// Walks backwards so that removing destroyed entries, which compare equal to null,
			// skips nothing.
			for (int i = toggles.Count - 1; i >= 0; i--)
			{
				if (toggles[i] != null)
				{
					toggles[i].Show();
				}
				else
				{
					toggles.RemoveAt(i);
				}
			}
		}

		public static void HideAll()
		{
			for (int i = toggles.Count - 1; i >= 0; i--)
			{
				if (toggles[i] != null)
				{
					toggles[i].Hide();
				}
				else
				{
					toggles.RemoveAt(i);
				}
			}
		}

		public void Show()
		{
			// The opposite tween is disabled first so it stops driving the object while this one
			// plays.
			disappearTween.enabled = false;
			gameObject.SetActive(true);

			appearTween.ResetToBeginning();
			appearTween.PlayForward();
		}

		public void Hide()
		{
			appearTween.enabled = false;

			disappearTween.ResetToBeginning();
			disappearTween.PlayForward();
		}

		public void OnHidden()
		{
			// Only this deactivates the object; Hide leaves it active.
			gameObject.SetActive(false);
		}

		void Awake()
		{
			toggles.Add(this);
		}

		void OnDestroy() {
			toggles.Remove(this);
		}
	}
}

/*
 * Progress bark that follows a building. MakeAnotherOne clones it as a sibling, and Init points it
 * at the object's blob position and registers it in a static list. SetProgress and
 * ShowCompleteIcon update it. OnBuildingCompleted plays the show tween backwards, after which the
 * bark unregisters and destroys itself. ShowAll and HideAll drive every registered bark, and
 * hiding also blocks clicks.
 */
using PixelCrushers.DialogueSystem.NGUI;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
	public class IsoStaticBuildBark : MonoBehaviour
	{
		protected static List<IsoStaticBuildBark> allBarks = new List<IsoStaticBuildBark>();
		public UIProgressBar progressBar;
		public UIWidget completeIcon;
		public NGUIFollowTarget followTarget;
		[SerializeField]
		string showTrigger = "DoIt";
		public UITweener tweener;
		Animator animator;
		IsoStaticBuildingObject buildingObject;
		bool enableForClick = true;

		public IsoStaticBuildBark MakeAnotherOne()
		{
			return NGUITools.AddChild(transform.parent.gameObject, gameObject).GetComponent<IsoStaticBuildBark>();
		}

		public void Init(IsoStaticBuildingObject target, AbstractIsoStaticObject staticObject)
		{
			followTarget.target = staticObject.BarkBlobPos;
			buildingObject = target;

			// Registration happens before the showBuildingBark check, so ShowAll and HideAll also
			// reach barks that Init left hidden.
			allBarks.Add(this);

			if (staticObject is IsoStaticObject && !(staticObject as IsoStaticObject).showBuildingBark)
			{
				return ;
			}

			gameObject.SetActive(true);

			tweener.PlayForward();
		}

		public void SetProgress(float amount)
		{
			progressBar.value = amount;
		}

		public void ShowCompleteIcon()
		{
			// The Animator is optional; without one, only the bar and icon are swapped.
			animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetTrigger(showTrigger);
			}
			progressBar.gameObject.SetActive(false);
			completeIcon.gameObject.SetActive(true);
		}

		public void OnButtonClicked()
		{
			// Clicks are ignored once the building is completed or while the bark is hidden.
			if (buildingObject == null)
			{
				return;
			}
			if(!enableForClick)
			{
				return;
			}

			buildingObject.OnBarkClicked();
		}

		public void OnBuildingCompleted()
		{
			buildingObject = null;
			// OnDisappeared runs when the reverse tween finishes; it unregisters and destroys the
			// bark.
			tweener.AddOnFinished(OnDisappeared);
			tweener.PlayReverse();
		}
		#region TWEEN

		public void Show()
		{
			enableForClick = true;
			if (tweener != null)
			{
				tweener.PlayForward();
			}
			else
			{
				DebugConsole.Log(":: IsoStaticBuildBark tweener is null :: ");
			}
		}

		public void Hide()
		{
			enableForClick = false;
			if (tweener != null)
			{
				tweener.PlayReverse();
			}
			else
			{
				DebugConsole.Log(":: IsoStaticBuildBark tweener is null :: ");
			}
		}

		public static void ShowAll()
		{
			for (int i = 0; i < allBarks.Count; i++)
			{
				allBarks[i].Show();
			}
		}

		public static void HideAll()
		{
			for (int i = 0; i < allBarks.Count; i++)
			{
				allBarks[i].Hide();
			}
		}

		void OnDisappeared()
		{
			var removed = false;
			// Removes every entry equal to this bark, and warns if there was none.
			for (int i = 0; i < allBarks.Count; i++)
			{
				if (allBarks[i] == this)
				{
					allBarks.RemoveAt(i);
					removed = true;
				}
			}

			if (!removed)
			{
				Debug.LogWarning("Bark was not found in list");
			}

			Destroy(gameObject);
		}

		#endregion

	}

}

/*
 * Controls fog overlays in the lobby. Bundle fogs stay visible while their asset bundle is not
 * loaded and are destroyed once it is. Quest fogs hide as soon as any listed quest reaches one of
 * its listed states. Unique quest fogs are each shown or hidden on their own; linear ones form a
 * chain in which only the first fog still needing to be active is shown. FogOfWarManager.Init
 * initialises every fog, recomputes the quest fogs and subscribes to "QuestStateEvent"; each such
 * event triggers the recomputation again.
 */
using AssetBundles;
using Assets.Modules.utils.singletone;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Lobby
{
	public abstract class AbstractFogOfWar : MonoBehaviour
	{
		public abstract bool ShouldBeActive { get; }

		public abstract void EnableFog(float duration = float.NaN);
		public abstract void DisableFog(float duration = float.NaN);

		/// <summary>
		/// A NaN duration is the default and means an immediate change.
		/// </summary>
		public virtual void Init()
		{
			if (ShouldBeActive)
			{
				EnableFog();
			}
			else
			{
				DisableFog();
			}
		}
	}

	public class BundleDependantFogOfWar : AbstractFogOfWar
	{
		public string assetBundleName;

		public override bool ShouldBeActive => !CommonAssetBundleManager.Instance.IsBundleLoaded(assetBundleName);

		public override void EnableFog(float duration = float.NaN)
		{
			gameObject.SetActive(true);
		}
		public override void DisableFog(float duration = float.NaN)
		{
			// Disabling destroys the object instead of hiding it, so a bundle fog cannot be shown
			// again afterwards. The duration argument is not used.
			Destroy(gameObject);
		}
	}

	public class FogOfWarManager : MonoBehaviour, IGameEventObserver
	{
		public BundleDependantFogOfWar[] bundleDependant;
		public QuestDependantFogOfWar[] linearFogs;
		public QuestDependantFogOfWar[] uniqueFogs;

		public void Init()
		{
			for (int i = 0; i < bundleDependant.Length; i++)
			{
				bundleDependant[i].Init();
			}

			for (int i = 0; i < uniqueFogs.Length; i++)
			{
				uniqueFogs[i].Init();
			}

			for (int i = 0; i < linearFogs.Length; i++)
			{
				linearFogs[i].Init();
			}

			CheckQuestDependableFogs();

			var gem = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			gem.Subscribe(this, "QuestStateEvent");
		}

		/// <summary>
		/// A unique fog with the given name is faded out over the duration, and the method returns.
		/// Otherwise every linear fog is hidden immediately and the one after the named fog is
		/// shown. For chain A, B, C and name A: A is hidden, i becomes 1 and B is shown, then the
		/// loop moves to C and hides it.
		/// </summary>
		public void DisableFogByName(string fogName, float duration)
		{
			for (int i = 0; i < uniqueFogs.Length; i++)
			{
				if (uniqueFogs[i].name == fogName)
				{
					uniqueFogs[i].DisableFog(duration);
					return;
				}
			}

			for (int i = 0; i < linearFogs.Length; i++)
			{
				linearFogs[i].DisableFog();

				if (linearFogs[i].name == fogName)
				{
					// The pre-increment also makes the loop skip the fog just enabled, so the next
					// pass does not hide it again.
					if (++i < linearFogs.Length)
					{
						linearFogs[i].EnableFog();
					}
				}
			}
		}

		#region IGameEventObserver Members

		public void OnNext(string eventId, GameEventsArgs gameEventArgs)
		{
			CheckQuestDependableFogs();
		}

		public void OnCompleted(string eventId)
		{
		}

		public void OnError(GameEventsArgs gameEventArgs)
		{
		}

		private void CheckQuestDependableFogs()
		{
			for (var i = 0; i < uniqueFogs.Length; i++)
			{
				if (!uniqueFogs[i].ShouldBeActive)
				{
					uniqueFogs[i].DisableFog();
				}
				else
				{
					uniqueFogs[i].EnableFog();
				}
			}

			// All linear fogs are hidden first. Then only the first one whose quests are still
			// unfinished is shown. For example, if A's quest is done and B's is not, only B is
			// visible.
			for (var i = 0; i < linearFogs.Length; i++)
			{
				linearFogs[i].DisableFog();
			}

			for (int i = 0; i < linearFogs.Length; i++)
			{
				if (linearFogs[i].ShouldBeActive)
				{
					linearFogs[i].EnableFog();
					break;
				}
			}
		}

		#endregion
	}

	public class QuestDependantFogOfWar : AbstractFogOfWar
	{
		public QuestAndStatePair[] dependencies;
		public AnimationCurve animCurve;
		public float scaleTo = 1.7f;

		public override bool ShouldBeActive
		{
			get
			{
				for (int i = 0; i < dependencies.Length; i++)
				{
					// Quest states are compared as bit flags. With a mask of Success|Failure and a
					// quest in Success, the AND is nonzero and the fog goes inactive. An empty
					// dependency list keeps the fog active.
					if ((QuestLog.GetQuestState(dependencies[i].questName) & dependencies[i].questStates) != 0)
					{
						return false;
					}
				}

				return true;
			}
		}

		public override void EnableFog(float duration = float.NaN)
		{
			if (float.IsNaN(duration))
			{
				gameObject.SetActive(true);
			}
			else
			{
				// A timed enable is not implemented; the fog is logged and shown at once.
				DebugConsole.Log("Prolonged EnableFog is not supported", LogType.Error, true);
				gameObject.SetActive(true);
			}
		}

		public override void DisableFog(float duration = float.NaN)
		{
			// NaN, zero or a negative duration hides the fog immediately. A positive duration
			// keeps it active while the coroutine fades it out.
			if (float.IsNaN(duration) || duration <= 0)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);
				StartCoroutine(DisappearCoroutine(duration));
			}
		}

		/// <summary>
		/// Records each sprite's starting alpha. Every frame it evaluates animCurve at elapsed /
		/// duration, scales the sprites from 1 toward scaleTo and fades their alpha toward 0. It
		/// then restores the alpha and deactivates the object.
		/// </summary>
		private System.Collections.IEnumerator DisappearCoroutine(float duration)
		{
			// Passing true also collects renderers on inactive children.
			var srs = gameObject.GetComponentsInChildren<SpriteRenderer>(true);
			var baseAlpha = new float[srs.Length];

			for (int i = 0; i < srs.Length; i++)
			{
				baseAlpha[i] = srs[i].color.a;
			}

			{
				float currentDuration = 0f;

				while (currentDuration < duration)
				{
					float progress = animCurve.Evaluate(currentDuration / duration);
					float scaleValue = Mathf.Lerp(1f, scaleTo, progress);
					Vector3 currentScale = new Vector3(scaleValue, scaleValue, 1f);

					for (int i = 0; i < srs.Length; i++)
					{
						// Renderers destroyed during the fade are skipped.
						if (srs[i] == null)
						{
							continue;
						}

						Color newColor = srs[i].color;
						newColor.a = Mathf.Lerp(baseAlpha[i], 0, progress);

						srs[i].color = newColor;
						srs[i].transform.localScale = currentScale;
					}

					yield return null;

					// Time is added after the yield, so the first frame draws at progress 0.
					currentDuration += Time.deltaTime;
				}
			}

			// Stops if the component or its object was destroyed while fading.
			if (this == null || gameObject == null)
			{
				yield break;
			}

			for (int i = 0; i < srs.Length; i++)
			{
				if (srs[i] == null)
				{
					continue;
				}

				Color newColor = srs[i].color;
				// The original alpha is put back before deactivation, so a later EnableFog shows
				// the sprites at full strength.
				newColor.a = baseAlpha[i];

				srs[i].color = newColor;
			}

			gameObject.SetActive(false);
		}

		[System.Serializable]
		public class QuestAndStatePair
		{
			public string questName;
			[BitMask(typeof(QuestState))]
			public QuestState questStates;
		}
	}
}

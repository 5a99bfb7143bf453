/*
 * Schedules ambient idle scenes for the lobby's iso characters. Update counts down each registered
 * character's idle timer, and when one runs out it starts a single time-sliced coroutine. That
 * coroutine gathers matching IdleItems from nearby registered idle objects and starts one of them,
 * picked by priority-weighted chance, as a bark conversation. A click on an idle object takes a
 * separate path that first interrupts the main character through TryInterrupt. Scheduling runs
 * only while the stopCallers set is empty: Awake adds the manager itself, Init removes it, and
 * popup events add and remove the PopupManager while pausing and resuming characters and barks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Lobby;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Assets.Scripts.Lobby
{
	public class IsoIdleManager : MonoBehaviour
	{
		/// <summary>
		/// Per-character scheduling state; each RegisterCharacter call adds one of these, so a
		/// character registered twice has two entries.
		/// </summary>
		private class IdleManagerCharacterInfo
		{
			public IsoAlive character;
			/// <summary>
			/// Seconds until this character may start an idle; it counts down only while isBusy is
			/// false.
			/// </summary>
			public float idleTimer;
			/// <summary>
			/// Seconds until a user click may interrupt this character. It counts down on every
			/// active frame, busy or not, and starts at minTimeBetweenUserInteractions, so clicks
			/// are refused right after registration.
			/// </summary>
			public float userInteractionTimer;
			public bool isBusy;

			public IdleManagerCharacterInfo(IsoAlive character, float userInteractionTimer)
			{
				this.character = character;
				this.userInteractionTimer = userInteractionTimer;
				SetRandomIdleTimer();
			}

			public void SetRandomIdleTimer()
			{
				// Draws the wait from the character's own idleDelayMin to idleDelayMax range, so
				// each character keeps its own pacing.
				idleTimer = Random.Range(character.idleDelayMin, character.idleDelayMax);
			}
		}

		private const long MAX_SEARCH_TIME_PER_FRAME = 5;		//in milliseconds
		/// <summary>
		/// Cooldown in seconds that applies after each user-triggered interruption and again on
		/// registration.
		/// </summary>
		public float minTimeBetweenUserInteractions = 3;
		/// <summary>
		/// The registered character whose Name equals this string becomes MainCharacter, the one
		/// that user clicks act on.
		/// </summary>
		public string mainCharacterName = "captain";

		private List<IdleManagerCharacterInfo> characters = new List<IdleManagerCharacterInfo>();
		private IdleManagerCharacterInfo mainCharacterInfo;
		private HashSet<IsoIdleObject> idleObjects = new HashSet<IsoIdleObject>();

		/// <summary>
		/// Reused scratch list; FillAvailableIdlesFor fills it and TryStartIdle reads it right
		/// afterwards.
		/// </summary>
		private List<IdleItem> availableIdles = new List<IdleItem>();

		/// <summary>
		/// Pending callback for each character with an interruption in progress; a null value means
		/// none is pending or a stop has suppressed it.
		/// </summary>
		private Dictionary<IsoAlive, System.Action> currentInterruptionCallbacks = new Dictionary<IsoAlive, System.Action>();	
		/// <summary>
		/// Set while a hard stop waits for its delayed OnIdlesStopped; it blocks repeated hard and
		/// soft stops.
		/// </summary>
		private bool isStoppingIdles = false;
		private bool isShuttingDown = false;
		/// <summary>
		/// Every object that has paused scheduling. Because this is a set, a caller counts once
		/// however often it stops, and one ResumeIdleManager by that caller lifts its pause.
		/// </summary>
		private HashSet<object> stopCallers = new HashSet<object>();
		/// <summary>
		/// At most one idle search runs at a time, and Update starts none while this is set.
		/// </summary>
		private Coroutine currentStartIdleCoroutine;
		private IsoAlive currentStartIdleCharacter;

		/// <summary>
		/// Characters a soft stop is still waiting on; the last OnRigRestored empties the set and
		/// fires OnIdlesStopped.
		/// </summary>
		private HashSet<IsoAlive> currentlyStoppingCharacters = new HashSet<IsoAlive>();

		/// <summary>
		/// True from the start of a popup opening until the popup is set or the open fails, so a
		/// close arriving in between does not resume scheduling.
		/// </summary>
		private bool isPopupOpening = false;

		/// <summary>
		/// Measures the current search slice against MAX_SEARCH_TIME_PER_FRAME.
		/// </summary>
		private Stopwatch searchTimer = new Stopwatch();

		public event System.Action AllIdleActivityStopped;


		public bool IsActive { get { return stopCallers.Count == 0; }}
		public IsoAlive MainCharacter { get { return mainCharacterInfo.character; }}


		public void Init()
		{
			// These popup events pause scheduling while a popup is up; Deinit removes the same
			// handlers.
			Singleton<PopupManager>.Instance.OpenPopupStarted += OnOpenPopupStarted;
			Singleton<PopupManager>.Instance.setPopupEventHandler += OnPopupSet;
			Singleton<PopupManager>.Instance.OpenPopupFailed += OnOpenPopupFailed;
			Singleton<PopupManager>.Instance.PopupClosed += OnClosePopup;

			// Lifts the stop that Awake placed with this manager as caller.
			ResumeIdleManager(this);
			// A popup that was already showing before Init would never raise OpenPopupStarted, so
			// the handler is called directly here.
			if (Singleton<PopupManager>.Instance.IsPopupOpenedOrOpening)
				OnOpenPopupStarted("");
		}

		public void StopIdleManager(object caller)
		{
			if(caller == null)
				return;

			// A search in progress is cancelled, because the coroutine would otherwise go on and
			// start an idle after the stop.
			if(currentStartIdleCoroutine != null)
				StopCurrentIdleSearch();

			stopCallers.Add(caller);
		}

		public void ResumeIdleManager(object caller)
		{
			if(caller == null)
				return;

			stopCallers.Remove(caller);
		}

		public void RegisterCharacter(IsoAlive isoAlive)
		{
			IdleManagerCharacterInfo info = new IdleManagerCharacterInfo(isoAlive, minTimeBetweenUserInteractions);
			characters.Add(info);

			// If several characters share the main name, the last one registered wins.
			if(isoAlive.Name == mainCharacterName)
				mainCharacterInfo = info;
		}

		public void ForgetCharacter(IsoAlive isoAlive)
		{
			// Removes every entry for the character, walking backwards so that RemoveAt does not
			// skip the next item.
			for(int i = characters.Count-1; i >= 0; --i)
			{
				if(characters[i].character == isoAlive)
					characters.RemoveAt(i);
			}
		}

		public void RegisterIdleObject(IsoIdleObject fieldObject)
		{
			if(fieldObject.idleContainer == null || fieldObject.idleContainer.fillers == null || fieldObject.idleContainer.fillers.Length == 0)
				return;	//otherwise, we'll run this run in to our edge cases

			idleObjects.Add(fieldObject);
		}

		public void ForgetIdleObject(IsoIdleObject fieldObject)
		{
			idleObjects.Remove(fieldObject);
		}

		public void MarkBusy(string characterName, bool isUserInteraction = false)
		{
			for(int i = characters.Count-1; i >= 0; --i)
			{
				if(characters[i].character.Name == characterName)
				{
					characters[i].isBusy = true;
					// A user interaction also restarts the click cooldown.
					if(isUserInteraction)
						characters[i].userInteractionTimer = minTimeBetweenUserInteractions;
				}
			}
		}

		public void MarkFree(string characterName)
		{
			for(int i = characters.Count-1; i >= 0; --i)
			{
				if(characters[i].character.Name == characterName)
				{
					if(!characters[i].isBusy)
						DebugConsole.Log(characters[i].character.Name + " is already free");
					else
					{
						// Freeing re-rolls the idle timer, so a character just back from an action
						// waits a fresh delay instead of starting another idle at once.
						characters[i].isBusy = false;
						characters[i].SetRandomIdleTimer();
					}
				}
			}
		}

		public bool IsCharacterBusy(string characterName)
		{
			// Null, empty and unregistered names all count as free.
			if(string.IsNullOrEmpty(characterName))
				return false;

			for(int i = characters.Count-1; i >= 0; --i)
			{
				if(characters[i].character.Name == characterName)
					return characters[i].isBusy;
			}
			return false;
		}

		public void StartIdleExternal(IdleItem idle)
		{
			StartIdle(idle, false);
		}

		public void TryStartIdleOnUserClick(IsoIdleObject clickedObject)
		{
			// The click is ignored unless the object has idles for the main character and the main
			// character's click cooldown has run out.
			if(clickedObject.idleContainer == null || !clickedObject.idleContainer.groups.ContainsKey(MainCharacter.Name) || mainCharacterInfo.userInteractionTimer > 0)
				return;

			// Priorities are refreshed first, unless the running background search is already for
			// the main character, since that search refreshed them itself.
			if(currentStartIdleCharacter != MainCharacter)
				UpdateIdleCooldownsFor(MainCharacter.Name);

			// Unlike FillAvailableIdlesFor, no distance test and no currentPriority test apply
			// here.
			var userIdles = new List<IdleItem>();
			var idleSet = clickedObject.idleContainer.groups[MainCharacter.Name];
			foreach (IdleItem idleItem in idleSet)
			{
				bool idleIfCorrect = true;

				// Only everybodyIsFree idles are filtered: such an idle is dropped when any of its
				// additional characters is busy, while mainIsFree and someoneIsFree idles pass
				// unchecked.
				switch (idleItem.startCondition)
				{
					case IdleItem.StartCondition.mainIsFree:
					case IdleItem.StartCondition.someoneIsFree:
						break;
					case IdleItem.StartCondition.everybodyIsFree:
						for (int i = idleItem.additionalCharacterNames.Length - 1; i >= 0; i--)
						{
							if (IsCharacterBusy(idleItem.additionalCharacterNames[i]))
							{
								idleIfCorrect = false;
								break;
							}
						}
						break;
				}

				if(!idleIfCorrect)
					continue;
				userIdles.Add(idleItem);
			}

			if(userIdles.Count == 0)
				return;

			// The idle starts only once the main character has been interrupted, and the click
			// cooldown restarts at that same moment.
			TryInterrupt(MainCharacter, () => {
				mainCharacterInfo.userInteractionTimer = minTimeBetweenUserInteractions;
				StartRandomIdle(userIdles, true);
			});
		}

		/// <summary>
		/// This overload works by name. An unregistered name has nothing to interrupt, so the
		/// callback runs at once and the call reports success.
		/// </summary>
		public bool TryInterrupt(string characterName, System.Action onInterrupted)
		{
			for (int i = characters.Count - 1; i >= 0; i--)
			{
				if(characters[i].character.Name == characterName)
					return TryInterrupt(characters[i].character, onInterrupted);
			}

			onInterrupted();
			return true;
		}

		public bool TryInterrupt(IsoAlive character, System.Action onInterrupted)
		{
			for (int i = characters.Count - 1; i >= 0; i--)
			{
				if (characters[i].character == character)
				{
					// A character still inside its click cooldown refuses the interruption.
					if (characters[i].userInteractionTimer > 0)
						return false;

					break;
				}
			}

			// A search for this character is dropped so that it cannot start a new idle over the
			// interruption.
			if(currentStartIdleCharacter == character)
				StopCurrentIdleSearch();

			// When an interruption is already pending, the newer callback replaces the old one and
			// is the one DoInterruptionCallback will run.
			if(currentInterruptionCallbacks.ContainsKey(character) && currentInterruptionCallbacks[character] != null)
			{
				currentInterruptionCallbacks[character] = onInterrupted;
				return true;
			}

			//just in case something has gone terribly wrong
			bool result = DialogueManager.Instance.TryInterruptBarkConversation(character.Name);
			if(result)
			{
				// The callback is stored before cancelling, so it is found even if the cancel
				// completes during this call.
				currentInterruptionCallbacks[character] = onInterrupted;
				character.CancelAction(delegate
				{
					character.HardCancel();
					DoInterruptionCallback(character);
				});
			}
			return result;
		}

		public void HardStopAllIdleActivity()
		{
			// A hard stop that is already in progress is not restarted.
			if(isStoppingIdles)
				return;

			currentlyStoppingCharacters.Clear();
			isStoppingIdles = true;
			DialogueManager.Instance.StopAllBarkConversations();

			for(int i = characters.Count-1; i >=0 ; --i)
			{
				// Disabled characters and AnimSaveableIsoAlive characters are left untouched.
				if (!characters[i].character.IsCharacterEnabled)
					continue;
				
				if(characters[i].character is AnimSaveableIsoAlive)
					continue;

				// Nulling the pending interruption callback keeps it from firing when the
				// cancelled action reports back.
				if(currentInterruptionCallbacks.ContainsKey(characters[i].character))
					currentInterruptionCallbacks[characters[i].character] = null;

				characters[i].character.HardCancel();

				if(IsCharacterBusy(characters[i].character.Name))
					MarkFree(characters[i].character.Name);
			}

			// Completion is reported through CoroutineRunner's delayed call rather than at once,
			// and isStoppingIdles is cleared only then.
			CoroutineRunner.Instance.DelayedCall(OnIdlesStopped, 1);
		}

		public void SoftStopAllIdleActivity()
		{
			// A soft stop runs only when no stop of either kind is in progress.
			if(isStoppingIdles || currentlyStoppingCharacters.Count > 0)
				return;

			DialogueManager.Instance.StopAllBarkConversations();

			// The whole set of characters to wait on is built before any cancel starts, so an
			// early OnRigRestored cannot see the set empty and report completion too soon.
			for (int i = characters.Count - 1; i >= 0; --i)
			{
				if (!characters[i].character.IsCharacterEnabled)
					continue;
				
				if(characters[i].character is AnimSaveableIsoAlive)
					continue;

				currentlyStoppingCharacters.Add(characters[i].character);
			}

			for (int i = characters.Count - 1; i >= 0; --i)
			{
				IsoAlive character = characters[i].character;
				if (!character.IsCharacterEnabled)
					continue;
				
				if(character is AnimSaveableIsoAlive)
					continue;

				if(currentInterruptionCallbacks.ContainsKey(characters[i].character))
					currentInterruptionCallbacks[characters[i].character] = null;

				character.ClearCurrentActionSequence();
				// Each character's action is cancelled first and its one-shot rig stopped
				// afterwards; only the rig callback counts the character as stopped.
				character.CancelAction(delegate
				{
					character.StopOneShotRig(delegate
					{
						OnRigRestored(character);
					});
				});

				if(IsCharacterBusy(character.Name))
					MarkFree(character.Name);
			}
		}

		public void Deinit()
		{
			// The search is stopped first and the manager left stopped, so Update does nothing
			// more. The null checks cover singletons that are already destroyed.
			StopCurrentIdleSearch();
			StopIdleManager(this);
			characters.Clear();
			idleObjects.Clear();
			if(DialogueManager.Instance != null)
				DialogueManager.Instance.StopAllBarkConversations();
			if(Singleton<PopupManager>.Instance != null)
			{
				Singleton<PopupManager>.Instance.OpenPopupStarted -= OnOpenPopupStarted;
				Singleton<PopupManager>.Instance.setPopupEventHandler -= OnPopupSet;
				Singleton<PopupManager>.Instance.OpenPopupFailed -= OnOpenPopupFailed;
				Singleton<PopupManager>.Instance.PopupClosed -= OnClosePopup;
			}
		}

		private void StopCurrentIdleSearch()
		{
			if(currentStartIdleCoroutine != null)
				StopCoroutine(currentStartIdleCoroutine);
			// Clears the search slot, which lets Update start a new search on a later frame.
			currentStartIdleCoroutine = null;
			currentStartIdleCharacter = null;

			searchTimer.Stop();
		}
			
		private void OnRigRestored(IsoAlive character)
		{
			currentlyStoppingCharacters.Remove(character);
			if(currentlyStoppingCharacters.Count == 0)
				OnIdlesStopped();
		}

		private void OnIdlesStopped()
		{
			if(AllIdleActivityStopped != null)
				AllIdleActivityStopped();
			isStoppingIdles = false;
		}

		private void DoInterruptionCallback(IsoAlive character)
		{
			// The entry is cleared before the call, so a callback that starts a new interruption
			// on the same character is not overwritten afterwards.
			System.Action callback = currentInterruptionCallbacks[character];
			currentInterruptionCallbacks[character] = null;
			if(callback != null)
				callback();
		}

		private void Update()
		{
			if(!IsActive)
				return;

			float deltaTime = Time.deltaTime;
			// Click cooldowns tick for every character and idle timers only for free ones; this
			// loop runs even while a search is in progress.
			for (int i = characters.Count - 1; i >= 0; --i)
			{
				characters[i].userInteractionTimer -= deltaTime;
				if(characters[i].isBusy)
					continue;

				characters[i].idleTimer -= deltaTime;
			}

			if(currentStartIdleCoroutine != null)
				return;

			// The first free character in registration order whose timer has run out takes the
			// single search slot; the others wait for later frames.
			for (int i = 0; i < characters.Count; i++)
			{
				if (!characters[i].isBusy && characters[i].idleTimer <= 0)
				{
					currentStartIdleCoroutine = StartCoroutine(TryStartIdle(characters[i]));
					break;
				}
			}
        }

        /// <summary>
        /// Spreads the search over several frames: whenever the stopwatch passes
        /// MAX_SEARCH_TIME_PER_FRAME, the coroutine yields a frame and restarts the stopwatch.
        /// </summary>
        private IEnumerator TryStartIdle(IdleManagerCharacterInfo characterInfo)
		{
			currentStartIdleCharacter = characterInfo.character;
			searchTimer.Reset();
			searchTimer.Start();
			UpdateIdleCooldownsFor(characterInfo.character.Name);
			if(searchTimer.ElapsedMilliseconds >= MAX_SEARCH_TIME_PER_FRAME)
			{
				yield return null;
				searchTimer.Reset();
				searchTimer.Start();
			}
			// Yielding the nested enumerator makes Unity run FillAvailableIdlesFor to its end,
			// including its own yields, before continuing.
			yield return FillAvailableIdlesFor(characterInfo.character);
			// With nothing available the timer is re-rolled, so this character does not trigger
			// another search on the very next frame.
			if(availableIdles.Count == 0)
			{
				DebugConsole.Log("GD exception: iso alive has run out of idles " + characterInfo.character.Name);
				characterInfo.SetRandomIdleTimer();
				StopCurrentIdleSearch();
				yield break;
			}

			yield return null;
			StartRandomIdle(availableIdles, false);
			// The search slot stays taken until the end of the frame after the idle starts, so
			// Update cannot start a second search in between.
			yield return new WaitForEndOfFrame();
			StopCurrentIdleSearch();
		}
		
		/// <summary>
		/// Weighted pick in which each idle owns a slice of [0,1) sized by its priority. Example:
		/// priorities 1 and 3 give a total of 4 and the slices [0,0.25) and [0.25,1); a
		/// Random.value of 0.6 falls in the second, so index 1 starts.
		/// </summary>
		private void StartRandomIdle(List<IdleItem> someIdles, bool startedByUser)
		{
			if(someIdles.Count == 0)
				return;
			
			int totalPriority = 0;
			for (int i = 0; i < someIdles.Count; i++)
				totalPriority += someIdles[i].priority;

			float rand = Random.value;
			float acc = 0;
			int randomIdleIndex = -1;
			for (int i = 0; i < someIdles.Count; i++)
			{
				float p = acc + (float)someIdles[i].priority / totalPriority;
				if (rand >= acc && rand < p)
				{
					randomIdleIndex = i;
					break;
				}
				acc = p;
			}

			// When no slice matched, for example for a draw of exactly 1 or a last bound rounded
			// below the draw, the last idle is used.
			if(randomIdleIndex == -1)
				randomIdleIndex = someIdles.Count - 1;

			StartIdle(someIdles[randomIdleIndex], startedByUser);
		}

		private void StartIdle(IdleItem idle, bool startedByUser)
		{
			// The idle goes on cooldown as it starts, before the bark conversation runs.
			idle.SetOnCooldown();
			DialogueManager.Instance.StartBarkConversation(idle.idleName, idle.mainCharacterName, idle.additionalCharacterNames, -1, startedByUser);
		}

		private IEnumerator FillAvailableIdlesFor(IsoAlive character)
		{
			availableIdles.Clear();
            // The set is copied first because the loop yields between objects, and registering or
            // forgetting an object during a yield would break enumeration of the live HashSet.
            List<IsoIdleObject> idleObjectsArray = new List<IsoIdleObject>(idleObjects.Count);
            foreach (var item in idleObjects)
            {
                idleObjectsArray.Add(item);
            }
            for(int i = 0; i < idleObjectsArray.Count; i++)
			{
				IsoIdleObject o = idleObjectsArray[i];
				if(searchTimer.ElapsedMilliseconds >= MAX_SEARCH_TIME_PER_FRAME)
				{
					yield return null;
					searchTimer.Reset();
					searchTimer.Start();
				}
				if(!o.IsInteractableByIdle)
					continue;

				float x;
				float y;
				// An object without an iso object is placed by converting its transform position
				// with ScreenToIso.
				if(o.isoObject != null)
				{
					x = o.isoObject.positionX;
					y = o.isoObject.positionY;
				}
				else
				{
					Vector3 result = IsoTools.IsoWorld.Instance.ScreenToIso(o.transform.position);
					x = result.x;
					y = result.y;
				}

				// Distance is the sum of the axis differences: a character at (2,3) and an object
				// at (5,1) are 3+2=5 apart, which is outside a radius of 4.
				if(Mathf.Abs(character.isoObject.positionX - x) + Mathf.Abs(character.isoObject.positionY - y) > character.idleSearchRadius)
					continue;//object is too far away
				if(!o.idleContainer.groups.ContainsKey(character.Name))
					continue;

				var idleItems = o.idleContainer.groups[character.Name];
				foreach(IdleItem idleItem in idleItems)
				{
					bool idleIfCorrect = true;

					switch(idleItem.startCondition)
					{
						case IdleItem.StartCondition.mainIsFree:
						case IdleItem.StartCondition.someoneIsFree:
							break;
						case IdleItem.StartCondition.everybodyIsFree:
							for(int j = idleItem.additionalCharacterNames.Length-1; j >= 0; --j)
							{
								if(IsCharacterBusy(idleItem.additionalCharacterNames[j]))
								{
									idleIfCorrect = false;
									break;
								}
							}
							break;
					}

					if(!idleIfCorrect)
						continue;

					// Idles whose current priority is zero or below are left out, although the
					// later weighted pick uses priority, not currentPriority.
					if(idleItem.currentPriority > 0)
						availableIdles.Add(idleItem);
				}
			}
		}

		private void UpdateIdleCooldownsFor(string characterName)
		{
			// Lets each of this character's idles on interactable objects try to restore its
			// priority.
			foreach (IsoIdleObject o in idleObjects)
			{
                if(!o.IsInteractableByIdle)
                    continue;

                if(!o.idleContainer.groups.ContainsKey(characterName))
					continue;
				foreach(IdleItem idle in o.idleContainer.groups[characterName])
					idle.TryResetPriority();
			}
		}

		
		void Awake()
		{
			// The manager starts stopped, with itself as caller, until Init resumes it.
			StopIdleManager(this);
		}

		void OnOpenPopupStarted(string popupPrefabName)
		{
			isPopupOpening = true;

			// If the popup manager has already stopped scheduling, characters and barks are
			// already paused, so the pausing is not repeated.
			if(stopCallers.Contains(Singleton<PopupManager>.Instance))
				return;

			StopIdleManager(Singleton<PopupManager>.Instance);
			for(int i = characters.Count-1; i >= 0; --i)
			{
				if(characters[i] == null || characters[i].character == null)
					continue;

				if (!characters[i].character.IsCharacterEnabled)
					continue;
				characters[i].character.PauseActionRunner();
			}
			DialogueManager.Instance.PauseAllBarkConversations();
			IsoFieldController.Instance.DisableIsoAlives();
		}

		void OnPopupSet(Popup popup)
		{
			isPopupOpening = false;
		}

		void OnOpenPopupFailed(string popupPrefabName)
		{
			isPopupOpening = false;
			// Resuming runs on CoroutineRunner and can outlive this component, which is why the
			// coroutine checks this == null.
			CoroutineRunner.Instance.StartCoroutine(TryResumeOnNoPopups());
		}

		void OnClosePopup(Popup popup)
		{
			CoroutineRunner.Instance.StartCoroutine(TryResumeOnNoPopups());
		}

		IEnumerator TryResumeOnNoPopups()
		{			
			// Nothing resumes while a popup is still opening, after shutdown, or when the popup
			// manager never stopped scheduling.
			if(isPopupOpening || this == null || isShuttingDown || !stopCallers.Contains(Singleton<PopupManager>.Instance))
				yield break;
			// Another popup may still be open after this one closed.
			if(Singleton<PopupManager>.Instance.IsPopupOpenedOrOpening)
				yield break;

			ResumeIdleManager(Singleton<PopupManager>.Instance);
			for(int i = characters.Count-1; i >= 0; --i)
			{
				if (!characters[i].character.IsCharacterEnabled)
					continue;
				characters[i].character.ResumeActionRunner();
			}

			// Barks and character enabling wait two frames after the action runners resume.
			yield return null;
			yield return null;

			DialogueManager.Instance.ResumeAllBarkConversations();
			IsoFieldController.Instance.EnableIsoAlives();
		}

		void OnApplicationQuit()
		{
			// Lets TryResumeOnNoPopups skip resuming while the application quits.
			isShuttingDown = true;
		}
	}
}

/*
 * Drives a character rig's Animator and switches its visual view states. The parameter setters,
 * trigger methods and cancel methods push requests into the animator. Each request stores one
 * pending completion callback or one pending cancel callback. The entry notifications
 * (OnAnimStateEntered, OnSubMachineEntered) fire those callbacks when a looped state or an idle
 * sub-state machine is reached; after DoCrossfade, WaitForTransitionCoroutine fires them instead.
 * Init must run before SetState or SetStateOrDefault, because it picks the active LOD set and the
 * mesh that ApplyState needs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using AssetBundles;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
	[RequireComponent(typeof(Animator))]
	public class IsoAliveRig : MonoBehaviour
	{
		/// <summary>
		/// View state name that HardCancel hands to the owning IsoAlive when it forces the rig back
		/// to idle.
		/// </summary>
		public const string IDLE_VIEW_STATE_NAME = "Idle";
		
		/// <summary>
		/// Full-path state names inside IdleSubtree. GetHardCancelIdleInfo matches them with
		/// AnimatorStateInfo.IsName, and HardCancel plays them directly.
		/// </summary>
		private const string BASE_IDLE_STATE_NAME = "IdleSubtree.BaseIdle";
		private const string TALKING_WITH_PLAYER_IDLE_STATE_NAME = "IdleSubtree.TalkWithPlayer";
		private const string TALKING_WITH_NPC_IDLE_STATE_NAME = "IdleSubtree.TalkWithNPC";
		private const string LOOKING_UP_IDLE_STATE_NAME = "IdleSubtree.LookUp";

		/// <summary>
		/// Fired by the setters when leaving idle, by Cancel, by StartExitFromTransitState and
		/// after every action trigger.
		/// </summary>
		public const string CANCEL_TRIGGER = "cancel";
		
		private const string IN_CONVERSATION_BOOL = "inConversation";
		private const string IS_TALKING_WITH_NPC_BOOL = "isTalkingWithNPC";
		private const string IS_TALKING_WITH_PLAYER_BOOL = "isTalkingWithPlayer";
		private const string BASE_IDLE_TRIGGER = "gotoBasicIdle";
		private const string TRANSIT_IDLE_STATE_NAME = "TransitIdle";
		
		/// <summary>
		/// Checked in this order by GetHardCancelIdleInfo; base idle is also the fallback when none
		/// of these states is playing.
		/// </summary>
		private static readonly string[] IDLE_STATES = new string[4]
		{
			TALKING_WITH_PLAYER_IDLE_STATE_NAME,
			TALKING_WITH_NPC_IDLE_STATE_NAME,
			LOOKING_UP_IDLE_STATE_NAME,
			BASE_IDLE_STATE_NAME,
		};
		
		/// <summary>
		/// Set by HardCancel and by entering an idle sub-state machine; cleared by the setters,
		/// OnRigChanged and each state entry.
		/// </summary>
		public bool IsIdle { get; private set; } = false;
		/// <summary>
		/// Cancel sends nothing to the animator unless this is true, and completion callbacks only
		/// fire on entering looped states or sub-machines.
		/// </summary>
		public bool IsLoop { get; private set; }
		
		public global::Lobby.AnimatorTransformCompensator transformCompensator;
		public Animator animator;
		public Transform shadowFollowTarget;
		public Vector3 shadowWorldDist;
		public string DefaultState;
		public GameObject[] allSwitchableGameObjects;
		public IsoAliveViewState[] viewStatesList;
		public LodsObject[] lodsObjects;
		public global::Lobby.IsoAliveRigSettings.TriggerClipNamePair[] triggerStatePairList;
		public string turnLeftClipName = "FatCat_Turn180_InPlace";
		public string turnRightClipName = "FatCat_Turn180_InPlace";
		public string materialTextureName = "_Diffuse";
		public ParticleSystem[] particles;

		/// <summary>
		/// currentState is written on every ApplyState; lastSignificantState changes only for
		/// states flagged isSignificant.
		/// </summary>
		[NonSerialized]
		public IsoAliveViewState currentState;
		[NonSerialized]
		public IsoAliveViewState lastSignificantState;

		/// <summary>
		/// Maps a trigger name to a state that SetActionTrigger plays directly when skipWay is
		/// requested.
		/// </summary>
		private Dictionary<string, string> triggerStateDictionary = new Dictionary<string, string>();
		private SkinnedMeshRenderer mesh;
		/// <summary>
		/// Stack of the last accepted Cancel. It is logged with the current stack when another
		/// Cancel arrives while a cancel callback is still pending.
		/// </summary>
		private string prevStackTrace = string.Empty;

		/// <summary>
		/// Pending until an idle sub-state machine is entered. While non-null, further Cancel calls
		/// are rejected.
		/// </summary>
		private Action cancelCallback;
		/// <summary>
		/// A single slot: a new action, crossfade or smooth idle replaces any callback not yet
		/// fired.
		/// </summary>
		private Action onCompleteCallback;
		
		/// <summary>
		/// Non-null while a crossfade is awaited; the entry notifications then leave callback
		/// handling to the coroutine.
		/// </summary>
		private Coroutine waitForTransitionCoroutine;
		
		private IsoAlive isoAlive;

		public global::Lobby.BranchAnimatorsContainer branchAnimators;

		/// <summary>
		/// Changing a bool, int or trigger while idle also fires cancel once; clearing IsIdle first
		/// means later calls don't fire it again.
		/// </summary>
		public void SetBool(string name, bool value)
		{
			animator.SetBool(name, value);
			if (IsIdle)
			{
				IsIdle = false;
				animator.SetTrigger(CANCEL_TRIGGER);
			}
		}

		public void SetInteger(string name, int value)
		{
			animator.SetInteger(name, value);
			if (IsIdle)
			{
				IsIdle = false;
				animator.SetTrigger(CANCEL_TRIGGER);
			}
		}

		/// <summary>
		/// Unlike the other setters, a float change neither fires cancel nor touches IsIdle.
		/// </summary>
		public void SetFloat(string name, float value) => animator.SetFloat(name, value);

		public void SetTrigger(string name)
		{
			animator.SetTrigger(name);
			if (IsIdle) {
				IsIdle = false;
				animator.SetTrigger(CANCEL_TRIGGER);
			}
		}

		/// <summary>
		/// Order matters here: the compensator needs isoAlive stored first, and mesh must be chosen
		/// before any ApplyState call, which otherwise returns early.
		/// </summary>
		public void Init(IsoAlive isoAlive)
		{
			this.isoAlive = isoAlive;
			
			if (isoAlive.branchAnimators != null)
			{
				this.branchAnimators = isoAlive.branchAnimators;
				this.branchAnimators.Init(animator);
			}

			InitCompensator();

			// Any bundle variant other than "hd" gets the low LODs. The mesh always comes from the
			// first entry, so lodsObjects needs at least one element.
			if (Singleton<AssetBundleChooser>.Instance.ChosenVariant != "hd")
			{
				mesh = lodsObjects[0].LowLOD.GetComponent<SkinnedMeshRenderer>();
				for (var i = lodsObjects.Length - 1; i >= 0; i--)
				{
					lodsObjects[i].HighLOD.SetActive(false);
					lodsObjects[i].LowLOD.SetActive(true);
				}
			}
			else
			{
				mesh = lodsObjects[0].HighLOD.GetComponent<SkinnedMeshRenderer>();
				for (var i = lodsObjects.Length - 1; i >= 0; i--)
				{
					lodsObjects[i].LowLOD.SetActive(false);
					lodsObjects[i].HighLOD.SetActive(true);
				}
			}
		}
		
		/// <summary>
		/// Reports which idle state layer 0 is playing, and where, so HardCancel can restart the
		/// same idle at the same point. For example, LookUp at normalized time 2.3 yields
		/// ("IdleSubtree.LookUp", 2.3); any non-idle state yields base idle at 0.
		/// </summary>
		public string GetHardCancelIdleInfo(out float normalizedTime)
		{
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			
			for (var i = 0; i < IDLE_STATES.Length; i++)
			{
				if (info.IsName(IDLE_STATES[i]))
				{
					normalizedTime = info.normalizedTime;
					return IDLE_STATES[i];
				}
			}

			normalizedTime = 0f;
			return BASE_IDLE_STATE_NAME;
		}

		/// <summary>
		/// Jumps into TransitIdle at the given normalized time. Layer -1 lets the Animator use the
		/// first state with that name. Marking it looped lets a later Cancel send the cancel
		/// trigger; StartExitFromTransitState also leaves the state the same way.
		/// </summary>
		public void OnRigChanged(float transitStateTime)
		{
			IsIdle = false;
			IsLoop = true;
			animator.Play(TRANSIT_IDLE_STATE_NAME, -1, transitStateTime);
		}

		public void StartExitFromTransitState() => animator.SetTrigger(CANCEL_TRIGGER);

		/// <summary>
		/// Clears both pending callbacks without invoking them, so nothing queued earlier fires. It
		/// then restores the Idle view state, resets every animator parameter to its controller
		/// default and stops any crossfade wait. Finally it plays the idle state on layer 0 and
		/// marks the rig idle, so the next setter call sends cancel.
		/// </summary>
		public void HardCancel(string idleStateName = BASE_IDLE_STATE_NAME, float normalizedTime = 0f)
		{
			this.onCompleteCallback = null;
			this.cancelCallback = null;
			isoAlive.SetState(IDLE_VIEW_STATE_NAME, -1f);
			
			foreach (var param in animator.parameters)
			{
				switch (param.type)
				{
					case AnimatorControllerParameterType.Float:
						animator.SetFloat(param.nameHash, param.defaultFloat);
						break;
					case AnimatorControllerParameterType.Int:
						animator.SetInteger(param.nameHash, param.defaultInt);
						break;
					case AnimatorControllerParameterType.Bool:
					// Triggers are reset the same way as bools, using the parameter's defaultBool.
					case AnimatorControllerParameterType.Trigger:
						animator.SetBool(param.nameHash, param.defaultBool);
						break;
				}
			}

			if (this.waitForTransitionCoroutine != null)
			{
				StopCoroutine(this.waitForTransitionCoroutine);
				this.waitForTransitionCoroutine = null;
			}
			
			animator.Play(idleStateName, 0, normalizedTime);
			IsIdle = true;
		}

		/// <summary>
		/// Only one cancel may be pending at a time. A second call logs both stacks and returns
		/// without storing its callback, so that callback never runs. When already idle, the
		/// callback runs at once. Otherwise it waits for an idle sub-state machine to be entered.
		/// If the current state isn't looped, nothing is sent to the animator yet.
		/// </summary>
		public void Cancel(Action cancelCallback)
		{
			if (this.cancelCallback != null)
			{
				Debug.Log(prevStackTrace);
				Debug.Log(Environment.StackTrace);
				Debug.LogError($"Cancel callback is not null", this);
				return;
			}

			prevStackTrace = Environment.StackTrace;

			// Stopping the wait hands callback handling back to the entry notifications;
			// onCompleteCallback itself stays pending.
			if (waitForTransitionCoroutine != null)
			{
				StopCoroutine(waitForTransitionCoroutine);
				waitForTransitionCoroutine = null;
			}
			
			if (IsIdle)
			{
				cancelCallback?.Invoke();
				return;
			}

			this.cancelCallback = cancelCallback;
			if(!IsLoop)
				return;

			// While walking, dropping the walk flag is sent instead of the cancel trigger.
			if (animator.GetBool("walk"))
			{
				animator.SetBool("walk", false);	
			}
			else
			{
				animator.SetTrigger(CANCEL_TRIGGER);				
			}
		}

		/// <summary>
		/// With skipWay and a mapped trigger, the target state plays immediately and the callback
		/// runs synchronously. Otherwise the trigger and cancel are both fired, and the callback
		/// waits for a looped or idle entry. Replacing an unfired callback is logged but still
		/// allowed.
		/// </summary>
		public void SetActionTrigger(string triggerName, Action onCompleteCallback, bool skipWay = false)
		{
			if (this.onCompleteCallback != null)
			{
				Debug.LogError("Last action is not completed, new trigger: " + triggerName);
			}
			
			this.onCompleteCallback = onCompleteCallback;

			if (skipWay && triggerStateDictionary.TryGetValue(triggerName, out string newState))
			{
				animator.Play(newState);
				onCompleteCallback?.Invoke();
				return;
			}

			animator.SetTrigger(triggerName);
			animator.SetTrigger(CANCEL_TRIGGER);
		}

		/// <summary>
		/// The callback fires from WaitForTransitionCoroutine once layer 0 has left the transition,
		/// not from the entry notifications.
		/// </summary>
		public void DoCrossfade(string stateName, float duration, Action onCompleteCallback)
		{
			if (this.onCompleteCallback != null)
			{
				Debug.LogError("Last action is not completed, new crossFade: " + stateName);
			}
			
			this.onCompleteCallback = onCompleteCallback;
			animator.CrossFade(stateName, duration);
			waitForTransitionCoroutine = StartCoroutine(WaitForTransitionCoroutine());
		}

		public void OnConversationStarted() => animator.SetBool(IN_CONVERSATION_BOOL, true);

		/// <summary>
		/// These bool writes bypass SetBool, so they neither clear IsIdle nor fire cancel.
		/// </summary>
		public void OnConversationEnded()
		{
			animator.SetBool(IS_TALKING_WITH_NPC_BOOL, false);
			animator.SetBool(IS_TALKING_WITH_PLAYER_BOOL, false);
			animator.SetBool(IN_CONVERSATION_BOOL, false);
		}

		public void OnEntry(bool isTalkingWithNPC, bool isTalkingWithPlayer)
		{
			animator.SetBool(IS_TALKING_WITH_NPC_BOOL, isTalkingWithNPC);
			animator.SetBool(IS_TALKING_WITH_PLAYER_BOOL, isTalkingWithPlayer);
		}

		/// <summary>
		/// Replaces any pending callback silently; it runs when an idle sub-state machine is
		/// entered.
		/// </summary>
		public void GoToBaseIdleSmooth(Action onCompleteCallback)
		{
			this.onCompleteCallback = onCompleteCallback;
			animator.SetTrigger(BASE_IDLE_TRIGGER);
		}

		/// <summary>
		/// Searches from the end, so the last entry with a duplicate name wins. On a miss, the
		/// error names the nearest parent IsoAlive and this rig.
		/// </summary>
		public bool SetState(string stateName, float duration = -1f)
		{
			for (int i = viewStatesList.Length - 1; i >= 0; i--)
			{
				if (viewStatesList[i].stateName == stateName)
				{
					ApplyState(viewStatesList[i], duration);
					return true;
				}
			}

			var isoAlives = transform.GetComponentsInParent<IsoAlive>(true);
			DebugConsole.Log($"Failed to find IsoAliveViewState: {stateName} | isoAlive: {(isoAlives == null || isoAlives.Length == 0 ? "unkonwn" : isoAlives[0].Name)} | rig: {transform.name}", LogType.Error, true);
			return false;
		}

		/// <summary>
		/// A null or empty name falls back to DefaultState. Duration 0 makes ApplyState set
		/// textures directly, with no transition.
		/// </summary>
		public bool SetStateOrDefault(string stateName)
		{
			if (string.IsNullOrEmpty(stateName))
			{
				if (string.IsNullOrEmpty(DefaultState))
				{
					DebugConsole.Log($"DefaultState is null or empty {name}", LogType.Error, false);
					return false;
				}
				
				stateName = DefaultState;
			}
			
			return SetState(stateName, 0);
		}
		
		/// <summary>
		/// The callback is cleared before it is invoked, so the callback can register a new action
		/// without it being wiped.
		/// </summary>
		private void OnAnimStateEntered(AnimStateEventBehaviour state)
		{
			IsLoop = state.isLooped;
			IsIdle = false;
			if (this.waitForTransitionCoroutine != null)
			{
				return;
			}

			if (IsLoop && this.onCompleteCallback != null)
			{
				Action onCompleteCallback = this.onCompleteCallback;
				this.onCompleteCallback = null;
				onCompleteCallback();
			}
		}

		/// <summary>
		/// Entering an idle sub-machine serves a pending cancel first and returns, leaving any
		/// completion callback for a later entry. A non-idle looped sub-machine serves only the
		/// completion callback.
		/// </summary>
		private void OnSubMachineEntered(AnimSubMachineEventBehaviour subTree)
		{
			IsIdle = subTree.isIdleSubTree;
			IsLoop = subTree.hasLoopedState;
			
			if (this.waitForTransitionCoroutine != null)
			{
				return;
			}
			
			if (IsIdle)
			{
				if (cancelCallback != null)
				{
					Action onCancelCallback = cancelCallback;
					cancelCallback = null;
					onCancelCallback();
					return;
				}

				if (onCompleteCallback != null)
				{
					Action onCompleteCallback = this.onCompleteCallback;
					this.onCompleteCallback = null;
					onCompleteCallback();
				}
			}
			else if (IsLoop && onCompleteCallback != null)
			{
				Action onCompleteCallback = this.onCompleteCallback;
				this.onCompleteCallback = null;
				onCompleteCallback();
			}
		}
		
		void Reset()
		{
			animator = GetComponent<Animator>();
		}

		/// <summary>
		/// this == null is Unity's destroyed-object check. A time of 0 swaps the texture instantly.
		/// Any other time uses the transition material when present, tweening for time seconds, or
		/// for state.transitionTime when time is negative (time -1 with transitionTime 1 gives one
		/// second).
		/// </summary>
		private void ApplyState(IsoAliveViewState state, float time = -1)
		{
			if (this == null || state == null || mesh == null)
			{
				DebugConsole.Log("Apply state failed", LogType.Error, false);
				if (this != null)
				{
					DebugConsole.Log($"Object: {gameObject.name}", LogType.Error, false);
				}
				return;
			}
			
			if (state.overrideTexture)
			{
				if (state.transitionMaterial != null && time != 0)
				{
					mesh.material = state.transitionMaterial;

					if (state.showParticlesOnAppear)
					{
						for (int i = 0; i < particles.Length; i++)
						{
							particles[i].Play();
						}
					}
					
					// Drives _DiffuseSwitcher from 0 to 1. On completion it sets the final main
					// texture and stops every particle system, whether or not they were started.
					LeanTween.value(gameObject, (float val)=>
					{
						mesh.material.SetFloat("_DiffuseSwitcher", val);
					}, 0, 1, time > 0 ? time : state.transitionTime)
						.setOnComplete(() =>
						{
							mesh.material.mainTexture = state.stateTexture;

							for (int i = 0; i < particles.Length; i++)
							{
								particles[i].Stop();
							}
						});
				}
				else
				{
					// The instant path writes the configured texture property rather than
					// mainTexture.
					mesh.material.SetTexture(materialTextureName, state.stateTexture);
				}
			}

			// Each switchable object ends up active exactly when it appears in the state's
			// activeGameObjects; null slots are skipped.
			for (int i = 0; i < allSwitchableGameObjects.Length; i++)
			{
				if (allSwitchableGameObjects[i] == null)
				{
					continue;
				}
				
				bool isActive = false;
				for (int j = 0; j < state.activeGameObjects.Length; j++)
				{
					if (state.activeGameObjects[j] == allSwitchableGameObjects[i])
					{
						isActive = true;
						break;
					}
				}

				allSwitchableGameObjects[i].SetActive(isActive);
			}

			currentState = state;
			if (state.isSignificant)
			{
				lastSignificantState = state;
			}
		}

		/// <summary>
		/// Waits one frame first so the crossfade has begun before IsInTransition is polled;
		/// checked in the same frame, it would read false.
		/// </summary>
		private IEnumerator WaitForTransitionCoroutine()
		{
			yield return null;
			
			while (animator.IsInTransition(0))
			{
				yield return null;
			}

			// Cleared before the callback runs, so the callback can start another crossfade.
			waitForTransitionCoroutine = null;
			if (this.onCompleteCallback != null)
			{
				Action onCompleteCallback = this.onCompleteCallback;
				this.onCompleteCallback = null;
				onCompleteCallback();
			}
		}

		/// <summary>
		/// Skipped when there is no compensator or Init has not supplied an IsoAlive.
		/// </summary>
		private void InitCompensator()
		{
			if (transformCompensator == null || isoAlive == null)
			{
				return;
			}
			
			transformCompensator.Init(isoAlive.transform, isoAlive.rotatableBody.transform, transform, isoAlive.posComp, animator);
		}
	}
}

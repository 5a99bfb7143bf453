/*
 * Runs the construction phase of a static iso object. StartBuilding stores the start time,
 * duration and rush cost, schedules a notification, plays sound, blocks tiles and fades the
 * current state to oldStateAlpha. It then takes one of three paths: fire the appear trigger for a
 * zero duration, show the final state if the time has already run out, or start a timer for the
 * time left. While building, Update feeds the elapsed fraction to the animator and the bark. A
 * timeout or Rush leads to ShowFinalState; a bark click then calls DoComplete, and
 * CompleteBuilding restores alpha, stops the timer and sounds, and cancels the stored
 * notification.
 */
using System;
using Assets.modules.Sounds;
using Assets.modules.utils;
using Assets.modules.utils.timer;
using Assets.Modules.utils.singletone;
using IsoTools;
using UnityEngine;

namespace Assets.Scripts.Lobby
{
	public class IsoStaticBuildingObject : MonoBehaviour
	{
		/// <summary>
		/// When useBuildingState is set, InitMimics copies the named object's building-state sprite
		/// instead of its current-state sprite.
		/// </summary>
		[Serializable]
		public class BuildingMimicParams : OneShotAnim.MimicParams
		{
			public bool useBuildingState;
		}

		private const string PARAM_PROGRESS = "progress";

		private const string TRIGGER_APPEAR_STATE = "appear";

		private const string TRIGGER_FINAL_STATE = "toFinal";

		private const string TRIGGER_COMPLETE_STATE = "toComplete";

		/// <summary>
		/// Appended to staticObject.Name to form the PlayerPrefs key that holds the notification id
		/// between StartBuilding and CompleteBuilding.
		/// </summary>
		private const string NOTIFICATION_SUFIX = "_notification_num";

		/// <summary>
		/// For prolonged builds this is set to 1/buildDuration; for example, 600 seconds gives
		/// about 0.00167.
		/// </summary>
		private const string SPEED_MODIFIER_PARAM = "speedMod";

		private const string MAIN_ANIM_STATE = "mainState";

		public Animator animator;

		public bool isProlonged;

		public bool hasIsoObjectInside;

		public bool unpassable;

		public BuildingMimicParams[] mimics;

		public bool playBuildSound = true;

		public bool playDoCompleteSound = true;

		[HideInInspector]
		public IsoStaticBuildBark bark;

		private bool isFinal;

		private IsoStaticObject staticObject;

		private CompositeIsoStaticObject compositeStaticObject;

		private int startTimeStamp;

		private int buildDuration;

		private int buildRushCost;

		private NotMonoBehaviourTimer timer;

		/// <summary>
		/// Alpha for the current state's color during the build; StartBuilding applies it and
		/// Update applies it again each frame unless the object is hidden.
		/// </summary>
		[Range(0f, 1f)]
		public float oldStateAlpha = 1f;

		public Action OnRushed;

		public bool IsBuilding { get; private set; }

		/// <summary>
		/// True from StartBuilding until ShowFinalState sets isFinal; after that the build can only
		/// be completed.
		/// </summary>
		public bool CanBeRushed
		{
			get
			{
				return IsBuilding && !isFinal;
			}
		}

		public int BuildDuration
		{
			get
			{
				return buildDuration;
			}
		}

		public int BuildRushCost
		{
			get
			{
				return buildRushCost;
			}
		}

		public NotMonoBehaviourTimer BuildTimer
		{
			get
			{
				return timer;
			}
		}

		/// <summary>
		/// Returns at once while already building. startTimeStamp is in Unix seconds, the same unit
		/// as TimeUtils.GetUnixTimeStamp. fromInit chooses between jumping a prolonged animation to
		/// its elapsed point and firing the appear trigger.
		/// </summary>
		public void StartBuilding(IsoStaticObject obj, int startTimeStamp, int buildDuration, int buildRushCost, bool fromInit)
		{
			if (IsBuilding)
			{
				return;
			}
			base.gameObject.SetActive(true);
			InitMimics();
			IsBuilding = true;
			isFinal = false;
			this.startTimeStamp = startTimeStamp;
			this.buildDuration = buildDuration;
			this.buildRushCost = buildRushCost;
			staticObject = obj;
			// A notification is sent only for timed builds with a positive id; the id is stored so
			// CompleteBuilding can cancel it.
			if (buildDuration > 0)
			{
				int notificationId = staticObject.StateList[staticObject.BuildingStateInd].notificationId;
				if (notificationId > 0)
				{
					StaticNotificationController.SendNotification(notificationId);
					PlayerPrefs.SetInt(staticObject.Name + NOTIFICATION_SUFIX, notificationId);
				}
			}
			if (playBuildSound)
			{
				Singleton<AudioManager>.Instance.SoundController.Play("BuildAnything");
			}
			// Registers every child IsoObject, inactive ones included, with the field controller;
			// logs an error when there is none.
			if (unpassable)
			{
				IsoFieldController instance = IsoFieldController.Instance;
				IsoObject[] componentsInChildren = GetComponentsInChildren<IsoObject>(true);
				if (componentsInChildren.Length == 0)
				{
					DebugConsole.Log("Failed to make tiles unpassable, there is no iso object inside, building object " + base.name, LogType.Error);
				}
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					instance.PlaceIsoObject(componentsInChildren[i]);
				}
			}
			Color color = staticObject.CurrentState.view.GetColor();
			color.a = oldStateAlpha;
			if (!staticObject.IsHidden)
			{
				staticObject.CurrentState.SetColor(color);
			}
			// A zero-duration build only fires appear: no bark init, no timer and no final state,
			// so IsBuilding stays true until CompleteBuilding.
			if (buildDuration == 0)
			{
				if (animator != null)
				{
					animator.SetTrigger(TRIGGER_APPEAR_STATE);
				}
				return;
			}
			bark.Init(this, staticObject);
			// Example: duration 300 s started 120 s ago leaves 180 s for the timer; started 400 s
			// ago gives -100 and shows the final state at once.
			int remainingSeconds = buildDuration - (TimeUtils.GetUnixTimeStamp() - startTimeStamp);
			if (remainingSeconds <= 0)
			{
				ShowFinalState();
				return;
			}
			if (isProlonged)
			{
				animator.SetFloat(SPEED_MODIFIER_PARAM, 1f / (float)buildDuration);
			}
			if (fromInit)
			{
				if (isProlonged)
				{
					// Starts the main state at normalized time elapsed/duration, for example
					// 120/300 = 0.4.
					animator.Play(MAIN_ANIM_STATE, 0, (float)(buildDuration - remainingSeconds) / (float)buildDuration);
				}
			}
			else
			{
				animator.SetTrigger(TRIGGER_APPEAR_STATE);
			}
			timer = new NotMonoBehaviourTimer();
			timer.TimeOutEvent += OnTimeOut;
			timer.BeginCount(remainingSeconds);
		}

		public void StartCompositeBuilding(CompositeIsoStaticObject obj)
		{
			base.gameObject.SetActive(true);
			compositeStaticObject = obj;
		}

		/// <summary>
		/// Forces progress to 1 and shows the final state right away; OnRushed is called after
		/// that.
		/// </summary>
		public void Rush()
		{
			animator.SetFloat(PARAM_PROGRESS, 1f);
			ShowFinalState();
			if (OnRushed != null)
			{
				OnRushed();
			}
		}

		/// <summary>
		/// For a composite it sets StartGroupObjectsBuilding; for a plain static object it calls
		/// OnBuildCompleted.
		/// </summary>
		public void DoComplete()
		{
			if (playDoCompleteSound)
			{
				Singleton<AudioManager>.Instance.SoundController.Play("AcceptButtonClick");
			}
			if (staticObject != null)
			{
				staticObject.OnBuildCompleted();
			}
			if (compositeStaticObject != null)
			{
				compositeStaticObject.StartGroupObjectsBuilding = true;
			}
		}

		/// <summary>
		/// Does nothing unless building. It paints prevState's color at full alpha onto the current
		/// state, ends the timer, tells the bark, fires toComplete and stops both build sounds.
		/// </summary>
		public void CompleteBuilding(StateOfISO prevState)
		{
			if (IsBuilding)
			{
				IsBuilding = false;
				if (prevState != null && staticObject.CurrentState != null)
				{
					Color color = prevState.view.GetColor();
					color.a = 1f;
					if (staticObject != null)
					{
						staticObject.CurrentState.SetColor(color);
					}
				}
				if (timer != null)
				{
					timer.TimeOutEvent -= OnTimeOut;
					timer.EndCount();
					timer = null;
				}
				if (bark != null)
				{
					bark.OnBuildingCompleted();
				}
				if (animator != null)
				{
					animator.SetTrigger(TRIGGER_COMPLETE_STATE);
				}
				// Cancels the notification id saved under the name key by StartBuilding.
				if (staticObject.CurrentState != null && PlayerPrefs.HasKey(staticObject.Name + NOTIFICATION_SUFIX))
				{
					int storedNotificationId = PlayerPrefs.GetInt(staticObject.Name + NOTIFICATION_SUFIX);
					StaticNotificationController.CancelNotification(storedNotificationId);
				}
				Singleton<AudioManager>.Instance.SoundController.Stop("BuildAnything");
				Singleton<AudioManager>.Instance.SoundController.Stop("RepairObject");
			}
		}

		/// <summary>
		/// A finished build is completed on click; an unfinished one opens the rush popup instead.
		/// </summary>
		public void OnBarkClicked()
		{
			if (isFinal)
			{
				DoComplete();
			}
			else
			{
				ShowRushPopup();
			}
		}

		public void ShowRushPopup()
		{
			BaseIsoFieldController.Instance.ShowRushPopup(staticObject, this);
		}

		/// <summary>
		/// Runs only while building and with staticObject, its state view, the animator and the
		/// bark all present. Progress is elapsed/duration, for example 150/300 = 0.5.
		/// </summary>
		private void Update()
		{
			if (!(staticObject == null) && staticObject.CurrentState != null && !(staticObject.CurrentState.view == null) && !(animator == null) && !(bark == null) && IsBuilding)
			{
				Color color = staticObject.CurrentState.view.GetColor();
				color.a = oldStateAlpha;
				if (!staticObject.IsHidden)
				{
					staticObject.CurrentState.SetColor(color);
				}
				float progress = (float)(TimeUtils.GetUnixTimeStamp() - startTimeStamp) / (float)buildDuration;
				animator.SetFloat(PARAM_PROGRESS, progress);
				bark.SetProgress(progress);
			}
		}

		/// <summary>
		/// Looks up each mimic's named field object and copies its chosen main sprite into the
		/// mimic's renderer; a missing object or a negative building index is logged and skipped.
		/// </summary>
		private void InitMimics()
		{
			for (int i = 0; i < mimics.Length; i++)
			{
				AbstractIsoStaticObject abstractIsoStaticObject = IsoFieldController.Instance.GetIsoFieldObjectByName(mimics[i].isoObjectName) as AbstractIsoStaticObject;
				if (abstractIsoStaticObject == null)
				{
					DebugConsole.Log("Failed to get staticObject " + mimics[i].isoObjectName);
					continue;
				}
				System.Collections.Generic.List<StateOfISO> stateList = abstractIsoStaticObject.StateList;
				if (mimics[i].useBuildingState)
				{
					int buildingStateInd = abstractIsoStaticObject.BuildingStateInd;
					if (buildingStateInd < 0)
					{
						DebugConsole.Log("object is not building right now " + mimics[i].isoObjectName);
					}
					else
					{
						mimics[i].spriteRenderer.sprite = stateList[buildingStateInd].MainSprite;
					}
				}
				else
				{
					mimics[i].spriteRenderer.sprite = abstractIsoStaticObject.CurrentState.MainSprite;
				}
			}
		}

		/// <summary>
		/// Detaches the handler before showing the final state.
		/// </summary>
		private void OnTimeOut(ITimer obj)
		{
			obj.TimeOutEvent -= OnTimeOut;
			ShowFinalState();
		}

		/// <summary>
		/// Without a bark there is no complete icon to click, so completion goes straight to
		/// staticObject.OnBuildCompleted.
		/// </summary>
		private void ShowFinalState()
		{
			isFinal = true;
			animator.SetTrigger(TRIGGER_FINAL_STATE);
			if (bark != null)
			{
				bark.ShowCompleteIcon();
			}
			else
			{
				staticObject.OnBuildCompleted();
			}
		}

		/// <summary>
		/// For unpassable buildings, frees the tiles held by child IsoObjects (the ones
		/// StartBuilding placed) before destroying the GameObject.
		/// </summary>
		private void DestroySelf()
		{
			if (unpassable)
			{
				IsoFieldController instance = IsoFieldController.Instance;
				IsoObject[] componentsInChildren = GetComponentsInChildren<IsoObject>(true);
				for (int i = 0; i < componentsInChildren.Length; i++)
				{
					instance.FreeTilesFromIsoObject(componentsInChildren[i]);
				}
			}
			UnityEngine.Object.Destroy(base.gameObject);
		}

		/// <summary>
		/// Ends any running timer and notifies the bark, so no timer callback reaches a destroyed
		/// building.
		/// </summary>
		private void OnDestroy()
		{
			if (timer != null)
			{
				timer.TimeOutEvent -= OnTimeOut;
				timer.EndCount();
				timer = null;
			}
			if (bark != null)
			{
				bark.OnBuildingCompleted();
			}
		}
	}
}

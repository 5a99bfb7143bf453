/*
 * Runs a one-time lobby tutorial that brings a named character to a tile, points an arrow at a
 * target object and records how the player presses it; a second class opens a special-offer popup
 * as a scenario item. The tutorial advances through callbacks: StartTutorial waits for the iso
 * field, ShowTutorial takes idle and camera control, the focus callback teleports the character,
 * its arrival refocuses on the target, and ShowBlob routes blocker presses. Press, hold and
 * release share click fields that feed one analytics event. The select UI's shown and hidden
 * events end the tutorial.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using BillingModule;
using GEM;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityUtils.GameEventModule;
using PixelCrushers.DialogueSystem;

namespace Assets.Scripts.Lobby
{
	/// <summary>
	/// Tutorial state lives in fields set along the callback chain, so cameraController and
	/// playerCamera are only valid once ShowTutorial has run; StopTutorial checks each for null so
	/// it can be called at any stage.
	/// </summary>
	public class SelectUIChangeTutorial : MonoBehaviour
	{
		/// <summary>
		/// Stored through UserDataBinder; an empty or missing value means not yet shown, and
		/// OnSelectUIHidden writes "1" so CanBeShown turns false.
		/// </summary>
		private const string PLAYER_PREFS_KEY = "selectUIChangeTutorialWasShown";
		
		public const string EVENT_BASE_TUTORIAL_EVENT = "SelectUITutorialBaseEvent";
		public const string EVENT_TUTORIAL_USER_CLICK = "SelectUITutorialUserClick";

		/// <summary>
		/// Argument key whose value names the phase; the phase values below all go out under the
		/// single base event, so listeners tell phases apart by this argument.
		/// </summary>
		public const string EVENT = "event";
		public const string EVENT_TUTORIAL_START = "start";
		public const string EVENT_TUTORIAL_CAMERA_FOCUSED = "cameraFocusedOnCharacter";
		public const string EVENT_CHARACTER_CLOSE_ENOUGH = "characterCloseEnough";
		public const string EVENT_TUTORIAL_BLOB_SHOWN = "blobShown";
		public const string EVENT_TUTORIAL_END = "end";

		public const string EVENT_ARG_TUTORIAL_TARGET = "target";
		public const string EVENT_ARG_TUTORIAL_CLICK_TARGET = "clickTarget";
		public const string EVENT_ARG_CLICK_START_POS_X = "clickStartPosX";
		public const string EVENT_ARG_CLICK_START_POS_Y = "clickStartPosY";
		public const string EVENT_ARG_CLICK_END_POS_X = "clickEndPosX";
		public const string EVENT_ARG_CLICK_END_POS_Y = "clickEndPosY";
		/// <summary>
		/// SendClickEvent fills these from the click fields: positions are world coordinates, and
		/// deviations are the largest distance from the press point seen while the press was
		/// tracked.
		/// </summary>
		public const string EVENT_ARG_CLICK_HIT_TARGET = "clickHitTarget";
		public const string EVENT_ARG_CLICK_DURATION = "clickDuration";
		public const string EVENT_ARG_CLICK_SWIPED_OUT_OF_TARGET = "clickSwiptedOutOfTarget";
		public const string EVENT_ARG_CLICK_MAX_WORLD_DEVIATION = "clickMaxWorldDeviation";
		public const string EVENT_ARG_CLICK_MAX_SCREEN_DEVIATION = "clickMaxScreenDeviation";

		public string tutorialTarget;
		public string tutorialClickTarget;
		public string characterName;
		public int posX;
		public int posY;
		/// <summary>
		/// Facing passed to the teleport action sequence together with posX and posY.
		/// </summary>
		[Range(0, 360)]
		public float direction;

		[SerializeField] private string secondBlobText = "selectui_change_hint2";

		public bool CanBeShown
		{
			get
			{
				return string.IsNullOrEmpty(userDataBinder.GetString(PLAYER_PREFS_KEY, string.Empty));
			}
		}

		public UITweener mainTweener;
		public GameObject blob;
		public TweenPosition arrow;

		[SerializeField] private UILabel tutorialLabel;
		
		private UIWidget blocker;

		private CameraController cameraController;
		private Camera playerCamera;
		private Coroutine clickCoroutine;

		/// <summary>
		/// Set on the first frame the press lands on the click target; OnBlockerRelease only
		/// forwards a release to the object clicker when it is true.
		/// </summary>
		private bool wasPressed;

		private IsoIdleManager IdleManager
		{
			get { return (SceneComponentProvider.GetComponent(typeof (IsoIdleManager)) as IsoIdleManager); }
		}
		private UserDataBinder userDataBinder
		{
			get
			{
				return (ComponentProvider.GetProviderComponent (typeof(UserDataBinder)) as UserDataBinder);
			}
		}

		/// <summary>
		/// Guards SendClickEvent so each press is reported once, whichever of release or select UI
		/// shown comes first.
		/// </summary>
		private bool clickEventPending;
		private Vector2 clickWorldStartPos;
		private Vector2 clickScreenStartPos;
		private Vector2 clickWorldEndPos;
		private float maxClickWorldDeviation;
		private float maxClickScreenDeviation;
		private float clickStartTimeStamp;
		private bool clickHitTarget;
		private bool clickSwipedOutOfTarget;

		public void StartTutorial()
		{
			SendBaseTutorialEvent(EVENT_TUTORIAL_START);
			
			// The blocker swallows input for the whole tutorial; the UIButton lets it receive
			// presses, and ShowBlob later adds the trigger that routes them.
			blocker = CrutchesStuff.CreateBlocker(null);
			blocker.gameObject.AddComponent<UIButton>();
			StartCoroutine(StayAWhile());
		}

		void OnDestroy()
		{
			// Covers leaving the scene mid-tutorial: a live blocker or visible blob means
			// StopTutorial has not run, so idle manager and camera are released here.
			if (blocker != null || (blob != null && blob.gameObject.activeInHierarchy))
			{
				StopTutorial();
			}
			if (ImageSelectUI.instance != null)
			{
				ImageSelectUI.instance.SelectUIShown -= OnSelectUIShown;
				ImageSelectUI.instance.SelectUIHidden -= OnSelectUIHidden;
			}
		}

		private IEnumerator StayAWhile()
		{
			// ShowTutorial looks field objects up by name, so it must wait until the field has
			// finished initialising, checking once per frame.
			while (!IsoFieldController.Instance.Initialized)
			{
				yield return null;
			}
			ShowTutorial();
		}

		private void ShowTutorial()
		{
			// Idle behaviour and camera control are taken with this component as owner;
			// StopTutorial gives both back with the same owner.
			IdleManager.MarkBusy(characterName, false);
			IdleManager.StopIdleManager(this);
			cameraController = SceneComponentProvider.GetComponent(typeof(CameraController)) as CameraController;
			cameraController.ForbidCameraControl(this);
			playerCamera = cameraController.GetComponent<Camera>();
			// Focus is smooth and asynchronous; the tutorial continues in OnCameraFocused.
			cameraController.TryFocusOnObjectSmooth(IsoFieldController.Instance.GetIsoFieldObjectByName(characterName).FocusTransform, OnCameraFocused, Vector3.zero);
			// Subscribed here, removed by each handler after it fires, and removed again in
			// OnDestroy.
			ImageSelectUI.instance.SelectUIShown += OnSelectUIShown;
			ImageSelectUI.instance.SelectUIHidden += OnSelectUIHidden;
		}

		private void OnCameraFocused()
		{
			// The camera keeps following the character while the teleport sequence runs, until
			// OnCharacterClose stops it.
			cameraController.TryFollowObject(IsoFieldController.Instance.GetIsoFieldObjectByName(characterName).FocusTransform, Vector3.zero);
			SendBaseTutorialEvent(EVENT_TUTORIAL_CAMERA_FOCUSED);
			IsoActionSequence actionSequence = IsoActionSequence.CreateTeleportToTileActionSequence(characterName, posX, posY, direction);
			// OnCharacterClose runs when the action sequence completes.
			BaseIsoFieldObject.CommitActionSequence(actionSequence, null, OnCharacterClose);
		}

		private void StopTutorial()
		{
			if (IdleManager != null)
			{
				IdleManager.MarkFree(characterName);
				IdleManager.ResumeIdleManager(this);
			}
			if (blocker != null)
			{
				Destroy(blocker.gameObject);
			}
			if (cameraController != null)
			{
				cameraController.AllowCameraControl(this);
			}
			if (blob != null)
			{
				blob.SetActive(false);
			}
			if (ObjectClicker.Instance != null)
			{
				ObjectClicker.Instance.ForceProgressBarActive = false;
			}
		}

		private void OnCharacterClose(IsoAlive isoAlive, IsoActionSequence actionSequence)
		{
			SendBaseTutorialEvent(EVENT_CHARACTER_CLOSE_ENOUGH);
			cameraController.StopFollowing();
			IsoFieldObject fieldObject = IsoFieldController.Instance.GetIsoFieldObjectByName(tutorialTarget);
			AbstractIsoStaticObject staticObject = fieldObject as AbstractIsoStaticObject;
			// A composite target is replaced by its first group member, repeatedly, so focus lands
			// on a leaf object with its own FocusTransform.
			while (staticObject is CompositeIsoStaticObject)
			{
				staticObject = (staticObject as CompositeIsoStaticObject).GroupObjects[0];
			}
			cameraController.TryFocusOnObjectSmooth(staticObject.FocusTransform, ShowBlob, Vector3.zero);
		}

		private void ShowBlob()
		{
			blob.SetActive(true);

			// Triggers are added only now, so presses on the blocker before the blob appears are
			// blocked and nothing more.
			UIEventTrigger trigger = blocker.gameObject.AddComponent<UIEventTrigger>();
			EventDelegate.Add(trigger.onPress, OnBlockerPress);
			EventDelegate.Add(trigger.onRelease, OnBlockerRelease);

			mainTweener.PlayForward();

			SendBaseTutorialEvent(EVENT_TUTORIAL_BLOB_SHOWN);
			
			IsoFieldObject fieldObject = IsoFieldController.Instance.GetIsoFieldObjectByName(tutorialTarget);
			float arrowZLayer = arrow.transform.position.z;
			Vector3 posOnScreen;
			// Objects without an iso object use their current sprite: the anchor is the sprite
			// position shifted left by half its bounds width. Otherwise the anchor is the iso
			// position raised by sizeY and moved by half of sizeZ, converted by the iso world.
			if (fieldObject.isoObject == null)
			{
				SpriteRenderer spriteRenderer = (fieldObject as IsoStaticObject).CurrentState.spriteRenderer;
				float width = spriteRenderer.bounds.size.x;
				posOnScreen = spriteRenderer.transform.position - new Vector3(width / 2, 0);
			}
			else
			{
				posOnScreen = fieldObject.isoObject.isoWorld.IsoToScreen(
					fieldObject.isoObject.position +
					new Vector3(0, fieldObject.isoObject.sizeY, fieldObject.isoObject.sizeZ * 0.5f));
			}
			// The anchor is in the object camera's space; passing through viewport coordinates
			// maps it into the arrow camera's world, and the arrow keeps its own z so its UI
			// layering is unchanged.
			Camera currentCamera = NGUITools.FindCameraForLayer(fieldObject.gameObject.layer);
			Camera arrowCamera = NGUITools.FindCameraForLayer(arrow.gameObject.layer);
			posOnScreen = arrowCamera.ViewportToWorldPoint(currentCamera.WorldToViewportPoint(posOnScreen));
			posOnScreen.z = arrowZLayer;
			arrow.transform.position = posOnScreen;
			
			// Start and end are first set to the anchor, then shifted left: with a 100-wide arrow
			// the tween runs from 50 to 150 left of the anchor; integer division makes a 101-wide
			// one run from 50 to 151.
			arrow.SetStartToCurrentValue();
			arrow.SetEndToCurrentValue();
			
			int arrowWidth = arrow.GetComponent<UIWidget>().width;
			arrow.from.x -= arrowWidth / 2;
			arrow.to.x -= arrowWidth * 3 / 2;
		}

		private void OnSelectUIShown(ImageSelectUI selectUI)
		{
			// Unsubscribing at once makes this handler run a single time even if the select UI is
			// shown again.
			selectUI.SelectUIShown -= OnSelectUIShown;
			if (ObjectClicker.Instance != null)
			{
				ObjectClicker.Instance.ForceProgressBarActive = false;
			}
			if (mainTweener == null)
			{
				OnBlobHidden();
			}
			else
			{
				// The last argument makes the finish callback one-shot, so the blob is deactivated
				// once the reverse tween ends; without a tweener it is deactivated immediately.
				EventDelegate.Add(mainTweener.onFinished, OnBlobHidden, true);
				mainTweener.PlayReverse();
			}
			// Stopping the coroutine freezes the click fields before SendClickEvent reports them,
			// since the blocker that would deliver the release is destroyed next.
			if (clickCoroutine != null)
			{
				StopCoroutine(clickCoroutine);
				clickCoroutine = null;
			}
			if (blocker != null)
			{
				Destroy(blocker.gameObject);
			}
			
			SendClickEvent();
		}

		private void OnBlobHidden()
		{
			blob.SetActive(false);
		}

		private void OnSelectUIHidden(ImageSelectUI selectUI)
		{
			SendBaseTutorialEvent(EVENT_TUTORIAL_END);
			selectUI.SelectUIHidden -= OnSelectUIHidden;
			// Only reaching the hidden event marks the tutorial as shown; stopping any earlier
			// leaves CanBeShown true.
			userDataBinder.SavePrefsModifications(PLAYER_PREFS_KEY, "1");
			StopTutorial();
		}

		private void OnBlockerPress()
		{
			// Each press starts a new tracking coroutine, which runs its first pass at once;
			// OnBlockerRelease or OnSelectUIShown stops it.
			clickCoroutine = StartCoroutine(ClickCoroutine());
		}

		private void OnBlockerRelease()
		{
			if (wasPressed)
			{
				// A raycast with zero direction is a point test under the pointer in the player
				// camera's world.
				Vector3 origin = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z));
				RaycastHit2D hit = Physics2D.Raycast(origin, Vector2.zero, playerCamera.farClipPlane - playerCamera.nearClipPlane);
				IsoStaticObject hitObject = hit.collider == null ? null : hit.collider.GetComponent<IsoStaticObject>();
				// Only a release over an object whose top parent is the click target is passed on
				// as a release; anything else cancels the object clicker's interaction.
				if (hitObject == null || hitObject.TopParent.Name != tutorialClickTarget)
				{
					cameraController.objectClicker.SetOnCancel();
				}
				else
				{
					cameraController.objectClicker.SetOnRelease(hit, origin, Input.mousePosition);
				}

				// On the first completed press while the arrow is visible, the hint switches to
				// the second text, the arrow is hidden and the progress bar stays forced on; with
				// the arrow gone this runs at most once.
				if (wasPressed && blob.activeSelf && arrow.gameObject.activeInHierarchy)
				{
					ObjectClicker.Instance.ForceProgressBarActive = true;
					if (tutorialLabel != null)
					{
						tutorialLabel.text = Localization.Get(secondBlobText);
					}
					arrow.gameObject.SetActive(false);
				}
				wasPressed = false;
			}
			if (clickCoroutine != null)
			{
				StopCoroutine(clickCoroutine);
				clickCoroutine = null;
			}
			
			// Reports the press even when wasPressed was false, because the coroutine's first pass
			// already set clickEventPending.
			SendClickEvent();
		}

		private IEnumerator ClickCoroutine()
		{
			// All click fields are reset on each press, so an event always describes the latest
			// press.
			wasPressed = false;
			
			clickEventPending = true;
			clickScreenStartPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			clickWorldStartPos = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z));
			maxClickWorldDeviation = 0;
			maxClickScreenDeviation = 0;
			clickStartTimeStamp = Time.realtimeSinceStartup;
			clickHitTarget = false;
			clickSwipedOutOfTarget = false;
			
			// First phase, one pass per frame: update both deviations, then check what lies under
			// the pointer. The first pass that hits the target starts the press; later passes
			// report holds.
			while (true)
			{
				Vector3 origin = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z));
				float currentClickDeviation = Vector2.Distance(clickWorldStartPos, origin);
				if (currentClickDeviation > maxClickWorldDeviation)
				{
					maxClickWorldDeviation = currentClickDeviation;
				}
				currentClickDeviation = Vector2.Distance(clickScreenStartPos, new Vector2(Input.mousePosition.x, Input.mousePosition.y));
				if (currentClickDeviation > maxClickScreenDeviation)
				{
					maxClickScreenDeviation = currentClickDeviation;
				}
				RaycastHit2D[] hits = Physics2D.RaycastAll(origin, Vector2.zero, playerCamera.farClipPlane - playerCamera.nearClipPlane);
				// Nothing under the pointer cancels and ends the coroutine outright, so deviations
				// are no longer tracked for this press.
				if (hits.Length == 0)
				{
					if (clickHitTarget)
					{
						clickSwipedOutOfTarget = true;
					}
					cameraController.objectClicker.SetOnCancel();
					yield break;
				}
				RaycastHit2D hit = hits[0];
				IsoStaticObject hitObject = hit.collider == null ? null : hit.collider.GetComponent<IsoStaticObject>();
				// Leaving the target cancels and drops to the second loop; clickSwipedOutOfTarget
				// is only set when the press had started on the target.
				if (hitObject == null || hitObject.TopParent.Name != tutorialClickTarget)
				{
					if (clickHitTarget)
					{
						clickSwipedOutOfTarget = true;
					}
					cameraController.objectClicker.SetOnCancel();
					break;
				}
				if (wasPressed)
				{
					// A false result from SetOnHold ends the hold phase and counts as swiping out
					// of the target.
					if (!cameraController.objectClicker.SetOnHold(origin, Input.mousePosition))
					{
						clickSwipedOutOfTarget = true;
						break;
					}
				}
				else
				{
					wasPressed = true;
					clickHitTarget = true;
					cameraController.objectClicker.SetOnPress(hits, origin, Input.mousePosition);
					ObjectClicker.Instance.MoveProgressBar(Input.mousePosition);
					ObjectClicker.Instance.ForceProgressBarActive = true;
				}
				
				yield return null;
			}
			// Second phase: after a cancel only the deviations are tracked, every frame, until a
			// release or the select UI stops the coroutine.
			while (true)
			{
				Vector3 origin = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z));
				float currentClickDeviation = Vector2.Distance(clickWorldStartPos, origin);
				if (currentClickDeviation > maxClickWorldDeviation)
				{
					maxClickWorldDeviation = currentClickDeviation;
				}
				currentClickDeviation = Vector2.Distance(clickScreenStartPos, new Vector2(Input.mousePosition.x, Input.mousePosition.y));
				if (currentClickDeviation > maxClickScreenDeviation)
				{
					maxClickScreenDeviation = currentClickDeviation;
				}
				yield return null;
			}
		}

		private void SendBaseTutorialEvent(string selectUIEvent)
		{
			// Each phase is registered and sent under the same base event name, with the phase in
			// EVENT and both target names attached.
			GameEventManager gem = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			GameEventsArgs args = new GameEventsArgs(null);
			args.SetArg(EVENT, selectUIEvent);
			args.SetArg(EVENT_ARG_TUTORIAL_TARGET, tutorialTarget);
			args.SetArg(EVENT_ARG_TUTORIAL_CLICK_TARGET, tutorialClickTarget);
			gem.Notify(gem.RegisterGameEvent(EVENT_BASE_TUTORIAL_EVENT), args);
		}

		private void SendClickEvent()
		{
			// No press since the last report, so there is nothing to send.
			if (!clickEventPending)
			{
				return;
			}
			// The end point also counts toward the maxima, covering movement after tracking
			// stopped. Example: a press at (0,0) whose largest tracked world distance was 0.4 but
			// released at (0.3,0.5) reports about 0.58.
			clickWorldEndPos = playerCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, playerCamera.transform.position.z)); 
			float currentClickDeviation = Vector2.Distance(clickWorldStartPos, clickWorldEndPos);
			if (currentClickDeviation > maxClickWorldDeviation)
			{
				maxClickWorldDeviation = currentClickDeviation;
			}
			currentClickDeviation = Vector2.Distance(clickScreenStartPos, new Vector2(Input.mousePosition.x, Input.mousePosition.y));
			if (currentClickDeviation > maxClickScreenDeviation)
			{
				maxClickScreenDeviation = currentClickDeviation;
			}
			
			GameEventManager gem = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			GameEventsArgs args = new GameEventsArgs(null);
			args.SetArg(EVENT_ARG_TUTORIAL_TARGET, tutorialTarget);
			args.SetArg(EVENT_ARG_TUTORIAL_CLICK_TARGET, tutorialClickTarget);
			args.SetArg(EVENT_ARG_CLICK_START_POS_X, clickWorldStartPos.x);
			args.SetArg(EVENT_ARG_CLICK_START_POS_Y, clickWorldStartPos.y);
			args.SetArg(EVENT_ARG_CLICK_END_POS_X, clickWorldEndPos.x);
			args.SetArg(EVENT_ARG_CLICK_END_POS_Y, clickWorldEndPos.y);
			args.SetArg(EVENT_ARG_CLICK_MAX_WORLD_DEVIATION, maxClickWorldDeviation);
			args.SetArg(EVENT_ARG_CLICK_MAX_SCREEN_DEVIATION, maxClickScreenDeviation);
			args.SetArg(EVENT_ARG_CLICK_HIT_TARGET, clickHitTarget);
			args.SetArg(EVENT_ARG_CLICK_SWIPED_OUT_OF_TARGET, clickSwipedOutOfTarget);
			// Duration uses real time, so it is unaffected by the time scale.
			args.SetArg(EVENT_ARG_CLICK_DURATION, (Time.realtimeSinceStartup - clickStartTimeStamp));
			gem.Notify(gem.RegisterGameEvent(EVENT_TUTORIAL_USER_CLICK), args);

			clickEventPending = false;
		}
	}
}

namespace Sales
{
	/// <summary>
	/// Execute relies on the model that CheckCondition found, and opens that offer's popup.
	/// </summary>
	public class SpecialOfferScenarioItem : AbstractScenarioItem
	{
		public string specialOfferName;

		private SpecialOfferModel offerModel;

		private SpecialOfferModel OfferModel
		{
			get
			{
				// The model is cached only once found; while the manager or offer is missing, each
				// access looks it up again.
				if (offerModel == null)
				{
					var sop = ComponentProvider.GetProviderComponent(typeof (SpecialOfferManager)) as
						SpecialOfferManager;
					if (sop != null)
					{
						offerModel = sop.GetSpecialOffer(specialOfferName);
					}
				}
				return offerModel;
			}
		}

		private bool IsInternetAvailable
		{
			get
			{
				var irv = Singleton<InternetReachabilityVerifier>.Instance;
				// Only a verified connection counts; any other status, or no verifier instance,
				// means offline.
				return irv != null && irv.status == InternetReachabilityVerifier.Status.NetVerified;
			}
		}

		public override bool CheckCondition()
		{
			var offerModel = this.OfferModel;
			return offerModel != null//found
			       && offerModel.userData != null//have user data
			       && offerModel.userData.IsAvailable//offer can be show
			       && offerModel.userData.TimerStartedTimestamp == 0//but need to wait until client decision to earn or not
			       && offerModel.AreAllPricesLoaded//prices available
				   && IsInternetAvailable;
		}

		public override void Execute()
		{
			// Captured in a local so the popup callback sets up the popup with the offer that was
			// current when the popup was requested.
			var offerModelCopy = this.OfferModel;
			Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.OpenPopup(offerModelCopy.popupName,
				delegate(Popup popup)
				{
					(popup as SpecialOfferPopup).Setup(offerModelCopy);
				}
			);
		}
	}
}

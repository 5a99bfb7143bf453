/*
 * Shows or hides a button for one named special offer, and opens that offer's popup when it is
 * clicked. Awake looks up the offer; if it is missing, Awake hides the object and subscribes to
 * nothing. Otherwise Awake subscribes to app resume, offer timer start, product purchase and timer
 * timeout, and each of these re-runs InitButton; OnDestroy removes the subscriptions. InitButton
 * shows the button only while the offer is available and its timer has been marked started.
 * Showing also restarts the countdown from the remaining time and re-lays out the parent grid.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using UnityEngine;

namespace Sales
{
	public class SpecialOfferButton : MonoBehaviour
	{
		public string offerName;
		public NGUITimerView timerView;
		public UIGrid gridContainer;
		/// <summary>
		/// Default popup path, which can be changed in the Inspector.
		/// </summary>
		public string noInternetPopupName = "SyncPopups/NoInternetPopup/pc_NoInternetPopup";

		private SpecialOfferModel offerModel;

		//----------------------------------------------------------------

		private bool CanButtonBeShown
		{
			get
			{
				// Requires a stored timer start, so an offer that is available but whose timer was
				// never marked started stays hidden.
				return offerModel != null &&
				       offerModel.userData.IsAvailable &&
				       offerModel.userData.TimerStartedTimestamp > 0;
			}
		}

		private bool IsInternetAvailable
		{
			get
			{
				var instance = Singleton<InternetReachabilityVerifier>.Instance;
				// Only the NetVerified status counts as online; every other status is treated as
				// no connection.
				return instance != null && instance.status == InternetReachabilityVerifier.Status.NetVerified;
			}
		}

		//----------------------------------------------------------------

		public void OnButtonClick()
		{
			if (offerModel == null)
				return;

			// Opens the no-internet popup when the network is not verified or when any offer price
			// has not loaded, so the offer popup never opens without prices.
			if (!IsInternetAvailable || !offerModel.AreAllPricesLoaded)
			{
				Singleton<PopupManager>.Instance.OpenPopup(noInternetPopupName);
				return;
			}

			var popupManager = Singleton<PopupManager>.Instance;
			if (popupManager == null)
				return;

			// OnPopupOpened passes this button's offer model to the opened popup.
			popupManager.OpenPopup(offerModel.popupName, OnPopupOpened);
		}

		//----------------------------------------------------------------

		public void InitButton()
		{
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// calls from outside on a destroyed button return here.
			if (this == null || gameObject == null)
				return;

			if (CanButtonBeShown)
			{
				EnableButton();
			}
			else
			{
				DisableButton();
			}
		}

		//----------------------------------------------------------------

		private void OnPopupOpened(Popup popup)
		{
			var offerPopup = popup as SpecialOfferPopup;
			if (offerPopup == null)
			{
				DebugConsole.Log(popup.name + " is not SpecialOfferPopup", LogType.Error);
				return;
			}

			offerPopup.Setup(offerModel);
		}

		private void EnableButton()
		{
			gameObject.SetActive(true);
			// StartTimer begins counting from RemainingTime, so each time the button is shown the
			// countdown is recomputed from the stored start time.
			offerModel.userData.StartTimer();

			// The grid is re-laid out after a change in active state so that sibling buttons close
			// up or make room.
			if (gridContainer != null)
				gridContainer.Reposition();
		}

		private void DisableButton()
		{
			gameObject.SetActive(false);

			if (gridContainer != null)
				gridContainer.Reposition();
		}

		private void Awake()
		{
			var specialOfferManager = ComponentProvider.GetProviderComponent(typeof(SpecialOfferManager)) as SpecialOfferManager;
			offerModel = specialOfferManager.GetSpecialOffer(offerName);

			if (offerModel == null)
			{
				// With no offer the button hides and subscribes to nothing; a later InitButton
				// call still hides it, because CanButtonBeShown is false.
				gameObject.SetActive(false);
				return;
			}

			var appStateListener = ComponentProvider.GetProviderComponent(typeof(AppStateListener)) as AppStateListener;
			appStateListener.onApplicationPauseEvent += OnApplicationPaused;

			offerModel.userData.OfferTimerStarted += OnOfferTimerStarted;
			offerModel.userData.ProductBought += OnOfferProductBought;
			offerModel.userData.timer.TimeOutEvent += OnOfferTimeout;

			// The timer view is bound to the same timer that EnableButton starts and that the
			// resetter stops.
			timerView.Init(offerModel.userData.timer);
			InitButton();
		}

		private void OnApplicationPaused(bool isPause)
		{
			// Visibility is re-checked only when the app resumes, because time-based availability
			// may have changed while it was paused.
			if (isPause)
				return;

			InitButton();
		}

		private void OnOfferTimerStarted(SpecialOfferUserData offerUserData)
		{
			InitButton();
		}

		private void OnOfferProductBought(SpecialOfferUserData offerUserData, int productIndex)
		{
			InitButton();
		}

		private void OnOfferTimeout(Assets.modules.utils.timer.ITimer timer)
		{
			InitButton();
		}

		private void OnDestroy()
		{
			// The listener is fetched again and null-checked, because Awake may have returned
			// before subscribing.
			var appStateListener = ComponentProvider.GetProviderComponent(typeof(AppStateListener)) as AppStateListener;
			if (appStateListener != null)
			{
				appStateListener.onApplicationPauseEvent -= OnApplicationPaused;
			}

			if (offerModel != null && offerModel.userData != null)
			{
				offerModel.userData.OfferTimerStarted -= OnOfferTimerStarted;
				offerModel.userData.ProductBought -= OnOfferProductBought;

				if (offerModel.userData.timer != null)
				{
					offerModel.userData.timer.TimeOutEvent -= OnOfferTimeout;
				}
			}
		}
	}
}

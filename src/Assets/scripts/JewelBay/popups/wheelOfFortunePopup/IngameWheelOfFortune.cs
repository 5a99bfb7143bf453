/*
 * Extends the base wheel with a rewarded-ad spin, a one-shot free spin and a live gold balance
 * label. An ad spin starts only after the ad provider reports a finished view. Each finished view
 * raises a PlayerPrefs counter and stores a timestamp. Once the configured number of views is
 * used, the ad button stays inactive until the cooldown has passed, and a timer re-checks it when
 * the cooldown ends. Free, ad and gold spins all go through StartWheel, which here skips
 * notification registration. Prizes are granted after a one-second delay while the blocker and
 * buttons stay off.
 */
using UnityEngine;
using System.Collections;
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.Controls;
using Assets.scripts.JewelBay.popups.wheelOfFortunePopup.Controls;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using GEM;
using Assets.modules.utils;
using BillingModule;
using UnityEngine.Analytics;
using Assets.scripts.inGame.InGameCycleController;
using UnityUtils.GameEventModule;
using System;
using UniversalAnalytics;

namespace Assets.scripts.JewelBay.popups.wheelOfFortunePopup
{
	public class IngameWheelOfFortune : WheelOfFortune
	{

		[Header("Ingame wheel of fortune fields")]
		public UILabel _userCurrencyLabel;

		public SimpleTimerHM _adsTimer;
		public UIButton _adsActiveButton;
		public UIButton _adsInactiveButton;

		/// <summary>
		/// PlayerPrefs key holding the Unix time in seconds of the last finished ad; the cooldown
		/// is measured from this value.
		/// </summary>
		public string _adsTimePlayerPrefsKey = "adsIngameFortuneLastTime";
		/// <summary>
		/// PlayerPrefs key counting finished ads since the last reset; AdsShowsAvailable sets it
		/// back to 0 once the cooldown has passed.
		/// </summary>
		public string _adsShowsCountPlayerPrefsKey = "adsIngameFortuneCount";
		public int _adsCooldownH = 8;
		public int _adsMaxShowsBeforeCooldown = 2;

		/// <summary>
		/// Set only by OnFreeSpinWin and cleared when the free button is used, so a free spin won
		/// on the wheel can be used once. CheckFreeSpin shows the free button from this flag
		/// instead of from the wheelSpin resource.
		/// </summary>
		protected bool _isLastRewardFreeSpin = false;

		/// <summary>
		/// Marks the current spin as paid for by an ad, so SendPrizeEvent reports it with a
		/// different itemId; it is cleared after that event or after a bought spin.
		/// </summary>
		protected bool _isThisSpinAds = false;

		protected IAdvertisementProvider advertisementProvider;

		protected ResourceUserData _userCurrencyResource;

		public virtual void OnFreeButtonClick()
		{
			// Cleared before StartWheel so that, once the spin ends, the buttons show the pay
			// button again unless another free spin is won.
			_isLastRewardFreeSpin = false;
			StartWheel();

			BaseInGameCycleController  inGameCrycleController = 
				(BaseInGameCycleController) SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
			inGameCrycleController.EventsTracker.SendWheelSpinEvent("Free");
		}

		public virtual void OnAdsButtonClick()
		{
			// The spin starts later in AdsResultCallback, and only on a finished ad; the analytics
			// event below is sent at click time whatever the ad result.
			advertisementProvider.ShowRewardedAds(AdsResultCallback);


			BaseInGameCycleController  inGameCrycleController = 
				(BaseInGameCycleController) SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
			inGameCrycleController.EventsTracker.SendWheelSpinEvent("Ad");
		}

		/// <summary>
		/// Runs the same steps as the base StartWheel but does not register the free-spin push
		/// notification.
		/// </summary>
		public override void StartWheel()
		{
			SwitchButtons(false);
			_rewardView.HideAllRewards();
			_rewardView.HideIntroMessage();
			blocker.SetActive(true);
			_wheelControl.Rotate();
		}

		protected override void Start()
		{
			//opportunity for inject
			advertisementProvider = UnityAdsProvider.GetInstance();
			_isLastRewardFreeSpin = false;
			_isThisSpinAds = false;
			// base.Start calls SwitchButtons(true), which here reaches CheckAdsButtons, so the ad
			// provider must already be set. The free-spin flag must also already be false, so the
			// pay button shows first.
			base.Start();
			if(_userCurrencyLabel != null)
			{
				_userCurrencyResource = ((CommonGEModelManager)_geManager.getModelManager()).GoldResource.ResourceUserData;
				_userCurrencyResource.ValueChangedEvent += UpdateUserCurrencyView;
				// Fills the label once now; later updates come from ValueChangedEvent, and the
				// old-value argument is ignored.
				UpdateUserCurrencyView(0);
			}
		}

		protected virtual void UpdateUserCurrencyView(int oldValue)
		{
			_userCurrencyLabel.text = _userCurrencyResource.Value.ToString();
		}

		protected virtual void AdsResultCallback(AdsResult adsResult)
		{
			switch(adsResult)
			{
			case AdsResult.Failed:
				OnAdsFailed();
				break;

			case AdsResult.Finished:
				OnAdsFinished();
				break;

			case AdsResult.Skipped:
				OnAdsSkipped();
				break;
			}
		}

		protected virtual void OnAdsFinished()
		{
			// GetInt yields 0 for a missing key, so the first finished ad stores 1. The timestamp
			// written next restarts the cooldown clock from this view.
			PlayerPrefs.SetInt(_adsShowsCountPlayerPrefsKey, PlayerPrefs.GetInt(_adsShowsCountPlayerPrefsKey)+ 1);
			PlayerPrefs.SetInt(_adsTimePlayerPrefsKey, TimeUtils.GetUnixTimeStamp());
			_isThisSpinAds = true;
			StartWheel();
		}

		protected virtual void OnAdsFailed()
		{
			DebugConsole.Log("Ads failed", LogType.Log, true);
		}

		protected virtual void OnAdsSkipped()
		{
			DebugConsole.Log("Ads skipped", LogType.Log, true);
		}

		protected override void CheckFreeSpin()
		{
			_freeSpinButton.gameObject.SetActive(_isLastRewardFreeSpin);
			_paySpinButton.gameObject.SetActive(!_isLastRewardFreeSpin);
		}

		protected override void OnSpinPurchaseComplete(BaseProductController controller)
		{
			BaseInGameCycleController  inGameCrycleController = 
				(BaseInGameCycleController) SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController));
			inGameCrycleController.EventsTracker.SendWheelSpinEvent(GameAnalyticsConstants.ConvertResourceName("gold"));

			SendSpinBoughtEvent(controller);
			// Unlike the base, the wheel starts without checking the wheelSpin resource.
			StartWheel();
		}

		protected override void OnSpinCompleted(int reward)
		{
			base.OnSpinCompleted(reward);
		}

		protected override void OnWin(int reward)
		{
			base.OnWin(reward);
		}

		/// <summary>
		/// Left empty, so a spin here does not consume the wheelSpin resource and no spin sink
		/// event is sent, because the base sends that event only from ApplySpinModification.
		/// </summary>
		protected override void ApplySpinModification()
		{
			//we need only one value, forget G.M.
		}

		protected override void OnFreeSpinWin()
		{
			_isLastRewardFreeSpin = true;
			// The message uses the fixed entry at index 2, whatever index the spin landed on, so
			// _wheelRewards needs at least three entries; no reward is granted here.
			_rewardView.ShowWinMessage(_wheelRewards[2]);
			SwitchButtons(true);
		}

		protected virtual void CheckAdsButtons()
		{
			// The ad button is live when an ad is ready or already showing, and at least one view
			// is left in the current window.
			bool isActive = (
					(advertisementProvider.IsRewardedAdsReady() || advertisementProvider.IsShowing)
					&& AdsShowsAvailable() > 0);
			_adsActiveButton.gameObject.SetActive(isActive);
			_adsInactiveButton.gameObject.SetActive(!isActive);

			// A cooldown timer starts only when the view limit, not ad readiness, blocks the
			// button. The IsActive check keeps repeated calls from restarting the timer or
			// subscribing OnTimeOut twice. Example: an 8 h cooldown is 28800 s; a last ad 10800 s
			// ago gives an 18000 s timer.
			if(!isActive && AdsShowsAvailable() <= 0 && _adsTimer != null && !_adsTimer.IsActive)
			{
				_adsTimer.StartTimer(_adsCooldownH*3600 - GetDTimeFromLastUsage());
				_adsTimer.TimerTimedOut += OnTimeOut;
			}
		}

		protected virtual int AdsShowsAvailable()
		{
			// Without both keys no ad has been finished yet, so the full allowance is returned.
			if(!PlayerPrefs.HasKey(_adsShowsCountPlayerPrefsKey)
				|| !PlayerPrefs.HasKey(_adsTimePlayerPrefsKey))		
			{
				return _adsMaxShowsBeforeCooldown;
			}

			// With a max of 2 and a stored count of 1, one view is left.
			int adsLeft = _adsMaxShowsBeforeCooldown - PlayerPrefs.GetInt(_adsShowsCountPlayerPrefsKey);

			if(adsLeft > 0)
			{
				return adsLeft;
			}

			int dTime = GetDTimeFromLastUsage();
			// Uses whole hours: 28799 s gives 7, still under an 8 h cooldown, while 28800 s gives
			// 8 and ends it, which matches the seconds-based timer.
			int dHours = dTime/3600;
			if(dHours < _adsCooldownH)
			{
				return 0;
			}
			// This check has a side effect: writing 0 here means later calls see the full
			// allowance until new ads are finished.
			PlayerPrefs.SetInt(_adsShowsCountPlayerPrefsKey, 0);
			return _adsMaxShowsBeforeCooldown;
		}

		protected virtual int GetDTimeFromLastUsage()
		{
			int currentTimeS = TimeUtils.GetUnixTimeStamp();
			int lastTimeS = PlayerPrefs.GetInt(_adsTimePlayerPrefsKey);
			int dTime = currentTimeS - lastTimeS;
			// A negative gap means the clock is behind the stored time. The stored time is then
			// reset to now and 0 is returned, so the cooldown restarts from the current moment.
			if(dTime < 0)
			{
				DebugConsole.Log("sup time traveller", LogType.Log, true);
				PlayerPrefs.SetInt(_adsTimePlayerPrefsKey, currentTimeS);
				return 0;
			}
			return dTime;
		}

		protected override void ApplyRewardByModification(ProductModel rewardProduct)
		{
			// Called from base OnSpinCompleted right after it re-enabled the buttons. They are
			// disabled again for the one-second delay before the reward is actually applied.
			blocker.SetActive(true);
			SwitchButtons(false);
			StartCoroutine(WaitForModification(rewardProduct));
		}

		IEnumerator WaitForModification(ProductModel rewardProduct)
		{
			// The win message from OnWin stays on screen during this wait; the prize event and the
			// modifications run only afterwards.
			yield return new WaitForSeconds(1);
			base.ApplyRewardByModification(rewardProduct);
			blocker.SetActive(false);
			SwitchButtons(true);
		}

		protected override void ApplyRewardByController(ProductModel rewardProduct)
		{
			// Uses the same one-second delay as the modification path, but the reward goes through
			// the product controller purchase.
			blocker.SetActive(true);
			SwitchButtons(false);
			StartCoroutine(WaitForBuy(rewardProduct));
		}

		IEnumerator WaitForBuy(ProductModel rewardProduct)
		{
			yield return new WaitForSeconds(1);
			base.ApplyRewardByController(rewardProduct);
			blocker.SetActive(false);
			SwitchButtons(true);
		}

		protected virtual void OnTimeOut(SimpleTimerHM t)
		{
			// Unsubscribes first, so the next CheckAdsButtons can subscribe again when it restarts
			// the timer without doubling the handler.
			_adsTimer.TimerTimedOut -= OnTimeOut;
			CheckAdsButtons();
		}

		protected virtual void SwitchAdsButtons(bool isActive)
		{
			//if we have no ads on callback or ads used up, we set it unenable
			CheckAdsButtons();
			// CheckAdsButtons has just chosen which ad button is visible. Only the visible active
			// one gets the enabled state, so during a spin it is greyed out rather than swapped.
			if(_adsActiveButton.gameObject.activeSelf)
			{
				_adsActiveButton.isEnabled = isActive;
			}
		}

		protected override void SwitchButtons(bool isActive)
		{
			base.SwitchButtons(isActive);
			SwitchAdsButtons(isActive);
		}

		protected override void OnDestroy()
		{
			// Unsubscribes and stops a running cooldown timer so that it no longer calls OnTimeOut
			// on this popup.
			if(_adsTimer != null)
			{
				_adsTimer.TimerTimedOut -= OnTimeOut;
				if(_adsTimer.IsActive)
				{
					_adsTimer.StopTimer();
				}
			}

			// The currency handler was subscribed in Start only when the label exists, so the same
			// check guards its removal.
			if(_userCurrencyLabel != null)
			{
				_userCurrencyResource.ValueChangedEvent -= UpdateUserCurrencyView;
			}

			base.OnDestroy();
		}

		protected override void SendSpinModificationEvent(int spins)
		{
			//leave abstraction layer empty
		}

		protected override void SendPrizeEvent(ProductModel rewardProduct)
		{
			GameEventManager  provider = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			GameEventsArgs gea = new GameEventsArgs(null);
			gea.SetArg("Type", "ResourceEvent");
			gea.SetArg("productName", rewardProduct.Name);
			gea.SetArg("trackPriceLess", true);
			gea.SetArg("isRealCurency", false);
			gea.SetArg("itemType", "drumLost");
			// itemType differs from the base. itemId separates ad-paid spins from others, and the
			// flag is cleared right after.
			gea.SetArg("itemId", _isThisSpinAds ? "videoAdReward" : "drumPrize");
			provider.Notify(provider.RegisterGameEvent("fortuneReward"),
				gea, false);

			_isThisSpinAds = false;
		}

		/// <summary>
		/// Reports a gold-bought spin under the same fortuneSpin event name that the base uses for
		/// spin sinks, and clears the ad flag.
		/// </summary>
		protected void SendSpinBoughtEvent(BillingModule.BaseProductController productController)
		{
			GameEventManager  provider = (GameEventManager) ComponentProvider.GetProviderComponent(typeof(GameEventManager));
			GameEventsArgs gea = new GameEventsArgs(null);
			gea.SetArg("Type", "ResourceEvent");
			gea.SetArg("productName", productController.Product.ProductName);
			gea.SetArg("trackEmpty", true);
			gea.SetArg("isRealCurency", false);
			gea.SetArg("itemType", "drumLost");
			provider.Notify(provider.RegisterGameEvent("fortuneSpin"),
				gea, false);

			_isThisSpinAds = false;
		}
	}
}

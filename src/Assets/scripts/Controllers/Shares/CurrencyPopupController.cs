/*
 * Opens the coins and golds shop popups, chooses which popup prefab to show, and reports shop-open
 * attempts through game events. Popup names have defaults that the Init overloads can replace, and
 * a non-empty universal shop name takes precedence for both shops. Start waits for the user
 * profile controller, then derives BonusFinishTime from the install date so the golds shop can
 * show its sale variant during the first days. Opening golds first checks that the billing
 * provider is initialized, and falls back to a message popup otherwise.
 */
using System;
using Assets.modules.utils;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Modules.utils;
using Assets.scripts.Controllers.UserProfileControllers;
using BillingModule;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace Assets.scripts.Controllers.Shares {
    public class CurrencyPopupController : Singleton<CurrencyPopupController> {
        /// <summary>
        /// Event names and argument keys that other code uses to subscribe to these notifications.
        /// </summary>
        public static class Events {
            public static class ShopNotOpened {
                public const string name = "CurrencyPopupController.shopNotOpened";

                public static class Args {
                    public const string reason = "reason";
                }
            }

            public static class TryOpenShop {
                public const string name = "CurrencyPopupController.tryOpenShop";
            }
        }

        /// <summary>
        /// Stays at its default until the profile is loaded, which makes BonusTimeLeft negative and
        /// selects the regular golds popup.
        /// </summary>
        public DateTime BonusFinishTime { get; protected set; }

        private const string _isShownRefsName = "3DaysShareShown";
        private PopupManager _popupManager;
        private IUserProfileController _profileController;

        private string _noViralCoinsPopup = "BuyCoins/jb_BuyCoinsPopupShort";
        private string _goldsPopup = "BuyGolds/jb_BuyGoldsPopup";
        private string _goldsBonusPopup = "BuyGolds/jb_BuyGoldsPopupSale";
        private string universalShopPopup = string.Empty;
        private string noInternetPopup = "MessagePopup/pc_MessagePopup";
        /// <summary>
        /// Length of the sale window, in days after app install.
        /// </summary>
        [SerializeField]
        private int _bonusDayCount = 3;
        protected GameEventManager _eventManager;

        /// <summary>
        /// Looked up from ComponentProvider on first use and cached afterwards.
        /// </summary>
        public GameEventManager eventManager {
            get {
                if (_eventManager == null) {
                    _eventManager = (GameEventManager) ComponentProvider
                        .GetProviderComponent(typeof(GameEventManager));
                }

                return _eventManager;
            }
        }

        public TimeSpan BonusTimeLeft {
            get {
                TimeSpan bonusTimeLeft = BonusFinishTime.Subtract(DateTime.UtcNow);
                return bonusTimeLeft;
            }
        }

        /// <summary>
        /// Sets only the universal shop name and leaves the other popup names as they are.
        /// </summary>
        public void Init(string universalShopPopup) {
            this.universalShopPopup = universalShopPopup;
        }
        
        /// <summary>
        /// Null or empty arguments keep the current name, so callers can override just some of the
        /// popups.
        /// </summary>
        public void Init(string goldsPopup, string goldsBonusPopup, string coinsPopup,
            string universalShopPopup = null) {
            if (!string.IsNullOrEmpty(goldsPopup)) {
                _goldsPopup = goldsPopup;
            }

            if (!string.IsNullOrEmpty(goldsBonusPopup)) {
                _goldsBonusPopup = goldsBonusPopup;
            }

            if (!string.IsNullOrEmpty(coinsPopup)) {
                _noViralCoinsPopup = coinsPopup;
            }

            if (!string.IsNullOrEmpty(universalShopPopup)) {
                this.universalShopPopup = universalShopPopup;
            }
        }


        /// <summary>
        /// Opens without a billing check. The setup callback starts tracking with the analytics
        /// context and points a universal shop at the coins tab before the caller's openPopupAction
        /// runs.
        /// </summary>
        public void OpenCoinsPopup(Action<Popup> openPopupAction = null, Action<Popup> hidePopupAction = null,
            Action<string> popupAbortAction = null, string analyticsContext = null) {
            string coinsPopup = GetActiveCoinsPopupName();
            _popupManager.OpenPopup(coinsPopup, x => {
                if (x is ITrackableShopPopup) {
                    (x as ITrackableShopPopup).InitShopTracking(analyticsContext);
                }

                if (x is IUniversalShopPopup) {
                    (x as IUniversalShopPopup).SetStartingShopContext(ShopContext.coins);
                }
                
                if (openPopupAction != null) {
                    openPopupAction.Invoke(x);
                }
            }, hidePopupAction, popupAbortAction);
        }

        /// <summary>
        /// TryOpenShop is sent on every call, before the billing check. When the provider isn't
        /// initialized, ShopNotOpened carries the provider's initialization result as its reason
        /// and the message popup opens instead; none of the caller's three callbacks are passed in
        /// that branch.
        /// </summary>
        public void OpenGoldsPopup(Action<Popup> openPopupAction = null, Action<Popup> hidePopupAction = null,
            Action<string> popupAbortAction = null, string analyticsContext=null) {
            string goldsPopup = GetActiveGoldsPopupName();
            GameEventsArgs openShopEvent = new GameEventsArgs();
            eventManager.Notify(Events.TryOpenShop.name, openShopEvent);
            BillingManager billingManager = (BillingManager) ComponentProvider.GetProviderComponent(typeof(BillingManager));
            if (billingManager.IsInitializeProvider()) {
                _popupManager.OpenPopup(goldsPopup, x => {
                    if (x is ITrackableShopPopup) {
                        (x as ITrackableShopPopup).InitShopTracking(analyticsContext);
                    }

                    if (x is IUniversalShopPopup) {
                        (x as IUniversalShopPopup).SetStartingShopContext(ShopContext.golds);
                    }

                    if (openPopupAction != null) {
                        openPopupAction.Invoke(x);
                    }
                }, hidePopupAction, popupAbortAction, analyticsContext);
            }
            else {
                GameEventsArgs abortEventArgs = new GameEventsArgs();
                abortEventArgs.SetArg(Events.ShopNotOpened.Args.reason, billingManager.ProviderInitializationResult());
                eventManager.Notify(Events.ShopNotOpened.name, abortEventArgs);
                _popupManager.OpenPopup(noInternetPopup);
            }
        }

        private void OnDestoy() {
            _profileController.DataUpdated -= OnUserProfileDataUpdated;
        }

        private string GetActiveCoinsPopupName() {
            if (!string.IsNullOrEmpty(universalShopPopup)) {
                return universalShopPopup;
            }

            return _noViralCoinsPopup;
        }

        /// <summary>
        /// Checks the universal shop first, then the sale popup while bonus time remains, then the
        /// regular popup. For example, an install at noon on day 0 with the default 3 days gives a
        /// finish time of noon on day 3, so the sale popup is chosen until then.
        /// </summary>
        private string GetActiveGoldsPopupName() {
            if (!string.IsNullOrEmpty(universalShopPopup)) {
                return universalShopPopup;
            }

            if (BonusTimeLeft.TotalSeconds > 0) {
                return _goldsBonusPopup;
            }

            return _goldsPopup;
        }

        /// <summary>
        /// Until UserProfileController.Instance exists, Start schedules itself again 0.1 seconds
        /// later and returns without setting anything up.
        /// </summary>
        private void Start() {
            _popupManager = Singleton<PopupManager>.Instance;
            _profileController = UserProfileController.Instance;
            if (_profileController == null) {
                CoroutineRunner.Instance.DelayedCall(Start, 0.1f);
                return;
            }

            // An already initialized profile is read at once; otherwise the handler waits for
            // DataUpdated.
            if (_profileController.IsInitialized) {
                OnUserProfileDataUpdated(_profileController);
            }
            else {
                _profileController.DataUpdated += OnUserProfileDataUpdated;
            }
        }

        /// <summary>
        /// Unsubscribes itself first so the finish time is computed once. Removing a handler that
        /// was never added, as in the direct call from Start, is harmless for a C# event.
        /// </summary>
        private void OnUserProfileDataUpdated(IUserProfileController profileController) {
            _profileController.DataUpdated -= OnUserProfileDataUpdated;
            BonusFinishTime = _profileController.UserProfile.AppInstallDate.AddDays(_bonusDayCount);
        }
    }
}

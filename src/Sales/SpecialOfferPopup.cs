/*
 * A popup for a special offer. Setup binds an optional timer view to the offer's timer, closes the
 * popup when that timer times out, and initializes every product view so that a bought product is
 * marked in the offer's user data by its index. An offer that is not available is closed through a
 * delayed call, with no binding done. A hide while the timer is inactive and has no start
 * timestamp marks the timer as started, and OnDestroy removes the event subscriptions.
 */
using Assets.modules.utils.timer;
using Assets.Modules.PopupManager;
using Assets.Modules.utils;

namespace Sales
{
    public class SpecialOfferPopup : BaseNGUIPopup
    {
        public NGUITimerView timerView;
        public SpecialOfferImage offerImage;
        public SpecialOfferProductView[] productViews;

        private SpecialOfferModel offerModel;
        
        public void Setup(SpecialOfferModel offerModel)
        {
            this.offerModel = offerModel;
            
            if (!offerModel.userData.IsAvailable)
            {
                // Returns before any subscription, so the removals in OnDestroy are no-ops for
                // this popup.
                CoroutineRunner.Instance.DelayedCall(() => { ClosePopup(false); }, 1);
                return;
            }
            
            if (timerView != null)
            {
                if (offerModel.userData.timer.IsActive)
                {
                    timerView.Init(offerModel.userData.timer);
                }
                else
                {
                    // The timer view is hidden when the timer is not active at setup time.
                    timerView.gameObject.SetActive(false);
                }
            }

            offerModel.userData.timer.TimeOutEvent += OnOfferTimeout;

            for (int i = 0; i < productViews.Length; i++)
            {
                productViews[i].Init(offerModel);
                productViews[i].ProductBought += OnProductBought;
            }

            if (offerImage != null)
            {
                offerImage.Init();
            }
        }
        
        protected override void onHide(PopupState prevState, bool isSilent)
        {
            // Only a hide with the timer inactive and TimerStartedTimestamp still at 0 calls
            // MarkTimerAsStarted. Once a start timestamp is recorded, later hides skip it.
            if (!offerModel.userData.timer.IsActive && offerModel.userData.TimerStartedTimestamp == 0)
            {
                offerModel.userData.MarkTimerAsStarted();
            }
            
            base.onHide(prevState, isSilent);
        }

        protected override void OnDestroy()
        {
            for (int i = 0; i < productViews.Length; i++)
            {
                if (productViews[i] != null)
                {
                    productViews[i].ProductBought -= OnProductBought;
                }
            }

            // These null checks cover a popup that is destroyed before Setup has assigned
            // offerModel.
            if (offerModel != null && offerModel.userData != null && offerModel.userData.timer != null)
            {
                offerModel.userData.timer.TimeOutEvent -= OnOfferTimeout;
            }
            
            base.OnDestroy();
        }

        private void OnProductBought(SpecialOfferProductView offerView)
        {
            // The view's productIndex identifies which product of the offer the user data marks as
            // bought.
            offerModel.userData.MarkProductAsBought(offerView.productIndex);
        }

        private void OnOfferTimeout(ITimer timer)
        {
            ClosePopup(false);
        }
    }
}

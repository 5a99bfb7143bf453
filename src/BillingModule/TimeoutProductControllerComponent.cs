/*
 * Aborts a purchase that takes too long. When purchasing begins, a fresh NotMonoBehaviourTimer
 * counts down times seconds, and on timeout the owning controller's AbortPurchase is called.
 * Cancel, completion or failure stop the timer and drop it along with its TimeOutEvent
 * subscription.
 */
using UnityEngine;
using Assets.modules.utils.timer;

namespace BillingModule
{
    [AddComponentMenu("ProductController/Component/Timeout")]
    public class TimeoutProductControllerComponent : ProductControllerComponent
    {
        [SerializeField]
        private float times;

        private ITimer timer;
        private float toTimeout;

        protected override void PurchasingBegan(BaseProductController sender)
        {
            base.PurchasingBegan(sender);

            InitTimer();
            RunTimer();
        }

        protected override void PurchasingCanceled(BaseProductController sender)
        {
            base.PurchasingCanceled(sender);

            if (timer != null)
            {
                StopTimer();
                DeinitTimer();
            }
        }

        protected override void PurchasingCompleted(BaseProductController sender)
        {
            base.PurchasingCompleted(sender);

            if (timer != null)
            {
                StopTimer();
                DeinitTimer();
            }
        }

        protected override void PurchasingFailed(BaseProductController sender)
        {
            base.PurchasingFailed(sender);

            if (timer != null)
            {
                StopTimer();
                DeinitTimer();
            }
        }

        /// <summary>
        /// Any earlier timer is stopped and unsubscribed before a new one is made, so it no longer
        /// reaches OnTimeout; toTimeout is reset to the full times value each time.
        /// </summary>
        protected void InitTimer()
        {
            if (timer != null)
            {
                if(timer.IsActive)
                    StopTimer();
                DeinitTimer();
            }
            timer = new NotMonoBehaviourTimer();
            timer.TimeOutEvent += OnTimeout;
            toTimeout = times;
        }

        protected void DeinitTimer()
        {
            if (timer == null)
                return;
            timer.TimeOutEvent -= OnTimeout;
            timer = null;
        }

        protected void RunTimer()
        {
            // BeginCount raises values below one second to one, so times 0 waits a full second.
            timer.BeginCount(toTimeout);
        }

        protected void StopTimer()
        {
            if(timer == null)
                return;
            // The remaining seconds are saved in toTimeout before the count ends, but InitTimer
            // overwrites them with times before the next run.
            toTimeout = timer.TimeToStop;
            timer.EndCount();
        }

        protected void OnTimeout(ITimer sender)
        {
            if(productController != null)
                productController.AbortPurchase();
        }
    }
}

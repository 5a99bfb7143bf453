/*
 * Shows one takeable life entry in an NGUI quest log for each unit of the "collectableLife"
 * resource. Taking an entry flies its reward, hides the entry and locks the log. When the flight
 * ends, the product controller's purchase starts. When the hidden entries are gone, the log
 * collapses. TryFinishAnimations unlocks the log only when hiding, flight and collapse are all
 * done, and closes the popup if lives are then at max. When the bonus timer fires, all remaining
 * entries are hidden through the same counters.
 */
using Assets.modules.utils.timer;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using BillingModule;
using Bonuses;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PixelCrushers.DialogueSystem.NGUI {

    public class CollectableLifesQuestLogController : MonoBehaviour {

        public NGUIQuestLogWindowExtended questLog;
        public LifeQuestTemplate template;

        public BaseProductController productController;

        public string hideTrigger = "QT_Done";

        [NonSerialized]
        public List<LifeQuestTemplate> currentTemplates = new List<LifeQuestTemplate>();

        /// <summary>
        /// Starts true so the first take is allowed; HideTemplate clears it and the CollapseQuests
        /// callback sets it back.
        /// </summary>
        private bool isQuestLogCollapsed = true;
        /// <summary>
        /// Hidden entries to wait for before collapsing the log; templatesDisappeared counts those
        /// that have already disappeared.
        /// </summary>
        private int templatesToWait;
        private int templatesDisappeared;

        private FlyingRewardAnimation currentRewardAnimation;

        private AbstractGEManager GEManager {
            get { return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager; }
        }

        private AbstractGEModelManager ModelManager {
            get {
                var geManager = GEManager;
                return geManager != null ? geManager.getModelManager() : null;
            }
        }

        private bool IsLifeAtMax {
            get {
                var modelManager = ModelManager;
                if (modelManager == null) return false;

                var resourceModel = modelManager.getModelByName(typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel), "life") as Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;
                ResourceUserData resourceUserData = resourceModel.ResourceUserData;

                // Example: a life value of 5 with IncrementalMaxValue 5 counts as at max, so
                // taking is refused.
                return resourceUserData.Value >= resourceUserData.IncrementalMaxValue;
            }
        }

        private BonusRefresher BonusRefresher {
            get {
                return ComponentProvider.GetProviderComponent(typeof(BonusRefresher)) as BonusRefresher;
            }
        }

        private bool AreTemplatesAnimationsCompleted {
            get { return templatesDisappeared == templatesToWait; }
        }

        private bool IsRewardAnimationCompleted {
            get { return currentRewardAnimation == null || !currentRewardAnimation.IsActive; }
        }

        private bool AreAllAnimationsCompleted {
            get { return AreTemplatesAnimationsCompleted && IsRewardAnimationCompleted && isQuestLogCollapsed; }
        }



        public void AddCollectableLifes() {
            var modelManager = ModelManager;
            var refresher = BonusRefresher;
            if (modelManager == null || refresher == null) return;

            // This subscription is removed in OnDestroy.
            refresher.RefreshEvent += OnBonusTimeOut;
            var _collectablLife = modelManager.getModelByName(typeof(Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel), "collectableLife") as Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models.ResourceModel;
            // The count is read once; a value of 3 creates three entries, all showing the
            // refresher's timer.
            for (int i = 0, count = _collectablLife.ResourceUserData.Value; i < count; i++) {
                CreateLifeQuest(refresher.timer);
            }
        }

        private void CreateLifeQuest(ITimer bonusTimer) {
            GameObject lifeQuestGO = NGUITools.AddChild(questLog.questTable.gameObject, template.gameObject);
            lifeQuestGO.SetActive(true);

            LifeQuestTemplate lifeQuest = lifeQuestGO.GetComponent(typeof(LifeQuestTemplate)) as LifeQuestTemplate;
            lifeQuest.InitLifeQuest(bonusTimer);
            lifeQuest.TakeButtonClicked += OnTakeButtonClicked;
            lifeQuest.TemplateDisappeared += OnTemplateDisappeared;

            // currentTemplates holds only entries that can still be taken; taking an entry or a
            // timeout removes it.
            currentTemplates.Add(lifeQuest);
        }



        private void OnBonusTimeOut() {
            // Keeps entries still waiting to disappear in the total. Example: after a take, toWait
            // is 1 and disappeared is 0; a timeout with 3 entries left gives 1 - 0 + 3 = 4. If
            // that taken entry had already disappeared, it gives 1 - 1 + 3 = 3.
            this.templatesToWait = this.templatesToWait - this.templatesDisappeared + currentTemplates.Count;
            this.templatesDisappeared = 0;

            while (currentTemplates.Count > 0) {
                LifeQuestTemplate lifeQuest = currentTemplates[0];
                currentTemplates.RemoveAt(0);
                lifeQuest.TakeButtonClicked -= OnTakeButtonClicked;

                HideTemplate(lifeQuest);
            }
        }

        private void OnTakeButtonClicked(LifeQuestTemplate lifeQuest) {
            // Clicks are ignored while any hiding, flight or collapse is still running, so rewards
            // never overlap.
            if (!AreAllAnimationsCompleted) return;

            if (IsLifeAtMax) {
                // At max lives the entry stays, and its tweener gives the player feedback.
                lifeQuest.OnLifeAtMax();
                return;
            }

            FlyAndApply(lifeQuest);
        }

        private void FlyAndApply(LifeQuestTemplate lifeQuest) {
            // Unsubscribing first keeps the same entry from being taken twice.
            lifeQuest.TakeButtonClicked -= OnTakeButtonClicked;

            // Only active child reward descriptions fly; the animation destroys them when it ends.
            var targets = lifeQuest.GetComponentsInChildren<FlyingRewardDescriptionComponent>(false);
            currentRewardAnimation = new FlyingRewardAnimation(targets, false);
            currentRewardAnimation.AnimationCompleted += OnRewardAnimationCompleted;
            currentRewardAnimation.Play();

            templatesDisappeared = 0;
            // A take waits for exactly one disappearance: the entry being removed here.
            templatesToWait = 1;
            currentTemplates.Remove(lifeQuest);
            HideTemplate(lifeQuest);

            // The log stays locked until TryFinishAnimations finds every animation complete.
            questLog.Lock();
        }

        private void HideTemplate(LifeQuestTemplate lifeQuest) {
            isQuestLogCollapsed = false;
            lifeQuest.animator.SetTrigger(hideTrigger);
        }



        void OnTemplateDisappeared(LifeQuestTemplate lifeQuest) {
            templatesDisappeared++;
            lifeQuest.TemplateDisappeared -= OnTemplateDisappeared;
            lifeQuest.gameObject.SetActive(false);

            // When the last awaited entry is gone, the log collapses, and OnQuestLogCollapsed then
            // tries to finish.
            if (AreTemplatesAnimationsCompleted) {
                questLog.CollapseQuests(OnQuestLogCollapsed);
            }
        }

        private void OnQuestLogCollapsed() {
            isQuestLogCollapsed = true;
            TryFinishAnimations();
        }

        private void OnRewardAnimationCompleted(FlyingRewardAnimation flyingRewardAnimation) {
            flyingRewardAnimation.AnimationCompleted -= OnRewardAnimationCompleted;

            // The purchase starts only after the flight ends; both outcomes go through
            // OnPurchasingFinished.
            productController.PurchasingCompleted += OnPurchasingCompleted;
            productController.PurchasingFailed += OnPurchasingFailed;
            productController.TryPurchseProduct();
        }

        private void OnPurchasingCompleted(BaseProductController productController) {
            OnPurchasingFinished();
        }

        private void OnPurchasingFailed(BaseProductController productController) {
            DebugConsole.Log("Failed to purchase");
            OnPurchasingFinished();
        }

        private void OnPurchasingFinished() {
            // Removes both handlers, so later purchases on the shared controller do not call back
            // here.
            productController.PurchasingCompleted -= OnPurchasingCompleted;
            productController.PurchasingFailed -= OnPurchasingFailed;

            TryFinishAnimations();
        }

        private void TryFinishAnimations() {
            // Runs after collapse and after each purchase outcome; only a call made when all three
            // conditions hold unlocks the log.
            if (!AreAllAnimationsCompleted) return;
            questLog.UnLock();

            if (currentRewardAnimation != null) {
                // Clearing the reference makes the max-life check, and the popup close it may
                // trigger, happen once per reward.
                currentRewardAnimation = null;
                if (IsLifeAtMax) {
                    questLog.popup.onCloseButton();
                }
            }
        }

        /// <summary>
        /// Detaches from the refresher and from any running animation so they do not call into a
        /// destroyed component.
        /// </summary>
        void OnDestroy() {
            var refresher = BonusRefresher;
            if (refresher != null) {
                refresher.RefreshEvent -= OnBonusTimeOut;
            }

            if (currentRewardAnimation != null) {
                currentRewardAnimation.AnimationCompleted -= OnRewardAnimationCompleted;
            }
        }
    }
}

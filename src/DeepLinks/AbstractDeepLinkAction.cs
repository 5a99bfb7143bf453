/*
 * Base for an action triggered by a deep link; it wraps subclass work with start and end game
 * events and a completion callback. TryStartAction marks the action as running, announces it and
 * calls the subclass's Execute. The subclass later calls FinishAction, which announces the result
 * and raises ActionCompleted. The GEM, model manager, user data manager and event manager are
 * looked up through ComponentProvider on each access rather than stored.
 */
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using System;
using UnityEngine;
using UnityUtils.GameEventModule;

namespace DeepLinks
{
    public abstract class AbstractDeepLinkAction
    {
        /// <summary>
        /// Raised with the action and its result, at most once per instance.
        /// </summary>
        public event Action<AbstractDeepLinkAction, bool> ActionCompleted;

        public readonly DeepLinkModel deepLinkModel;

        /// <summary>
        /// Set on the first start and never reset, so one instance executes only once.
        /// </summary>
        protected bool isExecuting = false;
        protected bool isFinished = false;

        public AbstractDeepLinkAction(DeepLinkModel deepLinkModel)
        {
            this.deepLinkModel = deepLinkModel;
        }

        protected AbstractGEManager GEM
        {
            get
            {
                return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
            }
        }

        /// <summary>
        /// Null when no AbstractGEManager is registered, and the same holds for UserDataManager
        /// below.
        /// </summary>
        protected AbstractGEModelManager ModelManager
        {
            get
            {
                AbstractGEManager gem = GEM;
                if (gem == null)
                {
                    return null;
                }

                return gem.getModelManager();
            }
        }

        protected AbstractGEUserDataManager UserDataManager
        {
            get
            {
                AbstractGEManager gem = GEM;
                if (gem == null)
                {
                    return null;
                }

                return gem.getUserDataManager();
            }
        }

        protected GameEventManager EventManager
        {
            get
            {
                return ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
            }
        }

        /// <summary>
        /// A second call logs a message and returns false without running Execute again.
        /// </summary>
        public bool TryStartAction()
        {
            if (isExecuting)
            {
                DebugConsole.Log("Action is already started");
                return false;
            }
            isExecuting = true;
            SendActionStartedEvent();
            Execute();
            return true;
        }

        protected abstract void Execute();

        /// <summary>
        /// Only the first call counts: later calls, with either result, send no event and raise
        /// nothing.
        /// </summary>
        protected void FinishAction(bool result)
        {
            if (isFinished)
            {
                return;
            }

            isFinished = true;
            SendActionEndedEvent(result);
            if (ActionCompleted != null)
            {
                ActionCompleted(this, result);
            }
        }
        /// <summary>
        /// Both events are skipped when no GameEventManager is registered; the event name is
        /// registered each time before notifying.
        /// </summary>
        private void SendActionStartedEvent()
        {
            GameEventManager eventManager = EventManager;
            if (eventManager == null)
            {
                return;
            }

            GameEventsArgs eventArgs = new GameEventsArgs();
            eventArgs.SetArg("deepLink", deepLinkModel.FullLink);
            eventArgs.SetArg("modelName", deepLinkModel.Name);
            eventManager.Notify(eventManager.RegisterGameEvent("DeepLink.ActionStarted"), eventArgs);
        }

        private void SendActionEndedEvent(bool result)
        {
            GameEventManager eventManager = EventManager;
            if (eventManager == null)
            {
                return;
            }

            GameEventsArgs eventArgs = new GameEventsArgs();
            eventArgs.SetArg("deepLink", deepLinkModel.FullLink);
            eventArgs.SetArg("modelName", deepLinkModel.Name);
            eventArgs.SetArg("actionResult", result);
            eventManager.Notify(eventManager.RegisterGameEvent("DeepLink.ActionEnded"), eventArgs);
        }
    }
}

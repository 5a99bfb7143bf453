/*
 * Turns links reported by the receivers into stored DeepLinkModel records and runs at most one
 * deep-link action at a time. After Init, each update from the receiver collection makes
 * TryCreateNewModels add a model for every previously unseen encrypted part and publish a received
 * event. Callers look up an unused model by path with GetNotUsedDeepLinkModel and pass it to
 * TryExecuteDeepLinkAction; when the action reports success, the user data's used modification is
 * applied and a used event is sent. The model and user-data managers come from the game-event
 * manager fetched from ComponentProvider on every access.
 */
using Assets.Modules.utils.singletone;
using System.Collections.Generic;
using UnityEngine;
using UnityUtils;
using UnityUtils.GameEventModule;

namespace DeepLinks
{
    public class DeepLinksManager
    {
        /// <summary>
        /// Game event names and argument keys published through GameEventManager; listeners match
        /// on these strings.
        /// </summary>
        public const string DEEP_LINK_RECEIVED_EVENT_NAME = "DeepLink.Received";
        public const string DEEP_LINK_ACTION_STARTED_EVENT_NAME = "DeepLink.ActionStarted";
        public const string DEEP_LINK_ACTION_ENDED_EVENT_NAME = "DeepLink.ActionEnded";
        public const string DEEP_LINK_USED_EVENT_NAME = "DeepLink.Used";

        //EVENT_ARGS
        public const string DEEP_LINK_ARG = "deepLink";
        public const string DEEP_LINK_MODEL_NAME = "modelName";
        public const string RECEIVER_NAME_ARG = "receiverName";
        public const string ACTION_RESULT_ARG = "actionResult";

        public readonly DeepLinkDecryptor decryptor;

        private DeepLinkActionFactory actionFactory;

        private DeepLinkReceiversCollection receiversCollection;

        private AbstractGEManager GEM
        {
            get
            {
                return ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
            }
        }

		private AbstractGEModelManager ModelManager
		{
			get
			{
                AbstractGEManager gem = GEM;
				if(gem == null)
				{
					return null;
				}

				return gem.getModelManager();
			}
		}

		private AbstractGEUserDataManager UDManager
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

        private GameEventManager EventManager
        {
            get
            {
                return ComponentProvider.GetProviderComponent(typeof(GameEventManager)) as GameEventManager;
            }
        }

        /// <summary>
        /// Guards against overlapping actions; set when an action starts and cleared by its
        /// completion callback or a failed start.
        /// </summary>
        private bool hasActiveAction;

        public DeepLinksManager(string key)
        {
            this.decryptor = new DeepLinkDecryptor(key);
            actionFactory = new DeepLinkActionFactory();
            receiversCollection = new DeepLinkReceiversCollection();
            hasActiveAction = false;
        }

        public void Init()
        {
            // When the gameroom build setting is on, subscription and polling are skipped, so no
            // models are created.
            if (CustomBuildSettings.Instance.gameroom)
            {
                return;
            }

            // Subscribing before the first check means links found by that check already reach
            // TryCreateNewModels.
            receiversCollection.CurrentDeepLinksUpdated += OnCurrentDeepLinksUpdated;
            receiversCollection.CheckForNewDeepLinks();
        }

        /// <summary>
        /// Returns the first model, in model-manager order, whose path equals the argument and
        /// whose user data is not marked used; null when none matches.
        /// </summary>
        public DeepLinkModel GetNotUsedDeepLinkModel(string path)
        {
            List<GEModel> models = ModelManager.getModels(typeof(DeepLinkModel));
            for(int i = 0; i < models.Count; i++)
            {
                DeepLinkModel deepLinkModel = models[i] as DeepLinkModel;
                DeepLinkUserData deepLinkUserData = deepLinkModel.UserData as DeepLinkUserData;

                if(!deepLinkUserData.IsUsed && deepLinkModel.path == path)
                {
                    return deepLinkModel;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the started action, or null when another action is running, the model is null or
        /// used, the factory gives no action, or the action refuses to start.
        /// </summary>
        public AbstractDeepLinkAction TryExecuteDeepLinkAction(DeepLinkModel deepLinkModel)
        {
            if(hasActiveAction)
            {
                DebugConsole.Log("Another deeplink action in progress", LogType.Error);
                return null;
            }

            if(deepLinkModel == null)
            {
                DebugConsole.Log("deepLinkModel is null", LogType.Error);
                return null;
            }

            DeepLinkUserData userData = deepLinkModel.UserData as DeepLinkUserData;
            if(userData.IsUsed)
            {
                DebugConsole.Log("Cant execute used deeplink", LogType.Error);
                return null;
            }

            AbstractDeepLinkAction deepLinkAction = actionFactory.CreateAction(deepLinkModel);
            if(deepLinkAction == null)
            {
                DebugConsole.Log("Failed to create DeepLinkAction for deeplink " + deepLinkModel.FullLink, LogType.Error); 
                return null;
            }

            // The flag and completion handler are set before starting, so a completion raised
            // during TryStartAction still clears the flag and marks the link.
            hasActiveAction = true;
            deepLinkAction.ActionCompleted += OnDeepLinkActionCompleted;

            if(!deepLinkAction.TryStartAction())
            {
                hasActiveAction = false;
                return null;
            }

            return deepLinkAction;
        }

		private void OnCurrentDeepLinksUpdated()
		{
			TryCreateNewModels();
		}

		private void TryCreateNewModels()
		{
			AbstractGEModelManager modelManager = ModelManager;
			AbstractGEUserDataManager udManager = UDManager;

			if(modelManager == null || udManager == null)
			{
				return;
			}

			// Models are compared by encrypted part, so the same link reported by several
			// receivers yields one model, created for the first receiver in array order.
			List<GEModel> dbModels = modelManager.getModels(typeof(DeepLinkModel));
			for (int i = 0; i < receiversCollection.deepLinkReceivers.Length; i++)
			{
                AbstractDeepLinkReceiver receiver = receiversCollection.deepLinkReceivers[i];
                string receivedDeepLink = receiver.lastReceivedDeepLink;

                if (string.IsNullOrEmpty(receivedDeepLink))
                {
                    continue;
                }

                string encryptedPart = DeepLinkModel.GetEncryptedLinkPart(receivedDeepLink);
                if(string.IsNullOrEmpty(encryptedPart))
                {
                    continue;
                }

                if(dbModels.Find(model => (model as DeepLinkModel).encryptedPart == encryptedPart) != null)
                {
                    continue;
                }

                // Creates the model from the full received link through a user-data modification.
                UDModification creationModification = UDModification.createModelCreatingModification(typeof(DeepLinkModel), null, null, receivedDeepLink);
                udManager.applayUDModification(creationModification, true, false, false);

                // The list is re-read after creation so later receivers see the new model and so
                // the created instance can be found to report it.
                dbModels = modelManager.getModels(typeof(DeepLinkModel));
                DeepLinkModel createdModel = dbModels.Find(model => (model as DeepLinkModel).encryptedPart == encryptedPart) as DeepLinkModel;
                if(createdModel != null)
                {
                    SendDeepLinkReceivedEvent(createdModel, receiver.receiverName);
                }
			}
		}

		/// <summary>
		/// Runs once per action, since it unsubscribes itself. A failed action clears the flag but
		/// leaves the link unused, so it can be executed again.
		/// </summary>
		private void OnDeepLinkActionCompleted(AbstractDeepLinkAction deepLinkAction, bool result)
        {
            hasActiveAction = false;
            deepLinkAction.ActionCompleted -= OnDeepLinkActionCompleted;

            if (result)
            {
                DeepLinkUserData userData = deepLinkAction.deepLinkModel.UserData as DeepLinkUserData;
                UDModification usedModification = userData.CreateUsedModification();
                UDManager.applayUDModification(usedModification, true, false, false);
                SendDeepLinkUsedEvent(deepLinkAction.deepLinkModel);
            }
        }

        private void SendDeepLinkReceivedEvent(DeepLinkModel deepLinkModel, string receiverName)
        {
            GameEventManager eventManager = EventManager;
            if(eventManager == null)
            {
                return;
            }

            // The event carries the full link, the model name and the name of the receiver type
            // that reported it.
            GameEventsArgs eventData = new GameEventsArgs(null);
            eventData.SetArg(DEEP_LINK_ARG, deepLinkModel.FullLink);
            eventData.SetArg(DEEP_LINK_MODEL_NAME, deepLinkModel.Name);
            eventData.SetArg(RECEIVER_NAME_ARG, receiverName);
            eventManager.Notify(eventManager.RegisterGameEvent(DEEP_LINK_RECEIVED_EVENT_NAME), eventData, false);
        }

        private void SendDeepLinkUsedEvent(DeepLinkModel deepLinkModel)
        {
            GameEventManager eventManager = EventManager;
            if (eventManager == null)
            {
                return;
            }

            // Same as the received event but without a receiver name.
            GameEventsArgs eventData = new GameEventsArgs(null);
            eventData.SetArg(DEEP_LINK_ARG, deepLinkModel.FullLink);
            eventData.SetArg(DEEP_LINK_MODEL_NAME, deepLinkModel.Name);
            eventManager.Notify(eventManager.RegisterGameEvent(DEEP_LINK_USED_EVENT_NAME), eventData, false);
        }
	}
}

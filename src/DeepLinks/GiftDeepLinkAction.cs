/*
 * Handles gift deep links by turning the link's query into user data modifications, showing them
 * in a popup, and applying them when the player accepts. Execute builds the modification list and
 * then opens the popup. The popup callbacks subscribe to the accept event, and acceptance applies
 * the list and finishes with true. Closing the popup or failing to open it finishes with false,
 * which the base class ignores once a result has been set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

namespace DeepLinks
{
    public class GiftDeepLinkAction : AbstractDeepLinkAction
    {
        public const string PATH = "gift";
        public const string POPUP_NAME_KEY = "popup";
        public const string DEFAULT_POPUP_NAME = "DeepLinkPopups/GiftDeepLink";

        /// <summary>
        /// Splits a query value into a prefix and an argument, as in infinite_until:3600.
        /// </summary>
        public static readonly char[] PREFIX_VALUE_SEPARATOR = new char[] { ':' };

        private List<UDModification> modifications;

        public GiftDeepLinkAction(DeepLinkModel deepLinkModel) : base(deepLinkModel)
        {
        }

        /// <summary>
        /// Every query entry, including the popup entry, is tried as a resource. Keys with no
        /// ResourceModel of that name yield null and are skipped, so the list holds only recognized
        /// resources.
        /// </summary>
        protected override void Execute()
        {
            string popupName;
            if (!deepLinkModel.query.TryGetValue(POPUP_NAME_KEY, out popupName))
            {
                popupName = DEFAULT_POPUP_NAME;
            }

            modifications = new List<UDModification>(deepLinkModel.query.Count);
            foreach (KeyValuePair<string, string> resourceKvp in deepLinkModel.query)
            {
                List<UDModification> resourceModifications = CreateResourceModification(resourceKvp.Key, resourceKvp.Value);
                if (resourceModifications != null)
                {
                    modifications.AddRange(resourceModifications);
                }
            }

            Singleton<PopupManager>.Instance.OpenPopup(popupName, OnPopupOpened, OnPopupClosed, OnPopupOpenAborted);
        }

        /// <summary>
        /// A value of "5" has one part and becomes a count modification, while
        /// "infinite_until:3600" has two parts and goes to the prefix handler. Three or more parts,
        /// an unparsable number, or any other exception is logged and gives null.
        /// </summary>
        private List<UDModification> CreateResourceModification(string resourceName, string value)
        {
            ResourceModel resourceModel = ModelManager.getModelByName(typeof(ResourceModel), resourceName) as ResourceModel;
            if (resourceModel == null)
            {
                return null;
            }

            try
            {
                string[] valueItems = value.Split(PREFIX_VALUE_SEPARATOR);
                switch (valueItems.Length)
                {
                    case 1:
                        return CreateCountModification(resourceModel, valueItems[0]);
                    case 2:
                        return CreateModificationByPrefix(resourceModel, valueItems[0], valueItems[1]);
                }
            }
            catch (Exception ex)
            {
                DebugConsole.Log("Failed to create modification, value: " + value + " | " + ex);
                return null;
            }

            DebugConsole.Log("Failed to create modification, value: " + value);
            return null;
        }

        private List<UDModification> CreateCountModification(ResourceModel resourceModel, string value)
        {
            return resourceModel.ResourceUserData.CreateModificationByValue(int.Parse(value), false);
        }

        /// <summary>
        /// Only infinite_until is recognized; any other prefix is logged and yields no
        /// modification.
        /// </summary>
        private List<UDModification> CreateModificationByPrefix(ResourceModel resourceModel, string prefix, string value)
        {
            switch (prefix)
            {
                case "infinite_until":
                    return resourceModel.ResourceUserData.CreateModificationInfiniteFor(int.Parse(value));
                default:
                    DebugConsole.Log("Unknown prefix " + prefix);
                    return null;
            }
        }

        /// <summary>
        /// The popup is cast without a check, so the opened popup must be a GiftDeepLinkPopup.
        /// </summary>
        private void OnPopupOpened(Popup popup)
        {
            GiftDeepLinkPopup giftPopup = popup as GiftDeepLinkPopup;
            giftPopup.GiftMustBeApplied += OnGiftMustBeApplied;
            giftPopup.InitGift(modifications);
        }

        /// <summary>
        /// When the player accepts, the popup raises the accept event before closing, so
        /// FinishAction(true) runs first and this false is ignored.
        /// </summary>
        private void OnPopupClosed(Popup popup)
        {
            GiftDeepLinkPopup giftPopup = popup as GiftDeepLinkPopup;
            giftPopup.GiftMustBeApplied -= OnGiftMustBeApplied;
            FinishAction(false);
        }

        private void OnPopupOpenAborted(string popupName)
        {
            FinishAction(false);
        }

        private void OnGiftMustBeApplied()
        {
            ApplyGift();
        }

        /// <summary>
        /// Applies the list built in Execute, then reports success.
        /// </summary>
        private void ApplyGift()
        {
            UserDataManager.applayUDModifications(modifications, true);
            FinishAction(true);
        }
    }
}

/*
 * Popup that lists a gift's modifications and lets the player take it. InitGift builds one view
 * per modification into the grid and lays them out; OnGetButtonClicked raises GiftMustBeApplied
 * and then closes.
 */
using System;
using System.Collections.Generic;
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.Modules.PopupManager;
using UnityEngine;

namespace DeepLinks
{
    public class GiftDeepLinkPopup : BaseNGUIPopup
    {
        public event Action GiftMustBeApplied;

        public ResourceViewFactoryMap resourceViewFactory;
        public UIGrid viewGrid;

        public void InitGift(List<UDModification> modifications)
        {
            resourceViewFactory.BuildModificationView(modifications, viewGrid.transform);
            viewGrid.Reposition();
        }

        /// <summary>
        /// Raising the event before ClosePopup lets the gift be applied before the close callback
        /// reports failure.
        /// </summary>
        public void OnGetButtonClicked()
        {
            if (GiftMustBeApplied != null)
            {
                GiftMustBeApplied();
            }

            ClosePopup(false);
        }
    }
}

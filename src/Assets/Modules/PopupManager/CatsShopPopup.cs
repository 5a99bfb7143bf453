/*
 * A composite NGUI shop popup whose tabs are built as parts and then shown one at a time. Each
 * initialized part is collected as a CatsShopPopupTab, and its trackable product controllers
 * report purchase attempts for analytics. If a tab is requested before the parts exist, the popup
 * only remembers the index in activeTab, and OnAllPartsCreated applies it later. It can also open
 * a nested energy popup. While that popup is open, the header's panel depth is lowered, and it is
 * restored when the popup closes.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.PopupUtils;
using UnityEngine;
using System;
using BillingModule;

namespace Assets.Modules.PopupManager
{
    public class CatsShopPopup : CompositeNGUIPopup, IUniversalShopPopup, ITrackableShopPopup
    {
        /// <summary>
        /// Maps the context to a tab index: golds 0, coins 1, boosters 2, sets 3. For example,
        /// coins calls OpenTab(1). Any other value keeps the current tab.
        /// </summary>
        public void SetStartingShopContext(ShopContext startContext)
        {
            switch (startContext)
            {
                case ShopContext.golds:
                    OpenTab(0);
                    break;
                case ShopContext.coins:
                    OpenTab(1);
                    break;
                case ShopContext.boosters:
                    OpenTab(2);
                    break;
                case ShopContext.sets:
                    OpenTab(3);
                    break;
                default:
                    break;
            }
        }

        [SerializeField]
        private UIPanel Header;

        /// <summary>
        /// Holds the index of the shown tab or, before the parts exist, the tab to show once they
        /// do.
        /// </summary>
        private int activeTab = 0;
        /// <summary>
        /// This flag is set as soon as the open request is issued, but energyPopup is assigned only
        /// in the open callback. So a true flag with a null reference means the nested popup is
        /// still loading.
        /// </summary>
        private bool isEnergyPopupOpen = false;
        private BaseNGUIPopup energyPopup;
        [SerializeField]
        private string energyPopupName = "GetLifes/pc_GetLifesPopup";
        private List<CatsShopPopupTab> tabs = new List<CatsShopPopupTab>();

        /// <summary>
        /// Passed to purchase tracking. It stays null until InitShopTracking gets a non-empty
        /// value.
        /// </summary>
        private string shopContext = null;
        public void InitShopTracking(string shopContext)
        {
            if(string.IsNullOrEmpty(shopContext))
            {
                DebugConsole.Log("shop context is null or empty", LogType.Warning, false);
                shopContext = null;
                return;
            }
            this.shopContext = shopContext;
            // The popup's name is its GameObject name cut at "(Clone)", so the instance name must
            // contain that suffix.
            TrackPopupOpening(name.Remove(name.IndexOf("(Clone)")), shopContext);
        }

        public void OpenEnergyPopup()
        {
            // A second request is ignored while one is loading or open.
            if (isEnergyPopupOpen || energyPopup != null) return;
            isEnergyPopupOpen = true;
            Singleton<global::Assets.Modules.PopupManager.PopupManager>.Instance.OpenPopup(energyPopupName, delegate(Popup popup)
            {
                energyPopup = popup as BaseNGUIPopup;
                // The header panel's depth is 300 while the energy popup is shown and 402 after it
                // closes. In NGUI, lower-depth panels draw beneath higher ones.
                Header.depth = 300;
            }, delegate(Popup popup)
            {
                energyPopup = null;
                isEnergyPopupOpen = false;
                Header.depth = 402;
            });
            return;
        }

        public override void onCloseButton()
        {
            base.onCloseButton();
            if (Header != null)
            {
                Header.gameObject.SetActive(false);
            }
        }

        public void OpenTab(int num)
        {
            // If the energy popup is up, it is closed and the switch goes ahead. If it is still
            // loading, the request is dropped.
            if (isEnergyPopupOpen)
            {
                if (energyPopup != null) energyPopup.onCloseButton();
                else return;
            }
            // The tab is switched at once if all parts exist or the index is already collected.
            // Otherwise the index is only stored. For example, with 2 tabs collected and 4
            // prefabs, OpenTab(3) sets activeTab to 3, and OnAllPartsCreated shows it. An index at
            // or past partsPrefabs.Length is only logged.
            if (IsFullyInited || (num < tabs.Count))
            {
                ActivateTab(num);
            }
            else
            {
                if (num < partsPrefabs.Length)
                {
                    activeTab = num;
                }
                else
                {
                    Debug.LogErrorFormat("There is no tab {0} ({1} total tabs)", num, partsPrefabs.Length);
                }
            }
        }

        public void OpenTabByButton()
        {
            int num;
            // The button's GameObject name must be the tab index, such as "2". Other names are
            // ignored, as is a click on the current tab.
            if (!int.TryParse(UIButton.current.name, out num)) return;
            if (num == activeTab) return;
            OpenTab(num);
        }

        protected override void Start()
        {
            // Subscribing before base.Start() puts the handler in place for an AllPartsCreated
            // raised during it.
            AllPartsCreated += OnAllPartsCreated;
            base.Start();
        }

        protected override void OnPartInitialized(CompositePopupPart cpp)
        {
            // Tab indexes follow the order in which parts finish initializing. A part of another
            // type adds null, which ActivateTab skips.
            tabs.Add((cpp as CatsShopPopupTab));
            base.OnPartInitialized(cpp);
        }

        protected override void InitPart(CompositePopupPart cpp)
        {
            cpp.Init( this);
            CatsShopPopupTab tab = (cpp as CatsShopPopupTab);
            // Every trackable controller of every part is hooked to purchase tracking. OnDestroy
            // unhooks them only for tabs that reached the tabs list.
            for (int i = 0; i < tab.trackableProductControllers.Length; i++)
            {
                ProductController productController = tab.trackableProductControllers[i];
                productController.PurchasingBegan += OnPurchasingBegan;
            }
        }

        protected override void OnDestroy()
        {
            for (int i = 0; i < tabs.Count; i++)
            {
                CatsShopPopupTab currentTab = tabs[i];
                for (int j = 0; j < currentTab.trackableProductControllers.Length; j++)
                {
                    BaseProductController currentProductController = currentTab.trackableProductControllers[j];
                    currentProductController.PurchasingBegan -= OnPurchasingBegan;
                }
            }
            base.OnDestroy();
        }

        private void OnAllPartsCreated(CompositeNGUIPopup popup)
        {
            // The handler removes itself so it runs only once.
            popup.AllPartsCreated -= OnAllPartsCreated;
            ActivateTab(activeTab);
        }

        private void ActivateTab(int num)
        {
            // Every tab is hidden first. An out-of-range or null index then leaves all tabs hidden
            // and activeTab unchanged.
            for (int i = 0; i < tabs.Count; i++)
            {
                if (tabs[i] != null)
                    NGUITools.SetActive(tabs[i].gameObject, false);
            }
            if (num >= 0 && num < tabs.Count && tabs[num] != null)
            {
                activeTab = num;
                NGUITools.SetActive(tabs[num].gameObject, true);
            }
        }

        private void OnPurchasingBegan(BaseProductController productController)
        {
            // Uses the same name trimming as InitShopTracking. The context is null if tracking was
            // never set up.
            TrackPurchaseAttempt(name.Remove(name.IndexOf("(Clone)")), shopContext, productController.Product.ProductName);
        }
    }
}

/*
 * Shows sale offers in the lobby: one button per active offer under a grid, and the offer popup
 * when an offer should start and nothing else holds the screen. InitOfferLobbyController creates
 * the button factory and registers with OfferManager; InitOfferController subscribes to offer and
 * dialogue events and builds buttons, and DeinitOfferController undoes both. Showing is gated by
 * CanOfferBeShown, which combines lock objects, dialogue, popups, the image picker, scene loading,
 * tutorial and player level, and by all product prices being loaded. As a scenario item,
 * TryExecute makes the same show attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.Scripts.Lobby;
using Assets.scripts.Controllers.UserProfileControllers;

using PixelCrushers.DialogueSystem;
using SceneLoader;

using UnityEngine;

namespace Sales
{
    public class OfferLobbyController : AbstractScenarioItem, IOfferController
    {
        
        public UIGrid buttonsContainer;
        
        /// <summary>
        /// Compared with MaximalWonLevel: with 18 the player must have won level 18 or higher.
        /// </summary>
        public int minLevel=18;

        private const string NoInternetPopup = "SyncPopups/NoInternetPopup/pc_NoInternetPopup";

        /// <summary>
        /// A set, so locking twice with the same object needs only one unlock; destroyed Unity
        /// objects are purged on each read of CanOfferBeShown, so a locker destroyed without
        /// unlocking stops blocking.
        /// </summary>
        private HashSet<object> lockObjects=new HashSet<object>();

        private bool isInited;

        private OfferButtonsFactory buttonsFactory;

        /// <summary>
        /// Holds OfferButton instances; entries that fail the cast are removed when DestroyButton
        /// meets them.
        /// </summary>
        private List<object> buttons=new List<object>();


        public bool IsInited
        {
            get { return isInited; }
        }

        public bool CanOfferBeShown
        {
            get
            {
                // Unity's overloaded == makes a destroyed object equal null while the reference
                // remains, hence the second test.
                lockObjects.RemoveWhere(o => o == null || (o is UnityEngine.Object && o as UnityEngine.Object == null));

                SceneLoaderManager sceneLoaderManager = SceneLoaderManager;

                    // Evaluation stops at the first false term, so each null check guards the
                    // member read right after it, e.g. PopupManager's Instance before
                    // IsPopupOpenedOrOpening.
                    return isInited && lockObjects.Count == 0 && DialogueManager.HasInstance &&
                           !DialogueManager.IsConversationActive && Singleton<PopupManager>.Instance != null
                           && !Singleton<PopupManager>.Instance.IsPopupOpenedOrOpening && ImageSelectUI.instance != null
                           && !ImageSelectUI.instance.gameObject.activeSelf && SceneLoaderManager != null
                           && !SceneLoaderManager.IsLoading && !AbstractLobbyTutorial.IsTutorialRunning
                           && Singleton<UserProfileController>.Instance != null
                           && Singleton<UserProfileController>.Instance.UserProfile != null
                           && Singleton<UserProfileController>.Instance.UserProfile.MaximalWonLevel >= minLevel;
            }
        }

        private OfferManager OfferManager
        {
            get { return ComponentProvider.GetProviderComponent(typeof (OfferManager)) as OfferManager; }
        }

        private SceneLoaderManager SceneLoaderManager
        {
            get { return ComponentProvider.GetProviderComponent(typeof (SceneLoader.SceneLoaderManager)) as SceneLoaderManager; }
        }

        public void RegisterOfferController()
        {
            OfferManager offerManager = OfferManager;
            if (offerManager == null)
            {
                return;
            }
            
            offerManager.RegisterOfferController(this);        
        }
        
        public void UnregisterOfferController()
        {
            OfferManager offerManager = OfferManager;
            if (offerManager == null)
            {
                return;
            }
            
            offerManager.UnregisterOfferController(this);
        }

        public void InitOfferController()
        {
            OfferManager offerManager = OfferManager;
            if (offerManager == null)
            {
                return;
            }

            offerManager.OfferCanBeShown += OnOfferCanBeShown;
            offerManager.OfferFinished += OnOfferFinished;
            DialogueManager.Instance.ConversationStartedEvent += OnConversationStarted;
            DialogueManager.Instance.ConversationEndedEvent += OnConversationEnded;

            // Set before the button loop because CreateButton returns early while isInited is
            // false.
            isInited = true;

            List<OfferModel> activeOffers = offerManager.GetOffers(OfferUserData.OfferState.active);
            if (activeOffers!=null)
            for (int i = 0; i < activeOffers.Count; i++)
            {
                CreateButton(activeOffers[i]);
            }
        }        
        
        public void DeinitOfferController()
        {
            // Cleared first so CreateButton calls arriving later do nothing.
            isInited = false;
            
            OfferManager offerManager = OfferManager;
            if (offerManager != null)
            {
                offerManager.OfferCanBeShown -= OnOfferCanBeShown;
                offerManager.OfferFinished -= OnOfferFinished;
            }

            if (DialogueManager.HasInstance)
            {
                DialogueManager.Instance.ConversationStartedEvent -= OnConversationStarted;
                DialogueManager.Instance.ConversationEndedEvent -= OnConversationEnded;
            }
            
            
            // Walking from the end lets RemoveAt in DestroyButton leave unvisited indices
            // unchanged.
            for (int i = buttons.Count-1; i >= 0; i--)
            {
                DestroyButton(i);
            }
        }

        public void InitOfferLobbyController()
        {
            if (OfferManager == null)
            {
                return;
            }
            
            // CreateButton returns early until this factory exists.
            buttonsFactory = OfferButtonsFactory.CreateLobbyFactory();

            RegisterOfferController();
        }

        public bool TryShowCurrentOffer()
        {            
            if (!CanOfferBeShown)
            {
                return false;
            }

            OfferManager offerManager = OfferManager;
            if (offerManager == null)
            {
                return false;
            }

            List<OfferModel> shouldBeStartedOffers = offerManager.GetOffers(OfferUserData.OfferState.shouldBeStarted);
            if (shouldBeStartedOffers == null || shouldBeStartedOffers.Count == 0)
            {
                return false;
            }                    
            
            // Only the first offer waiting to start is considered; ShowPopup checks
            // CanOfferBeShown again.
            OfferModel offerModel = shouldBeStartedOffers[0];

            if (!PricesLoaded(offerModel))
            {
                return false;
            }            
            
            ShowPopup(offerModel);

            return true;
        }

        public void LockOfferController(object lockObject)
        {
            lockObjects.Add(lockObject);
        }
        
        public void UnlockOfferController(object lockObject)
        {
            // Removing an object never added does nothing; the show attempt right after lets a
            // waiting offer appear as soon as the last lock goes.
            lockObjects.Remove(lockObject);
            TryShowCurrentOffer();
        }

        #region AbstractScenarioItem region

        public override bool TryExecute()
        {
            return TryShowCurrentOffer();
        }

        #endregion
        
        #region callbacks

        private void OnOfferCanBeShown(object obj)
        {
            // Signals readiness to the scenario base instead of showing the popup directly.
            OnReadyForExecutionEvent();
        }
        
        private void OnOfferFinished(object obj)
        {
            DestroyButton(obj as OfferModel); 
        }
        
        private void OnConversationStarted()
        {
            // Buttons are hidden during conversations and restored when one ends; the grid
            // repositions both times to close or reopen the gaps.
            for (int i = buttons.Count-1; i >= 0; i--)
            {
                (buttons[i] as OfferButton).gameObject.SetActive(false);    
            }

            if (buttonsContainer!=null)
            {
                buttonsContainer.Reposition();    
            }            
        }

        private void OnConversationEnded(ConversationController obj)
        {
            for (int i = buttons.Count-1; i >= 0; i--)
            {
                (buttons[i] as OfferButton).gameObject.SetActive(true);    
            }
            
            if (buttonsContainer!=null)
            {
                buttonsContainer.Reposition();    
            }
        }

        private void OnSelectUIHidden(ImageSelectUI selectUI)
        {            
            TryShowCurrentOffer();
        }
        
        private void CreateButton(OfferModel offerModel)
        {
            // this == null is true for a destroyed component under Unity's comparison. A button is
            // added only for an active offer that has none yet, so repeated calls for one offer
            // create one button.
            if (this==null || buttonsContainer == null || buttonsFactory == null)
            {
                return;
            }

            if (!isInited)
            {
                return;
            }

            OfferManager offerManager = OfferManager;
            if (offerManager == null)
            {
                return;
            }
                
            OfferUserData.OfferState state = offerManager.GetOfferState(offerModel);
            if (state != OfferUserData.OfferState.active)
            {
                return;
            }
            
            for (int i = buttons.Count-1; i >= 0; i--)
            {
                if ((buttons[i] as OfferButton).offerModel == offerModel)
                {
                    return;
                }
            }
            
            OfferButton offerButton = buttonsFactory.CreateButton(offerModel, buttonsContainer.transform);
            if (offerButton == null)
            {
                return;
            }
            
            buttonsContainer.Reposition();
            
            offerButton.OfferButtonClicked += OnOfferButtonClicked;
            buttons.Add(offerButton);
        }
        
        private void DestroyButton(OfferModel offerModel)
        {
            // Walks backwards, dropping null entries along the way and destroying every button for
            // the given offer.
            for (int i = buttons.Count-1; i >=0 ; i--)
            {
                OfferButton button = buttons[i] as OfferButton;
                if (button == null)
                {
                    buttons.RemoveAt(i);
                    continue;
                }

                if (button.offerModel != offerModel)
                {
                    continue;
                }
                
                DestroyButton(i);
            }
        }  
        
        private void DestroyButton(int ind)
        {
            if (ind < 0 || ind >= buttons.Count)
            {
                DebugConsole.Log("Button index out of range: " + ind);
                return;
            }
            
            OfferButton offerButton = buttons[ind] as OfferButton;
            if (offerButton == null)
            {
                buttons.RemoveAt(ind);
                return;
            }

            offerButton.OfferButtonClicked -= OnOfferButtonClicked;
            // Deactivated first because Destroy takes effect only at the end of the frame; the
            // entry is removed from the list right away.
            offerButton.gameObject.SetActive(false);
            Destroy(offerButton.gameObject);
            buttons.RemoveAt(ind);
        }
        
        private void OnOfferButtonClicked(object obj)
        {
            OfferButton offerButton = obj as OfferButton;
            
            // The popup opens only with verified internet and loaded prices; missing prices also
            // show the no-internet popup.
            if (Singleton<InternetReachabilityVerifier>.Instance.status == InternetReachabilityVerifier.Status.NetVerified &&
                PricesLoaded(offerButton.offerModel))
            {
                ShowPopup(offerButton.offerModel);
            }
            else
            {    
                Singleton<PopupManager>.Instance.OpenPopup(NoInternetPopup);
            }
        }

        #endregion

        /// <summary>
        /// Every product needs a string price for both its full and sale models; e.g. three
        /// products with one sale price missing gives false, and an empty array gives true.
        /// </summary>
        private bool PricesLoaded(OfferModel offer)
        {            
            
            OfferProduct[] offerProducts = offer.CurrentOfferProducts.products;
            for (int i = 0; i < offerProducts.Length; i++)
            {
                if (offerProducts[i].fullPriceProductModel.GetProductPrice(typeof (string)) == null ||
                    offerProducts[i].productModel.GetProductPrice(typeof (string)) == null)
                {
                    return false;
                }                
            }
            
            return true;
        }

        private void ShowPopup(OfferModel offerModel)
        {
            if (!CanOfferBeShown)
            {
                return;
            }
            
            OfferManager offerManager = OfferManager;
            if (offerManager == null)
            {
                return;
            }
            
            // The completion callback calls CreateButton, which adds a button only if the offer is
            // then active and has none yet.
            offerManager.ShowOfferPopup(offerModel, null, popup =>
            {
                CreateButton(offerModel);
                return;
            });
        }

        private void OnDestroy()
        {
            // Unregisters from the offer manager; event subscriptions are released only by
            // DeinitOfferController.
            UnregisterOfferController();
        }
    }
}

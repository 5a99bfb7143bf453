/*
 * Base lose popup that lists the level's win conditions, each marked completed or not, and offers
 * replay, close or a paid level skip. Callers set the view factory before setWinConditions,
 * because without it no views are made. The outcome is exposed through IsReplayRequest and
 * IsSkipLvl, which are set just before the popup asks PopupManager to close it. Replay needs a
 * life or infinite lives; otherwise the GetLifesResource popup opens. Start fetches the model
 * manager that onReplayButton reads.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.modules.utils.timer;
using Assets.scripts.lobby.popups.winConditionsViewFactory;
using System.Collections.Generic;
using UnityEngine;
using BillingModule;
using UnityUtils.GameEventModule;
using GEM;
using ComponentProvider = Assets.Modules.utils.singletone.ComponentProvider;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

namespace Assets.Scripts.lobby.popups
{
    public class LosePopup : BaseNGUIPopup
    {
        public UIGrid wcViewsRoot;
        public BaseProductController productController;
        public GameObject skipLvlRoot;
        public string GetLifesResource;

        public UIButton _closeButton;
        public UIButton _replayButton;

        public bool IsReplayRequest { get; protected set; }
        public bool IsSkipLvl { get; private set; }

        protected CommonGEModelManager geModelManager;
        protected WinConditionViewFactoryController wcViewFactory;

        public void setWinConditionViewFactoryController(WinConditionViewFactoryController wcViewFactory)
        {
            this.wcViewFactory = wcViewFactory;
        }

        public void setWinConditions(List<WinCondition> winConditions)
        {
            winConditions.ForEach(wc =>
            {
                addWinConditionView(wc);
            });
        }

        public void setSkipLvlInfo(int lvlId)
        {
            if (skipLvlRoot != null)
            {
                skipLvlRoot.SetActive(true);
            }

            if (productController != null)
            {
                // The product's modifications are replaced with the skip-level ones for lvlId, so
                // buying it applies the skip. The completed purchase then sets IsSkipLvl and
                // closes the popup.
                productController.Product.modifications = LvlUserData.createModificationOnSkipLvl(lvlId);
                productController.PurchasingCompleted += onPurchaseCompleateEvent;
            }
        }

        protected override void Start()
        {
            base.Start();

            AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            geModelManager = (CommonGEModelManager)geManager.getModelManager();
        }

        public virtual void onReplayButton()
        {
            // A life is available when lives are infinite or the stored value is above zero. At
            // zero the player is sent to get lives and this popup stays open.
            if (geModelManager.LifeResource.ResourceUserData.IsInfinited || geModelManager.LifeResource.ResourceUserData.Value > 0)
            {
                // Buttons are disabled before closing, so further taps during the close do
                // nothing.
                DisableButtons();
                IsReplayRequest = true;
                Singleton<PopupManager>.Instance.closePopup(this);
            }
            else
            {
                Singleton<PopupManager>.Instance.OpenPopup(GetLifesResource);
            }
        }

        public override void onCloseButton()
        {
            DisableButtons();
            base.onCloseButton();
        }

        protected virtual WinConditionView addWinConditionView(WinCondition wc)
        {
            WinConditionView wcView = null;
            // Returns null when the factory or grid root is missing, or when the factory makes no
            // view, so overrides must check for null.
            if (wcViewFactory != null && wcViewsRoot != null)
            {
                wcView = wcViewFactory.createWinConditionView(wc.winConditionModel, wcViewsRoot.transform);
                if (wcView != null)
                {
                    if (wc.checkOnWin())
                    {
                        wcView.markAsCompleted();
                    }
                    else
                    {
                        wcView.markAsUncompleted();
                    }
                    // Lays the grid out again after each added child.
                    wcViewsRoot.Reposition();
                }
            }

            return wcView;
        }

        private void DisableButtons()
        {
            if (_closeButton != null)
            {
                _closeButton.isEnabled = false;
            }

            if (_replayButton != null)
            {
                _replayButton.isEnabled = false;
            }
        }

        private void onPurchaseCompleateEvent(BaseProductController controller)
        {
            IsSkipLvl = true;
            Singleton<PopupManager>.Instance.closePopup(this);
        }
    }
}

/*
 * Shows a locked bonus level with its star requirement and a character view built for that level.
 * SetUp stores the level model, sends a show design event, fills the star label and creates the
 * character. Subscribing to the product controller in Start makes a completed purchase close the
 * popup. SendClickEvent reports a click for the same level, so it depends on SetUp having stored
 * the model first.
 */
using Assets.Modules.PopupManager;
using Assets.scripts.JewelBay.Components;
using Assets.scripts.lobby.popups.bonusCharacterViewFactory;
using BillingModule;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Popups
{
    public class PCBonusLevelLockPopup : BaseNGUIPopup
    {
        public UILabel StarAmountLabel;
        public BonusCharacterViewFactory CharacterViewFactory;
        public Transform CharacterParent;
        public RealCurrencyProductController ProductController;
        protected LvlModel _bonusLevelModel;

        protected override void Start()
        {
            base.Start();
            // Any completed purchase on this controller closes the popup through
            // OnPurchaseCompleted.
            ProductController.PurchasingCompleted += OnPurchaseCompleted;
        }

        public override void onCloseButton()
        {
            base.onCloseButton();
        }

        public void SetUp(int starsToOpen, LvlModel bonusLvlModel)
        {
            _bonusLevelModel = bonusLvlModel;
            this.SendShowEvent();
            // Shows the raw starsToOpen value, with no total.
            StarAmountLabel.text = starsToOpen.ToString();
            // Runs after the event is sent, so the show event goes out even when no character view
            // can be built.
            SetCharacter(bonusLvlModel);
        }

        protected void SetCharacter(LvlModel bonusLvlModel)
        {
            BonusCharacterView characterView = CharacterViewFactory.CreateCharacterView(bonusLvlModel, CharacterParent);
            // When the factory returns no view, the popup is left without a character.
            if (characterView == null)
            {
                return;
            }

            // The scale is reset to one so the view appears at its own size under CharacterParent.
            characterView.gameObject.transform.localScale = Vector3.one;
            characterView.gameObject.SetActive(true);
        }

        protected void OnPurchaseCompleted(BaseProductController productController)
        {
            onCloseButton();
        }

        protected void SendShowEvent()
        {
            Popup.SendDesignEvent("INITME", "BonusLevel_Lock", _bonusLevelModel.Name, "Show");
        }

        /// <summary>
        /// Public and not called in this class. It reads _bonusLevelModel, so it needs SetUp to
        /// have run.
        /// </summary>
        public void SendClickEvent()
        {
            Popup.SendDesignEvent("INITME", "BonusLevel_Lock", _bonusLevelModel.Name, "Click");
        }
    }
}

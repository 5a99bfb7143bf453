/*
 * Extends the lose popup for the jewel game. On start it places a character view for the last-run
 * level under characterParent and subscribes to the bonus-level unlock purchase. A completed
 * purchase takes the replay path. For real-currency products it also sends a business event with
 * the product name and the current level name. Each win-condition view has its own count label
 * hidden, and block targets show their target count in the shared _counterLabel instead.
 */
using Assets.scripts.lobby.popups;
using Assets.scripts.lobby.popups.bonusCharacterViewFactory;
using Assets.modules.utils.timer;
using UnityEngine;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using BillingModule;
using Assets.scripts.inGame.InGameCycleController;
using UnityUtils.GameEventModule;
using ComponentProvider = Assets.Modules.utils.singletone.ComponentProvider;
using Assets.scripts.inGame;

namespace Assets.Scripts.JewelBay.Popups.LosePopup
{
    public class JbLosePopup : Assets.Scripts.lobby.popups.LosePopup
    {
        [SerializeField]
        private Transform characterParent;
        [SerializeField]
        private UILabel _counterLabel;
        [SerializeField]
        private BaseProductController bonusLvlUnlockProductController;

        public BonusCharacterViewFactory CharacterViewFactory;

        /// <summary>
        /// Looked up from the scene component provider on every access. The value is null when the
        /// scene has no ShuffleInGameCycleController, because the as cast gives null on a mismatch.
        /// </summary>
        private AbstractInGameCycleController inGameCycleController
        {
            get
            {
                return SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController)) as ShuffleInGameCycleController;
            }
        }

        protected override void Start()
        {
            if (characterParent != null)
            {
                // Done only when characterParent is set; if the factory returns no view, the
                // parent stays empty.
                BonusCharacterView characterView = CharacterViewFactory.CreateCharacterView(LobbyToInGamePasser.getInstance().LastRunnedLvl, characterParent);
                if (characterView != null)
                {
                    characterView.gameObject.transform.localScale = Vector3.one;
                    characterView.gameObject.SetActive(true);
                }
            }
            if (bonusLvlUnlockProductController != null)
            {
                bonusLvlUnlockProductController.PurchasingCompleted += OnPurchaseSuccessCompletedEvent;
            }

            base.Start();
        }

        private void OnPurchaseSuccessCompletedEvent(BillingModule.BaseProductController sender)
        {
            // Replay is requested for every purchase type; only the analytics event below is
            // limited to real-currency products.
            onReplayButton();
            if (!(sender is RealCurrencyProductController))
            {
                return;
            }

            if (inGameCycleController == null)
            {
                return;
            }

            string currentLvlName = inGameCycleController.CurrentLvl.Name;

            GameEventManager gameEventManager = (GameEventManager)ComponentProvider.GetProviderComponent(typeof(GameEventManager));
            GameEventsArgs gEventArgs = new GameEventsArgs(null);
            gEventArgs.SetArg("Type", "BusinessEvent");
            gEventArgs.SetArg("delayedId", ((RealCurrencyProductController)sender).Product.ProductName);
            gEventArgs.SetArg("lvl", currentLvlName);
            gameEventManager.Notify(gameEventManager.RegisterGameEvent("whatever"), gEventArgs);
        }

        protected override WinConditionView addWinConditionView(WinCondition wc)
        {
            WinConditionView wcView = base.addWinConditionView(wc);

            if (wcView != null)
            {
                wcView.countLabel.gameObject.SetActive(false);
                BlockWinConditionModel wincondition = wc.winConditionModel as BlockWinConditionModel;
                // With several block targets, each call overwrites the label, so the last block
                // condition's count is the one that stays.
                if (wincondition != null && _counterLabel != null)
                {
                    _counterLabel.text = wincondition.TargetBlockCount.ToString();
                }
            }

            return wcView;
        }
    }
}

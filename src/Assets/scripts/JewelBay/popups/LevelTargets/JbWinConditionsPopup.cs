/*
 * Shows the win-conditions popup and closes it on its own after closingDelay seconds. Closing by
 * hand first cancels that pending timed close, so it does not fire later.
 */
using UnityEngine;
using Assets.scripts.lobby.popups.targetPopup;
using Assets.Modules.utils;

namespace Assets.scripts.JewelBay.popups.LevelTargets
{
    public class JbWinConditionsPopup : WinConditionsPopup
    {
        [SerializeField]
        private float closingDelay = 1f;

        protected override void onShow(PopupState prevState)
        {
            base.onShow(prevState);
            CoroutineRunner.Instance.DelayedCall(onCloseButton, closingDelay, true);
        }

        public override void onCloseButton()
        {
            CoroutineRunner.Instance.CancelDelayedCall(onCloseButton);
            base.onCloseButton();
        }
    }
}

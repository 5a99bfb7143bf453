/*
 * A popup button that opens its popup only while the in-game cycle is in the resumed state; clicks
 * in any other state are ignored.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame.InGameCycleController;

namespace Assets.scripts.JewelBay.lobby.Controls.Buttons
{
    public class InGamePopupButton : PopupButton
    {
        /// <summary>
        /// The controller is looked up again from the scene component provider on every access and
        /// cast to the shuffle controller type.
        /// </summary>
        public AbstractInGameCycleController _inGameCycleController
        {
            get
            {
                return
                    (ShuffleInGameCycleController)
                    SceneComponentProvider.GetComponent(typeof(ShuffleInGameCycleController));
            }
        }

        public override void Click()
        {
            if (_inGameCycleController.CurrentInGameState ==
                AbstractInGameCycleController.InGameState.resumed)
            {
                base.Click();
            }
        }
    }
}

/*
 * On click, opens the coins popup through the shared currency popup controller, passing no
 * callbacks and "UserAction" as the last argument.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.Controllers.Shares;
using Assets.scripts.JewelBay.Controls;

namespace Assets.scripts.JewelBay.lobby.Controls.Buttons {
    public class CoinsPopupButton : ButtonControl
    {
        public override void Click()
        {
            Singleton<CurrencyPopupController>.Instance.OpenCoinsPopup(null, null, null, "UserAction");
        }
    }
}

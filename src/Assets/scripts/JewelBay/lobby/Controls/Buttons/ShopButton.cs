/*
 * A PopupButton whose click opens PopupResource directly through the shared PopupManager, rather
 * than through the overridable OpenPopup hook.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;

namespace Assets.scripts.JewelBay.lobby.Controls.Buttons
{
    public class ShopButton : PopupButton
    {
        public string _popupShopResource;

        public string PopupShopResource
        {
            get { return _popupShopResource; }
            set { _popupShopResource = value; }
        }

        public override void Click()
        {
            Singleton<PopupManager>.Instance.OpenPopup(PopupResource, null, null);
        }
    }
}

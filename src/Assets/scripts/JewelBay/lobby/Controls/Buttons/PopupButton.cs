/*
 * Opens the popup at PopupResource through the shared PopupManager. Click opens it with no
 * callbacks. OpenPopupExternal lets code open the same popup with open and close callbacks.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.Controls;
using System;

namespace Assets.scripts.JewelBay.lobby.Controls.Buttons {
    public class PopupButton : ButtonControl
    {
        public string _popupResource;

        public string PopupResource
        {
            get { return _popupResource; }
            set { _popupResource = value; }
        }

        public override void Click()
        {
          OpenPopup(PopupResource, null, null);
        }

        public void OpenPopupExternal(Action<Popup> onPopupOpened, Action<Popup> onPopupClosed)
        {
          OpenPopup(PopupResource, onPopupOpened, onPopupClosed);
        }

        /// <summary>
        /// Overridable hook used by both Click and OpenPopupExternal, both of which pass
        /// PopupResource.
        /// </summary>
        protected virtual void OpenPopup(string popupResource, Action<Popup> onOpen, Action<Popup> onClose)
        {
            Singleton<PopupManager>.Instance.OpenPopup(PopupResource, onOpen, onClose);
        }
    }
}

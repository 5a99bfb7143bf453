using Assets.Modules.PopupManager;
using UnityEngine;

namespace Assets.subProjects.JewelBay.ui.popups.Resources.Popups.MessagePopup.Scripts
{
    /// <summary>
    /// A message with a title and an OK button.
    /// </summary>
    public class JbMessagePopup : BaseNGUIPopup
    {
        [SerializeField]
        private UILabel messageLabel;

        [SerializeField]
        private UILabel titleLabel;

        /// <summary>
        /// A null title keeps the title of the prefab.
        /// </summary>
        public void Setup(string message, string title)
        {
            messageLabel.text = message;
            if (title != null)
            {
                titleLabel.text = title;
            }
        }
    }
}

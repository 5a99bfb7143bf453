using Assets.Modules.PopupManager;

namespace Bonuses
{
    /// <summary>
    /// The popup of a bonus, opened by BonusManager with its model. Taking the bonus hands it to
    /// the bonus's user data, which grants it, and closes the popup.
    /// </summary>
    public class BonusPopup : BaseNGUIPopup
    {
        protected BonusModel bonusModel;

        public virtual void Init(BonusModel bonusModel)
        {
            this.bonusModel = bonusModel;
        }

        /// <summary>
        /// A bonus that is not available, such as one already taken today, is not given again.
        /// </summary>
        public virtual void OnTakeButton()
        {
            if (bonusModel != null && bonusModel.userData.IsAvailable)
            {
                bonusModel.userData.OnBonusReceived();
            }
            onCloseButton();
        }
    }
}

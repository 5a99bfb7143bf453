/*
 * Shows a bonus-level lock popup with a star counter and reports a show event for the level.
 */
using Assets.Modules.PopupManager;
using Assets.scripts.JewelBay.Components;
using UnityEngine;

namespace Assets.subProjects.PlushCrush.Popups
{
    public class CatsBonusLevelLockPopup : BaseNGUIPopup
    {
        public UILabel StarAmountLabel;
        protected LvlModel _bonusLevelModel;


        public void SetUp(int starsToOpen, LvlModel bonusLvlModel)
        {
            _bonusLevelModel = bonusLvlModel;
            this.SendShowEvent();
            // For example, starsToOpen = 6 gives the label "18/24".
            StarAmountLabel.text = (24-starsToOpen).ToString()+"/24";
        }


        protected void SendShowEvent()
        {
            Popup.SendDesignEvent("INITME", "BonusLevel_Lock", _bonusLevelModel.Name, "Show");
        }
    }
}

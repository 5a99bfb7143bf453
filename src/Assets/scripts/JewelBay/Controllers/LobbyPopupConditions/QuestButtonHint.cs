/*
 * Shows a one-time lobby hint pointing at a quest button. QuestButtonHint offers it when no value
 * is stored under its PlayerPrefs key and the player's last available non-bonus level matches the
 * configured level. It then waits for any dialogue conversation to end before starting the base
 * action, and fills the opened CatLobbyHintPopup through Init.
 */
using Assets.Modules.PopupManager;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.JewelBay.Controllers.LobbyPopupConditions;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using PixelCrushers.DialogueSystem;
using System.Collections;
using UnityEngine;

public class CatLobbyHintPopup : BaseNGUIPopup
{

    [SerializeField]
    private GameObject ArrowContainer;

    [SerializeField]
    private UILabel hintText;


    [SerializeField]
    private TweenScale tweener;

    public void Init(GameObject icon, string LocalizationTag = null, GameObject arrowedObj = null)
    {

        // The clone is parented under the popup but moved to the original icon's world position,
        // so it sits over the real button.
        var iconGo = NGUITools.AddChild(gameObject, icon);
        iconGo.transform.position = icon.transform.position;
        if (null == arrowedObj)
            ArrowContainer.transform.position = iconGo.transform.position;
        else
            ArrowContainer.transform.position = arrowedObj.transform.position;

        hintText.text = Localization.Get(LocalizationTag);

        // A click on the copied button closes the hint, so the icon passed in must carry a
        // UIButton.
        var button = (UIButton)iconGo.GetComponent(typeof(UIButton));
        var del = new EventDelegate(onCloseButton);
        button.onClick.Add(del);
        
    }

}

namespace Assets.scripts.JewelBay.Controllers.LobbyPopupConditions
{
    public class QuestButtonHint : HintAfterLvlCondition
    {

        [SerializeField]
        private GameObject toggleButton;

        [SerializeField]
        private string localizationTag;

        protected override void OnPopupOpen(Popup popup)
        {
            base.OnPopupOpen(popup);
            var catPopup = (CatLobbyHintPopup)popup;
            catPopup.Init(toggleButton, localizationTag);
        }

        public override bool CheckCondition()
        {
            return isReadyToShow();
        }

        protected bool isReadyToShow()
        {
            // Any stored value under the key suppresses the hint.
            if (PlayerPrefs.HasKey(playerPrefsKey))
                return false;

            AbstractGEManager gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));

            var udm = gem.getUserDataManager() as QUAVATRAUserDataManger;

            LvlModel _lvlModel = udm.GetLastAvailableNotBonusLvl(null, -1);
            return _lvlModel.name == lvlNumber;
        }

        public override bool StartAction()
        {
            StartCoroutine(WaitingCoroutine());
            return true;
        }
        IEnumerator WaitingCoroutine()
        {
            // Polls once per frame, so the hint never opens over a running conversation.
            while (DialogueManager.IsConversationActive)
            {
                yield return null;
            }
            base.StartAction();

        }
    }
}

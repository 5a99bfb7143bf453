/*
 * A lobby popup condition that lets a hint popup show only once, and only while the given level is
 * the player's first uncompleted level. Awake resolves the model manager. Opening the popup stores
 * the PlayerPrefs key, so every later check returns false.
 */
using Assets.Modules.utils.singletone;
using Controllers;
using GEM;
using UnityEngine;

namespace Assets.scripts.JewelBay.Controllers.LobbyPopupConditions
{
    public class HintAfterLvlCondition : PopupConditionAction
    {
        [Header("lvl fields")]
        [SerializeField]
        protected string lvlNumber;

        [SerializeField]
        protected string playerPrefsKey;

        private AbstractGEManager gem;
        private CommonGEModelManager _modelManager;

        public override bool CheckCondition()
        {
            return CheckHintReadyToShow();
        }

        protected bool CheckHintReadyToShow()
        {
            // If the key is present, the hint was already opened at some point.
            if (PlayerPrefs.HasKey(playerPrefsKey))
            {
                return false;
            }

            int lvl = 0;
            // A level number that does not parse means the hint never shows.
            if (!int.TryParse(lvlNumber, out lvl))
            {
                return false;
            }

            // Walks levels 1 to lvl. It returns true only if every earlier level is complete and
            // lvl itself is not. For example, with "3": if levels 1 and 2 are complete and 3 is
            // not, the result is true; if level 2 is incomplete, it is false. A value of 0 or
            // below skips the loop and returns false.
            for (int i = 1; i <= lvl; i++)
            {
                LvlModel lvlModel = _modelManager.GetLevelByNumber(i);
                if (i == lvl)
                {
                    return !lvlModel.lvlUD.isComplete;
                }
                if (!lvlModel.lvlUD.isComplete)
                {
                    return false;
                }
            }

            return false;
        }

        protected override void Awake()
        {
            gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
            _modelManager = gem.getModelManager() as CommonGEModelManager;
            base.Awake();
        }

        protected override void OnPopupOpen(Popup popup)
        {
            PlayerPrefs.SetInt(playerPrefsKey, 1);
            base.OnPopupOpen(popup);
        }
    }
}

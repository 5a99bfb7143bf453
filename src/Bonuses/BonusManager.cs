/*
 * Registry of bonus models keyed by their Name, and the entry point that opens each bonus's popup
 * through PopupManager. The dictionary constructor copies its argument, so later changes to the
 * caller's dictionary do not reach the registry.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;

namespace Bonuses
{
    public class BonusManager
    {
        private Dictionary<String, BonusModel> bonusModels;

        public BonusManager()
        {
            this.bonusModels = new Dictionary<string, BonusModel>();
        }

        public BonusManager(Dictionary<string, BonusModel> bonusModels)
        {
            this.bonusModels = new Dictionary<string, BonusModel>(bonusModels);
        }

        public void AddBonusModel(BonusModel bonusModel)
        {
            // Dictionary.Add throws when a model with the same Name is already registered.
            bonusModels.Add(bonusModel.Name, bonusModel);
        }

        public BonusModel GetBonusModel(string bonusName)
        {
            BonusModel result;
            // An unknown name yields null instead of throwing.
            bonusModels.TryGetValue(bonusName, out result);
            return result;
        }

        public void OpenBonusPopup(string bonusName, Action<Popup> onOpenAction = null, Action<Popup> onCloseAction = null,
            Action<string> onAbortAction = null)
        {
            OpenBonusPopup(GetBonusModel(bonusName), onOpenAction, onCloseAction, onAbortAction);
        }

        public void OpenBonusPopup(BonusModel bonusModel, Action<Popup> onOpenAction = null, Action<Popup> onCloseAction = null,
            Action<string> onAbortAction = null)
        {
            // The opened popup is cast to BonusPopup and given the model before the caller's
            // onOpenAction runs.
            Singleton<PopupManager>.Instance.OpenPopup(bonusModel.PopupName, popup =>
            {
                (popup as BonusPopup).Init(bonusModel);
                if (onOpenAction != null)
                {
                    onOpenAction(popup);
                }
            }, onCloseAction, onAbortAction);
        }
    }
}

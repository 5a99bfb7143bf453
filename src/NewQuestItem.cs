/*
 * Quest list entry. A click asks the QuestController to start the named quest and opens the
 * not-enough popup if it refuses. MakeCorrectAspect fits the texture within its previous bounds.
 */
using UnityEngine;

using Assets.Modules.PopupManager;
using Assets.Modules.utils.singletone;
using BillingModule;

public class NewQuestItem : MonoBehaviour {
    public string questName;
    public UILabel questLocolizedName;
    public UITexture questImage;

    public string toLessRumPopupName = "Popups/pca_notEnoughStarsPopup";

    private QuestController questController {
        get {
            // Requested under the BaseQuestController type and cast to QuestController.
            return (QuestController)ComponentProvider.GetProviderComponent(typeof(BaseQuestController));
        }
    }

    public void OnClick() {
        if(!questController.MakeQuest(questName)) {
        	Singleton<PopupManager>.Instance.OpenPopup(toLessRumPopupName);
        }
    }


    // Установка картинки с сохранением соотношения сторон
    public void MakeCorrectAspect() {

        float oldWidth = questImage.width;
        float oldHeight = questImage.height;

        questImage.MakePixelPerfect();
        float newWidth = questImage.width;
        float newHeight = questImage.height;

        // Example: old size 100x100 and pixel-perfect size 200x150 give ratios 2 and 1.5. Taking 2
        // yields 100x75, which fits inside the old box.
        float perfectSizeRatio = Mathf.Max(
            newWidth / oldWidth,
            newHeight / oldHeight
        );

        // If the native size is no larger in either dimension, the ratio is at most 1 and the
        // native size is kept. Otherwise the int cast truncates each side.
        if(perfectSizeRatio > 1) {
            questImage.width = (int)(questImage.width / perfectSizeRatio);
            questImage.height = (int)(questImage.height / perfectSizeRatio);
        }
    }

}

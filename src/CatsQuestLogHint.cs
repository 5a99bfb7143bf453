/*
 * Shows a one-time hint popup for the first quest in the log. Init stores the template and returns
 * if the PlayerPrefs flag already exists or the template is null. Otherwise it writes the flag and
 * opens the popup, passing the quest object, the localization key and the quest's abandon button.
 */
using Assets.Modules.utils.singletone;
using UnityEngine;

public class CatsQuestLogHint : MonoBehaviour {
    [SerializeField]
    private string playerPrefsKey = "questLogHintShowed";
    [SerializeField]
    private string popupResource = "QuestButtonHint/QuestButtonHint";
    [SerializeField]
    private string LocalizationKey = "questLogHint";

    [HideInInspector]
    public NGUIQuestTemplateExtended FirstQuestObject;


    public void Init(NGUIQuestTemplateExtended template) {
        FirstQuestObject = template;
        if(PlayerPrefs.HasKey(playerPrefsKey) ||
        FirstQuestObject == null) {
            return;
        }
        // The flag is written before the popup opens, so the hint is not offered again even if
        // this popup never appears.
        PlayerPrefs.SetInt(playerPrefsKey, 1);
        Singleton<Assets.Modules.PopupManager.PopupManager>.Instance.OpenPopup(popupResource, delegate (Popup popup) {
            ((CatLobbyHintPopup)popup).Init(
                FirstQuestObject.gameObject,
                LocalizationKey,
                FirstQuestObject.abandonButton.gameObject);
        });
    }

}

/*
 * On Start, opens the beta test popup once. It opens only when the last available non-bonus level
 * is at least ShowAfterLevel and the PlayerPrefs key has not been written yet. Writing the key
 * afterwards keeps the popup from opening again.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Modules.PopupManager;

public class BetaTestPopupController : MonoBehaviour
{
    public List<GameObject> accentedGameObject;
    public string playerPrefsKey = "BetaTestPopupShowed";
    public int ShowAfterLevel = 7;
    public string popupResource = "BetaTest/BetaTestPopup";


	void Start ()
	{
	    if (CheckForShowAvailability())
		{
            // The callback passes the accented objects into the popup once it has opened.
            PopupManager.Instance.OpenPopup(popupResource, popup => (((BetaTestPopup)popup)).Init(accentedGameObject));
            // The stored value is never read. CheckForShowAvailability tests only whether the key
            // exists.
            PlayerPrefs.SetInt(playerPrefsKey, 102);
        }
	}

    bool CheckForShowAvailability()
    {
        var geManager = (AbstractGEManager)Assets.Modules.utils.singletone.ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var udManager = (Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager.QUAVATRAUserDataManger)(geManager.getUserDataManager());
        int lastLevelNumber = udManager.GetLastAvailableNotBonusLvl().calcLvlNumber();
        // With ShowAfterLevel = 7, level 6 returns false and level 7 returns true, provided the
        // key is absent.
        if (PlayerPrefs.HasKey(playerPrefsKey) || lastLevelNumber < ShowAfterLevel)
			return false;
        else
			return true;
    }

}

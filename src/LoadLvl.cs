/*
 * Loads the player's last available non-bonus level when clicked.
 */
using UnityEngine;
using PixelCrushers.DialogueSystem;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.Modules.utils.singletone;

public class LoadLvl : MonoBehaviour {

    private LvlModel lvlModel;

    void Start()
    {
        AbstractGEManager gem = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        var udm = (QUAVATRAUserDataManger)gem.getUserDataManager();
        // The level is read only once at Start, so later progress isn't picked up by Click.
        lvlModel = udm.GetLastAvailableNotBonusLvl(null, -1);
    }

    public void Click() {
        GameSceneLoader.GetInstance().LoadLevel(lvlModel, true, "pc_inGame 2");
    }
}

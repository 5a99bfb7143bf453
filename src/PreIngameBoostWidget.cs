/*
 * Shows a pre-game boost as active or locked by comparing a level number with the boost's unlock
 * level. Awake reads that unlock level for the boost's resource name from the user data manager,
 * overwriting the serialized value, and fills the "from level" label. Start picks the level to
 * test: either the scene cycle controller's current level or the last opened non-bonus level.
 * CheckWidget then toggles the two widget objects and lays out the grid again.
 */
using SocialClientModule;
using UnityEngine;
using Assets.scripts.inGame.InGameCycleController;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.inGame;
using GEM;
using ComponentProvider = Assets.Modules.utils.singletone.ComponentProvider;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;

public class PreIngameBoostWidget : MonoBehaviour
{
    [SerializeField]
    private GameObject activeWidget;
    [SerializeField]
    private GameObject inactiveWidget;
    [SerializeField]
    private int unlockingLevelNumber;
    [SerializeField]
    private UIGrid grid;
    [SerializeField]
    private UILabel unlockFromLabel;
    [SerializeField]
    private PreingameBoostController boostController;
    [SerializeField]
    public bool checkOnCurrent = true;

    private void Awake()
    {
        AbstractGEManager geManager = ComponentProvider.GetProviderComponent(typeof(AbstractGEManager)) as AbstractGEManager;
        PCGEUserDataManger ud_manager = geManager.getUserDataManager() as PCGEUserDataManger;
        unlockingLevelNumber = ud_manager.GetUnlockingLvlNumber(boostController.ResourceName);
        unlockFromLabel.text = string.Format(Localization.Get("from_x_lvl"), unlockingLevelNumber);
    }

    private void Start()
    {
        // Unity's overloaded equality makes this true for a destroyed component.
        if (this == null)
        {
            return;
        }

        BaseInGameCycleController cycleController = SceneComponentProvider.GetComponent(typeof(BaseInGameCycleController)) as BaseInGameCycleController;

        // With no cycle controller in the scene, the widget objects keep whatever active state
        // they already have.
        if (cycleController == null)
        {
            return;
        }

        LvlModel lvlModel = checkOnCurrent ? cycleController.CurrentLvl : GetLasOpenedLevelModel();
        CheckWidget(lvlModel);
    }

    private LvlModel GetLasOpenedLevelModel()
    {
        AbstractGEManager gEManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        QUAVATRAUserDataManger uDataManager = (QUAVATRAUserDataManger)gEManager.getUserDataManager();
        return uDataManager.GetLastAvailableNotBonusLvl(null, -1);
    }

    public void CheckWidget(LvlModel lvlModel)
    {
        if (lvlModel == null)
        {
            return;
        }

        if(activeWidget == null || inactiveWidget == null)
        {
            return;
        }

        // A boost that unlocks at 5 turns active once calcLvlNumber returns 4 or more; the debug
        // flag unlocks all boosts.
        if (DebugModel.UnlockBoosters ||  lvlModel.calcLvlNumber() + 1 >= unlockingLevelNumber)
        {
            activeWidget.SetActive(true);
            inactiveWidget.SetActive(false);
        }
        else
        {
            activeWidget.SetActive(false);
            inactiveWidget.SetActive(true);
        }

        if (grid != null)
        {
            grid.Reposition();
        }
    }
}

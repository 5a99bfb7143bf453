/*
 * On click, has the fortune wheel's free-spin resource build user-data modifications for the value
 * 1, with false as the second argument. The modifications are then applied through the user data
 * manager, so the change follows the same path as other user-data updates.
 */
using System.Collections.Generic;
using Assets.modules.utils.timer;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using UnityEngine;

public class SkipChestWaitng : MonoBehaviour {
    public void Click() {
        AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        CommonGEModelManager modelManager = geManager.getModelManager() as CommonGEModelManager;
        List<UDModification> modifications = modelManager.FreeSpinOfFortuneWheelResource.ResourceUserData.CreateModificationByValue(1, false);
        QUAVATRAUserDataManger udm = geManager.getUserDataManager() as QUAVATRAUserDataManger;
        udm.applayUDModifications(modifications);
    }
}

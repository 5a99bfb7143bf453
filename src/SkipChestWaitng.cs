using System.Collections.Generic;
using Assets.modules.utils.timer;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using UnityEngine;

public class SkipChestWaitng : MonoBehaviour {
    public void Click() {
        AbstractGEManager m_geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        CommonGEModelManager modelManager = m_geManager.getModelManager() as CommonGEModelManager;
        // Sets the free spin resource to 1 in user data, so the next spin skips the wait.
        List<UDModification> udmoda = modelManager.FreeSpinOfFortuneWheelResource.ResourceUserData.CreateModificationByValue(1, false);
        QUAVATRAUserDataManger udm = m_geManager.getUserDataManager() as QUAVATRAUserDataManger;
        udm.applayUDModifications(udmoda);
    }
}

/*
 * Starts a countdown for how long the inspector-selected resource needs to restore its next unit.
 * Start gets the global manager, finds that resource's model, asks the user data manager for its
 * timer, and passes the remaining seconds to the date timer control before starting it. If the
 * model manager or resource map is missing, or the resource is not in the map, it logs an error
 * and the control is never started.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using Assets.scripts.JewelBay.Controls;
using GEM;
using UnityEngine;

namespace Assets.scripts.JewelBay.Components
{
    public class NguiResourceTimer : MonoBehaviour
    {
        [SerializeField]
        private DateTimerControl _dateTimerControl;

        [SerializeField]
        private ModelManagerResources _managerResources;

        void Start()
        {
            AbstractGEManager manager = ComponentProvider.GetProviderComponent(
                typeof(AbstractGEManager)) as AbstractGEManager;
            CommonGEModelManager modelManager = manager.getModelManager() as CommonGEModelManager;
            if (modelManager == null || modelManager.ResourceModels == null || !modelManager.ResourceModels.ContainsKey(_managerResources))
            {
                Debug.LogError("Timer exception: empty resource model");
                return;
            }
            ResourceModel resModel = modelManager.ResourceModels[_managerResources];
            QUAVATRAUserDataManger userDataManager = (QUAVATRAUserDataManger)manager.getUserDataManager();
            ResourceTimer resourceTimer = userDataManager.GetResourceTimer(resModel);

            // The TimeSpan is converted to total seconds as a float. For example, 4 min 30 s
            // becomes 270.
            _dateTimerControl.Duration = (float)resourceTimer.TimeToRestore.TotalSeconds;
            _dateTimerControl.StartTimer();
        }
    }
}

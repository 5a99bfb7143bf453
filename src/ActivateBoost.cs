/*
 * Shows at most one boost object. On Start it looks up the ResourceModel named after each object
 * in boosts and activates the first one the user data manager reports as available.
 */
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using Assets.scripts.moduleImplementations.GEManagerImpl.geUserDataManager;
using GEM;
using UnityEngine;
using System.Collections.Generic;

public class ActivateBoost : MonoBehaviour
{
    [SerializeField]
    List<GameObject> boosts;
	// Use this for initialization
    void Start()
    {
        AbstractGEManager geManager = (AbstractGEManager)ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        CommonGEModelManager modelManager = geManager.getModelManager() as CommonGEModelManager;
        QUAVATRAUserDataManger userDataManager = geManager.getUserDataManager() as QUAVATRAUserDataManger; 
        foreach (GameObject go in boosts)
        {
            // Each boost object's name must match a ResourceModel name. Both managers must be of
            // the cast types, because an as-cast yields null otherwise.
            ResourceModel rm = modelManager.getModelByName(typeof(ResourceModel), go.name) as ResourceModel;
            if (userDataManager.IsSkillAvailable(rm))
            {
                go.SetActive(true);
                break;
            }
        }
    }
}

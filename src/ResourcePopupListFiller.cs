/*
 * Fills a popup list with the names of every ResourceModel held by the GE manager's model manager,
 * which it looks up through ComponentProvider, each time the object is enabled.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.scripts.moduleImplementations.GEManagerImpl.geModelManager.models;
using UnityEngine;

public class ResourcePopupListFiller : MonoBehaviour
{
    public UIPopupList list;

    /// <summary>
    /// Running on each enable rebuilds the items from the current models, replacing the previous
    /// list rather than appending to it.
    /// </summary>
    void OnEnable()
    {
        AbstractGEManager geManager = (AbstractGEManager) ComponentProvider.GetProviderComponent(typeof(AbstractGEManager));
        BaseGEModelManager modelManager = (BaseGEModelManager) geManager.getModelManager();
        List<GEModel> models = modelManager.getModels(typeof(ResourceModel));
        var resources = new List<string>();
        foreach (var item in models)
        {
            // Names keep the order in which getModels returned the models.
            resources.Add((item as ResourceModel).Name);
        }
        list.items = resources;
    }
}

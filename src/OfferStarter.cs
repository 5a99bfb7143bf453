/*
 * Activates and shows offers by name. ToolAction gathers every OfferModel from the GE model
 * manager. For each model whose name matches the input text, it marks the offer active at the
 * current Unix time and opens its popup, then calls CompleteAction.
 */
using System.Collections.Generic;
using Assets.Modules.utils.singletone;
using Assets.Scripts.DebugTools;
using Sales;
using UnityEngine;
using GEM;

public class OfferStarter : BaseDebugTool
{
    #region Fields

    public UIInput input;

    #endregion

    #region Utils properties

    OfferManager OfferManager
    {
        get { return ComponentProvider.GetProviderComponent(typeof(OfferManager)) as OfferManager;}
    }

    #endregion

    #region Methods

    protected override void ToolAction()
    {
        // Empty input returns before CompleteAction is called.
        if (string.IsNullOrEmpty(input.value)) return;

        CommonGEManager manager = (CommonGEManager) ComponentProvider.GetProviderComponent(typeof (AbstractGEManager));
        CommonGEModelManager modelManager =(CommonGEModelManager) manager.getModelManager();

        List<GEModel> offerList = modelManager.getModels(typeof (OfferModel));

        foreach (GEModel model in offerList)
        {
            // Every matching model is handled, so duplicate names open several popups.
            if (model.name == input.text)
            {
                OfferModel offer = model as OfferModel;

                OfferManager.OnOfferBecameActive(offer, Assets.modules.utils.TimeUtils.GetUnixTimeStamp());
                OfferManager.ShowOfferPopup(model as OfferModel);
            }
        }

        CompleteAction();
    }
    #endregion
}

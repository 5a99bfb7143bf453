/*
 * Popup that displays the texture given as its first init argument, which must be a Texture2D or
 * the cast throws.
 */
using Assets.modules.BillingModule_git.ProductControllers.ResourceFactories;
using Assets.Modules.PopupManager;
using UnityEngine;

public class CompleteLocationPopup : BaseNGUIPopup
{
    public UITexture texture;

    public override void ObjectiveInit(params object[] objects)
    {
        base.ObjectiveInit(objects);

        Texture2D tex = (Texture2D)objects[0];
        texture.mainTexture = tex;
    }
};

/*
 * Registers this parameters component under its own type in Awake, so others can fetch it through
 * SceneComponentProvider.
 */
using Assets.Modules.utils.singletone;
namespace Tweeners
{
    public class CellPositionDamagingControllerParams : BaseCellPositionDamagingControllerParams
    {
        private void Awake()
        {
            SceneComponentProvider.RegisterComponent(typeof(CellPositionDamagingControllerParams), this);
        }
    }
}

/*
 * Reports itself initialized as soon as Init is called, ignoring any parameters.
 */
namespace Assets.Modules.PopupManager
{
    public class NoInitCompositePopupPart : CompositePopupPart
    {
        public override void Init(object initParams = null)
        {
            SendInitializedEvent();
        }
    }

}

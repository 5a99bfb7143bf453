/*
 * A popup that hands its offer model to an OfferPopupComponent and passes itself as the owning
 * popup. It deinitializes that component before the base hide runs.
 */
using Assets.Modules.PopupManager;

namespace Sales
{
    public class NGUIOfferPopup : BaseNGUIPopup, IOfferPopup
    {
        public OfferPopupComponent offerPopupComponent;

        public void Setup(OfferModel offerModel)
        {
            offerPopupComponent.Setup(offerModel, this);
        }

        protected override void onHide(PopupState prevState, bool isSilent)
        {
            offerPopupComponent.Deinit();
            
            base.onHide(prevState, isSilent);
        }
    }
}

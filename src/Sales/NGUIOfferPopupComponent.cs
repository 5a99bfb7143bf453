/*
 * Gives the offer popup component its NGUI display. Name and timer text are copied to every
 * non-null label in the matching array, and a null array is skipped. The grid is laid out again
 * once the base class has created the product views.
 */
namespace Sales
{
    public class NGUIOfferPopupComponent : OfferPopupComponent
    {
        public UIGrid viewsGrid;
        public UILabel[] offerNameLabels;
        public UILabel[] offerTimerLabels;

        protected override void SetOfferNameLabelsText(string offerName)
        {
            if (offerNameLabels == null)
                return;

            for (int i = 0; i < offerNameLabels.Length; i++)
            {
                if (offerNameLabels[i] != null)
                    offerNameLabels[i].text = offerName;
            }
        }

        protected override void SetTimerLabelsText(string timerText)
        {
            if (offerTimerLabels == null)
                return;

            for (int i = 0; i < offerTimerLabels.Length; i++)
            {
                if (offerTimerLabels[i] != null)
                    offerTimerLabels[i].text = timerText;
            }
        }

        protected override void CreateProductViews()
        {
            base.CreateProductViews();

            // This runs after the base call, so the layout pass happens only once the new views
            // exist.
            if (viewsGrid != null)
            {
                viewsGrid.Reposition();
            }
        }
    }
}

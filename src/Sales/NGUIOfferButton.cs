/*
 * Binds the abstract offer button to NGUI labels: the name and timer texts from the base class go
 * to two inspector-assigned labels, and each is skipped when unassigned.
 */
using UnityEngine;

namespace Sales
{
    public class NGUIOfferButton : OfferButton
    {
        public UILabel offerNameLabel;
        public UILabel timerLabel;

        protected override void SetOfferNameLabelText(string offerNameText)
        {
            if (offerNameLabel == null)
            {
                return;
            }

            offerNameLabel.text = offerNameText;
        }

        protected override void SetTimerLabelText(string timerText)
        {
            if (timerLabel == null)
            {
                return;
            }

            timerLabel.text = timerText;
        }
    }
}

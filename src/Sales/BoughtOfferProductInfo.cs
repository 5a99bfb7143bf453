/*
 * Pairs an offer product with the integer timestamp at which it was bought, as a plain record.
 */
namespace Sales
{
    public class BoughtOfferProductInfo
    {
        public OfferProduct product;
        public int boughtTimeStamp;

        public BoughtOfferProductInfo(OfferProduct product, int boughtTimeStamp)
        {
            this.product = product;
            this.boughtTimeStamp = boughtTimeStamp;
        }
    }
}

namespace Sales
{
    /// <summary>
    /// How an offer ended: the products bought from it, none when it expired unbought.
    /// </summary>
    public class BoughtOfferInfo
    {
        public readonly OfferModel offerModel;
        public readonly BoughtOfferProductInfo[] boughtProducts;

        public BoughtOfferInfo(OfferModel offerModel)
            : this(offerModel, new BoughtOfferProductInfo[0])
        {
        }

        public BoughtOfferInfo(OfferModel offerModel, BoughtOfferProductInfo[] boughtProducts)
        {
            this.offerModel = offerModel;
            this.boughtProducts = boughtProducts;
        }

        public bool WasBought
        {
            get { return boughtProducts.Length > 0; }
        }

        /// <summary>
        /// Time stamp of the last purchase, 0 when nothing was bought.
        /// </summary>
        public int LatestBoughtTimeStamp
        {
            get
            {
                int latest = 0;
                for (int i = 0; i < boughtProducts.Length; i++)
                {
                    if (boughtProducts[i].boughtTimeStamp > latest)
                        latest = boughtProducts[i].boughtTimeStamp;
                }
                return latest;
            }
        }
    }
}

/*
 * An offer product override whose IsValid always reports true.
 */
namespace Sales
{
    public class DefaultOfferProductOverride: OfferProductOverride
    {
        public DefaultOfferProductOverride()
        {
        }

        public override bool IsValid { get { return true; } }
    }
}

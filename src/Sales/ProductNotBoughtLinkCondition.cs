/*
 * Inverts ProductBoughtLinkCondition, so a missing bought-products argument makes this condition
 * pass.
 */
namespace Sales
{
    public class ProductNotBoughtLinkCondition : ProductBoughtLinkCondition
    {
        public ProductNotBoughtLinkCondition()
        {
        }

        public override bool CheckCondition(LinkConditionArgs args)
        {
            return !base.CheckCondition(args);
        }
    }
}

/// <summary>
/// Game model for a product's price, mapped from the "product_id", "currency" and "price" fields,
/// and it has no name field. UnityBillingProvider overwrites currency and price with store values.
/// </summary>
public class ProductPriceModel : GEModel
{
    public ProductPriceModel(int id, string name) : base(id, name)
    {
    }

    public override bool HasNameField
    {
        get { return false; }
    }

    [ModelFieldAttribute("product_id")]
    public int product_id
    { get; set; }

    [ModelFieldAttribute("currency")]
    public string currency
    { get; set; }

    [ModelFieldAttribute("price")]
    public string price
    { get; set; }

    public ProductModel product
    { get; set; }
}

/*
 * Model pairing a modification id with a product id, both read through ModelField attributes.
 */
using UnityEngine;

public class ProductInGameCurrencyLinkModel : GEModel {
    public ProductInGameCurrencyLinkModel(int id, string name)
        : base(id, name)
    {

    }

    [ModelField("modification_id")]
    public int Modification { get; set; }

    [ModelField("product_id")]
    public int Product { get; set; }
}

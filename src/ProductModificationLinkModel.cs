/*
 * Pairs modification and product ids like the in-game currency link, but reports that it has no
 * name field.
 */
using UnityEngine;

public class ProductModificationLinkModel : GEModel {
    public ProductModificationLinkModel(int id, string name)
        : base(id, name)
    {

    }

    public override bool HasNameField { get { return false; } }
    [ModelField("modification_id")]
    public int Modification { get; set; }

    [ModelField("product_id")]
    public int Product { get; set; }
}

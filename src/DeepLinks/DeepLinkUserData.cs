/*
 * Per-model user data for a deep link, holding a single numeric "used" field that marks whether
 * the link has been consumed.
 */
namespace DeepLinks
{
  [GEUserData("modelId", "modelName")]
  public class DeepLinkUserData : GEUserData
  {
    public const string UD_TABLE_NAME = "DeepLinksUD";

    public const string USED_FIELD_NAME = "used";

    private GEUDFieldNumeric usedField;

    public DeepLinkUserData(GEModel model) : base(model)
    {
      usedField = new GEUDFieldNumeric(USED_FIELD_NAME,
                                       0,
                                       GEUDFieldNumeric.SyncStrategy.Max,
                                       0,
                                       1);
      fields.Add(usedField.Name, usedField);
    }

    public bool IsUsed
    {
      // Any nonzero value counts as used.
      get { return usedField.Value != 0; }
    }

    public UDModification CreateUsedModification()
    {
      // The modification targets the DeepLinkModel with this data's model name and sets its used
      // field to 1, which IsUsed reads as used.
      return UDModification.createUDModification(typeof(DeepLinkModel),
                                                 Model.Name,
                                                 USED_FIELD_NAME,
                                                 1,
                                                 null);
    }
  }
}

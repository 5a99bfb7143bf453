/// <summary>
/// Player value of a persistent preference, kept as text in the "data" column of PersistentPrefsUD.
/// </summary>
[GEUserData("modelId", "modelName")]
public class PersistentPrefUserData : GEUserData
{
    public const string UD_TABLE_NAME = "PersistentPrefsUD";

    public const string DATA_FIELD_NAME = "data";

    private GEUDFieldString dataField;

    public PersistentPrefUserData(GEModel model) : base(model)
    {
        dataField = new GEUDFieldString(DATA_FIELD_NAME, null);
        fields.Add(dataField.Name, dataField);
    }

    public string data
    {
        get { return dataField.Value; }
    }

    public UDModification CreateModification(string value)
    {
        return UDModification.createStringUDModification(typeof(PersistentPrefModel), null, Model.Name, DATA_FIELD_NAME, value);
    }
}

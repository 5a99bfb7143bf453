/*
 * Declares a GEModel tagged persistentPref that adds only a table-name constant.
 */
using System.Xml.Serialization;

[GEModel("persistentPref")]
public class PersistentPrefModel : GEModel
{
    public const string MODEL_TABLE_NAME = "PersistentPrefs";

    public PersistentPrefModel (int id, string name) : base (id, name)
    {
    }
}

/*
 * Constants for syncing stored field modifications: endpoint paths, a local SQLite database name,
 * preference keys, JSON keys and SQL fragments for a modifications table.
 */
namespace UserDataSync
{
  public static class ModificationsSyncConstants
  {
    public const string SHORT_URL = "/mobile/modifications";
    public const string DEBUG_URL = "http://dev.sync.example" + SHORT_URL;
    public const string RELEASE_URL = "https://app.sync.example" + SHORT_URL;
    public const string DATABASE_NAME = "unsynced.sqlite";

    public const string LATEST_APPLIED_MODS = "latestAppliedMods";
    public const string NEXT_MODIFICATION_ID_KEY = "nextModificationKey";

    public const string JSON_NULL_VALUE = "";

    /// <summary>
    /// KEY_MOD_ID is the string id, the same name as the table's id column.
    /// </summary>
    public const string KEY_DEVICE_ID = "device_id";
    public const string KEY_MOD_ID = "id";
    public const string KEY_MODEL_NAME = "model_name";
    public const string KEY_MODEL_TYPE = "model_type";
    public const string KEY_FIELD_NAME = "field_name";
    public const string KEY_FIELD_VALUE = "field_value";
    public const string KEY_FIELD_DELTA = "field_delta";
    public const string KEY_APPLY_TIME = "apply_time";
    public const string KEY_IS_STRING = "is_string";
    public const string KEY_MODIFICATIONS = "modifications";
    public const string KEY_LAST_MODIFICATION = "last_modification";

    /// <summary>
    /// The string ends after VALUES(, so callers must append eight values in the listed column
    /// order and then a closing parenthesis.
    /// </summary>
    public const string INSERT_QUERY_BASE = "INSERT INTO modifications " +
      "(id, model_name, model_type, field_name, field_value, field_delta, apply_time, is_string) VALUES(";

    /// <summary>
    /// Reads at most 10 rows, with the oldest apply_time first.
    /// </summary>
    public const string SELECT_QUERY = "SELECT * FROM modifications ORDER BY apply_time ASC LIMIT 10";

    /// <summary>
    /// The string ends after IN (, so callers append the id list and then a closing parenthesis.
    /// </summary>
    public const string DELETE_QUERY_BASE = "DELETE FROM modifications WHERE id IN (";

    public const string UNKNOWN_MODEL_TYPE = "unkown_model_type";

    public const float TIMED_SYNC_INTERVAL = 30f;
  }
}

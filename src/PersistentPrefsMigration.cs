/*
 * Two migrations for the persistent prefs user data table. Each CheckCondition first passes the
 * base check, then queries the file's schema: the first runs only when the table is missing, the
 * second only when the table lacks its "name" column. Each ApplyMigration runs one DDL statement;
 * only on success does it call the base step and report Success.
 */
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;
using SQLite;

/// <summary>
/// Adds the persistent prefs user data table to a user data file that has none. Model names are
/// read from its "name" column, which mirrors modelName.
/// </summary>
public class PersistentPrefsMigration : MigrationConditionAction
{
    public PersistentPrefsMigration(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion, bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName, newFileVersion, updateFileVersion, saveFileVersion)
    {
    }

    public override bool CheckCondition()
    {
        if (!base.CheckCondition())
        {
            return false;
        }

        ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        var result = db.ExecuteQuery(string.Format("SELECT * FROM sqlite_master WHERE type='table' AND name='{0}';", PersistentPrefUserData.UD_TABLE_NAME));
        return result.Rows.Count == 0;
    }

    protected override bool ApplyMigration()
    {
        ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        // "name" is a VIRTUAL generated column, so it is computed from modelName on read and never
        // stored or written separately.
        string query = string.Format("CREATE TABLE IF NOT EXISTS {0} (modelName text PRIMARY KEY, data text, d_data integer NOT NULL DEFAULT 0, name text GENERATED ALWAYS AS (modelName) VIRTUAL);", PersistentPrefUserData.UD_TABLE_NAME);
        // On failure, false is returned before base.ApplyMigration and OnActionComplete, so
        // neither runs.
        if (!db.ExecuteNonQuery(query))
        {
            return false;
        }

        base.ApplyMigration();
        OnActionComplete(Controllers.ActionStatus.Success);
        return true;
    }
}

/// <summary>
/// Gives an older persistent prefs table the "name" column the model loading reads.
/// </summary>
public class PersistentPrefsMigration2 : MigrationConditionAction
{
    public PersistentPrefsMigration2(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion, bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName, newFileVersion, updateFileVersion, saveFileVersion)
    {
    }

    public override bool CheckCondition()
    {
        if (!base.CheckCondition())
        {
            return false;
        }

        ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        // table_xinfo is used because it also lists hidden and generated columns, which table_info
        // leaves out; with table_info, an existing "name" column would not be found and the ALTER
        // would be attempted again.
        var result = db.ExecuteQuery(string.Format("SELECT name FROM pragma_table_xinfo('{0}') WHERE name='name';", PersistentPrefUserData.UD_TABLE_NAME));
        return result.Rows.Count == 0;
    }

    protected override bool ApplyMigration()
    {
        ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        // SQLite lets ALTER TABLE add a generated column only as VIRTUAL, not STORED.
        string query = string.Format("ALTER TABLE {0} ADD COLUMN name text GENERATED ALWAYS AS (modelName) VIRTUAL;", PersistentPrefUserData.UD_TABLE_NAME);
        if (!db.ExecuteNonQuery(query))
        {
            return false;
        }

        base.ApplyMigration();
        OnActionComplete(Controllers.ActionStatus.Success);
        return true;
    }
}

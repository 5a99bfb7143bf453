/*
 * Adds last_restore_start_time and d_last_restore_start_time to resources and seeds the first from
 * modified_at. It runs only while the resources table lacks last_restore_start_time.
 */
using System.Collections.Generic;
using Assets.Scripts.Controllers;
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;

public class ResourceLastRestoreStartTimeMigrationAction : MigrationConditionAction
{
    private const string TABLE_INFO_QUERY_STRING = "PRAGMA table_info(resources);";
    private const string COLUMN_NAME = "name";
    
    private const string FIELD_QUERY_STRING =
        "ALTER TABLE resources ADD COLUMN last_restore_start_time INTEGER NOT NULL DEFAULT 0;";
    private const string D_FIELD_QUERY_STRING =
        "ALTER TABLE resources ADD COLUMN d_last_restore_start_time INTEGER NOT NULL DEFAULT 0;";
    private const string DEFAULT_VALUES_QUERY_STRING = "UPDATE resources SET last_restore_start_time = modified_at;";
    
    public ResourceLastRestoreStartTimeMigrationAction(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion,
        bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName,
        newFileVersion, updateFileVersion, saveFileVersion)
    {
    }
    
    public override bool CheckCondition()
    {
        if (!base.CheckCondition()) return false;
        
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        var tableInfoMetaData = db.ExecuteQuery(TABLE_INFO_QUERY_STRING);
        var condition = true;
        for (var index = tableInfoMetaData.Rows.Count - 1; index >= 0; index--)
        {
            var columnName = tableInfoMetaData.Rows[index][COLUMN_NAME] as string;
            if (columnName == "last_restore_start_time")
            {
                condition = false;
                break;
            }
        }
        
        return condition;
    }
    
    protected override bool ApplyMigration()
    {
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);

        // The three statements go through ExecuteNonQuery together. The UPDATE comes last because
        // it needs the new column, and copies each row's modified_at into it, while
        // d_last_restore_start_time stays 0. A false result returns false without calling
        // OnActionComplete.
        if (!db.ExecuteNonQuery(new List<string>
                {
                    FIELD_QUERY_STRING,
                    D_FIELD_QUERY_STRING,
                    DEFAULT_VALUES_QUERY_STRING
                })) return false;
        
        OnActionComplete(Controllers.ActionStatus.Success);
        return true;
    }
}

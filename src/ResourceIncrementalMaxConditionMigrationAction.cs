/*
 * Adds integer columns incremental_max and d_incremental_max, default 0, to the resources table;
 * whether it runs is left to the base CheckCondition.
 */
using System;
using Assets.Scripts.Controllers;
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;

public class ResourceIncrementalMaxConditionMigrationAction : MigrationConditionAction
{
    private string[] _queryStrings = new []
    {
        "ALTER TABLE resources ADD incremental_max INTEGER NOT NULL DEFAULT 0",
        "ALTER TABLE resources ADD d_incremental_max INTEGER NOT NULL DEFAULT 0"
    };
    
    public ResourceIncrementalMaxConditionMigrationAction(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion,
        bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName,
        newFileVersion, updateFileVersion, saveFileVersion)
    {
    }
    
    protected override bool ApplyMigration()
    {
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        foreach (var query in _queryStrings)
        {
            // A column that already exists raises a duplicate column name error, which is ignored
            // so a repeated run completes. Any other exception is rethrown and success is not
            // reported.
            try
            {
                db.ExecuteNonQuery(query);
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("duplicate column name"))
                    throw e;
            }
        }
        
        OnActionComplete(Controllers.ActionStatus.Success);
        return true;
    }
}

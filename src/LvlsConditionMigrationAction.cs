/*
 * Adds integer columns state and d_state, default 0, to the lvls table, and leaves the decision to
 * run to the base CheckCondition.
 */
using System;
using Assets.Scripts.Controllers;
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;

public class LvlsConditionMigrationAction : MigrationConditionAction
{
    private string[] _queryStrings = new string[]
    {
        "ALTER TABLE lvls ADD state INTEGER UNSIGNED NOT NULL DEFAULT 0",
        "ALTER TABLE lvls ADD d_state INTEGER UNSIGNED NOT NULL DEFAULT 0"
    };

    public LvlsConditionMigrationAction(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion,
        bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName,
        newFileVersion, updateFileVersion, saveFileVersion)
    {
    }

    protected override bool ApplyMigration()
    {
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        foreach (var query in _queryStrings)
        {
            // Each ALTER runs separately. A duplicate column name error means the column already
            // exists and is skipped, so a rerun still succeeds. Other UniversalSqliteException
            // errors are rethrown, and other exception types are not caught.
            try
            {
                db.ExecuteNonQuery(query);
            }
            catch (UniversalSqliteException e)
            {
                if (!e.Message.Contains("duplicate column name"))
                    throw e;
            }
        }
        
        OnActionComplete(Controllers.ActionStatus.Success);
        return true;
    }
}

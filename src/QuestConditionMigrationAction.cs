/*
 * Makes sure a quests table exists with seen and d_seen columns. It creates the table when it is
 * missing, otherwise adds the two columns, and runs only when the stored definition lacks d_seen.
 */
using System;
using Assets.Scripts.Controllers;
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;

public class QuestConditionMigrationAction : MigrationConditionAction
{
    /// <summary>
    /// The CREATE does nothing for an existing table. On a freshly created table both ALTERs fail
    /// as duplicates, which ApplyMigration tolerates.
    /// </summary>
    private string[] _queryStrings = new string[]
    {
            @"CREATE TABLE IF NOT EXISTS `quests` (
	            `modelId`	INTEGER NOT NULL,
	            `startTime`	INTEGER,
                `d_startTime`	INTEGER,
	            `state`	INTEGER,
                `d_state`	INTEGER,
                `seen`	INTEGER,
                `d_seen`	INTEGER,
	            `modelName`	TEXT,
                PRIMARY KEY(modelId)
            );",
        "ALTER TABLE `quests` ADD COLUMN `seen` INTEGER NOT NULL DEFAULT 0;",
        "ALTER TABLE `quests` ADD COLUMN `d_seen` INTEGER NOT NULL DEFAULT 0;"
    };

    public QuestConditionMigrationAction(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion,
        bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName,
        newFileVersion, updateFileVersion, saveFileVersion)
    {
    }

    /// <summary>
    /// Runs when sqlite_master has no quests table, or when the existing quests table is missing
    /// the seen columns.
    /// </summary>
    public override bool CheckCondition()
    {
        if (!base.CheckCondition()) return false;
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        // The LIKE test runs against the CREATE statement text kept in sqlite_master, which also
        // reflects columns added later with ALTER TABLE.
        var tableInfoMetaData =
            db.ExecuteQuery(string.Format(@"SELECT * from sqlite_master WHERE type='table' and name='quests' and sql LIKE '%d_seen%';"));
        if (tableInfoMetaData.Rows.Count == 0)
            return true;
        return false;
    }

    protected override bool ApplyMigration()
    {
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        foreach (var query in _queryStrings)
        {
            // Example: a table that already has seen but not d_seen gets a duplicate-column error
            // on the first ALTER, which is ignored, and then d_seen is added. Other errors are
            // logged and rethrown.
            try
            {
                db.ExecuteNonQuery(query);
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("duplicate column name"))
                {
                    UnityEngine.Debug.LogException(e);
                    throw e;
                }
            }
        }
        
        OnActionComplete(Controllers.ActionStatus.Success);
        return true;
    }
}

/*
 * Migration step that creates the quests table in the database named by the inherited file name,
 * then reports Success; IF NOT EXISTS leaves an existing table untouched.
 */
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;
using Controllers;
using System;
using UnityEngine;

public class ConversationConditionMigrationAction : MigrationConditionAction
{
    private string[] _queryStrings = { string.Format(@"CREATE TABLE IF NOT EXISTS `quests` (
	            `modelId`	INTEGER NOT NULL,
	            `state`	INTEGER,
                `d_state`	INTEGER,
	            `modelName`	TEXT,
                PRIMARY KEY(modelId)
            );") };

    public ConversationConditionMigrationAction(int minFileVersion, int maxFileVersion, string fileName,
        int newFileVersion, bool updateFileVersion = true, bool saveFileVersion = false)
        : base(minFileVersion, maxFileVersion, fileName, newFileVersion, updateFileVersion, saveFileVersion)
    {
    }

    /// <summary>
    /// Opens the database through the SQLite manager and runs each statement. An exception whose
    /// message contains "duplicate column name" is ignored; any other is rethrown before the
    /// Success event. Unlike the base method, this override writes no file version.
    /// </summary>
    protected override bool ApplyMigration()
    {
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        foreach (var q in _queryStrings)
        {
            try
            {
                db.ExecuteNonQuery(q);
            }
            catch (Exception e)
            {
                if (!e.Message.Contains("duplicate column name"))
                {
                    throw e;
                }
            }
        }
        OnActionComplete(ActionStatus.Success);
        return true;
    }
}

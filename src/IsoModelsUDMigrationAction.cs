/*
 * Migration step that creates the conversations and isoObjects tables, each keyed by modelId, in
 * the database named by the inherited file name. IF NOT EXISTS leaves tables that are already
 * present untouched.
 */
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;
using Controllers;
using System;
using UnityEngine;

public class IsoModelsUDMigrationAction : MigrationConditionAction
{
    /// <summary>
    /// Both CREATE TABLE statements sit in one string, so they reach the database through a single
    /// ExecuteNonQuery call.
    /// </summary>
    private string[] _queryStrings = { string.Format(@"CREATE TABLE IF NOT EXISTS `conversations` (
	            `modelId`	INTEGER NOT NULL,
	            `data`	TEXT,
                `d_data`	TEXT,
                `lastModification`	INTEGER,
	            `modelName`	TEXT,
                PRIMARY KEY(modelId)
            );CREATE TABLE IF NOT EXISTS `isoObjects` (
	            `modelId`	INTEGER NOT NULL,
	            `data`	TEXT,
                `d_data`	TEXT,
                `lastModification`	INTEGER,
	            `modelName`	TEXT,
                PRIMARY KEY(modelId)
            );") };

    public IsoModelsUDMigrationAction(int minFileVersion, int maxFileVersion, string fileName,
        int newFileVersion, bool updateFileVersion = true, bool saveFileVersion = false)
        : base(minFileVersion, maxFileVersion, fileName, newFileVersion, updateFileVersion, saveFileVersion)
    {
    }

    /// <summary>
    /// Only errors mentioning a duplicate column name are swallowed; any other propagates out
    /// before OnActionComplete. Success is therefore reported only when the statement ran or failed
    /// that way. This override writes no file version.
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

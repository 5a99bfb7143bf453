/*
 * Migration that writes save rows for the seven umbrellasChair iso objects, for players whose
 * install_tables quest is in state 30, 40, 60 or 70. CheckCondition needs the base check, a
 * matching quest state, and at least one of those objects either missing or with a zero or absent
 * st. ApplyMigration derives one shared JSON state from the umbrellas_chair_Composite row, or
 * picks a random one. It then issues an INSERT OR REPLACE for each name, so every listed object
 * gets the same data.
 */
using System.Collections.Generic;
using Assets.modules.utils;
using Assets.modules.utils.Json;
using Assets.Scripts.Controllers;
using Assets.Scripts.Controllers.UserProfileControllers.Migrations;

public class IsoObjectsUDUpdateMigrations : MigrationConditionAction
{
    /// <summary>
    /// Columns are data (quoted JSON text), d_data (the Unix timestamp, unquoted) and modelName.
    /// </summary>
    private const string INSERT_TEMPLATE = "INSERT OR REPLACE INTO isoObjects(data, d_data, modelName)\r\n" +
                                            "VALUES('{0}', {1}, '{2}');";
    private readonly string[] NEW_ISO_OBJECTS = new string[]
    {
        "umbrellasChair1",  "umbrellasChair2",  "umbrellasChair3",
        "umbrellasChair4",  "umbrellasChair5",  "umbrellasChair6",
        "umbrellasChairComposite",
    };

    public IsoObjectsUDUpdateMigrations(int minFileVersion, int maxFileVersion, string fileName, int newFileVersion,
        bool updateFileVersion = true, bool saveFileVersion = false) : base(minFileVersion, maxFileVersion, fileName,
        newFileVersion, updateFileVersion, saveFileVersion)
    {
    }

    public override bool CheckCondition()
    {
        if (!base.CheckCondition()) return false;
        
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        var data = db.ExecuteQuery("SELECT state FROM quests WHERE modelName = 'install_tables';");
        // The quest state must be a 64-bit integer; a missing row or any other type rules the
        // migration out.
        if (data.Rows.Count == 0 || !(data.Rows[0]["state"] is long)) return false;
        long state = (long)data[0]["state"];
        if (state != 70 && state != 60 && state != 40 && state != 30) return false;
        
        // Example: if six chairs have st 2 but umbrellasChair4 has st 0, the loop returns true at
        // that chair. Only when all seven have a nonzero st does the check fail.
        for (int index = 0; index < NEW_ISO_OBJECTS.Length; index++)
        {
            var result = db.ExecuteQuery($"SELECT data FROM isoObjects WHERE modelName = '{NEW_ISO_OBJECTS[index]}';");
            if (result.Rows.Count == 0)
                return true;
            var json = JSONNode.Parse(result.Rows[0]["data"] as string);
            if (json["st"] == null || json["st"].AsInt == 0)
                return true;
        }

        return false;
    }

    protected override bool ApplyMigration()
    {
        var queries = new List<string>();
        var db = SQLite.SqliteDatabaseManager.Instance.GetDatabase(_fileName);
        var data = db.ExecuteQuery("SELECT state FROM quests WHERE modelName = 'install_tables';");
        // The quest state is checked again here. When it does not match, no queries are built, yet
        // the action still reports success.
        if (data.Rows.Count != 0 && data.Rows[0]["state"] is long)
        {
            long state = (long)data[0]["state"];
            if (state == 70 || state == 60 || state == 40 || state == 30)
            {
                var unsuedChair = new JSONClass();
                var result = db.ExecuteQuery("SELECT data FROM isoObjects WHERE modelName = 'umbrellas_chair_Composite';");
                if (result.Rows.Count != 0 && result.Rows[0]["data"] is string)
                {
                    var json = JSON.Parse(result.Rows[0]["data"] as string);
                    unsuedChair["st"].AsInt = json["st"].AsInt;
                    unsuedChair["stBought"] = json["stBought"].AsArray;
                    // With st 0 and a bought list such as [0, 3, 1], one of the positive entries,
                    // 3 or 1, is chosen at random.
                    if (unsuedChair["st"].AsInt == 0)
                    {
                        var bought = unsuedChair["stBought"].AsArray;
                        if (bought.Count > 0)
                        {
                            var arr = new List<int>();
                            for (int i = 0; i < bought.Count; i++)
                            {
                                if (bought[i].AsInt > 0)
                                    arr.Add(bought[i].AsInt);
                            }
            
                            if (arr.Count > 0)
                                unsuedChair["st"].AsInt = arr[UnityEngine.Random.Range(0, arr.Count)];
                        }
                    }
                }

                if (unsuedChair["st"].AsInt == 0)
                {
                    // Integer Random.Range excludes its upper bound, so the fallback st is 1 or 2.
                    // It is written into stBought after a leading 0.
                    int bloom = UnityEngine.Random.Range(1, 3);
                    unsuedChair["st"].AsInt = bloom;
                    unsuedChair["stBought"] = new JSONArray();
                    unsuedChair["stBought"].AsArray[0].AsInt = 0;
                    unsuedChair["stBought"].AsArray[1].AsInt = bloom;
                }

                // Single quotes are doubled so the JSON text can sit inside the quoted SQL literal
                // of INSERT_TEMPLATE.
                string chairData = unsuedChair.ToString().Replace("'", "''");
                for (int index = 0; index < NEW_ISO_OBJECTS.Length; index++)
                {
                    queries.Add(string.Format(INSERT_TEMPLATE, chairData, TimeUtils.GetUnixTimeStamp(), NEW_ISO_OBJECTS[index]));
                }
            }   
        }
        
        foreach (string query in queries)
        {
            // Each statement runs on its own. An error whose message mentions a duplicate column
            // name is swallowed; any other is rethrown, which stops the remaining inserts.
            try
            {
                db.ExecuteNonQuery(query);
            }
            catch (System.Exception e)
            {
                if (!e.Message.Contains("duplicate column name"))
                    throw e;
            }
        }

        OnActionComplete(Controllers.ActionStatus.Success);
        return true;
    }
}

using Assets.modules.GEManager.geModelManager.defaultModels;
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Assets.scripts.inGame;
using SQLite;

#if UNITY_EDITOR || UNITY_STANDALONE
using Mono.Data.Sqlite;
#endif

public class LvlModelSQliteStrategy : SQLiteModelProviderStrategy
{
    protected override string GetAdditionalColumns()
    {
        return "lobby_data";
    }

    protected override string GetAdditionalValues(object model)
    {
        LvlModel lvlModel = (LvlModel)model;

        StringBuilder builder = new StringBuilder();
        builder.Append("'");
        builder.Append(lvlModel.LobbyData.ToJson().ToString().Replace("'", "''"));
        builder.Append("'");

        return builder.ToString();
    }

    protected override void SetAdditionalValues(DataRow row, object model)
    {
        if (row["lobby_data"].GetType() != typeof(DBNull))
            ((LvlModel) model).LobbyData.ParseJson(row["lobby_data"].ToString());
    }
}

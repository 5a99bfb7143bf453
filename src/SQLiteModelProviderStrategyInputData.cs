using System.Linq.Expressions;

using SQLite;
#if UNITY_EDITOR || UNITY_STANDALONE
using Mono.Data.Sqlite;
#endif

public class SQLiteModelProviderStrategyInputData
{
	public SQLiteModelProviderStrategyInputData (ISqliteDatabase db, string tableName)
	{
		this.db = db;
		this.tableName = tableName;
	}

	public ISqliteDatabase db { get; set; }
	public string tableName { get; set; }
}

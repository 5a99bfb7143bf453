/*
 * SQLite access with blocking calls and Begin-prefixed variants. The Begin calls return nothing,
 * and the two completion events carry the matching result types: a bool for non-queries and a
 * DataTable for queries.
 */
using System;
using System.Collections.Generic;

namespace SQLite
{
    public interface ISqliteDatabase
    {
        event Action<ISqliteDatabase, bool> ExecuteNonQueryCompleteEventHandler;
        event Action<ISqliteDatabase, DataTable> ExecuteQueryCompleteEventHandler;

        bool ExecuteNonQuery(string query);
        bool ExecuteNonQuery(List<string> queries);

        void BeginExecuteNonQuery(string query);
        void BeginExecuteNonQuery(List<string> queries);

        DataTable ExecuteQuery(string query);
        void BeginExecuteQuery(string query);

        string EscapeString(string str);

        void SetRecopyMode(bool allowed);
    }
}

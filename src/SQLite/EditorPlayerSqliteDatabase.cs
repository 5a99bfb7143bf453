using System;
using System.Collections.Generic;
using Assets.Modules.utils.FileUtils;
using Mono.Data.Sqlite;
using UnityEngine;

namespace SQLite
{
    /// <summary>
    /// Editor and desktop player implementation over Mono.Data.Sqlite. Like the Android one, every
    /// public call opens the sandbox file, runs, and closes it again, all under syncbd. A file that
    /// looks damaged or out of date is replaced by the copy from the bundle and the call is retried.
    /// </summary>
    public class EditorPlayerSqliteDatabase : BaseSqliteDatabase
    {
        /// <summary>
        /// Retries after a repair; a failure that is not a damaged file is thrown at once.
        /// </summary>
        private const int MAX_QUERY_ATTEMPTS = 2;

        internal EditorPlayerSqliteDatabase(string dbName)
        {
            this.dbName = dbName;
            dbFilePath = FileUtils.GetSandBoxPathToFile(dbName);
            bundleFilePath = FileUtils.GetBundlePathToFile(dbName);
        }

        public override bool ExecuteNonQuery(string query)
        {
            return ExecuteNonQuery(new List<string> { query });
        }

        /// <summary>
        /// Runs the queries in order on one connection, with no rollback of earlier queries if a
        /// later one fails.
        /// </summary>
        public override bool ExecuteNonQuery(List<string> queries)
        {
            lock (syncbd)
            {
                return Run(connection =>
                {
                    for (int i = 0; i < queries.Count; i++)
                    {
                        using (SqliteCommand command = connection.CreateCommand())
                        {
                            command.CommandText = queries[i];
                            command.ExecuteNonQuery();
                        }
                    }
                    return true;
                });
            }
        }

        public override void BeginExecuteNonQuery(string query)
        {
            BeginExecuteNonQuery(new List<string> { query });
        }

        /// <summary>
        /// Runs on a background task; an exception is logged and reported as false.
        /// </summary>
        public override void BeginExecuteNonQuery(List<string> queries)
        {
            HardTaskManager.runHardTask(
                (input) =>
                {
                    try
                    {
                        return ExecuteNonQuery(queries);
                    }
                    catch (Exception e)
                    {
                        foreach (var query in queries)
                        {
                            Debug.Log("Query of length: " + query.Length + "\n" + query);
                        }
                        Debug.LogException(e);
                        return null;
                    }
                },
                (result) =>
                {
                    OnExecuteNonQueryComplete(result == null ? false : (bool)result);
                },
                null
            );
        }

        /// <summary>
        /// Returns an empty DataTable for statements that produce no rows. Cells hold what the
        /// reader gives: long, double, string, byte[] or DBNull.
        /// </summary>
        public override DataTable ExecuteQuery(string query)
        {
            lock (syncbd)
            {
                return Run(connection =>
                {
                    DataTable res = new DataTable();
                    using (SqliteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = query;
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            for (int j = 0; j < reader.FieldCount; j++)
                            {
                                res.Columns.Add(reader.GetName(j));
                            }
                            while (reader.Read())
                            {
                                DataRow dataRow = new DataRow();
                                for (int j = 0; j < reader.FieldCount; j++)
                                {
                                    dataRow[res.Columns[j]] = reader.GetValue(j);
                                }
                                res.Rows.Add(dataRow);
                            }
                        }
                    }
                    return res;
                });
            }
        }

        /// <summary>
        /// The result is null when the query threw.
        /// </summary>
        public override void BeginExecuteQuery(string query)
        {
            HardTaskManager.runHardTask(
                (input) =>
                {
                    try
                    {
                        return ExecuteQuery(query);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(query);
                        Debug.LogException(e);
                        return null;
                    }
                },
                (result) =>
                {
                    OnExecuteQueryComplete(result != null ? (DataTable)result : null);
                },
                null
            );
        }

        /// <summary>
        /// Opens a connection for one call. SQLite errors come out as UniversalSqliteException, as
        /// on the other platforms.
        /// </summary>
        private T Run<T>(Func<SqliteConnection, T> action)
        {
            int attempt = 0;
            while (true)
            {
                try
                {
                    using (SqliteConnection connection = new SqliteConnection("URI=file:" + dbFilePath))
                    {
                        connection.Open();
                        return action(connection);
                    }
                }
                catch (SqliteException e)
                {
                    if (attempt >= MAX_QUERY_ATTEMPTS || !CheckForDamagedDB(e))
                    {
                        throw new UniversalSqliteException(e);
                    }
                    Debug.Log("Begin to repair db");
                    ReCopyDatabase();
                }
                attempt++;
            }
        }
    }
}

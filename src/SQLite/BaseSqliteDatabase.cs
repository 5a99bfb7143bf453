/*
 * Holds the state and helpers shared by the SQLite database classes: the file paths, the lock
 * object, the completion events, and the logic that recognizes a damaged database and restores it
 * from the bundled copy. Subclasses implement the execute methods and call
 * OnExecuteNonQueryComplete or OnExecuteQueryComplete when asynchronous work finishes.
 */
using System;
using System.Collections.Generic;
using Assets.Modules.utils.FileUtils;
using Assets.modules.Toast;
using UnityEngine;

namespace SQLite
{
    public abstract class BaseSqliteDatabase : ISqliteDatabase
    {
        public event Action<ISqliteDatabase, bool> ExecuteNonQueryCompleteEventHandler;
        public event Action<ISqliteDatabase, DataTable> ExecuteQueryCompleteEventHandler;
        protected string dbName;
        protected string dbFilePath;
        protected string bundleFilePath;

        /// <summary>
        /// Lock object for all connection work; subclasses hold it from opening through closing.
        /// </summary>
        protected object syncbd = new object();

        /// <summary>
        /// When false, ReCopyDatabase returns without touching the file; it is changed through
        /// SetRecopyMode.
        /// </summary>
        protected bool recopyAllowed = true;

        protected void OnExecuteNonQueryComplete(bool res)
        {
            if (ExecuteNonQueryCompleteEventHandler != null)
            {
                ExecuteNonQueryCompleteEventHandler(this, res);
            }
        }

        protected void OnExecuteQueryComplete(DataTable res)
        {
            if (ExecuteQueryCompleteEventHandler != null)
            {
                ExecuteQueryCompleteEventHandler(this, res);
            }
        }

        public abstract bool ExecuteNonQuery(string query);
        public abstract bool ExecuteNonQuery(List<string> queries);
        public abstract void BeginExecuteNonQuery(string query);
        public abstract void BeginExecuteNonQuery(List<string> queries);
        public abstract DataTable ExecuteQuery(string query);
        public abstract void BeginExecuteQuery(string query);

        /// <summary>
        /// Logs the exception, then matches its message against known texts for corruption, a
        /// missing file, table or column, read-only storage and cursor allocation; a match makes
        /// callers replace the working file.
        /// </summary>
        protected bool CheckForDamagedDB(Exception e)
        {
            Debug.LogFormat("Checking for damaged bd:: exception ({0}) stackTrace ({1})", e.Message, e.StackTrace);
            return e.Message.Contains("The database disk image is malformed") || e.Message.Contains("Unable to open the database file") || e.Message.Contains("no such table") || e.Message.Contains("has no column named") || e.Message.Contains("Attempt to write a read-only database") || e.Message.Contains("File opened that is not a database file") || e.Message.Contains("Cursor window allocation") || e.Message.Contains("Specified directory or database file does not exist");
        }

        protected object ReCopyDatabase()
        {
            if (!recopyAllowed)
            {
                return null;
            }

            Debug.Log("Trying to recopy database.");


            // Runs pending finalizers, such as the one that closes an AndroidSqliteDatabase,
            // before the file is deleted.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            FileUtils.SafeDelete(dbFilePath);
            try
            {
                FileUtils.CopyFileFromBundleToSandBoxSync(bundleFilePath, dbFilePath);
            }
            catch (System.IO.IOException e)
            {
                Debug.LogFormat("IOException while trying to recopy database. message ({0}) stackTrace ({1})", e.Message, e.StackTrace);
                // A full disk is reported by toast and ends the restore without throwing; any
                // other IOException is rethrown.
                if (e.Message.Contains("Disk full"))
                {
                    Toast.LogWithConsole(Localization.Get("no_room_on_device"), Toast.LogLevel.Error, 10f);
                    return null;
                }
                throw e;
            }

            Debug.Log("Database recopied.");

            return null;
        }

        /// <summary>
        /// Doubles single quotes for use inside a quoted SQL literal, so it's becomes it''s.
        /// </summary>
        public string EscapeString(string str)
        {
            return str.Replace("'", "''");
        }

        public void SetRecopyMode(bool allowed)
        {
            recopyAllowed = allowed;
        }
    }
}

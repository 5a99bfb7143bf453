/*
 * Runs SQLite work on Android by calling a Java helper class through JNI. NativeDatabase wraps the
 * helper object and NativeQueryResult wraps the result object it returns. Each synchronous call
 * takes the syncbd lock, attaches the thread to the JVM when needed, opens the connection, runs
 * the work, then closes and detaches. Java exceptions arrive as UniversalSqliteException. The
 * catch blocks close the connection, restore the bundled file when the message points to damage,
 * reopen, and retry until the attempt limit is passed. The Begin methods run the same synchronous
 * code through HardTaskManager and report through the base class completion events.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Assets.Modules.utils.FileUtils;
using Assets.modules.Toast;
using Assets.modules.utils;
using UnityEngine;

namespace SQLite
{
    /// <summary>
    /// All use of dbHelper goes through Open and Close, which lock syncbd; the synchronous entry
    /// points hold that same lock from Open to Close, so one connection serves one call at a time.
    /// </summary>
    public class AndroidSqliteDatabase : BaseSqliteDatabase
    {
        /// <summary>
        /// The limit is checked before the counter is increased, so a statement that keeps failing
        /// runs twelve times, with attemp 0 through 11, and the twelfth failure is rethrown.
        /// </summary>
        private const int MAX_QUERY_ATTEMPTS = 10;
        /// <summary>
        /// Set while a call on this instance has attached its thread to the JVM, so a nested call
        /// on the same thread neither attaches again nor detaches early.
        /// </summary>
        private bool threadIsAttachedToJVM;
        /// <summary>
        /// Null until the first Open, and set back to null both when Close releases it and when
        /// opening fails.
        /// </summary>
        private NativeDatabase dbHelper;
        /// <summary>
        /// Becomes true only after openDataBase succeeds; Open and Close return at once when it
        /// already has the value they would set.
        /// </summary>
        private bool IsConnectionOpen;

		// Для подсчета запросов, чтоб не было попыток закрыть или открыть базу много раз
		private int _counter;

		/// <summary>
		/// Empty argument list passed together with ReCopyDatabase to
		/// InGThreadInvoker.RunInGThread.
		/// </summary>
		private object[] reCopyDatabaseArgs = new object[0];

        /// <summary>
        /// Reading NativeDatabase.IsInited runs the nested class's static constructor first, which
        /// caches the Java class references and sets the flag, so by the time the check runs it is
        /// already true.
        /// </summary>
        internal AndroidSqliteDatabase(string dbName)
        {
            if (!NativeDatabase.IsInited)
            {
                NativeDatabase.Init();
            }
			this.dbName = dbName;
			// The working copy lives at the sandbox path; bundleFilePath is the source that
			// ReCopyDatabase copies from when the working copy is judged damaged.
			dbFilePath = FileUtils.GetSandBoxPathToFile(dbName);
			bundleFilePath = FileUtils.GetBundlePathToFile(dbName);
			_counter = 0;
        }

        /// <summary>
        /// Closes the connection if it is still open when the object is collected.
        /// </summary>
        ~AndroidSqliteDatabase()
        {
            Close();
        }

        /// <summary>
        /// Wraps the statement in a one-item list; failures that survive the list overload's
        /// retries are handled below instead of going straight to the caller.
        /// </summary>
        public override bool ExecuteNonQuery(string query)
        {
            try
            {
                return ExecuteNonQuery(new List<string> { query });
            }
            catch (UniversalSqliteException e)
            {
                // Storage-full and read-only errors are shown to the user as a toast and reported
                // as false instead of being thrown.
                if (TryLogSomeExceptionsByToast(e))
                {
                    return false;
                }

                // Logs the statement in pieces of 190 characters; a 400-character query prints
                // 0–189 and 190–379 with Substring(i, 190), then the last 20 with Substring(i),
                // because 380 + 190 reaches the end.
                string subQuery = query;
                Debug.Log("Query of length: " + subQuery.Length);
                for (int i = 0; i < subQuery.Length; i += 190)
                {
                    if (i + 190 >= subQuery.Length)
                    {
                        Debug.Log(subQuery.Substring(i));
                    }
                    else
                    {
                        Debug.Log(subQuery.Substring(i, 190));
                    }
                }

                // Close returns at once when the list overload has already closed the connection
                // before rethrowing.
                Close();

                throw e;
            }
        }

        /// <summary>
        /// Matches the exception text against known storage and read-only messages; true means a
        /// toast was shown and the caller should report failure rather than rethrow.
        /// </summary>
        private bool TryLogSomeExceptionsByToast(Exception e)
        {
            if (e.Message.Contains("Some kind of disk") || e.Message.Contains("disk I/O error"))
            {
                Toast.LogWithConsole(Localization.Get("no_room_on_device"), Toast.LogLevel.Error, 10f);
                return true;
            }

            if (e.Message.Contains("disk is full"))
            {
                Toast.LogWithConsole(Localization.Get("no_room_on_device"), Toast.LogLevel.Error, 10f);
                return true;
            }

            if (e.Message.Contains("Insertion failed because the database is full"))
            {
                Toast.LogWithConsole(Localization.Get("no_room_on_device"), Toast.LogLevel.Error, 10f);
                return true;
            }

            if (e.Message.Contains("Attempt to write a read-only database"))
            {
                Toast.LogWithConsole(Localization.Get("error_db_readonly"), Toast.LogLevel.Error, 10f);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the queries in order on one open connection, and there is no rollback of earlier
        /// queries if a later one fails. On a failure it closes, optionally restores the bundled
        /// database, and retries from the query that failed, so earlier ones are not run again.
        /// </summary>
        public override bool ExecuteNonQuery(List<string> queries)
        {
            // The lock is re-entrant, so the AttachingToVM helpers can take it and then call this
            // method on the same thread.
            lock (syncbd)
            {
                // Off GThread, the calling thread is attached to the JVM for the JNI calls unless
                // an outer call on this instance already did that; attachedHere marks that this
                // call owns the attachment and must detach in finally.
                bool isInGThread = Thread.CurrentThread == InGThreadReturner.getInstance().GThread;
                bool attachedHere = !threadIsAttachedToJVM && !isInGThread;
                if (attachedHere)
                {
                    // A negative return means attaching failed; the throw happens before the try,
                    // so finally does not detach.
                    if (AndroidJNI.AttachCurrentThread() < 0)
                    {
                        throw new Exception("AndroidSqliteDatabase:: coudn't attach thread to JVM");
                    }
                    threadIsAttachedToJVM = true;
                }
                try
                {
                    int attemp = 0;
                    int i = 0;
                    while (true)
                    {
                        try
                        {
                            // Returns at once when the catch block below has already reopened the
                            // connection for this pass.
                            Open();

                            for (; i < queries.Count; i++)
                            {
                                var query = queries[i];
                                if (!IsConnectionOpen)
                                {
                                    Debug.LogError("SQLite database is not open.");
                                    return false;
                                }

                                // A Java exception comes back as UniversalSqliteException, sending
                                // control to the catch while i still points at the failing
                                // statement.
                                dbHelper.nonQuery(query);
                            }

                            Close();
                            return true;
                        }
                        catch (UniversalSqliteException e)
                        {
                        	// With MAX_QUERY_ATTEMPTS at 10, failures at attemp 0 through 10 are
                        	// retried and the one at attemp 11 is closed out and rethrown.
                        	if (attemp > MAX_QUERY_ATTEMPTS)
	                            {
                                Close();
                                throw e;
                            }
                            
                            // The native helper is released before ReCopyDatabase deletes and
                            // replaces the file.
                            Close();

                            // A message naming a malformed, missing or unreadable database
                            // triggers the restore, which does nothing when recopying has been
                            // turned off.
                            if (CheckForDamagedDB(e))
                            {
                                Debug.Log("Begin to repair db");
                                InGThreadInvoker.RunInGThread(ReCopyDatabase, reCopyDatabaseArgs);
                            }
                            // Reopening here makes the Open at the top of the next pass return at
                            // once; if this Open throws, the exception leaves the loop with no
                            // further attempt.
                            Open();

                        }

                        attemp++;
                    }
                }
                finally
                {
                    // Only the call that attached detaches, so a call nested inside an
                    // AttachingToVM helper leaves the outer attachment in place.
                    if (attachedHere)
                    {
                        AndroidJNI.DetachCurrentThread();
                        threadIsAttachedToJVM = false;
                    }
                }
            }
        }

        /// <summary>
        /// Queues a single statement through the list overload; the outcome is reported only
        /// through OnExecuteNonQueryComplete.
        /// </summary>
        public override void BeginExecuteNonQuery(string query)
        {
            BeginExecuteNonQuery(new List<string> { query });
        }
        public override void BeginExecuteNonQuery(List<string> queries)
        {
            // Hands HardTaskManager a work delegate that runs the synchronous overload and a
            // completion delegate that raises the completion event.
            HardTaskManager.runHardTask(
                        (input) =>
                        {
                			bool isInGThread = Thread.CurrentThread == InGThreadReturner.getInstance().GThread;

                            try
                            {
                                // Both branches end in ExecuteNonQuery; the first wraps it in an
                                // explicit attach and detach of the current thread.
                                if (!threadIsAttachedToJVM && !isInGThread)
                                {
                                    return ExecuteNonQueryWuthAttachingToVM(queries);
                                }
                                else
                                {
                                    return ExecuteNonQuery(queries);
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception, including one rethrown after all retries, is
                                // logged with every statement in 190-character pieces and turned
                                // into a null result.
                                foreach (var query in queries)
                                {
									var subQuery = query;

									Debug.Log("Query of length: " + subQuery.Length + "\n" + subQuery);

									for (int i = 0; i < subQuery.Length; i += 190)
									{
										if (i + 190 >= subQuery.Length)
										{
											Debug.Log(subQuery.Substring(i));
										}
										else
										{
											Debug.Log(subQuery.Substring(i, 190));
										}
									}
                                }
                                
								Debug.LogException(e);

                                return null;
                            }
                        },
                        (result) =>
                        {
                            // A null result, produced by the catch above, is reported as false.
                            bool res = result == null ? false : (bool)result;
                            OnExecuteNonQueryComplete(res);
                        }
						, null
                    );
        }

        /// <summary>
        /// Runs one query under the same lock, JVM attachment and retry scheme as the list
        /// ExecuteNonQuery, and returns its rows as a DataTable whose cell values are typed by
        /// ParseQueryString.
        /// </summary>
        public override DataTable ExecuteQuery(string query)
        {
            lock (syncbd)
            {
                bool isInGThread = Thread.CurrentThread == InGThreadReturner.getInstance().GThread;
                bool attachedHere = !threadIsAttachedToJVM && !isInGThread;
                if (attachedHere)
                {
                    if (AndroidJNI.AttachCurrentThread() < 0)
                    {
                        throw new Exception("AndroidSqliteDatabase:: coudn't attach thread to JVM");
                    }
                    threadIsAttachedToJVM = true;
                }
                try
                {
                    int attemp = 0;

                    while (true)
                    {
                        try
                        {
                            Open();

                            if (!IsConnectionOpen)
                            {
                                Debug.LogError("SQLite database is not open.");
                                // The null is passed on unchanged by BeginExecuteQuery to the
                                // completion event.
                                return null;
                            }
                            DataTable res = new DataTable();

                            // The using block releases the wrapper's global reference to the Java
                            // result even when reading the rows throws.
                            using (var queryResult = dbHelper.query(query))
                            {
                                // queryResult can be null if is not command that should return some data (for instance INSERT)
                                if (queryResult != null)
                                {
                                    // Column names are fetched once and reused as the DataRow keys
                                    // for every row.
                                    string[] columns = queryResult.getColumnNames();
                                    int cols = columns.Length;
                                    res.Columns = new List<string>(columns);
                                    // Rows arrive in batches, and the loop ends when fetchNextRows
                                    // returns null because the result is exhausted.
                                    string[][] rows = queryResult.fetchNextRows();
                                    while (rows != null)
                                    {
                                        int rowsCount = rows.GetLength(0);
                                        for (int i = 0; i < rowsCount; i++)
                                        {
                                            DataRow dataRow = new DataRow();
                                            for (int j = 0; j < cols; j++)
                                            {
                                                // Each cell arrives as a string with a type digit in
                                                // front; for example the cell "142" in column id
                                                // becomes the long 42 under the key id.
                                                dataRow[columns[j]] = ParseQueryString(rows[i][j]);
                                            }
                                            res.Rows.Add(dataRow);
                                        }
                                        rows = queryResult.fetchNextRows();
                                    }
                                }
                            }

                            // Statements without a result set return a table with no rows added.
                            Close();
                            return res;
                        }
                        catch (UniversalSqliteException e)
                        {

                            // Same limit as the non-query path: the failure at attemp 11 is logged
                            // together with its query, then closed out and rethrown.
                            if (attemp > MAX_QUERY_ATTEMPTS)
                            {
                                Debug.Log("SqliteException");
                                Debug.Log(query);
                                // for now errors are critical
                                Close();
                                throw e;
                            }

                            Close();

                            // Damage repair and reopening work as in ExecuteNonQuery, so the next
                            // pass starts on an open connection.
                            if (CheckForDamagedDB(e))
                            {
                                Debug.Log("Begin to repair db");
                                InGThreadInvoker.RunInGThread(ReCopyDatabase, reCopyDatabaseArgs);
                            }

                            Open();

                        }
                        ++attemp;
                    }
                }
                finally
                {
                    if (attachedHere)
                    {
                        AndroidJNI.DetachCurrentThread();
                        threadIsAttachedToJVM = false;
                    }
                }
            }
        }


        /// <summary>
        /// The work delegate has no catch, so an exception left after the retries escapes the
        /// delegate; a null result reaches OnExecuteQueryComplete as a null table.
        /// </summary>
        public override void BeginExecuteQuery(string query)
        {
            HardTaskManager.runHardTask(
                        (input) =>
                        {
                			bool isInGThread = Thread.CurrentThread == InGThreadReturner.getInstance().GThread;

                            if (!threadIsAttachedToJVM && !isInGThread)
                            {
                                return ExecuteQueryWithAttachingToVM(query);
                            }
                            else
                            {
                                return ExecuteQuery(query);
                            }
                        },
                        (result) =>
                        {

                            OnExecuteQueryComplete(result != null ? (DataTable)result : null);
                        }
						, null
                    );
        }

        /// <summary>
        /// Opens the connection at most once until the next Close, creating the native helper for
        /// dbFilePath when none exists.
        /// </summary>
        private void Open()
        {
            lock (syncbd)
            {
                if (IsConnectionOpen)
                {
                    return;
                }
				
				_counter++;

                string connectionString = dbFilePath;
                try
                {
					// dbHelper is null after every Close and every failed open, so each open
					// builds a new Java helper object.
					if (dbHelper == null)
					{
                    	dbHelper = new NativeDatabase(connectionString);
					}
                    dbHelper.openDataBase();
                }
                catch (UniversalSqliteException e)
                {
                    // Writes the path and the AppDomain directories to the console for diagnosis;
                    // none of this affects what happens next.
                    DebugConsole.Log("Attempt to open database failed, dbFilePath: " + dbFilePath, LogType.Error, false);
                    DebugConsole.Log("Application.persistentDataPath: " + Application.persistentDataPath, LogType.Error, false);
                    DebugConsole.Log("Connection string: " + connectionString, LogType.Error, false);

                    string dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                    DebugConsole.Log("DataDirectory: " + (dataDirectory == null ? "null" : dataDirectory), LogType.Error, false);

                    dataDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    DebugConsole.Log("BaseDirectory: " + (dataDirectory == null ? "null" : dataDirectory), LogType.Error, false);

                    // Dropping the half-set-up helper makes the next Open start from a new Java
                    // object, and IsConnectionOpen stays false.
                    if (dbHelper != null)
                    {
                        dbHelper.Dispose();
                        dbHelper = null;
                    }

                    throw e;
                }

				IsConnectionOpen = true;
            }
        }

        private void Close()
        {
            lock (syncbd)
            {
                if (!IsConnectionOpen)
                {
                    return;
                }

				// Open increases _counter only when the connection is closed, so the count moves
				// between 0 and 1, and each Close of an open connection reaches 0 and releases the
				// helper.
				_counter--;
				if (_counter == 0)
				{
					if (dbHelper != null)
					{
						dbHelper.closeDataBase();
						dbHelper.Dispose();
						dbHelper = null;
					}

					IsConnectionOpen = false;
				}
            }
        }

        /// <summary>
        /// Sets threadIsAttachedToJVM before calling in, so the inner ExecuteNonQuery does not
        /// attach a second time; detaching happens in finally once attaching has succeeded.
        /// </summary>
        private bool ExecuteNonQueryWuthAttachingToVM(List<string> queries)
        {
            lock (syncbd)
            {
                if (AndroidJNI.AttachCurrentThread() < 0)
                {
                    throw new Exception("AndroidSqliteDatabase:: coudn't attach thread to JVM");
                }
                threadIsAttachedToJVM = true;
                try
                {
                    return ExecuteNonQuery(queries);
                }
                finally
                {
                    AndroidJNI.DetachCurrentThread();
                    threadIsAttachedToJVM = false;
                }
            }
        }

        /// <summary>
        /// Decodes one cell whose first character is a type digit and whose rest is the value: "0"
        /// gives DBNull, "17" the long 7, "250" the decimal 50, "4ab" the ASCII bytes of "ab", and
        /// any other digit, such as "3hi", the string "hi". An empty string fails in Substring, and
        /// a non-digit first character fails in int.Parse.
        /// </summary>
        private object ParseQueryString(string origin)
        {
            int type = int.Parse(origin.Substring(0, 1));
            string data = origin.Length > 1 ? origin.Substring(1) : string.Empty;
            switch (type)
            {
                case 0: return DBNull.Value;
                case 1: return long.Parse(data);
                case 2: return decimal.Parse(data);
                case 4: return Encoding.ASCII.GetBytes(data);
                default: return data;
            }
        }

        /// <summary>
        /// Query counterpart of ExecuteNonQueryWuthAttachingToVM: it attaches, runs ExecuteQuery,
        /// and detaches in finally.
        /// </summary>
        private DataTable ExecuteQueryWithAttachingToVM(string query)
        {
            lock (syncbd)
            {
                if (AndroidJNI.AttachCurrentThread() < 0)
                {
                    throw new Exception("AndroidSqliteDatabase:: coudn't attach thread to JVM");
                }
                threadIsAttachedToJVM = true;
                try
                {
                    return ExecuteQuery(query);
                }
                finally
                {
                    AndroidJNI.DetachCurrentThread();
                    threadIsAttachedToJVM = false;
                }
            }
        }
        /// <summary>
        /// Owns a global reference to one Java helper object; each wrapper looks up the method ID,
        /// invokes it, and turns a pending Java exception into UniversalSqliteException.
        /// </summary>
        private class NativeDatabase : IDisposable
        {
            public const string QUERY_RESULT_CLASS = "com/dbnative/dblib/SQLiteDBHelper$QueryResult";
            public const string THROWABLE_CLASS = "java/lang/Throwable";
            public const string DB_CLASS = "com/dbnative/dblib/SQLiteDBHelper";

            /// <summary>
            /// Global class references filled by the static constructor and shared by every
            /// instance and by NativeQueryResult.
            /// </summary>
            public static IntPtr NativeDbClass { get; private set; }
            public static IntPtr NativeQueryResultClass { get; private set; }
            public static IntPtr NativeThrowableClass { get; private set; }

            public static bool IsInited { get; private set; }

            private static object syncObjForInit = new object();

            private IntPtr javaDbPointer;

            /// <summary>
            /// Runs once, before the first use of the type; an exception here makes every later use
            /// of NativeDatabase throw TypeInitializationException.
            /// </summary>
            static NativeDatabase()
            {
                lock (syncObjForInit)
                {
                    if (IsInited)
                    {
                        return;
                    }

                    lock (syncObjForInit)
                    {
                        // When run off GThread this only logs, and the class lookups still go
                        // ahead.
                        if (Thread.CurrentThread != InGThreadReturner.getInstance().GThread)
                        {
                            
                            Debug.LogError("AndroidSqliteDatabase.NativeDatabase:: Chaching of the native class pointers started not in the GThread");
                        }
                        if (NativeQueryResultClass == IntPtr.Zero)
                        {
                            IntPtr aNativeClass = AndroidJNI.FindClass(QUERY_RESULT_CLASS);
                            if (aNativeClass == IntPtr.Zero)
                            {
                                throw new Exception("AndroidSqliteDatabase.NativeDatabase:: Couldn't find native class com/dbnative/dblib/SQLiteDBHelper$QueryResult");
                            }
                            // FindClass returns a local reference valid only within the current
                            // native frame, so a global reference is kept and the local one
                            // deleted.
                            NativeQueryResultClass = AndroidJNI.NewGlobalRef(aNativeClass);
                            AndroidJNI.DeleteLocalRef(aNativeClass);
                        }

                        if (NativeThrowableClass == IntPtr.Zero)
                        {
                            IntPtr aNativeClass = AndroidJNI.FindClass(THROWABLE_CLASS);
                            if (aNativeClass == IntPtr.Zero)
                            {
                                throw new Exception("AndroidSqliteDatabase.NativeDatabase:: Couldn't find native class java/lang/Throwable");
                            }
                            NativeThrowableClass = AndroidJNI.NewGlobalRef(aNativeClass);
                            AndroidJNI.DeleteLocalRef(aNativeClass);
                        }

                        if (NativeDbClass == IntPtr.Zero)
                        {
                            IntPtr aNativeClass = AndroidJNI.FindClass(DB_CLASS);
                            if (aNativeClass == IntPtr.Zero)
                            {
                                throw new Exception("AndroidSqliteDatabase.NativeDatabase:: Couldn't find native class com/dbnative/dblib/SQLiteDBHelper");
                            }
                            NativeDbClass = AndroidJNI.NewGlobalRef(aNativeClass);
                            AndroidJNI.DeleteLocalRef(aNativeClass);
                        }

                        IsInited = true;
                    }
                }
            }

            /// <summary>
            /// Constructs the Java helper through its constructor that takes the path string, then
            /// keeps a global reference so the object outlives this call; the local references to
            /// the string and to the object are freed once the global one exists.
            /// </summary>
            public NativeDatabase(string arg)
            {
                IntPtr methodConstructor = AndroidJNI.GetMethodID(NativeDbClass, "<init>", "(Ljava/lang/String;)V");

                IntPtr aArg = AndroidJNI.NewStringUTF(arg);
                jvalue aParam = new jvalue
                {
                    l = aArg
                };

                IntPtr javaObj = AndroidJNI.NewObject(NativeDbClass, methodConstructor, new jvalue[] { aParam });
                javaDbPointer = AndroidJNI.NewGlobalRef(javaObj);

                AndroidJNI.DeleteLocalRef(aArg);
                AndroidJNI.DeleteLocalRef(javaObj);
            }

            /// <summary>
            /// Sets the flag under the same lock as the static constructor; since touching the type
            /// already ran that constructor, this loads no classes.
            /// </summary>
            public static void Init()
            {
                lock (syncObjForInit)
                {
                    if (!IsInited)
                    {
                        IsInited = true;
                    }
                }
            }

            /// <summary>
            /// Each wrapper checks for a Java exception right after the call, so a failure surfaces
            /// as UniversalSqliteException before any further JNI call is made.
            /// </summary>
            public void openDataBase()
            {
                IntPtr methodID = AndroidJNI.GetMethodID(NativeDbClass, "openDataBase", "()V");
                AndroidJNI.CallVoidMethod(javaDbPointer, methodID, new jvalue[0]);
                CheckForJNIExceptions();
            }

            public void closeDataBase()
            {
                IntPtr methodID = AndroidJNI.GetMethodID(NativeDbClass, "closeDataBase", "()V");
                AndroidJNI.CallVoidMethod(javaDbPointer, methodID, new jvalue[0]);
                CheckForJNIExceptions();
            }

            public void nonQuery(string query)
            {
                IntPtr methodID = AndroidJNI.GetMethodID(NativeDbClass, "executeNonQuery", "(Ljava/lang/String;)V");
                IntPtr aQuery = AndroidJNI.NewStringUTF(query);

                jvalue aParam = new jvalue
                {
                    l = aQuery
                };

                AndroidJNI.CallVoidMethod(javaDbPointer, methodID, new jvalue[] { aParam });

                // The query string is released before the exception check, so it is freed even
                // when the check throws.
                AndroidJNI.DeleteLocalRef(aQuery);

                CheckForJNIExceptions();
            }

            public NativeQueryResult query(string query)
            {
                IntPtr methodID = AndroidJNI.GetMethodID(NativeDbClass, "executeQuery", "(Ljava/lang/String;)Ljava/lang/Object;");
                IntPtr aQuery = AndroidJNI.NewStringUTF(query);

                jvalue aParam = new jvalue
                {
                    l = aQuery
                };

                IntPtr result = AndroidJNI.CallObjectMethod(javaDbPointer, methodID, new jvalue[] { aParam });

                // The try/finally frees the query string even when CheckForJNIExceptions throws.
                try
                {
                    CheckForJNIExceptions();
                }
                finally
                {
                    if (aQuery != IntPtr.Zero)
                    {
                        AndroidJNI.DeleteLocalRef(aQuery);
                    }
                }

                // this is null when query is not SELECT query
                NativeQueryResult res = null;
                // The wrapper takes its own global reference, so the local reference to the result
                // can be deleted right away.
                if (result != IntPtr.Zero)
                {
                    res = new NativeQueryResult(result);
                    AndroidJNI.DeleteLocalRef(result);
                }

                return res;
            }

            /// <summary>
            /// Zeroing the pointer makes a second Dispose do nothing.
            /// </summary>
            public void Dispose()
            {
                if (javaDbPointer != IntPtr.Zero)
                {
                    AndroidJNI.DeleteGlobalRef(javaDbPointer);
                    javaDbPointer = IntPtr.Zero;
                }
            }

            /// <summary>
            /// JNI allows almost no calls while an exception is pending, so it is cleared before
            /// toString is called on it; the resulting text becomes the exception message that
            /// TryLogSomeExceptionsByToast and CheckForDamagedDB match against.
            /// </summary>
            public void CheckForJNIExceptions()
            {
                IntPtr exc = AndroidJNI.ExceptionOccurred();
                if (exc == IntPtr.Zero)
                {
                    // no exceptions
                    return;
                }
                else
                {
                    AndroidJNI.ExceptionClear();

                    IntPtr throwableClass = NativeThrowableClass;
                    IntPtr methodID = AndroidJNI.GetMethodID(throwableClass, "toString", "()Ljava/lang/String;");
                    string error = AndroidJNI.CallStringMethod(exc, methodID, new jvalue[0]);

                    throw new UniversalSqliteException(error);
                }
            }
        }

        /// <summary>
        /// Wraps the Java result object returned by executeQuery and holds a global reference to it
        /// until Dispose.
        /// </summary>
        private class NativeQueryResult : IDisposable
        {
            private IntPtr javaQueryResultPointer;

            public NativeQueryResult(IntPtr obj)
            {
                javaQueryResultPointer = AndroidJNI.NewGlobalRef(obj);
            }

            public string[] getColumnNames()
            {
                IntPtr methodID = AndroidJNI.GetMethodID(NativeDatabase.NativeQueryResultClass, "getColumnNames", "()[Ljava/lang/String;");

                IntPtr columns = AndroidJNI.CallObjectMethod(javaQueryResultPointer, methodID, new jvalue[0]);
                // Converts the Java String[] into a C# array, then releases the local reference to
                // the Java array.
                string[] columnsConverted = AndroidJNIHelper.ConvertFromJNIArray<string[]>(columns);

                AndroidJNI.DeleteLocalRef(columns);

                return columnsConverted;
            }

            /// <summary>
            /// Returns the next batch as rows of string cells, or null when no rows remain; a
            /// pending Java exception is turned into UniversalSqliteException before the array is
            /// read.
            /// </summary>
            public string[][] fetchNextRows()
            {
                IntPtr methodID = AndroidJNI.GetMethodID(NativeDatabase.NativeQueryResultClass, "fetchNextRows", "()[[Ljava/lang/String;");

                IntPtr twoDArray = AndroidJNI.CallObjectMethod(javaQueryResultPointer, methodID, new jvalue[0]);
                ThrowIfJavaException();

                if (twoDArray == IntPtr.Zero)
                {
                    // this is end of query
                    return null;
                }

                IntPtr[] arrayOfArrays = AndroidJNI.FromObjectArray(twoDArray);
                string[][] convertedArray = new string[arrayOfArrays.Length][];

                for (int i = 0; i < arrayOfArrays.Length; i++)
                {
                    convertedArray[i] = AndroidJNIHelper.ConvertFromJNIArray<string[]>(arrayOfArrays[i]);
                    // Each row's local reference is deleted right after conversion, so live local
                    // references do not pile up across a large batch.
                    AndroidJNI.DeleteLocalRef(arrayOfArrays[i]);
                }

                AndroidJNI.DeleteLocalRef(twoDArray);

                return convertedArray;
            }

            /// <summary>
            /// Does the same conversion as CheckForJNIExceptions, and also deletes the local
            /// reference to the exception object before throwing.
            /// </summary>
            private static void ThrowIfJavaException()
            {
                IntPtr exc = AndroidJNI.ExceptionOccurred();
                if (exc == IntPtr.Zero)
                {
                    return;
                }
                AndroidJNI.ExceptionClear();
                IntPtr methodID = AndroidJNI.GetMethodID(NativeDatabase.NativeThrowableClass, "toString", "()Ljava/lang/String;");
                string error = AndroidJNI.CallStringMethod(exc, methodID, new jvalue[0]);
                AndroidJNI.DeleteLocalRef(exc);
                throw new UniversalSqliteException(error);
            }

            /// <summary>
            /// Called through the using block in ExecuteQuery; zeroing the pointer makes a repeat
            /// call do nothing.
            /// </summary>
            public void Dispose()
            {
                if (javaQueryResultPointer != IntPtr.Zero)
                {
                    AndroidJNI.DeleteGlobalRef(javaQueryResultPointer);
                    javaQueryResultPointer = IntPtr.Zero;
                }
            }
        }
    }
}

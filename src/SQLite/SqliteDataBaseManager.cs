using System;
using System.Collections.Generic;

namespace SQLite
{
    public sealed class SqliteDatabaseManager
    {
        private Dictionary<String, ISqliteDatabase> databases;
        private static volatile SqliteDatabaseManager instance;
        private static object syncRoot = new Object();

        private SqliteDatabaseManager()
        {
            databases = new Dictionary<string, ISqliteDatabase>();
        }

        public static SqliteDatabaseManager Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new SqliteDatabaseManager();
                    }
                }
                return instance;
            }
        }

        public void ForbidDatabaseRecopying(string name)
        {
            ISqliteDatabase db = GetDatabase(name);
            db.SetRecopyMode(false);
        }

        public ISqliteDatabase GetDatabase(String name)
        {
            lock (syncRoot)
            {
                if (!databases.ContainsKey(name))
#if UNITY_EDITOR && !UNITY_IOS && !UNITY_ANDROID
                    databases[name] = (ISqliteDatabase)new EditorPlayerSqliteDatabase(name);
#elif UNITY_ANDROID
                    databases[name] = (ISqliteDatabase)new AndroidSqliteDatabase(name);
#elif UNITY_IOS
                    databases[name] = (ISqliteDatabase)new IosSqliteDatabase(name);
#else
        throw new NotSupportedException();
#endif
                return databases[name];
            }
        }
    }
}

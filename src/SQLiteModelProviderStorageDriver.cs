/*
 * Reuses the file driver's queue and bundle copy for an SQLite database file, copied as binary,
 * but replaces text reads and writes with database access through SqliteDatabaseManager. A load
 * first runs any migration queue given to init, then hands the database itself to listeners
 * instead of file text. A save executes the list of SQL statements it receives. clearStorage
 * queues a request that lists tables from sqlite_master and deletes the rows of each one. Every
 * path ends in OnRequestComplete so the next queued request can start.
 */
using System;
using System.Collections.Generic;
using Controllers;
using Assets.modules.utils.Json;
using SQLite;

public class SQLiteModelProviderStorageDriver : FileModelProviderStorageDriver {
    protected ConditionActionQueue _migrationActions;

    protected override bool IsBinaryFile {
        get { return true; }
    }

    public override event EventHandler<ModelProviderStorageDriver_LoadingDataEventArgs> dataLoadingEventHandler;
    public override event EventHandler<ModelProviderStorageDriver_SavingDataEventArgs> dataSavingEventHandler;
    public override event EventHandler<ModelProviderStorageDriver_ClearEventArgs> clearStorageEventHandler;

    public override void init(string fileName, int fileVersion, bool shouldUpdate) {
        base.init(fileName, fileVersion, shouldUpdate);
    }

    public void init(string fileName, int fileVersion, bool shouldUpdate, ConditionActionQueue someMigrations) {
        // The migrations are stored before init runs, and they are applied later, on the first
        // load.
        _migrationActions = someMigrations;
        init(fileName, fileVersion, shouldUpdate);
    }

    protected override void ReadFile() {
        if (_migrationActions != null) {
            // OnSomeMigrationsApplied unsubscribes, disposes the queue and clears the field, so
            // the migrations run only on the first load after they are set.
            _migrationActions.ExecutionComplete += OnSomeMigrationsApplied;
            _migrationActions.ExecuteActionQueue();
        }
        else {
            // With no migrations, the load goes straight on without waiting.
            OnSomeMigrationsApplied(null);
        }
    }

    protected void OnSomeMigrationsApplied(IConditionActionQueue conditionActionQueue) {
        if (_migrationActions != null) {
            _migrationActions.ExecutionComplete -= OnSomeMigrationsApplied;
            _migrationActions.Dispose();
            _migrationActions = null;
        }

        ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(FileName);
        if (dataLoadingEventHandler != null) {
            // Listeners receive the ISqliteDatabase rather than text;
            // SQLiteModelProviderStrategyWrapper.getDataPointers checks for exactly that type.
            dataLoadingEventHandler(this, new ModelProviderStorageDriver_LoadingDataEventArgs(db));
        }

        OnRequestComplete();
    }

    protected override void WriteInFile(object content) {
        ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(FileName);
        // The handler removes itself when called, so each write gets one callback.
        db.ExecuteNonQueryCompleteEventHandler += onExecuteNonQueryCompleteEvent;

        // content must be the List<string> of statements built by
        // SQLiteModelProviderStrategyWrapper.postProcessData.
        List<string> contents = (List<string>)content;
        db.BeginExecuteNonQuery(contents);
    }

    protected virtual void onExecuteNonQueryCompleteEvent(ISqliteDatabase db, bool isSuccess) {
        db.ExecuteNonQueryCompleteEventHandler -= onExecuteNonQueryCompleteEvent;

        if (dataSavingEventHandler != null) {
            // The success flag is mapped to SavingResult value 1 or 0 by a cast.
            dataSavingEventHandler(this, new ModelProviderStorageDriver_SavingDataEventArgs((ModelProviderStorageDriver_SavingDataEventArgs.SavingResult)(isSuccess? 1 : 0)));
        }
        OnRequestComplete();
    }

    public override void clearStorage() {
        RegistrateRequest(GetTableNames);
    }

    private void GetTableNames() {
        ISqliteDatabase db = SqliteDatabaseManager.Instance.GetDatabase(FileName);
        db.ExecuteQueryCompleteEventHandler += OnGetTableNamesQueryExecuted;
        // sqlite_master has a row for each table, index, view and trigger, and tbl_name is the
        // table each one belongs to, so a name can appear more than once.
        db.BeginExecuteQuery("select tbl_name from sqlite_master");
    }

    private void OnGetTableNamesQueryExecuted(ISqliteDatabase db, DataTable answer) {
        db.ExecuteQueryCompleteEventHandler -= OnGetTableNamesQueryExecuted;
        if (answer != null) {
            db.ExecuteNonQueryCompleteEventHandler += OnClearQueriesExecuted;
            List<string> queries = new List<string>();
            var rows = answer.Rows;
            for (int i = 0; i < rows.Count; i++) {
                // Double quotes inside a name are doubled inside the quoted identifier, so a"b
                // becomes "a""b".
                queries.Add(String.Format("delete from \"{0}\"", Convert.ToString(rows[i]["tbl_name"]).Replace("\"", "\"\"")));
            }
            db.BeginExecuteNonQuery(queries);
        }
        else {
            // A null answer means the listing query failed. It is reported with a message, and no
            // delete runs.
            if (clearStorageEventHandler != null) {
                clearStorageEventHandler(this, new ModelProviderStorageDriver_ClearEventArgs("can not get table names"));
            }
            OnRequestComplete();
        }
    }

    private void OnClearQueriesExecuted(ISqliteDatabase db, bool isSuccess) {
        db.ExecuteNonQueryCompleteEventHandler -= OnClearQueriesExecuted;
        if (clearStorageEventHandler != null) {
            // A null message tells listeners the clear succeeded.
            clearStorageEventHandler(this, new ModelProviderStorageDriver_ClearEventArgs(isSuccess ? null : "sqlite error"));
        }
        OnRequestComplete();
    }
}

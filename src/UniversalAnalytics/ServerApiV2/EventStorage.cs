/*
 * Keeps analytics events in a local SQLite table until the sender deletes them, capped at the
 * 10000 newest. The constructor opens the sandbox copy of the database, first copying it from the
 * bundle if it is missing. Events that arrive before the database opens wait in pendingEvents and
 * are written once it does. Each write runs through HardTaskManager, trims the table, refreshes
 * storedEventsCount and then raises EventCountChanged. An "Unable to open the database file" error
 * during a write makes the storage reopen the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Assets.Modules.utils.FileUtils;
using Assets.modules.utils.Json;
using SQLite;
using UnityEngine;

namespace UniversalAnalytics.ServerApiV2
{
    public class EventStorage
    {
        public const string DB_NAME = "events.sqlite";
        private const int MAX_UNSENT_EVENTS = 10000;

        /// <summary>
        /// False until the database is open, and set back to false when a write cannot open the
        /// file; while it is false, StoreEvent buffers instead of writing.
        /// </summary>
        private bool dbLoaded;
        private ISqliteDatabase db;
        private List<Event> pendingEvents;
        public event Action EventCountChanged;
        /// <summary>
        /// Row count after the last trim or delete; the sender reads it to decide whether to send.
        /// </summary>
        public int storedEventsCount;

        public EventStorage()
        {
            dbLoaded = false;
            pendingEvents = new List<Event>();
            LoadDatabase();
        }

        private void OnDatabaseLoaded()
        {
            dbLoaded = true;
            if (pendingEvents.Count > 0)
            {
                WriteEventsToDB(pendingEvents.ToArray());
            }
        }

        private void LoadDatabase()
        {
            string bundlePath = FileUtils.GetBundlePathToFile(DB_NAME);
            string sandboxPath = FileUtils.GetSandBoxPathToFile(DB_NAME);
            if (File.Exists(sandboxPath))
            {
                db = SqliteDatabaseManager.Instance.GetDatabase(DB_NAME);
                OnDatabaseLoaded();
            }
            else
            {
                // If the copy fails, the callback does nothing, so db stays unset and events keep
                // collecting in pendingEvents.
                FileUtils.CopyFileFromBundleToSandbox(bundlePath, sandboxPath, true, result =>
                {
                    if (result)
                    {
                        db = SqliteDatabaseManager.Instance.GetDatabase(DB_NAME);
                        OnDatabaseLoaded();
                    }
                });
            }
        }

        public void StoreEvent(Event e)
        {
            if (dbLoaded)
            {
                WriteEventsToDB(new Event[] { e });
            }
            else
            {
                pendingEvents.Add(e);
            }
        }

        private void WriteEventsToDB(Event[] events)
        {
            HardTaskManager.runHardTask(StoreEvents, OnEventsStored, events);
        }

        private object StoreEvents(object arg)
        {
            Event[] events = (Event[])arg;
            if (events.Length == 0)
            {
                return null;
            }
            for (int i = 0; i < events.Length; ++i)
            {
                StringBuilder b = new StringBuilder("INSERT INTO event_data (name, datetime, args) VALUES ");
                b.Append("('");
                // Single quotes are doubled so names and args JSON fit inside SQL string literals;
                // a null name is stored as empty.
                b.Append((events[i].name ?? string.Empty).Replace("'", "''"));
                b.Append("', '");
                b.Append(events[i].timestamp.ToString());
                b.Append("', '");
                // Args are serialized to a JSON object here and kept as text, which GetEvents
                // later returns unchanged in argsJson.
                JSONNode json = new JSONClass();
                foreach (var kvp in events[i].args)
                {
                    json[kvp.Key] = kvp.Value;
                }
                b.Append(json.ToString().Replace("'", "''"));
                b.Append("')");
                try
                {
                    db.ExecuteNonQuery(b.ToString());
                }
                catch (Exception e)
                {
                    // Only this error stops the batch and is returned, skipping the trim, so that
                    // OnEventsStored reopens the database. Any other error skips just that event
                    // and continues.
                    if (e.Message.Contains("Unable to open the database file"))
                    {
                        return e;
                    }
                }
            }
            CleanupDB();
            return null;
        }

        private int GetEventCount()
        {
            DataTable count = db.ExecuteQuery("SELECT COUNT(*) as cnt FROM event_data");
            // A missing table, row or column counts as zero events.
            if (count == null)
            {
                return 0;
            }
            List<DataRow> list = count.Rows;
            if (list.Count == 0)
            {
                return 0;
            }
            if (list[0].Count < 1)
            {
                return 0;
            }
            return int.Parse(list[0]["cnt"].ToString());
        }

        private void CleanupDB()
        {
            int count = GetEventCount();
            if (count > MAX_UNSENT_EVENTS)
            {
                // Example: 10005 rows give 5 to remove, so the five lowest ids, the oldest, are
                // deleted and the count becomes 10000.
                int toRemove = count - MAX_UNSENT_EVENTS;
                DataTable res = db.ExecuteQuery("SELECT id FROM event_data ORDER BY id ASC LIMIT " + toRemove);
                if (res.Rows.Count > 0)
                {
                    StringBuilder sb = new StringBuilder("DELETE FROM event_data WHERE id IN (");
                    bool first = true;
                    foreach (DataRow d in res.Rows)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sb.Append(",");
                        }
                        sb.Append("'" + d["id"].ToString() + "'");
                    }
                    sb.Append(")");
                    db.ExecuteNonQuery(sb.ToString());
                }
                // The new count subtracts toRemove instead of querying the table again.
                count -= toRemove;
            }
            storedEventsCount = count;
        }

        private void OnEventsStored(object r)
        {
            // The exception case forces a reload, but listeners are notified either way.
            if (r is Exception)
            {
                dbLoaded = false;
                LoadDatabase();
            }
            if (EventCountChanged != null)
            {
                EventCountChanged();
            }
        }

        public StoredEvent[] GetEvents(int amount)
        {
            // Rows come oldest first by id, at most amount of them; every column stays text except
            // id, which is parsed.
            DataTable data = db.ExecuteQuery("SELECT id, name, datetime, args FROM event_data ORDER BY id ASC LIMIT " + amount);
            StoredEvent[] events = new StoredEvent[data.Rows.Count];
            int pos = 0;
            foreach (DataRow row in data.Rows)
            {
                StoredEvent e = new StoredEvent();
                e.id = int.Parse(row["id"].ToString());
                e.name = row["name"].ToString();
                e.datetime = row["datetime"].ToString();
                e.argsJson = row["args"].ToString();
                events[pos++] = e;
            }
            return events;
        }

        public void DeleteEvents(int[] ids)
        {
            // An empty list deletes nothing and leaves the count unchanged.
            if (ids.Length == 0)
            {
                return;
            }
            StringBuilder sb = new StringBuilder("DELETE FROM event_data WHERE id IN (");
            bool first = true;
            for (int i = 0; i < ids.Length; ++i)
            {
                if (first)
                {
                    first = false;
                }
                else
                {
                    sb.Append(",");
                }
                sb.Append("'" + ids[i].ToString() + "'");
            }
            sb.Append(")");
            db.ExecuteNonQuery(sb.ToString());
            // Recounted from the table, so the sender sees rows added after its batch was read.
            storedEventsCount = GetEventCount();
        }
    }
    
    /// <summary>
    /// One row as read back for sending; argsJson holds the args JSON text written by StoreEvents.
    /// </summary>
    public class StoredEvent {
        public int id;
        public string name;
        public string datetime;
        public string argsJson;
    }
}

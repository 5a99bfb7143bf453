/*
 * Keeps unsent modifications in the local unsynced.sqlite database and remembers, per device id,
 * the latest modification id applied. Store, read and delete jobs run one at a time as background
 * tasks. While one is running, or before the database is open, new work is parked in
 * pendingModifications, idsForDeleting or getModificationsRequested. Each completion handler calls
 * PerformDelayedOperations, which starts the next parked job and keeps isBusy set, so isBusy
 * clears only when nothing is waiting. Modification ids come from a counter in PlayerPrefs that
 * persists across restarts.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using System.Text;

using SQLite;
using Assets.Modules.utils.FileUtils;
using Assets.modules.utils.Json;

namespace UserDataSync
{
	public class ModificationsStorage
	{
		ISqliteDatabase db;
		bool dbLoaded = false;
		/// <summary>
		/// isBusy is true from the start of a background task until its completion handler finds no
		/// parked work.
		/// </summary>
		bool isBusy = false;
		bool getModificationsRequested = false;

		string deviceID;
		/// <summary>
		/// Maps device id to latest applied modification id; persisted as JSON in PlayerPrefs under
		/// latestAppliedMods.
		/// </summary>
		Dictionary<string, int> currentLatestAppliedIDs;

		Action<ModificationInfo[]> getModificationsCallback;
		Action<List<int>> deleteModificationsCallback;

		StringBuilder stringBuilder = new StringBuilder();
		List<ModificationInfo> pendingModifications = new List<ModificationInfo>();
		/// <summary>
		/// Non-null while a delete is waiting or running; cleared in OnModificationsDeleted.
		/// </summary>
		List<int> idsForDeleting = null;
		
		public ModificationsStorage(string deviceID, Action<ModificationInfo[]> getModificationsCallback, Action<List<int>> deleteModificationsCallback)
		{
			this.getModificationsCallback = getModificationsCallback;
			this.deleteModificationsCallback = deleteModificationsCallback;
			this.deviceID = deviceID;
			// Database loading may finish now or later through a copy callback; either way parked
			// work waits for OnDatabaseLoaded.
			LoadDatabase();
			InitLatestAppliedIDs();
		}

		/// <summary>
		/// Store modifications in this context - means that local DB and latest applied IDs should be updated.
		/// </summary>
		/// <param name="modification">Modification.</param>
		public void StoreModification(UDModification modification)
		{
			// The id is taken now even when the write is parked, so ids follow call order.
			if(isBusy || !dbLoaded)
				pendingModifications.Add(new ModificationInfo(NextModificationID, modification));
			else
				BeginStoringModificationsToDatabase(new ModificationInfo[] { new ModificationInfo(NextModificationID, modification) });
		}

		/// <summary>
		/// Store modifications in this context - means that local DB and latest applied IDs should be updated.
		/// </summary>
		/// <param name="modifications">Modifications.</param>
		public void StoreModifications(List<UDModification> modifications)
		{
			ModificationInfo[] modInfos = new ModificationInfo[modifications.Count];
			for(int i = 0; i < modifications.Count; ++i)
				modInfos [i] = new ModificationInfo(NextModificationID, modifications [i]);

			if(isBusy || !dbLoaded)
				pendingModifications.AddRange(modInfos);
			else
				BeginStoringModificationsToDatabase(modInfos);
		}

		public Dictionary<string, int> GetLastestAppliedIDs()
		{
			// The live dictionary is returned, so changes made through it affect this storage but
			// are not saved until SaveLatestAppliedIDs runs.
			return currentLatestAppliedIDs;
		}

		/// <summary>
		/// Merges the given ids: keys absent from ids keep their values, and the result is written
		/// to PlayerPrefs at once.
		/// </summary>
		public void SetLatestAppliedIDs(Dictionary<string, int> ids)
		{
			// renew ids
			foreach(var pair in ids)
				currentLatestAppliedIDs [pair.Key] = pair.Value;
			SaveLatestAppliedIDs();
		}

		public void GetStoredModifications()
		{
			// Repeated requests while one is outstanding collapse into one; the flag clears in
			// OnModificationsRead.
			if(getModificationsRequested)
				return;
			getModificationsRequested = true;

			if(isBusy || !dbLoaded)
				return;
			BeginGettingStoredModifications();
		}

		public void DeleteModificationsFromStorage(List<int> ids)
		{
			if(idsForDeleting != null) // at the moment this method is called from callback only so we can undo our previous delete call and reenter our method
				return;
			// Only one list waits at a time; a list passed while another is waiting or running is
			// ignored, not merged.
			idsForDeleting = ids;
			
			if(isBusy)
				return;
			BeginDeletingModifications(idsForDeleting);
		}

		/// <summary>
		/// Provide next modification key in database.
		/// It should have unique values for entire life of app instance.
		/// It is not nesessary to store it in database.
		/// </summary>
		/// <value>The next modification identifier.</value>
		int NextModificationID
		{
			get
			{
				// Each read consumes a value: the first ever is 0, then 1, and so on.
				int nextModificationKey = PlayerPrefs.GetInt("nextModificationKey", 0);
				PlayerPrefs.SetInt("nextModificationKey", nextModificationKey+1);
				return nextModificationKey;
			}
		}

		void InitLatestAppliedIDs()
		{
			currentLatestAppliedIDs = new Dictionary<string, int>();
			// With no saved string, or one that does not parse to a JSON object, the map starts
			// empty.
			string serialized = PlayerPrefs.GetString("latestAppliedMods");
			JSONClass jsonData = Assets.modules.utils.Json.JSON.Parse(serialized) as JSONClass;
			if(jsonData == null)
				return;
			
			foreach(var key in jsonData.getKeys())
				currentLatestAppliedIDs [key] = jsonData [key].AsInt;
		}

		void SaveLatestAppliedIDs()
		{
			var json = new JSONClass();
			foreach(var pair in currentLatestAppliedIDs)
				json [pair.Key].AsInt = pair.Value;
			PlayerPrefs.SetString("latestAppliedMods", json.ToString());
			PlayerPrefs.Save();
		}

		void LoadDatabase()
		{
			var bundlePathToFile = FileUtils.GetBundlePathToFile("unsynced.sqlite");
			var sandboxPathToFile = FileUtils.GetSandBoxPathToFile("unsynced.sqlite");
			// An existing sandbox copy is opened directly; otherwise the bundled file is copied
			// first. If copying fails, dbLoaded stays false and stores keep collecting in
			// pendingModifications.
			if(File.Exists(sandboxPathToFile))
			{
				db = SqliteDatabaseManager.Instance.GetDatabase("unsynced.sqlite");
				OnDatabaseLoaded();
			}
			else
			{
				FileUtils.CopyFileFromBundleToSandbox(bundlePathToFile, sandboxPathToFile, isBinaryFile: true, callback: (bool result) => {
							if(result)
							{
								db = SqliteDatabaseManager.Instance.GetDatabase("unsynced.sqlite");
								OnDatabaseLoaded();
							}
							else
								DebugConsole.Log("Failed to copy database from bundle to sandbox: " + "unsynced.sqlite");
						});
			}
		}

		void OnDatabaseLoaded()
		{
			try
			{
				int max_id = 0;
				DataTable dt = db.ExecuteQuery("SELECT MAX(id) AS m FROM modifications");
				// An empty value, as for an empty table, leaves max_id at 0.
				if(dt.Rows.Count > 0 && dt[0]["m"].ToString() != string.Empty)
				{
					max_id = int.Parse(dt[0]["m"].ToString());
				}
				
				int nextModificationKey = PlayerPrefs.GetInt("nextModificationKey", 0);
				// Raises the counter above every stored id so new rows never reuse one still in
				// the table. Example: a max id of 41 with the counter at 7 sets the counter to 42.
				if(max_id+1 > nextModificationKey)
				{
					PlayerPrefs.SetInt("nextModificationKey", max_id+1);
				}
			}
			catch(Exception ex)
			{
				DebugConsole.Log(ex.Message + ex.StackTrace);
			}
			
			// Set even after a logged failure above, so parked work still runs.
			dbLoaded = true;
			PerformDelayedOperations();
		}

		void StorePendingModifications()
		{
			if(pendingModifications.Count == 0)
				return;
			
			// Copied and cleared before starting, so stores arriving during the task form the next
			// batch.
			ModificationInfo[] infos = pendingModifications.ToArray();
			pendingModifications.Clear();
			BeginStoringModificationsToDatabase(infos);
		}

		void BeginStoringModificationsToDatabase(ModificationInfo[] modifications)
		{
			isBusy = true;
			// DoStoreModifications receives the array as its argument, and its returned id is
			// handed to OnModificationsStored.
			HardTaskManager.runHardTask(DoStoreModifications, OnModificationsStored, hardTaskArg: modifications);
		}

		object DoStoreModifications(object arg)
		{
			int latest_id = -1;
			ModificationInfo[] modifications = (ModificationInfo[])arg;
			
			if(modifications.Length == 0)
				return latest_id;
			
			for(int i = 0; i < modifications.Length; i++)
			{
				// Builds one INSERT per record. Text fields go through db.EscapeString inside
				// single quotes, and is_string is written as 1 or 0.
				stringBuilder.Length = 0;
				stringBuilder.Append("INSERT INTO modifications (id, model_name, model_type, field_name, field_value, field_delta, apply_time, is_string) VALUES(");
				stringBuilder.Append(modifications[i].id);
				stringBuilder.Append(", '");
				stringBuilder.Append(db.EscapeString(modifications[i].model_name));
				stringBuilder.Append("', '");
				stringBuilder.Append(db.EscapeString(modifications[i].model_type));
				stringBuilder.Append("', '");
				stringBuilder.Append(db.EscapeString(modifications[i].field_name));
				stringBuilder.Append("', '");
				stringBuilder.Append(db.EscapeString(modifications[i].field_value));
				stringBuilder.Append("', '");
				stringBuilder.Append(db.EscapeString(modifications[i].field_delta));
				stringBuilder.Append("', ");
				stringBuilder.Append(modifications[i].apply_time);
				stringBuilder.Append(", ");
				stringBuilder.Append(modifications[i].is_string ? 1 : 0);
				stringBuilder.Append(")");
				
				db.ExecuteNonQuery(stringBuilder.ToString());
				// Returns the highest id written, or -1 for an empty array. Example: ids 5, 6, 7
				// return 7.
				if(modifications[i].id > latest_id)
					latest_id = modifications[i].id;
			}
			
			return latest_id;
		}

		void OnModificationsStored(object arg)
		{
			int latest_id = (int)arg;
			if(latest_id >= 0)
			{
				// Records this device's own latest stored id next to the ids merged in through
				// SetLatestAppliedIDs.
				currentLatestAppliedIDs [deviceID] = latest_id;
				SaveLatestAppliedIDs();
			}

			// When another job starts, isBusy stays true for it.
			if(PerformDelayedOperations())
				return;

			isBusy = false;
		}

		void BeginGettingStoredModifications()
		{
			isBusy = true;
			HardTaskManager.runHardTask(DoGetModificationsFromDatabase, OnModificationsRead, null);
		}

		/// <summary>
		/// Works in other thread - DO NOT TOUCH Unity API!!!
		/// </summary>
		/// <returns>The modifications from database.</returns>
		/// <param name="whatever">Whatever object.</param>
		object DoGetModificationsFromDatabase(object whatever)
		{
			// because of server error, this method should return minimal amount of modifications (loses sync validation if gets large group of them)
			const string queryString = "SELECT * FROM modifications ORDER BY apply_time ASC LIMIT 10";
			DataTable sqlData = db.ExecuteQuery(queryString);
			ModificationInfo[] modifications = new ModificationInfo[sqlData.Rows.Count];
			// Each row goes through the DataRow constructor, so an id past the int range comes
			// back as -1.
			for(int i = 0; i < sqlData.Rows.Count; ++i)
				modifications [i] = new ModificationInfo(sqlData [i]);
			return modifications;
		}

		/// <summary>
		/// Main thread callback from DoGetModificationsFromDatabase.
		/// </summary>
		/// <param name="modifications">Modifications.</param>
		void OnModificationsRead(System.Object modifications)
		{
			// Cleared before the callback so the callback can ask again. A delete requested from
			// inside it sees isBusy still true and waits for PerformDelayedOperations below.
			getModificationsRequested = false;

			if(getModificationsCallback != null)
				getModificationsCallback(modifications as ModificationInfo[]);
			
			if(PerformDelayedOperations())
				return;

			isBusy = false;
		}


		void BeginDeletingModifications(List<int> ids)
		{
			isBusy = true;
			HardTaskManager.runHardTask(DoDeleteModifications, OnModificationsDeleted, ids);
		}

		object DoDeleteModifications(object boxedIDs)
		{
			stringBuilder.Length = 0;
			stringBuilder.Append("DELETE FROM modifications WHERE id IN (");
			List<int> ids = (List<int>)boxedIDs;
			// Ids are listed last to first, with ids[0] appended at the end, so the list must hold
			// at least one. Example: 3, 8, 9 gives DELETE FROM modifications WHERE id IN (9, 8,
			// 3).
			for(int i = ids.Count-1; i > 0; --i)
			{
				stringBuilder.Append(ids [i]);
				stringBuilder.Append(", ");
			}
			stringBuilder.Append(ids [0]);
			stringBuilder.Append(")");
			db.ExecuteNonQuery(stringBuilder.ToString());

			return boxedIDs;
		}

		void OnModificationsDeleted(System.Object boxedIDs)
		{
			// Cleared before the callback so the callback can queue another delete.
			idsForDeleting = null;
			if(deleteModificationsCallback != null)
			{
				deleteModificationsCallback((List<int>)boxedIDs);
			}

			if(PerformDelayedOperations())
				return;

			isBusy = false;
		}

		bool PerformDelayedOperations()
		{
			// Priority order is parked stores, then a parked delete, then a read. At most one job
			// starts, and the method returns true if it did, telling the caller to keep isBusy
			// set.
			if(pendingModifications.Count > 0)
			{
				StorePendingModifications();
				return true;
			}
			if(idsForDeleting != null)
			{
				BeginDeletingModifications(idsForDeleting);
				return true;
			}
			if(getModificationsRequested)
			{
				BeginGettingStoredModifications();
				return true;
			}
			return false;
		}
	}
}

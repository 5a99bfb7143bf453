/*
 * Brings a local SQLite database up to date from migrations supplied by the server, through a
 * chain of callbacks that starts at UpdateDatabas. First it reads the stored time of the last
 * applied migration from the DatabaseInfo table. It then asks the migration server API for
 * migrations after that time, sending the in-game version with the request. The JSON answer is
 * parsed into MigrationModel objects, and their SQL commands run in list order, with the stored
 * time advancing after each migration. Each HardTaskManager step hands the work delegate's result
 * to its completion delegate as taskOut, and both the final success and the final failure are only
 * logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;
using Assets.Modules.utils.singletone;
using SQLite;
using Assets.Modules.utils;

namespace Assets.modules.MigrationManager
{
	public class MigrationManager
	{
		/// <summary>
		/// Names of the table and column that hold the createdAt value of the last applied
		/// migration; ApplyMigrations keeps this table to a single row.
		/// </summary>
		public const string MIGRATION_TIME_TABLE_NAME = "DatabaseInfo";
		public const string MIGRATION_TIME_COLUMN_NAME = "lastMigration";

		/// <summary>
		/// In-game version passed to the server with every migration request; it is fixed when the
		/// manager is constructed.
		/// </summary>
		readonly int currentInGameVersion;

		public MigrationManager(int currentInGameVersion)
		{
			this.currentInGameVersion = currentInGameVersion;
		}

		/// <summary>
		/// Returns at once; the rest of the work happens in later callbacks, and its outcome is
		/// visible only in the log.
		/// </summary>
		public void UpdateDatabas(string databaseName)
		{
			GetDatabaseLastMigrationTime(databaseName);
		}

		/// <summary>
		/// Reads the stored time, giving 0 for an empty table and -1 for any exception, and then
		/// continues to the server request or to failure.
		/// </summary>
		private void GetDatabaseLastMigrationTime(string databaseName)
		{
			var database = SqliteDatabaseManager.Instance.GetDatabase(databaseName);
			HardTaskManager.runHardTask((taskIn) =>
			{
				// The placeholders are swapped, with {1} for the table and {0} for the column,
				// which gives "CREATE TABLE IF NOT EXISTS DatabaseInfo (lastMigration INTEGER)";
				// creating the table first lets the SELECT succeed on a database that has never
				// been migrated.
				string createTableCommand = string.Format("CREATE TABLE IF NOT EXISTS {1} ({0} INTEGER)",
					MIGRATION_TIME_COLUMN_NAME, MIGRATION_TIME_TABLE_NAME);
				string selectCommand = string.Format("SELECT {0} FROM {1}",
					MIGRATION_TIME_COLUMN_NAME, MIGRATION_TIME_TABLE_NAME);
				try
				{
					database.ExecuteNonQuery(createTableCommand);
					var dbResponse = database.ExecuteQuery(selectCommand);
					// An empty table means no migration has been recorded, so 0 becomes the lower
					// bound sent to the server.
					if (dbResponse.Rows.Count == 0)
					{
						return 0;
					}
					else
					{
						// Only the first row is read, and its value is parsed from its string
						// form; a non-numeric value throws and ends up as -1.
						int createdAt = int.Parse(dbResponse[0][MIGRATION_TIME_COLUMN_NAME].ToString());
						return createdAt;
					}
				}
				catch (System.Exception e)
				{
					UnityEngine.Debug.LogException(e);
					// -1 is kept apart from 0 so that the completion delegate can tell a read
					// error from a database that has never been migrated.
					return -1;
				}
			},
			(taskOut) =>
			{
				var lastMigrationTime = (int)taskOut;
				if (lastMigrationTime < 0)
				{
					OnFailApplayMigrations("SQLite error (0)");
				}
				else
				{
					GetAvailableMigration(databaseName, lastMigrationTime);
				}
			});
		}

		private void GetAvailableMigration(string databaseName, int lastMigrationTime)
		{
			// Both casts throw InvalidCastException if the provider returns an object of another
			// type.
			var serverApiManager = (IServerApiManager)ComponentProvider.GetProviderComponent(typeof(IServerApiManager));
			var migrationApi = (IMigrationProviderServerApi)serverApiManager.GetServerApi(typeof(IMigrationProviderServerApi));
			// Sends the database name, the last migration time and the game version; exactly one
			// of the two callbacks continues the chain.
			migrationApi.GetAvailableMigrations(databaseName, lastMigrationTime, currentInGameVersion, OnSuccessGetMigrations, OnFailGetMigrations);
		}

		private void OnSuccessGetMigrations(JSONNode answer)
		{
			var migrations = ParseMigrationJson(answer);
			if (migrations == null)
			{
				OnFailApplayMigrations("parsing error: " + answer.ToString());
				return;
			}
			ApplyMigrations(migrations);
		}

		private void OnFailGetMigrations(ServerApiError error)
		{
			OnFailApplayMigrations("server error: " + error.Type);
		}

		/// <summary>
		/// Expects answer to be a JSON array of objects. Any entry in which one of the four keys is
		/// null is skipped rather than failing the whole parse, so a fully invalid answer yields an
		/// empty list. For example,
		/// [{"database":"main","commands":["A","B"],"createdAt":5,"requiredIngameVersion":3}]
		/// yields one model with two commands and CreatedAt 5.
		/// </summary>
		private List<MigrationModel> ParseMigrationJson(JSONNode answer)
		{
			var migrationModels = new List<MigrationModel>();
			JSONNode migrationsJson = answer;
			for (int i = 0; i < migrationsJson.Count; i++)
			{
				JSONNode curMigrationJson = migrationsJson[i];
				if (JSON.IsNull(curMigrationJson, "database")
					|| JSON.IsNull(curMigrationJson, "commands")
					|| JSON.IsNull(curMigrationJson, "createdAt")
					|| JSON.IsNull(curMigrationJson, "requiredIngameVersion"))
				{
					continue;
				}
				var commandsList = new List<string>();
				for (int j = 0; j < curMigrationJson["commands"].Count; j++)
				{
					// Each element of commands is added through JSONNode's conversion to string.
					commandsList.Add(curMigrationJson["commands"][j]);
				}
				// The constructor's parameter order is required version, database name, commands,
				// then createdAt.
				var migrationModel = new MigrationModel(curMigrationJson["requiredIngameVersion"].AsInt, curMigrationJson["database"], commandsList, curMigrationJson["createdAt"].AsInt);
				migrationModels.Add(migrationModel);
			}
			return migrationModels;
		}

		/// <summary>
		/// Every migration runs against the database named by the first model. No transaction is
		/// opened here, so migrations that finish before an error stay applied and recorded, and
		/// the commands of the failing migration that already ran are not undone by this code.
		/// </summary>
		private void ApplyMigrations(List<MigrationModel> migrations)
		{
			if (migrations.Count > 0)
			{
				var db = SqliteDatabaseManager.Instance.GetDatabase(migrations[0].DatabaseName);
				HardTaskManager.runHardTask((taskIn) =>
					{
						for (int i = 0; i < migrations.Count; ++i)
						{
							var curMigrationModel = migrations[i];
							try
							{
								for (int j = 0; j < curMigrationModel.SQLiteCommands.Count; j++)
								{
									db.ExecuteNonQuery(curMigrationModel.SQLiteCommands[j]);
								}
								// Deleting before inserting leaves exactly one row, so the next
								// read gets the latest time; after migrations with createdAt 10
								// and 20, the table holds 20.
								db.ExecuteNonQuery(string.Format("DELETE FROM {0}", MIGRATION_TIME_TABLE_NAME));
								db.ExecuteNonQuery(string.Format("INSERT or REPLACE into {0} ({1}) VALUES ({2})",
									MIGRATION_TIME_TABLE_NAME, MIGRATION_TIME_COLUMN_NAME, curMigrationModel.CreatedAt));
							}
							catch (System.Exception e)
							{
								// Logs every command of the failing migration so that the broken
								// statement can be found next to the exception.
								for (int j = 0; j < curMigrationModel.SQLiteCommands.Count; j++)
								{
									DebugConsole.Log(curMigrationModel.SQLiteCommands[j]);
								}
								UnityEngine.Debug.LogException(e);
								// Returning false stops the loop, so later migrations are not
								// attempted; a later run sends the last recorded createdAt to the
								// server.
								return false;
							}
						}
						return true;
					},
					(taskOut) =>
					{
						if ((bool)taskOut)
						{
							OnSuccessApplyMigrations(migrations);
						}
						else
						{
							OnFailApplayMigrations("SQLite error (1)");
						}
					}
				);
			}
			else
			{
				// An empty list counts as success, and no task is started.
				OnSuccessApplyMigrations(migrations);
			}
		}

		/// <summary>
		/// Both final outcomes go only to DebugConsole with LogType.Assert; no caller receives a
		/// result.
		/// </summary>
		private void OnSuccessApplyMigrations(List<MigrationModel> migrations)
		{
			DebugConsole.Log(GetType().Name, "success", LogType.Assert);
		}


		/// <summary>
		/// errorMsg tells where the chain stopped: "SQLite error (0)" when reading the time,
		/// "server error" or "parsing error" when fetching, and "SQLite error (1)" when applying.
		/// </summary>
		private void OnFailApplayMigrations(string errorMsg)
		{
			DebugConsole.Log(GetType().Name, errorMsg, LogType.Assert);
		}
	}

	/// <summary>
	/// Holds one migration as parsed from the server; the properties have private setters, and
	/// SQLiteCommands is the list instance that was passed in.
	/// </summary>
	public class MigrationModel
	{
		public MigrationModel(int requiredInGameVersion, string dbName, List<string> commands, int createdAt)
		{
			DatabaseName = dbName;
			SQLiteCommands = commands;
			CreatedAt = createdAt;
			RequiredInGameVersion = requiredInGameVersion;
		}

		public string DatabaseName { get; private set; }

		public List<string> SQLiteCommands { get; private set; }

		public int CreatedAt { get; private set; }

		public int RequiredInGameVersion { get; private set; }
	}
}

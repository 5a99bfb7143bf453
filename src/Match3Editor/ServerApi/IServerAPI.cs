/*
 * Editor contract for level data on a server. It loads models and levels; creates, saves and
 * deletes levels, episodes, seasons and in-game selectors; clones models to another host; and
 * records migrations. Every method returns void and reports through a callback that receives a
 * string and an IServerError.
 */
using System;
using System.Collections.Generic;
using ServerStorage;

namespace Match3Editor.ServerApi
{
	/// <summary>
	/// Interface for working with the database
	/// </summary>
	public interface IServerAPI
	{
		/// <summary>
		/// IServerError here resolves to Match3Editor.ServerApi.IServerError, because types in the
		/// enclosing namespace take precedence over those imported by the using directive for
		/// ServerStorage.
		/// </summary>
		void LoadAllModels( Action<string, IServerError> cb );
		/// <summary>
		/// Levels are addressed by season, episode and level id, episodes by season and episode,
		/// and seasons by id alone; CreateLvl takes no level id.
		/// </summary>
		void LoadLvl( int seasonId, int episodeId, int lvlId, Action<string, IServerError> cb );
		void CreateLvl( string serializedLvl, int seasonId, int episodeId, Action<string, IServerError> cb );
		void SaveLvl( string serializedLvl, int seasonId, int episodeId, int lvlId, Action<string, IServerError> cb );
		void DeleteLvl( int seasonId, int episodeId, int lvlId, Action<string, IServerError> cb );

		void CreateEpisode( string serializedEpisode, int seasonId, Action<string, IServerError> cb );
		void SaveEpisode( string serializedEpisode, int seasonId, int episodeId, Action<string, IServerError> cb );
		void DeleteEpisode( int seasonId, int episodeId, Action<string, IServerError> cb );

		void CreateSeason( string serializedSeason, Action<string, IServerError> cb );
		void SaveSeason( string serializedSeason, int seasonId, Action<string, IServerError> cb );
		void DeleteSeason( int seasonId, Action<string, IServerError> cb );

		void SaveSelector( string serializedLvl, int seasonId, int episodeId, int lvlId, int selectorId, Action<string, IServerError> cb );
		void CreateInGameSelector( string serializedSelector, int seasonId, int episodeId, int lvlId, Action<string, IServerError> cb );
		void DeleteInGameSelector( int seasonId, int episodeId, int lvlId, int selectorId, Action<string, IServerError> cb );

		void CloneModels( string dstHost, IEnumerable<string> lvlNames, Action<string, IServerError> cb );
		void SaveMigration( Assets.modules.utils.Json.JSONNode migrationJson, Action<string, IServerError> cb );
		void GetLastMigrationTime( string databaseName, int currentInGameVersion, Action<string, IServerError> cb );
	}
}

using System;
using System.Collections.Generic;
using Assets.modules.ServerApi;
using Assets.modules.utils.Json;

namespace SocialClientModule
{
	/// <summary>
	/// Server API of friends' progress, asked by social network ids.
	/// </summary>
	public interface IPlayerProgressProviderServerApi
	{
		/// <summary>
		/// Answers a JSON array of {uid, rank, isStuck}.
		/// </summary>
		void LoadPlayerProgress(List<string> ids, Action<JSONNode> success, Action<ServerApiError> fail);

		/// <summary>
		/// Answers a JSON array of {score, stars, user: {uid}}, best first, at most limit entries.
		/// </summary>
		void LoadPlayerTopOnLevel(List<string> ids, string levelName, int limit, Action<JSONNode> success, Action<ServerApiError> fail);
	}
}
